using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A closed accounting export with its balances, as listed for the exports.
    /// </summary>
    public struct AccountingExportData
    {
        public int AccountingExportID;
        public DateTime DateClosed;
        public decimal OpenBalance;
        public decimal Sales;
        public decimal Payments;
        public decimal Expenses;
        public decimal CloseBalance;
        public DateTime DateExported;
        public int UserID;
        public string Username;
        public DateTime DateCreated;
    }
}
