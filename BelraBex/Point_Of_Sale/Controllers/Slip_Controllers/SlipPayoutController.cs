/*
 * Builds the payout slip: a heading, a user and terminal line, one line per payout transaction
 * read by SlipText, and a total, for the printer of the payout's terminal. The returned list is
 * empty when no transaction row is found.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models.PrintingModel;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds payout slips.
    /// </summary>
    public class SlipPayoutController
    {
        /// <summary>
        /// The payout slip of the payout transactions, for the terminal's printer; none when they
        /// are not found.
        /// </summary>
        public static async Task<List<SlipConstructorData>> GetSlips(PayoutPrintModel pPayout)
        {
            var lSlips = new List<SlipConstructorData>();
            var lTerminal = await SdhTerminal.Load(pPayout.POSTerminalID);
            var lText = new SlipText("PAYOUT");
            lText.Line("User: " + pPayout.UserID + "  Terminal: " + pPayout.POSTerminalID);
            // With no IDs, IDNames gives IN (NULL), which selects no row, so LineCount stays 0 and
            // no slip is added.
            await lText.Transactions("T.TransactionID IN (" + SlipText.IDNames(pPayout.TransactionsIDs) + ")", DB => SlipText.AddIDs(DB, pPayout.TransactionsIDs));
            if (lText.LineCount > 0)
            {
                lText.Amount("TOTAL", lText.Total);
                lSlips.Add(lText.ToSlip(SlipTypes.Payout, lTerminal.Printer));
            }
            return lSlips;
        }
    }
}
