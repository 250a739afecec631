using System;
using System.Data;
using System.Threading.Tasks;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds dockets (table bills).
    /// </summary>
    public class SlipDocketController
    {
        /// <summary>
        /// The docket of the queued tab: its uncancelled transactions and the balance due, for the
        /// printer of the terminal that queued it; null when the tab has no transactions.
        /// </summary>
        public static async Task<DocketConstructionData> GetFormattedSlipData(QueueItemController pQueueItem)
        {
            var lTab = await SdhPosTab.Load(pQueueItem.PosTabID);
            var lTerminal = await SdhTerminal.Load(pQueueItem.POSTerminalID);
            var lText = new SlipText("DOCKET");
            lText.Line("Table: " + lTab.Name);
            if (!string.IsNullOrEmpty(pQueueItem.RoomName))
            {
                lText.Line("Room: " + pQueueItem.RoomName);
            }
            if (!string.IsNullOrEmpty(pQueueItem.AccountName))
            {
                lText.Line("Account: " + pQueueItem.AccountName);
            }
            await lText.Transactions("T.PosTabID = @PosTabID AND T.Cancel_TransactionID IS NULL", DB => DB.AddParameter("@PosTabID", DbType.Int32, pQueueItem.PosTabID));
            if (lText.LineCount == 0)
            {
                return null;
            }
            lText.Amount("BALANCE DUE", lText.Total);
            return new DocketConstructionData
            {
                PosTab = lTab,
                TableName = lTab.Name,
                BalanceDue = lText.Total,
                ActiveUserID = pQueueItem.UserID,
                SupervisorID = pQueueItem.SupervisorID,
                PrinterName = lTerminal.Printer,
                PrintText = lText.ToString()
            };
        }
    }
}
