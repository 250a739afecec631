/*
 * Carries a payout slip's print request: terminal, user, transaction IDs and a raw-print flag, as
 * plain data.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models.PrintingModel
{
    /// <summary>
    /// What a payout slip prints.
    /// </summary>
    public class PayoutPrintModel
    {
        public int POSTerminalID { get; set; }
        public bool PrintRaw { get; set; }
        public List<int> TransactionsIDs { get; set; }
        public int UserID { get; set; }
    }
}
