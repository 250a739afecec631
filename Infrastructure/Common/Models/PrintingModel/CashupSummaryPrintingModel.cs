/*
 * Holds a request to print a cash-up management slip. It names the terminal and whether to print
 * raw. The CM-prefixed members choose the users, the revenue centres and the date range.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models.PrintingModel
{
    /// <summary>
    /// What a cash-up management slip prints.
    /// </summary>
    public class CashupSummaryPrintingModel
    {
        public int POSTerminalID { get; set; }
        public bool PrintRaw { get; set; }
        public bool CMIsSummaryCashup { get; set; }
        public List<int> CMSummaryUserIDs { get; set; }
        public bool CMIsStandalone { get; set; }
        public List<int> CMRevenueCentreIDs { get; set; }
        /// <summary>
        /// This is not nullable, so together with CMEndDate it always carries some period.
        /// </summary>
        public DateTime CMStartDate { get; set; }
        public DateTime CMEndDate { get; set; }
    }
}
