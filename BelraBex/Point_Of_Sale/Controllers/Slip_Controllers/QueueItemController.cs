/*
 * Holds a print-queue entry from SlipQueue with the data a slip needs. Static helpers read JSON
 * payloads, remove an entry once it is handled, and store why printing failed. The instance
 * properties are plain data, while the static methods work directly on SlipQueue rows by QueueID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// A slip waiting in SlipQueue to be printed.
    /// </summary>
    public class QueueItemController
    {
        #region Properties

        public int QueueID { get; set; }
        public int PosTabID { get; set; }
        public int UserID { get; set; }
        public int POSTerminalID { get; set; }
        public SlipTypes SlipType { get; set; }
        public DateTime DateQueued { get; set; }
        public List<int> TransactionIDs { get; set; }
        public int CashupID { get; set; }
        public int ReservationID { get; set; }
        public string AccountName { get; set; }
        public string RoomName { get; set; }
        public bool PrintRaw { get; set; }
        public int SupervisorID { get; set; }
        public bool ShowDeletedTables { get; set; }
        public int InvoiceID { get; set; }
        /// <summary>
        /// Holds the reason that PrintFailure writes to the SlipQueue row.
        /// </summary>
        public string FailureReason { get; set; }
        public List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; }
        public List<PosTransactionListViewDetails> OrderItems { get; set; }
        public bool IsVoid { get; set; }
        public bool IsCashDrawer { get; set; }
        public bool CMIsSummaryCashup { get; set; }
        public DateTime CMStartDate { get; set; }
        public DateTime CMEndDate { get; set; }
        public List<int> CMSummaryUserIDs { get; set; }
        public DateTime CMCashupDate { get; set; }
        public bool IsStandalone { get; set; }
        public List<int> CashupIDs { get; set; }
        public List<int> CMRevenueCentreIDs { get; set; }

        #endregion

        #region Queue

        /// <summary>
        /// The object that the JSON text pJson holds.
        /// </summary>
        public static T GetObjectFromJson<T>(string pJson)
        {
            // A null or empty string gives default(T), which is null for reference types and zero
            // for numbers. Any other text is parsed by Json.NET, which throws on malformed JSON.
            return string.IsNullOrEmpty(pJson) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(pJson);
        }

        /// <summary>
        /// Takes a slip off the queue.
        /// </summary>
        public static async Task<bool> Delete(int pQueueID)
        {
            // Returns true only when Execute reports more than zero rows, so an unknown or
            // already-removed QueueID gives false.
            return await SdhQuery.Execute("DELETE FROM SlipQueue WHERE QueueID = @QueueID", "@QueueID", pQueueID) > 0;
        }

        /// <summary>
        /// Records why a queued slip could not be printed.
        /// </summary>
        public static async Task PrintFailure(int pQueueID, string pReason)
        {
            // Only FailureReason changes: the entry stays on the queue, and a later failure
            // overwrites the earlier reason.
            await SdhQuery.Execute("UPDATE SlipQueue SET FailureReason = @FailureReason WHERE QueueID = @QueueID", "@FailureReason", pReason, "@QueueID", pQueueID);
        }

        #endregion
    }
}
