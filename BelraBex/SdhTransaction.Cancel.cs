/*
 * Keeps a reservation's transactions consistent with changed stay dates, and cancels transactions
 * singly or in sets. The date check first batches its invoice and product lookups, then walks the
 * caller's list once. Depending on each row's kind and date, it re-dates the row, replaces it with
 * the model EditTransaction returns, or cancels it, and the caller sees those changes in the list
 * it passed. The synchronous wrappers run the async work on the thread pool and block on it. Every
 * public CancelTransaction overload ends in cancelTransaction. CheckRefundedPaymentForCancel
 * yields the refund list that the refund-aware overload then cancels after the main transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
namespace BelraBex
{
    public partial class SdhTransaction
    {

        public static async Task<CheckTransactionDatesResult> CheckTransactionDatesAsync(int pReservationID, bool pIs24Hours, bool pIsConfRoom, bool pIsConference, DateTime pDateArrival, DateTime pDateDeparture, List<SdhTransactionModel> pTransList, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            //loop trough transactions effective outside arrival/departure dates, and reversals and re charges 

            const string reason = "The dates for this reservation were changed.";
            // Only the extras warning is ever added to this list.
            var messages = new List<string>();
            var productName = new StringBuilder();
            // A null list is the only case that reports Ok false, and it comes with no messages.
            if (pTransList == null)
            {
                return new CheckTransactionDatesResult { Ok = false, Messages = messages };
            }
            // These tables are filled once before the loop so the per-row checks read from memory.
            // They hold the invoiced IDs, the non-accommodation products, each such product's
            // charge-on-arrival flag, and the product behind each levy's source transaction.
            var invoicedIDs = new HashSet<int>();
            var nonAccomProductIDs = new HashSet<int>();
            var chargedOnArrivalByProductID = new Dictionary<int, bool>();
            var productIDByLevyTransID = new Dictionary<int, int>();

            // Only saved transactions, with positive IDs, are checked against invoices. Distinct
            // keeps a repeated ID from being sent twice.
            var transIDs = pTransList.Where(T => T.TransactionID > 0).Select(T => T.TransactionID).Distinct().ToList();
            if (transIDs.Count > 0)
            {
                // Every returned ID counts as invoiced, and the loop leaves those rows untouched.
                var inv = await IsAllOnInvoice(transIDs);
                for (int i = 0; i < inv.Count; i++)
                {
                    invoicedIDs.Add(inv[i]);
                }
            }
            // A levy line points at the transaction it was raised on. Loading that transaction's
            // product lets a levy follow the same arrival or departure rule as its product.
            var levyTransIDs = pTransList.Where(T => T.LevyID > 0 && T.LevySource_TransactionID > 0).Select(T => T.LevySource_TransactionID).Distinct().ToList();
            if (levyTransIDs.Count > 0)
            {
                productIDByLevyTransID = await getProductIDsByTransIDs(levyTransIDs);
            }
            // Direct products and levy source products are merged so that each one is classified
            // only once.
            var productIDs = new HashSet<int>(pTransList.Where(T => T.ProductID > 0).Select(T => T.ProductID));
            foreach (var productID in productIDByLevyTransID.Values)
            {
                if (productID > 0)
                {
                    productIDs.Add(productID);
                }
            }
            foreach (var productID in productIDs)
            {
                // The charge-on-arrival flag is fetched only for non-accommodation products.
                // Accommodation products never get an entry.
                if (SdhProduct.IsNonAccommodation(productID))
                {
                    nonAccomProductIDs.Add(productID);
                    chargedOnArrivalByProductID[productID] = await SdhProduct.IsChargedOnArrival(productID);
                }
            }
            // An index loop is used because entries are replaced with the model that
            // EditTransaction returns.
            for (int i = 0; i < pTransList.Count; i++)
            {
                // Rows that are already cancelled are skipped.
                if (pTransList[i].CancelTransactionID > 0)
                    continue;
                var included = false;
                // A positive OriginalReservationID decides ownership ahead of ReservationID. For
                // example, a row with original 10 and reservation 12 is handled only when
                // pReservationID is 10. A row with no original is handled when its ReservationID
                // matches.
                if (pTransList[i].OriginalReservationID > 0)
                {
                    if (pTransList[i].OriginalReservationID == pReservationID)
                    {
                        included = true;
                    }
                }
                else
                {
                    if (pTransList[i].ReservationID == pReservationID)
                    {
                        included = true;
                    }
                }
                if (!included)
                    continue;
                // Invoiced rows are never moved or cancelled here.
                if (invoicedIDs.Contains(pTransList[i].TransactionID))
                    continue;
                // && binds tighter than ||, so this means a positive expense type other than 26,
                // or a positive payment type that is not a refund. Rows of this kind are moved
                // onto the stay but never cancelled.
                if (pTransList[i].ExpenseTypeID > 0 && pTransList[i].ExpenseTypeID != 26 || pTransList[i].PaymentTypeID > 0 && !SdlPaymentType.IsRefund(pTransList[i].PaymentTypeID))
                {
                    // The range check is inclusive and compares full date and time, so rows
                    // already on the stay are left alone.
                    if (!(pTransList[i].DateEffective < pDateArrival || pTransList[i].DateEffective > pDateDeparture))
                        continue;
                    // Expense type 2 goes to departure and everything else to arrival. For
                    // example, with arrival on day 10 and departure on day 14, a payment effective
                    // on day 8 becomes day 10.
                    if (pTransList[i].ExpenseTypeID == 2)
                    {
                        pTransList[i].DateEffective = pDateDeparture;
                    }
                    else
                    {
                        pTransList[i].DateEffective = pDateArrival;
                    }
                    // The edited model replaces the list entry, so later steps and the caller see
                    // what was saved.
                    pTransList[i] = await EditTransaction(pTransList[i], reason, pActiveUserID, true);
                }
                else if (pTransList[i].PackageID > 0 || pTransList[i].ProductID > 0 && !nonAccomProductIDs.Contains(pTransList[i].ProductID))
                {
                    // This branch takes package rows and accommodation products; standalone
                    // non-accommodation products fall to the last branch. Only 24-hour stays that
                    // are neither conference rooms nor conferences get the meal-rule handling. The
                    // rest use the inclusive check further down.
                    if (pIs24Hours && !pIsConfRoom && !pIsConference)
                    {
                        if (pTransList[i].PackageID > 0)
                        {
                            // A non-accommodation product inside a package follows its
                            // meal-category rule. A product missing from the flag table is treated
                            // as charged on arrival.
                            if (pTransList[i].ProductID > 0 && nonAccomProductIDs.Contains(pTransList[i].ProductID))
                            {
                                if (!chargedOnArrivalByProductID.TryGetValue(pTransList[i].ProductID, out bool chargedOnArrival) || chargedOnArrival)
                                {
                                    // An item on the departure day is moved to arrival. If the
                                    // package already has that product on arrival, the moved item
                                    // is cancelled instead of being saved as a duplicate.
                                    if (pTransList[i].DateEffective.Date == pDateDeparture.Date)
                                    {
                                        pTransList[i].DateEffective = pDateArrival;
                                        if (PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pTransList[i].DateEffective, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID))
                                        {
                                            await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                        }
                                        else
                                        {
                                            pTransList[i] = await EditTransaction(pTransList[i],
                                                "System reversed off departure date and recharged to arrival date, products meal category is charge on arrival",
                                                pActiveUserID, true);
                                        }
                                    }
                                    else if (pTransList[i].DateEffective.Date != pDateArrival.Date && !(pTransList[i].DateEffective.Date >= pDateArrival.Date && pTransList[i].DateEffective.Date <= pDateDeparture) && !PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pDateArrival, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID) && !PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pDateDeparture, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID))
                                    {
                                        // This runs when the item lies outside the stay and
                                        // neither arrival nor departure already holds a copy, so
                                        // it is re-dated to arrival.
                                        pTransList[i].DateEffective = pDateArrival;
                                        pTransList[i] = await EditTransaction(pTransList[i], "System reversed off departure date and recharged to arrival date, products meal category is charge on arrival", pActiveUserID, true);
                                    }
                                    else if (pTransList[i].DateEffective.Date != pDateArrival.Date && !(pTransList[i].DateEffective.Date >= pDateArrival.Date && pTransList[i].DateEffective.Date <= pDateDeparture))
                                    {
                                        // Here the item is outside the stay and a copy already
                                        // exists on arrival or departure, so it is cancelled.
                                        await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                    }
                                    // Charge-on-arrival items always stop here, so the generic
                                    // range check below never cancels them. Items already inside
                                    // the stay pass through every test above untouched.
                                    continue;
                                }
                                // Items charged on departure mirror the rule above. An arrival-day
                                // item moves to departure, or is cancelled when the package
                                // already has it on departure. Items on other dates fall through
                                // to the range check.
                                if (pTransList[i].DateEffective.Date == pDateArrival.Date)
                                {
                                    pTransList[i].DateEffective = pDateDeparture;
                                    if (PackageTranExist(pTransList[i].ProductID, pTransList[i].ReservationID, pTransList[i].DateEffective, false, pTransList[i].OriginalReservationID, pTransList[i].PackageID))
                                    {
                                        await CancelTransaction(pTransList[i], reason, pActiveUserID);
                                    }
                                    else
                                    {
                                        pTransList[i] = await EditTransaction(pTransList[i], "System reversed off arrival date and recharged to departure date, products meal category is charge on departure.", pActiveUserID, true);
                                    }
                                    continue;

                                }
                                else if (pTransList[i].DateEffective.Date == pDateDeparture.Date)
                                    continue;
                            }

                            // A package levy on the departure day is kept when its source product
                            // is a non-accommodation product charged on departure. Without this,
                            // the check below would cancel it, because that check cancels the
                            // departure day itself.
                            if (pTransList[i].LevyID > 0 && pTransList[i].DateEffective.Date == pDateDeparture.Date)
                            {
                                int productID = productIDByLevyTransID.TryGetValue(pTransList[i].LevySource_TransactionID, out int _productID) ? _productID : 0;
                                if (productID > 0 && nonAccomProductIDs.Contains(productID))
                                {
                                    if (chargedOnArrivalByProductID.TryGetValue(productID, out bool chargedOnArrival) && !chargedOnArrival)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }

                        if (pIs24Hours)
                        {
                            // Nights end before departure, so the departure date itself is
                            // cancelled. With arrival on 10 and departure on 14, rows dated 10 to
                            // 13 stay and a row dated 14 is cancelled.
                            if (pTransList[i].DateEffective.Date < pDateArrival.Date || pTransList[i].DateEffective.Date >= pDateDeparture.Date)
                            {
                                await CancelTransaction(pTransList[i], reason, pActiveUserID);
                            }
                        }
                        else
                        {
                            if (pTransList[i].DateEffective < pDateArrival || pTransList[i].DateEffective >= pDateDeparture)
                            {
                                await CancelTransaction(pTransList[i], reason, pActiveUserID);
                            }
                        }
                    }
                    else
                    {
                        // Here the departure date is included. With arrival on 10 and departure on
                        // 14, a row dated 14 stays, and only rows before 10 or after 14 are
                        // cancelled.
                        if (pTransList[i].DateEffective.Date < pDateArrival.Date || pTransList[i].DateEffective.Date > pDateDeparture.Date)
                        {
                            await CancelTransaction(pTransList[i], reason, pActiveUserID);
                        }
                    }
                }
                else if (pTransList[i].PackageID <= 0 && pTransList[i].ProductID > 0 && nonAccomProductIDs.Contains(pTransList[i].ProductID) && pDateArrival != pOriginalDateArrival)
                {
                    // Standalone non-accommodation extras are shifted only when the arrival date
                    // itself changed, and only if they now fall outside the stay.
                    if ((pTransList[i].DateEffective < pDateArrival || pTransList[i].DateEffective > pDateDeparture))
                    {
                        // The extra keeps its day offset from the old arrival. For example, with
                        // the old arrival on day 10 and the extra on day 12, the offset is 2, so a
                        // new arrival on day 20 gives day 22. TimeSpan.Days drops any partial day.
                        var changeDate = pDateArrival.AddDays((pTransList[i].DateEffective - pOriginalDateArrival).Days);
                        // If the shifted date would pass departure, the row is left unchanged and
                        // its Comments are collected for the warning.
                        if (changeDate.Date <= pDateDeparture.Date)
                        {
                            // Rows for which IsActivitarActivity is true keep their old date.
                            if (!IsActivitarActivity(pTransList[i]))
                            {
                                pTransList[i].DateEffective = changeDate;
                                pTransList[i] = await EditTransaction(pTransList[i], reason, pActiveUserID, true, false, -1, true);
                            }
                        }
                        else
                        {
                            productName.Append(pTransList[i].Comments);
                            // A comma follows each name unless the row has the same TransactionID
                            // as the list's last entry.
                            if (pTransList[i].TransactionID != pTransList[pTransList.Count - 1].TransactionID)
                            {
                                productName.Append(",");
                            }

                        }
                    }
                }
            }
            // One combined warning lists every extra that could not be placed.
            if (!string.IsNullOrEmpty(productName.ToString()))
            {
                messages.Add("Extra products " + productName + " effective dates falls outside the reservations dates. Please correct!");
            }
            // Ok is true even when a warning was added, so callers must also read Messages.
            return new CheckTransactionDatesResult { Ok = true, Messages = messages };
        }

        /// <summary>
        /// Starting the async work with Task.Run before blocking keeps the caller's synchronization
        /// context out of the await chain. That stops the continuation from waiting on a context
        /// that is itself blocked here.
        /// </summary>
        public static bool CheckTransactionDates(SdhReservationModel pReser, out List<string> pMessages, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            var result = Task.Run(() => CheckTransactionDatesAsync(pReser, pActiveUserID, pOriginalDateArrival)).GetAwaiter().GetResult();
            pMessages = result.Messages;
            return result.Ok;
        }
        public static bool CheckTransactionDates(int pReservationID, bool pIs24Hours, bool pIsConfRoom, bool pIsConference, DateTime pDateArrival, DateTime pDateDeparture, List<SdhTransactionModel> pTransList, out List<string> pMessages, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            var result = Task.Run(() => CheckTransactionDatesAsync(pReservationID, pIs24Hours, pIsConfRoom, pIsConference, pDateArrival, pDateDeparture, pTransList, pActiveUserID, pOriginalDateArrival)).GetAwaiter().GetResult();
            pMessages = result.Messages;
            return result.Ok;
        }
        public static bool ReverseAccom(SdhReservationModel pReser, string pReason, int pActiveUserID)
        {
            // The messages are discarded, and the transaction set follows the reservation's group
            // rules.
            return ReverseAccom(pReser, out _, pReason, pActiveUserID, false);
        }
        public static bool ReverseAccom(SdhReservationModel pReser, out List<string> pMessages, string pReason, int pActiveUserID, bool pForceSingleRes)
        {
            List<SdhTransactionModel> transList;

            // pForceSingleRes limits the work to this reservation's own transactions. Otherwise
            // the group to load is picked from the conference reservation ID first, then the group
            // folio, then the reservation ID.
            if (pForceSingleRes)
            {
                transList = GetSingleResTrans(pReser.ReservationID).Result;
            }
            else
            {
                if (pReser.ConfResID > 0)
                {
                    transList = GetResGroupTrans(pReser.ConfResID).Result;
                }
                else if (pReser.GroupReservationFolio > 0)
                {
                    transList = GetResGroupTrans(pReser.GroupReservationFolio, true).Result;
                }
                else
                {
                    transList = GetResGroupTrans(pReser.ReservationID).Result;
                }
            }
            return ReverseAccom(pReser, out pMessages, pReason, pActiveUserID, transList);
        }

        public static bool ReverseAccom(SdhReservationModel pReser, out List<string> pMessages, string pReason, int pActiveUserID, List<SdhTransactionModel> pTransList)
        {

            pMessages = new List<string>();
            bool transIsInvoiced = false;

            // A null list returns false with an empty message list.
            if (pTransList == null)
            {
                return false;
            }

            foreach (var trans in pTransList)
            {
                if (trans.CancelTransactionID > 0)
                    continue;
                // Because && binds tighter than ||, a row qualifies in three cases. It can be
                // expense type 2 on a reservation with CommissionRecalc set, a package charge with
                // no payment or expense type, or an accommodation product.
                if (trans.ExpenseTypeID > 0 &&
                    (trans.ExpenseTypeID == 2 && pReser.CommissionRecalc) ||
                    trans.PackageID > 0 && trans.PaymentTypeID <= 0 && trans.ExpenseTypeID <= 0 ||
                    trans.ProductID > 0 && !SdhProduct.IsNonAccommodation(trans.ProductID))
                {

                    // Invoiced rows are not cancelled. Only a flag is set, so a single warning is
                    // added after the loop.
                    if (!IsInvoiced(trans.TransactionID))
                    {
                        CancelTransaction(trans, pReason, pActiveUserID).Wait();
                    }
                    else
                    {
                        // Pax and tax changes suppress the invoiced warning. The reason is the
                        // same for every row, so the flag ends up true only when some row is
                        // invoiced and the reason is neither of these two.
                        transIsInvoiced = pReason != ("Pax was changed") && pReason != ("Tax was changed");

                    }
                }
            }
            if (transIsInvoiced)
            {
                pMessages.Add("One or more Transactions are on invoice.\nCannot reverse invoiced transactions!");
            }


            // True is returned whenever the list is not null, even if invoiced rows were left in
            // place. The warning only shows up in pMessages.
            return true;

        }

        /// <summary>
        /// Runs pSQLString, whose first column must be a transaction ID, then loads and cancels
        /// each of those transactions. Every load and cancel uses the same handler and database
        /// transaction as the query.
        /// </summary>
        private static async Task<bool> CancelExtraTransactions(string pReason, string pSQLString, int pActiveUserID, List<DBParam> pSQLParamaters = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {

            var transIDs = new List<int>();
            // Only a handler created here is disposed. A handler passed in stays owned by the
            // caller.
            var mustDispose = DB == null;
            try
            {
                var sqlString = pSQLString;
                if (mustDispose)
                {
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
                }

                DB.CreateCommand(sqlString, pDBTran);

                if (pSQLParamaters != null && pSQLParamaters.Count > 0)
                {
                    foreach (var pSQLParamater in pSQLParamaters)
                    {
                        // Each DBParam's DBType is cast to System.Data.DbType before it is added.
                        DB.AddParameter(pSQLParamater.Name, (DbType)pSQLParamater.DBType, pSQLParamater.Value);
                    }
                }

                // All IDs are read and the reader is closed before any cancellation starts, so the
                // cancellations can share the same connection.
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        transIDs.Add(await DB.SQLGetId(SQLdta));
                    }
                }

                // Each transaction is reloaded by ID so the cancellation works from its stored
                // state.
                foreach (int t in transIDs)
                {
                    await CancelTransaction(await Load(t, DB, pDBTran), pReason, pActiveUserID, DB: DB, pDBTran: pDBTran);
                }
            }
            catch (Exception PE)
            {
                // A failure in the query or in any cancellation is rethrown, with the original
                // kept as the inner exception. Cancellations completed before the failure are not
                // undone here.
                throw new Exception("Could not load tip transactions", PE);
            }
            finally
            {
                if (mustDispose)
                {
                    DB.Dispose();
                }
            }

            return true;
        }

        public static async Task<bool> CancelDayRateTransactionsForDate(int pReservationID, DateTime pForDate, string pReason, int pActiveUserID)
        {
            try
            {
                // Only this reservation's own transactions are loaded, not its group's.
                var transList = await GetSingleResTrans(pReservationID);
                var cancelledPackageIDs = new HashSet<int>();
                if (transList != null)
                {
                    foreach (var trans in transList)
                    {
                        // A ProductID of zero passes this check, just as positive IDs do.
                        // Cancelled rows and non-accommodation rows are skipped.
                        if (trans.ProductID >= 0 && trans.CancelTransactionID <= 0 && !SdhProduct.IsNonAccommodation(trans.ProductID))
                        {
                            if (trans.DateEffective.Date == pForDate.Date)
                            {
                                if (trans.PackageID > 0)
                                {
                                    // HashSet.Add returns false for a package that was already
                                    // handled, so each package is cancelled only once.
                                    if (!cancelledPackageIDs.Add(trans.PackageID))
                                        continue;
                                    // A package is cancelled as a unit for the given date and the
                                    // day after. For example, for day 12 the package's rows dated
                                    // 12 and 13 are both cancelled.
                                    var packageTransactions = transList.Where(T => T.PackageID == trans.PackageID && T.DateEffective.Date == pForDate.Date || T.PackageID == trans.PackageID && T.DateEffective.Date == pForDate.Date.AddDays(1)).ToList();
                                    if (packageTransactions == null)
                                        break;
                                    foreach (var transaction in packageTransactions)
                                    {
                                        await CancelTransaction(transaction, pReason, pActiveUserID);
                                    }
                                    continue;
                                }
                                // A row outside any package is cancelled only for the given date.
                                await CancelTransaction(trans, pReason, pActiveUserID);
                            }
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any exception gives false, and rows cancelled before it stay cancelled.
                return false;
            }
        }

        public static bool CheckRefundedPaymentForCancel(SdhTransactionModel pTran, out List<SdhTransactionModel> pRefunds, bool pReverseRefundInvoices, string pReason, int pActiveUserID = -1)
        {
            // The invoiced and closed name lists are created here and then thrown away. Callers of
            // this overload only see the result and the refunds.
            var tenantClosed = new List<string>();
            var tenantInvoiced = new List<string>();
            return CheckRefundedPaymentForCancel(pTran, out pRefunds, ref tenantInvoiced, ref tenantClosed, pReverseRefundInvoices, pReason, pActiveUserID);
        }
        public static bool CheckRefundedPaymentForCancel(SdhTransactionModel pTran, out List<SdhTransactionModel> pRefunds, ref List<string> pInvoiced, ref List<string> pClosed, bool pReverseRefundInvoices = false, string pReason = "", int pActiveUserID = -1)
        {
            var result = true;
            pRefunds = new List<SdhTransactionModel>();
            // A LastRefunded later than SqlDateTime.MinValue marks a refunded payment. Otherwise
            // no lookup is made, and the result is true with an empty refund list.
            if (pTran.LastRefunded > SqlDateTime.MinValue.Value)
            {
                // Finds uncancelled rows that point at this transaction as a refund or as a
                // cancellation. The integer ID is formatted straight into the WHERE clause.
                pRefunds = LoadTransactions(string.Format("WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.Refund_TransactionID ={0} OR SdTransactions.Cancellation_TransactionID={1})", pTran.TransactionID, pTran.TransactionID)).Result;

                if (!SdlCache.ListIsNullOrEmpty(pRefunds))
                {
                    foreach (SdhTransactionModel tran in pRefunds)
                    {
                        // An exported refund blocks the cancel. Its Comments are added to pClosed
                        // once, and the loop stops at the first blocking refund.
                        if (IsExported(tran.TransactionID).Result)
                        {
                            if (!pClosed.Contains(tran.Comments))
                            {
                                pClosed.Add(tran.Comments);
                            }
                            result = false;
                            break;
                        }
                        // When pReverseRefundInvoices is set, the refund's invoices are cancelled
                        // first and the refund is checked again, so only a refund still invoiced
                        // blocks. Without that flag, any invoiced refund blocks.
                        if (IsInvoiced(tran.TransactionID))
                        {
                            if (pReverseRefundInvoices)
                            {
                                SdhInvoice.CancelTransactionInvoices(tran.TransactionID, pReason, pActiveUserID).Wait();
                                if (IsInvoiced(tran.TransactionID))
                                {
                                    if (!pInvoiced.Contains(tran.Comments))
                                    {
                                        pInvoiced.Add(tran.Comments);
                                    }
                                    result = false;
                                    break;
                                }
                            }
                            else
                            {
                                if (!pInvoiced.Contains(tran.Comments))
                                {
                                    pInvoiced.Add(tran.Comments);
                                }
                                result = false;
                                break;
                            }
                        }
                    }
                }
            }
            // pRefunds is filled even when the result is false. It is meant to be passed to the
            // CancelTransaction overload that also cancels refunds.
            return result;
        }

        public static async Task<bool> CancelTransaction(SdhTransactionModel pTran, string pReason, int pActiveUserID, List<SdhTransactionModel> pRefunds, int pSuperVisorUserID = -1, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Refunds are cancelled only after the main cancel succeeds, and only when the main
            // transaction was refunded. The outcomes of the refund cancels are ignored, so the
            // return value is the main cancel's result.
            var reversed = await CancelTransaction(pTran, pReason, pActiveUserID, pSuperVisorUserID, DB, pDBTran);
            if (reversed)
            {
                if (pTran.LastRefunded > SqlDateTime.MinValue.Value)
                {
                    if (!SdlCache.ListIsNullOrEmpty(pRefunds))
                    {
                        foreach (SdhTransactionModel tran in pRefunds)
                        {
                            await CancelTransaction(tran, pReason, pActiveUserID, pSuperVisorUserID, DB, pDBTran);
                        }
                    }
                }
            }
            return reversed;
        }
        public static async Task<bool> CancelTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, int pSuperVisorUserID = -1, IDatabase DB = null, DbTransaction pDBTran = null
        )
        {
            // Both short overloads call cancelTransaction with the same fixed flags. They differ
            // only in passing a supervisor ID or the stock-update flag.
            return await cancelTransaction(pModel, pReason, false, pActiveUserID, false, pSuperVisorUserID, false, DB, pDBTran);
        }

        public static async Task<bool> CancelTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock, IDatabase DB = null, DbTransaction pDBTran = null
        )
        {
            return await cancelTransaction(pModel, pReason, false, pActiveUserID, pUpdateStock, -1, false, DB, pDBTran);
        }
    }
}
