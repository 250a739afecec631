/*
 * Holds one day end row for a list: a typed ID, Opening and Closing times, Total and ExchangeRate,
 * and many figures held as strings that nothing here formats or parses. Being a class, every
 * reference to an instance sees the same values.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A day end as the list of day ends shows it.
    /// </summary>
    public class DayEndDataTableModel
    {
        public int ID { get; set; }
        public DateTime Opening { get; set; }
        public DateTime Closing { get; set; }
        public decimal Total { get; set; }
        public decimal ExchangeRate { get; set; }
        /// <summary>
        /// These string members mix casing, such as totalsales beside Revenue, and C# matches
        /// member names exactly.
        /// </summary>
        public string DateClosed { get; set; }
        public string OpeningBalance { get; set; }
        public string totalsales { get; set; }
        public string totalexpenses { get; set; }
        public string totalpayments { get; set; }
        public string dayendtotal { get; set; }
        public string closingbalance { get; set; }
        public string CreatedUser { get; set; }
        public string dateCreated { get; set; }
        public string dateExported { get; set; }
        public string StockClosed { get; set; }
        public string TBOpeningBalance { get; set; }
        public string Revenue { get; set; }
        public string NonRevenue { get; set; }
        public string DepositActivity { get; set; }
        public string TBClosingBalance { get; set; }
    }
}
