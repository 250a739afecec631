/*
 * Holds a docket built by SlipDocketController: the tab and its name, the balance due, the users,
 * the terminal's printer and the slip text.
 */
using Infrastructure.Common.Models;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// A docket (table bill) made ready for a printer.
    /// </summary>
    public class DocketConstructionData
    {
        /// <summary>
        /// SlipDocketController does not set this, so it stays 0 there.
        /// </summary>
        public int SlipQueueID { get; set; }
        public SdhPosTabModel PosTab { get; set; }
        public string TableName { get; set; }
        public decimal BalanceDue { get; set; }
        public int ActiveUserID { get; set; }
        public int SupervisorID { get; set; }
        public string PrinterName { get; set; }
        public string PrintText { get; set; }
    }
}
