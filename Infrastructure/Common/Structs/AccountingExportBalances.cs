using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The opening and closing balances and the close dates of an export.
    /// </summary>
    public struct AccountingExportBalances
    {
        public ReportAccountingType ReportAccountingType;
        public string Debtor;
        public DateTime CloseDate;
        public DateTime PrevCloseDate;
        public DateTime FromDate;
        public decimal OpeningBalance;
        public decimal ClosingBalance;
    }
}
