/*
 * Lists today's in-house rooms from the NightsBridge POS API and posts a POS tab's unposted
 * transactions to a chosen room account there. PostTable checks the connection and loads the tab,
 * then postTable walks the tab's transactions. It skips any already flagged in SdTransactions,
 * sends products, expense types and levies as extras and payment-type rows as payments, and flags
 * each row the remote side acknowledges. Once at least one row is posted, the tab is stamped with
 * the room's booking ID. The single PosApi client and GarletorCache's active venue are shared by
 * every method, and failures are logged against that venue.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using NightsbridgePosApi.Api;
using NightsbridgePosApi.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using static DatabaseHandlers.DatabaseHandler;
using static NightsbridgePosApi.Models.Payment;

namespace BelraBex
{
    public class NightsBridgePosAPI
    {
        /// <summary>
        /// Created once in the constructor; every remote call in this class goes through it.
        /// </summary>
        private PosApi mNightsBridgeAPI;

        /// <summary>
        /// Reads GarletorCache.ActiveVenue at construction, so the client keeps the ID of whichever
        /// venue was active then, even if the active venue changes later.
        /// </summary>
        public NightsBridgePosAPI()
        {
            string idString = GarletorCache.ActiveVenue.NightsBridgeBBID;
            mNightsBridgeAPI = new PosApi(idString);
        }

        /// <summary>
        /// PostTable calls this before loading anything, so an offline server ends the post with a
        /// message and no database work.
        /// </summary>
        public bool IsOnline()
        {
            return mNightsBridgeAPI.IsOnline();
        }

        public List<POSNightsBridgeInHouseRoom> GetInHouseReservations()
        {
            List<POSNightsBridgeInHouseRoom> RoomList = new List<POSNightsBridgeInHouseRoom>();
            try
            {
                // The time part is dropped and the same day is passed as both start and end, so
                // the query covers only the current date.
                DateTime currentDate = Methods.GetCurrentDate().Date;
                InHouseGuests lInHouseRooms = mNightsBridgeAPI.GetInHouseRooms(currentDate, currentDate);

                // A null response, null guest list or empty guest list all give an empty list, so
                // callers never receive null.
                if (lInHouseRooms == null || lInHouseRooms.HouseGuests == null || lInHouseRooms.HouseGuests.Count <= 0)
                {
                    return new List<POSNightsBridgeInHouseRoom>(); ;
                }

                foreach (HouseGuest aHouseGuest in lInHouseRooms.HouseGuests)
                {
                    POSNightsBridgeInHouseRoom aRoom = new POSNightsBridgeInHouseRoom
                    {
                        BookingID = aHouseGuest.BookingID,
                        AccountID = aHouseGuest.AccountID,
                        RoomID = aHouseGuest.RoomID,
                        RoomName = aHouseGuest.RoomName,
                        ArrivalDate = aHouseGuest.ArrivalDate,
                        DepartureDate = aHouseGuest.DepartureDate,
                        Clients = new List<POSNightsBridgeClient>()
                    };

                    // Clients was set to an empty list above, so a room whose guest has no clients
                    // still carries a non-null, empty list.
                    if (aHouseGuest.Clients != null && aHouseGuest.Clients.Count > 0)
                    {
                        foreach (Client aClient in aHouseGuest.Clients)
                        {
                            aRoom.Clients.Add
                                (
                                    new POSNightsBridgeClient()
                                    {
                                        ClientID = aClient.ClientID,
                                        FirstName = aClient.FirstName,
                                        Lastname = aClient.Lastname,
                                        FullName = aClient.FullName
                                    }
                                );
                        }
                    }

                    RoomList.Add(aRoom);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the remote call or the mapping is logged and turned into an empty
                // list, so to a caller it looks the same as having no guests.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Empty, ex);
                return new List<POSNightsBridgeInHouseRoom>();
            }
            return RoomList;
        }

        /// <summary>
        /// Blocks on the tab load through .Result before the private method does the work.
        /// </summary>
        public bool PostTable(int pPosTabID, POSNightsBridgeInHouseRoom pNightsBridgeRoom, ref string pErrMessage)
        {
            if (!IsOnline())
            {
                pErrMessage = "Could not connect to the remote NightsBridge server";
                return false;
            }

            BrameviaPosTabModel lPosTab = BrameviaPosTab.Load(pPosTabID).Result;
            // The caller's ref string is passed on as out, so it is always overwritten, and left
            // empty when nothing failed.
            return postTable(lPosTab, pNightsBridgeRoom, out pErrMessage);
        }

        /// <summary>
        /// Returns true only if at least one transaction was acknowledged during this call. A tab
        /// whose rows were all posted earlier returns false with an empty message.
        /// </summary>
        private bool postTable(BrameviaPosTabModel pPosTab, POSNightsBridgeInHouseRoom pNightsBridgeRoom, out string pErrMessage)
        {
            bool hasPosted = false;
            pErrMessage = string.Empty;
            // A closed or deleted tab is rejected before any transaction is loaded or sent.
            if (pPosTab.Closed || pPosTab.IsDeleted)
            {
                pErrMessage = "Table is already Closed";
                return false;
            }

            // Both the room and the account IDs must be positive; the room is checked only here,
            // before any remote call.
            if (pNightsBridgeRoom.RoomID <= 0 || pNightsBridgeRoom.AccountID <= 0)
            {
                pErrMessage = "NightsBridge Room is invalid";
                return false;
            }

            try
            {
                // The tab's transactions are loaded once. Each one's posted state is then read
                // from the database, one query per transaction.
                var lTransactions = BrameviaTransaction.LoadPosTableTransactions(pPosTab.PosTabID).Result;
                // Resolved once for all extras; payments below carry no currency code.
                string aCurrencyCode = GarletorCache.CurrencyCodes.GetCode(GarletorCache.ActiveVenue.CurrencyNumber);
                foreach (BrameviaTransactionModel aTran in lTransactions)
                {
                    // Rows already flagged are skipped, so repeating a post for the same tab sends
                    // only rows not yet acknowledged.
                    if (isPostedToNightsBridge(aTran).Result)
                    {
                        continue;
                    }

                    DateTime aTranTime = aTran.DateCreated;
                    // For example, Comments "Coffee" and TransactionID 57 give "Coffee - (#57)".
                    string aTranReference = string.Format("{0} - (#{1})", aTran.Comments, aTran.TransactionID);
                    // The branches are tried in order: product, payment type, expense type, levy.
                    // A row with a positive ProductID takes the product path whatever else is set,
                    // and a row with none of the four IDs positive is not sent.
                    if (aTran.ProductID > 0)
                    {
                        // First throws if the product is missing from the cache. The outer catch
                        // then stops the loop, while rows flagged before that point stay flagged.
                        string aProductName = GarletorCache.Products.First(pr => pr.ProductID == aTran.ProductID).Name;
                        Extra aRequestExtra = new Extra()
                        {
                            AccountID = pNightsBridgeRoom.AccountID,
                            RoomID = pNightsBridgeRoom.RoomID,
                            TranDate = aTranTime,
                            Reference = aTranReference,
                            StockCode = aProductName,
                            Quantity = (decimal)aTran.Quantity,
                            Price = aTran.UnitPrice,
                            CurrencyCode = aCurrencyCode
                        };

                        // The account ID is sent both as a string argument and inside the request
                        // body.
                        Extra.Response aResponseAddExtra = mNightsBridgeAPI.CreateExtra(pNightsBridgeRoom.AccountID.ToString(), aRequestExtra);
                        // Success means a non-null response with a positive AccountID or ExtraID.
                        // Anything else leaves the row unflagged, so it is sent again on the next
                        // post.
                        if (aResponseAddExtra != null && (aResponseAddExtra.AccountID > 0 || aResponseAddExtra.ExtraID > 0))
                        {
                            markTranAsPosted(aTran, aResponseAddExtra.AccountID, aResponseAddExtra.ExtraID).Wait();
                            hasPosted = true;
                        }
                    }
                    else if (aTran.PaymentTypeID > 0)
                    {
                        // The payment amount is the transaction's UnitPrice, and the request
                        // carries no room or currency.
                        Payment aRequestPayment = new Payment()
                        {
                            AccountID = pNightsBridgeRoom.AccountID,
                            TranDate = aTranTime,
                            Reference = aTranReference,
                            Amount = aTran.UnitPrice,
                            TranType = getPaymentTranType(aTran.PaymentTypeID)
                        };

                        // The payment response is judged by the same AccountID/ExtraID test as the
                        // extras.
                        Payment.Response aResponsePayment = mNightsBridgeAPI.CreatePayment(pNightsBridgeRoom.AccountID.ToString(), aRequestPayment);
                        if (aResponsePayment != null && (aResponsePayment.AccountID > 0 || aResponsePayment.ExtraID > 0))
                        {
                            markTranAsPosted(aTran, aResponsePayment.AccountID, aResponsePayment.ExtraID).Wait();
                            hasPosted = true;
                        }
                    }
                    else if (aTran.ExpenseTypeID > 0)
                    {
                        // The expense type's name stands in as the extra's stock code.
                        string aExpenseTypeName = GarletorExpenseType.GetExpenseTypeName(aTran.ExpenseTypeID);
                        Extra aRequestExtra = new Extra()
                        {
                            AccountID = pNightsBridgeRoom.AccountID,
                            RoomID = pNightsBridgeRoom.RoomID,
                            TranDate = aTranTime,
                            Reference = aTranReference,
                            StockCode = aExpenseTypeName,
                            Quantity = (decimal)aTran.Quantity,
                            Price = aTran.UnitPrice,
                            CurrencyCode = aCurrencyCode
                        };

                        Extra.Response aResponseAddExtra = mNightsBridgeAPI.CreateExtra(pNightsBridgeRoom.AccountID.ToString(), aRequestExtra);
                        if (aResponseAddExtra != null && (aResponseAddExtra.AccountID > 0 || aResponseAddExtra.ExtraID > 0))
                        {
                            markTranAsPosted(aTran, aResponseAddExtra.AccountID, aResponseAddExtra.ExtraID).Wait();
                            hasPosted = true;
                        }
                    }
                    else if (aTran.LevyID > 0)
                    {
                        // The levy's name stands in as the extra's stock code.
                        string aLevyName = BrameviaLevies.GetLevyName(aTran.LevyID);
                        Extra aRequestExtra = new Extra()
                        {
                            AccountID = pNightsBridgeRoom.AccountID,
                            RoomID = pNightsBridgeRoom.RoomID,
                            TranDate = aTranTime,
                            Reference = aTranReference,
                            StockCode = aLevyName,
                            Quantity = (decimal)aTran.Quantity,
                            Price = aTran.UnitPrice,
                            CurrencyCode = aCurrencyCode
                        };

                        Extra.Response aResponseAddExtra = mNightsBridgeAPI.CreateExtra(pNightsBridgeRoom.AccountID.ToString(), aRequestExtra);
                        // This is the same success test as the other branches, written as two
                        // nested checks.
                        if (aResponseAddExtra != null)
                        {
                            if (aResponseAddExtra.AccountID > 0 || aResponseAddExtra.ExtraID > 0)
                            {
                                markTranAsPosted(aTran, aResponseAddExtra.AccountID, aResponseAddExtra.ExtraID).Wait();
                                hasPosted = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error text combines the tab ID, the exception message and the inner message;
                // a null inner exception adds an empty string.
                pErrMessage = string.Format("There was an error while trying to post the Table({0}) to NightsBridge", pPosTab.PosTabID) + "\n\n" + ex.Message + "\n" + ex.InnerException?.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, pErrMessage, ex);
                return false;
            }

            // The tab gets the booking ID only when this call posted something.
            if (hasPosted)
            {
                setPosTabExternalResID(pPosTab.PosTabID, pNightsBridgeRoom).Wait();
            }
            return hasPosted;
        }

        /// <summary>
        /// 1 maps to Cash, 2 to CreditCard and 4 to Journal; every other ID, including 3, is sent
        /// as Unknown.
        /// </summary>
        private PaymentTypes getPaymentTranType(int pPaymentTypeID)
        {
            switch (pPaymentTypeID)
            {
                case 1:
                    return PaymentTypes.Cash;
                case 2:
                    return PaymentTypes.CreditCard;
                case 4:
                    return PaymentTypes.Journal;
                default:
                    return PaymentTypes.Unknown;
            }
        }

        /// <summary>
        /// Never throws; failures are only logged. postTable therefore counts the row as posted
        /// even if this write fails, and that row will be sent again next time.
        /// </summary>
        private async Task markTranAsPosted(BrameviaTransactionModel pTran, int pNBAccountID, int pNBExtraID)
        {
            try
            {
                // Without a positive TransactionID there is no row to update.
                if (pTran == null || pTran.TransactionID <= 0)
                {
                    return;
                }

                // Marking needs at least one ID to be positive; with both at zero the row is left
                // unmarked and will be sent again next time.
                if (pNBAccountID <= 0 && pNBExtraID <= 0)
                {
                    return;
                }

                // Uses the same SQLBoolean(true) literal that isPostedToNightsBridge checks for,
                // so the flag written here is the one the skip test finds.
                string cmdText = "UPDATE SdTransactions " +
                                " SET IsPostedToNightsBridge=" + SQLBoolean(true) +
                                " WHERE TransactionID IN(" + pTran.TransactionID + ")";

                using (var DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(cmdText, null);
                    int lResult = await DB.ExecuteNonQuery();
                    // Zero affected rows means no row matched the ID; this is logged, not thrown.
                    if (lResult <= 0)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Format("Transactions not marked as Posted To NightsBridge ({0})", pTran.TransactionID));
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Format("Transactions not marked as Posted To NightsBridge ({0})", pTran.TransactionID), ex);
            }
        }

        /// <summary>
        /// Writes the room's booking ID into the tab's ExternalReservationID. Like
        /// markTranAsPosted, it logs failures instead of throwing.
        /// </summary>
        private async Task setPosTabExternalResID(int pPosTabID, POSNightsBridgeInHouseRoom pNightsBridgeRoom)
        {
            try
            {
                // A booking ID of zero or less leaves the tab unchanged, and nothing is logged.
                if (pNightsBridgeRoom.BookingID <= 0)
                {
                    return;
                }

                //set Pos Tab External reservation ID
                string cmdText = "UPDATE SdPosTabs SET ExternalReservationID=" + pNightsBridgeRoom.BookingID + " WHERE PosTabID =" + pPosTabID;

                using (var DB = GetDatabaseHandler(""))
                {
                    DB.CreateCommand(cmdText, null);
                    int lResult = await DB.ExecuteNonQuery();
                    // Zero affected rows means no tab matched the ID; this is logged as an error.
                    if (lResult <= 0)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Format("PosTab was not marked as posted to NightsBridge (PosTabID:{0}, ExternalReservationID:{1})", pPosTabID, pNightsBridgeRoom.BookingID));
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Format("PosTab was not marked as posted to NightsBridge (PosTabID:{0}, ExternalReservationID:{1})", pPosTabID, pNightsBridgeRoom.BookingID), ex);
            }
        }

        /// <summary>
        /// A non-positive TransactionID counts as not posted, so such rows are always sent.
        /// Otherwise it asks whether a flagged SdTransactions row exists for the ID.
        /// </summary>
        private async Task<bool> isPostedToNightsBridge(BrameviaTransactionModel pTran)
        {
            if (pTran.TransactionID <= 0)
            {
                return false;
            }
            return await DBUtils.Exists("SdTransactions", "WHERE TransactionID=" + pTran.TransactionID + " AND IsPostedToNightsBridge=" + SQLBoolean(true));
        }
    }
}
