/*
 * Holds a request to print a cash-up slip: the cash-ups and summary users to include, the
 * terminal, and whether to print raw.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models.PrintingModel
{
    /// <summary>
    /// What a cash-up slip prints.
    /// </summary>
    public class CashupPrintingModel
    {
        public List<int> CashupIDs { get; set; }
        public List<int> CMSummaryUserIDs { get; set; }
        public int POSTerminalID { get; set; }
        public bool PrintRaw { get; set; }
    }
}
