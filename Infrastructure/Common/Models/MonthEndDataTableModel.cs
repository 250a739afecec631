/*
 * Holds one row of the month end list: its dates and two pairs of opening and closing balances,
 * with no behaviour.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A month end in the month end list.
    /// </summary>
    public class MonthEndDataTableModel
    {
        public int ID { get; set; }
        public DateTime MonthEndDate { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// This is not nullable, so a month end that has not been exported still holds some date
        /// value.
        /// </summary>
        public DateTime DateExported { get; set; }
        public decimal GLOpenBalance { get; set; }
        public decimal GLCloseBalance { get; set; }
        public decimal TBOpeningBalance { get; set; }
        public decimal TBClosingBalance { get; set; }
    }
}
