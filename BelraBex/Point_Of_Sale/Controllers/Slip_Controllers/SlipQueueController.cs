/*
 * Loads the slip print queue from the SlipQueue table and turns it into work for the printing
 * side. Each load first deletes rows queued more than an hour ago, reads the rest oldest first
 * into QueueItemController objects, and filters them in memory by slip kind and standalone mode.
 * GetSlipsToPrint, GetFormattedDocketSlipsToPrint and GetCashDrawerItemsToOpen each take one
 * filtered view and build printable data stamped with the source QueueID. The printer side reports
 * back through UpdatePOSPrinterQueue, which deletes printed rows or records a failure reason.
 * SlipQueueDisplayController reads the whole queue and adds table and user names for display.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Stateless set of static methods; every call reads the database again, so no queue state is
    /// kept between calls.
    /// </summary>
    public class SlipQueueController
    {
        /// <summary>
        /// Returns the queue rows that match pFilter. Database or parsing errors are logged and not
        /// thrown, so the caller gets the rows read before the error, or an empty list, still
        /// passed through the filter. Because the purge runs on every call, merely viewing the
        /// queue also removes expired rows.
        /// </summary>
        public static async Task<List<QueueItemController>> LoadAll(SlipQueueFilterItem pFilter, bool pIsStandalone)
        {
            List<QueueItemController> queue = new List<QueueItemController>();

            try
            {
                // The reader is read by column position, so this column order must match the
                // indices used below; CMSummaryUserIDs, CashupIDs and CMRevenueCentreIDs are read
                // first at 23, 26 and 27 to build their lists.
                string SQLstr = " SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer,CMIsSummaryCashup,CMStartDate,CMEndDate,CMSummaryUserIDs,CMCashupDate,IsStandalone,CashupIDs,CMRevenueCentreIDs FROM SlipQueue WITH (NOLOCK) WHERE DateQueued >= @HourlyDate ORDER BY DateQueued ASC";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // The cutoff is one hour before the current time: at 14:30 it is 13:30. The
                    // purge and the read use the same value, so rows at exactly 13:30 are kept
                    // (>=) while rows before it are deleted (<).
                    DateTime currentTime = Methods.GetCurrentDate();
                    DateTime hourlyTime = currentTime.AddHours(-1);

                    // Expired rows are deleted whatever their state, so anything not printed or
                    // cleared within an hour disappears without being printed.
                    DB.CreateCommand("DELETE FROM SlipQueue WHERE DateQueued < @HourlyDate");
                    DB.AddParameter("@HourlyDate", System.Data.DbType.DateTime, hourlyTime);
                    await DB.ExecuteNonQuery();

                    DB.CreateCommand(SQLstr);
                    // The cutoff is bound again for the select, giving both statements the same
                    // boundary.
                    DB.AddParameter("@HourlyDate", System.Data.DbType.DateTime, hourlyTime);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            List<int> users = new List<int>();

                            // The summary user IDs are stored as a comma-separated string; empty
                            // entries are skipped, so "3,,7," gives [3, 7]. A non-numeric entry
                            // makes Convert.ToInt32 throw and ends the whole load through the
                            // outer catch.
                            var user = (await DB.SQLGetString(SQLdta, 23)).Split(',');
                            if (user != null)
                                foreach (var userID in user)
                                    if (!string.IsNullOrEmpty(userID))
                                        users.Add(Convert.ToInt32(userID));

                            var cashupIDs2 = new List<int>();

                            // Same parsing as the user IDs, for the cashup IDs consumed by Cashup
                            // slips.
                            var cashupIDs = (await DB.SQLGetString(SQLdta, 26)).Split(',');
                            if (cashupIDs != null)
                                foreach (var cashupID in cashupIDs)
                                    if (!string.IsNullOrEmpty(cashupID))
                                        cashupIDs2.Add(Convert.ToInt32(cashupID));

                            var revenueIDs = new List<int>();
                            // Same parsing again, for the revenue centre IDs used by cashup
                            // management slips.
                            var revuestr = (await DB.SQLGetString(SQLdta, 27)).Split(',');
                            if (revuestr != null)
                                foreach (var cashupID in revuestr)
                                    if (!string.IsNullOrEmpty(cashupID))
                                        revenueIDs.Add(Convert.ToInt32(cashupID));

                            // TransactionIDs turns an empty column into an empty list; otherwise
                            // each comma-separated entry goes through int.Parse, so each one must
                            // be an integer. The product-per-printer and order item lists are
                            // stored as JSON and rebuilt through GetObjectFromJson.
                            queue.Add(new QueueItemController
                            {
                                QueueID = await DB.SQLGetId(SQLdta, 0),
                                PosTabID = await DB.SQLGetId(SQLdta, 1),
                                UserID = await DB.SQLGetId(SQLdta, 2),
                                POSTerminalID = await DB.SQLGetId(SQLdta, 3),
                                SlipType = (SlipTypes)await DB.SQLGetId(SQLdta, 4),
                                DateQueued = await DB.SQLGetDateTime(SQLdta, 5),
                                TransactionIDs = (await DB.SQLGetString(SQLdta, 6)).Length > 0 ? (await DB.SQLGetString(SQLdta, 6)).Split(',').Select(int.Parse).ToList() : new List<int>(),
                                CashupID = await DB.SQLGetId(SQLdta, 7),
                                ReservationID = await DB.SQLGetId(SQLdta, 8),
                                AccountName = await DB.SQLGetString(SQLdta, 9),
                                RoomName = await DB.SQLGetString(SQLdta, 10),
                                PrintRaw = await DB.SQLGetBoolean(SQLdta, 11),
                                SupervisorID = await DB.SQLGetId(SQLdta, 12),
                                ShowDeletedTables = await DB.SQLGetBoolean(SQLdta, 13),
                                InvoiceID = await DB.SQLGetId(SQLdta, 14),
                                FailureReason = await DB.SQLGetString(SQLdta, 15),
                                ProductsPerPrinterList = QueueItemController.GetObjectFromJson<List<POSProductsPerPrinter>>(await DB.SQLGetString(SQLdta, 16)),
                                OrderItems = QueueItemController.GetObjectFromJson<List<PosTransactionListViewDetails>>(await DB.SQLGetString(SQLdta, 17)),
                                IsVoid = await DB.SQLGetBoolean(SQLdta, 18),
                                IsCashDrawer = await DB.SQLGetBoolean(SQLdta, 19),
                                CMIsSummaryCashup = await DB.SQLGetBoolean(SQLdta, 20),
                                CMStartDate = await DB.SQLGetDateTime(SQLdta, 21),
                                CMEndDate = await DB.SQLGetDateTime(SQLdta, 22),
                                CMSummaryUserIDs = users,
                                CMCashupDate = await DB.SQLGetDateTime(SQLdta, 24),
                                IsStandalone = await DB.SQLGetBoolean(SQLdta, 25),
                                CashupIDs = cashupIDs2,
                                CMRevenueCentreIDs = revenueIDs
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged against the active venue; execution goes on to the
                // filter with whatever rows were added.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "", ex);
            }

            // Each filter keeps only rows whose IsStandalone equals pIsStandalone.
            // SlipQueueFilterItem.All, like any other unlisted value, reaches default and returns
            // every row, so pIsStandalone has no effect there.
            switch (pFilter)
            {
                case SlipQueueFilterItem.Order:
                    {
                        // Everything that is neither a docket nor a cash drawer row, including
                        // cashup, cashup management and payout slips, counts as an order here;
                        // GetSlipsToPrint then switches on the type.
                        queue = queue.Where(S => S.SlipType != SlipTypes.Docket && !S.IsCashDrawer && (pIsStandalone ? S.IsStandalone : (!S.IsStandalone))).ToList();
                        break;
                    }
                case SlipQueueFilterItem.DockerSlip:
                    {
                        // Dockets are sent down a separate path because they are built as
                        // DocketConstructionData, not as SlipConstructorData.
                        queue = queue.Where(S => S.SlipType == SlipTypes.Docket && !S.IsCashDrawer && (pIsStandalone ? S.IsStandalone : (!S.IsStandalone))).ToList();
                        break;
                    }
                case SlipQueueFilterItem.CashDrawer:
                    {
                        // A cash drawer row must have both the CashDrawer slip type and the
                        // IsCashDrawer flag.
                        queue = queue.Where(S => S.SlipType == SlipTypes.CashDrawer && S.IsCashDrawer && (pIsStandalone ? S.IsStandalone : (!S.IsStandalone))).ToList();
                        break;
                    }
                default:
                    break;
            }

            return queue;
        }

        /// <summary>
        /// Get POS printing queue
        /// </summary>
        /// <returns></returns>
        public static async Task<List<QueueItemController>> GetPrintingQueue()
        {
            // Uses the All filter, so every row younger than an hour comes back whatever its
            // standalone flag.
            return await LoadAll(SlipQueueFilterItem.All, false);
        }

        /// <summary>
        /// Get slips to print
        /// </summary>
        /// <param name="pInstalledPrinters"></param>
        /// <returns></returns>
        public static async Task<List<SlipConstructorData>> GetSlipsToPrint(List<string> pInstalledPrinters, bool pIsStandalone = false)
        {
            // Builds the slip data for every order-filtered queue row. Each row is handled in its
            // own try block, so one bad row records its failure and the loop goes on with the
            // next.
            List<SlipConstructorData> slipsToPrint = new List<SlipConstructorData>();

            try
            {
                var queue = await LoadAll(SlipQueueFilterItem.Order, pIsStandalone);

                if (queue != null && queue.Count > 0)
                {
                    foreach (var item in queue)
                    {
                        var slips = new List<SlipConstructorData>();
                        try
                        {
                            switch (item.SlipType)
                            {
                                case SlipTypes.Order:
                                    // Order slips are built only when a user is set. With UserID
                                    // 0, continue skips the row without deleting it or recording a
                                    // failure, so it stays queued until the hourly purge removes
                                    // it.
                                    if (item.UserID > 0)
                                    {
                                        // SlipOrderController.GetSlips sets these two out values,
                                        // but this method does not use them afterwards.
                                        bool printToKitchenPrinters;
                                        bool printLocally;
                                        slips = SlipOrderController.GetSlips(new OrderPrintModel
                                        {
                                            PosTabID = item.PosTabID,
                                            UserID = item.UserID,
                                            POSTerminalID = item.POSTerminalID,
                                            TransactionIDs = item.TransactionIDs,
                                            PrintRaw = item.PrintRaw,
                                            IsVoid = item.IsVoid,
                                            OrderItems = item.OrderItems,
                                            ProductsPerPrinterList = item.ProductsPerPrinterList
                                        }, pInstalledPrinters, out printToKitchenPrinters, out printLocally);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    break;

                                case SlipTypes.Cashup:
                                    // Cashup slips get the row's standalone flag as a separate
                                    // argument, not inside the printing model.
                                    slips = await SlipCashupController.GetSlips(new CashupPrintingModel
                                    {
                                        CashupIDs = item.CashupIDs,
                                        CMSummaryUserIDs = item.CMSummaryUserIDs,
                                        POSTerminalID = item.POSTerminalID,
                                        PrintRaw = item.PrintRaw
                                    }, item.IsStandalone);
                                    break;

                                case SlipTypes.CashupManagement:
                                    // PrintRaw is always passed as false here, whatever value was
                                    // stored on the queued row.
                                    slips = await SlipCashupController.GetCashupManagementSlips(new CashupSummaryPrintingModel
                                    {
                                        POSTerminalID = item.POSTerminalID,
                                        PrintRaw = false,
                                        CMIsSummaryCashup = item.CMIsSummaryCashup,
                                        CMSummaryUserIDs = item.CMSummaryUserIDs,
                                        CMIsStandalone = item.IsStandalone,
                                        CMRevenueCentreIDs = item.CMRevenueCentreIDs,
                                        CMStartDate = item.CMStartDate,
                                        CMEndDate = item.CMEndDate
                                    });
                                    break;
                                case SlipTypes.Payout:
                                    slips = await SlipPayoutController.GetSlips(new PayoutPrintModel
                                    {
                                        POSTerminalID = item.POSTerminalID,
                                        PrintRaw = item.PrintRaw,
                                        TransactionsIDs = item.TransactionIDs,
                                        UserID = item.UserID
                                    });
                                    break;
                                // Any other slip type leaves slips as the empty list, so the check
                                // below deletes the row.
                                default:
                                    break;
                            }

                            // One queue row can give several slips; each is stamped with the same
                            // QueueID so that the printer's report through UpdatePOSPrinterQueue
                            // can find the row.
                            if (slips != null && slips.Count > 0)
                            {
                                foreach (var slip in slips)
                                {
                                    slip.SlipQueueID = item.QueueID;
                                    slipsToPrint.Add(slip);
                                }
                            }
                            else
                            {
                                //delete the item if there are no slips to print
                                await QueueItemController.Delete(item.QueueID);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The inner exception's message is used when it has text, since that
                            // usually holds the underlying cause; otherwise the outer message is
                            // used.
                            string reason = ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;
                            // The row is not deleted; it keeps the recorded reason and can be
                            // picked up again on a later load while younger than an hour.
                            await QueueItemController.PrintFailure(item.QueueID, "Error printing Slip: " + reason);
                            CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "Error printing Slip: " + item.QueueID + ", Reason: " + reason, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for errors outside the per-row try blocks; slips built before the
                // error are still returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "Error getting slips to print", ex);
            }

            return slipsToPrint;
        }

        /// <summary>
        /// Get formatted docket slips
        /// </summary>
        /// <returns></returns>
        public static async Task<List<DocketConstructionData>> GetFormattedDocketSlipsToPrint(bool pIsStandalone = false)
        {
            // Builds docket data for every docket row matching the standalone mode, handling each
            // row's errors as GetSlipsToPrint does.
            List<DocketConstructionData> docketData = new List<DocketConstructionData>();

            try
            {
                var queue = await LoadAll(SlipQueueFilterItem.DockerSlip, pIsStandalone);

                if (queue != null && queue.Count > 0)
                {
                    foreach (var item in queue)
                    {
                        try
                        {
                            // A non-null docket is stamped with its QueueID so the printed report
                            // can delete the row and log the docket print.
                            DocketConstructionData docket = await SlipDocketController.GetFormattedSlipData(item);
                            if (docket != null)
                            {
                                docket.SlipQueueID = item.QueueID;
                                docketData.Add(docket);
                            }
                            else
                            {
                                //There are not transactions, consider it printed and remove it form queue
                                var model = new UpdateQueueModel()
                                {
                                    Printed = true,
                                    QueueID = item.QueueID
                                };
                                // Marking the row printed without DocketData deletes it but skips
                                // the docket print log and the print count update.
                                await UpdatePOSPrinterQueue(new List<UpdateQueueModel>() { model });
                            }
                        }
                        catch (Exception ex)
                        {
                            string reason = ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;
                            await QueueItemController.PrintFailure(item.QueueID, "Error printing Docket: " + reason);
                            CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "Error printing Docket: " + item.QueueID + ", Reason: " + reason, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "Error getting dockets to print", ex);
            }

            return docketData;
        }

        /// <summary>
        /// Get cash drawer
        /// </summary>
        /// <returns></returns>
        public static async Task<List<CashDrawerPrintingModel>> GetCashDrawerItemsToOpen(bool pIsStandalone = false)
        {
            // Turns each cash drawer row into the printer name of the terminal that queued it,
            // since opening the drawer goes through that terminal's printer.
            var cashDrawerItems = new List<CashDrawerPrintingModel>();

            try
            {
                var queue = await LoadAll(SlipQueueFilterItem.CashDrawer, pIsStandalone);

                if (queue != null && queue.Count > 0)
                {
                    foreach (var item in queue)
                    {
                        try
                        {
                            // Any exception while loading the terminal or reading its printer
                            // records a failure for this row only.
                            var owner = await SdhTerminal.Load(item.POSTerminalID);

                            var cashDrawerItem = new CashDrawerPrintingModel()
                            {
                                PrinterName = owner.Printer,
                                SlipQueueID = item.QueueID
                            };

                            cashDrawerItems.Add(cashDrawerItem);
                        }
                        catch (Exception ex)
                        {
                            string reason = ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? ex.InnerException.Message : ex.Message;
                            await QueueItemController.PrintFailure(item.QueueID, "Error printing Cash drawer: " + reason);
                            // The reason text is stored with the failure, but the log message
                            // carries only the QueueID, with the exception attached.
                            CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "Error printing Cash drawer: " + item.QueueID, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "", ex);
            }

            return cashDrawerItems;
        }

        /// <summary>
        /// Applies the printer's results to the queue: printed rows are deleted and failed rows get
        /// a reason. The returned flag is the outcome of the last delete run, or false if an
        /// exception stops the loop; failed items and earlier delete results do not change it. With
        /// deletes returning false then true, the result is true.
        /// </summary>
        public static async Task<bool> UpdatePOSPrinterQueue(List<UpdateQueueModel> pData)
        {
            bool result = true;

            try
            {
                foreach (var item in pData)
                {
                    if (item.Printed)
                    {
                        // The delete happens before the docket logging, so a row is gone even if
                        // the logging below then throws.
                        result = await QueueItemController.Delete(item.QueueID);

                        if (item.DocketData != null)
                        {
                            // Only items that carry DocketData, as sent back after a formatted
                            // docket prints, record a docket print and raise the tab's docket
                            // print count.
                            await DocketSlip.LogDocketPrint(item.DocketData.PosTab.PosTabID,
                                item.DocketData.TableName, item.DocketData.BalanceDue,
                                item.DocketData.ActiveUserID,
                                item.DocketData.SupervisorID);
                            await DocketSlip.UpdateDocketPrintCount(item.DocketData.PosTab.PosTabID);
                        }
                    }
                    else
                    {
                        // A blank failure reason is replaced by a generic message so the row
                        // always shows some reason.
                        await QueueItemController.PrintFailure(item.QueueID, string.IsNullOrEmpty(item.FailureReason) ? "Error Printing Slip" : item.FailureReason);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.GARLETOR_Printing, "", ex);
            }

            return result;
        }
    }

    /// <summary>
    /// Builds a read-only view of the print queue with names filled in for display.
    /// </summary>
    public class SlipQueueDisplayController
    {
        /// <summary>
        /// Get printing queue
        /// </summary>
        /// <returns></returns>
        public static async Task<List<POSSlipQueueDisplayModel>> GetPrintingQueueDisplay()
        {
            // Unlike the printing methods, this method catches nothing, so an error loading a
            // table or user reaches the caller.
            var queueList = new List<POSSlipQueueDisplayModel>();

            //LoadAll
            var queue = await SlipQueueController.LoadAll(SlipQueueFilterItem.All, false);

            // Users are loaded once and matched in memory for each row, not looked up per row.
            var users = UsersController.LoadAll(false);

            foreach (var item in queue)
            {
                //Load POS table name
                var tables = (await TablesController.Load(item.PosTabID));
                var tableName = tables.Name;

                //Get user details
                var user = users.FirstOrDefault(U => U.UserID == item.UserID);

                // The display model copies only the identifying fields and status of each row, not
                // its slip content.
                var queueItem = new POSSlipQueueDisplayModel()
                {
                    QueueID = item.QueueID,
                    SlipType = item.SlipType,
                    PosTabID = item.PosTabID,
                    TableName = tableName,
                    UserID = item.UserID,
                    UserName = user != null ? user.Firstname + " " + user.Lastname : "",
                    POSTerminalID = item.POSTerminalID,
                    DateQueued = item.DateQueued,
                    PrintRaw = item.PrintRaw,
                    FailureReason = item.FailureReason
                };

                // Rows are added in the order LoadAll returns them, which is oldest queued first.
                queueList.Add(queueItem);
            }

            return queueList;
        }
    }
}
