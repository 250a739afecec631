using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using Infrastructure.Common.Structs;
using Logging;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex {
    /// <summary>
    /// This class manages the transactions
    /// </summary>
    public partial class SdhTransaction {
        #region Queries

        /// <summary>
        /// check if there are any transaction of type accommodations in the reservation
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pEffectiveDate"></param>
        /// <param name="pUseOriginal"></param>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        public static async Task<bool> AccomChargeExist(int pResID, DateTime pEffectiveDate, bool pUseOriginal, int pContactID) {
            // Stays -1 when the lookup finds no row, so the final test reads "no charge" instead
            // of failing on a null cast.
            object result = -1;
            try {
                // Matches any charge that is not cancelled and whose product type is type 0 or
                // type 2. TOP 1 is used because the caller only needs to know whether one exists.
                string sql = "SELECT TOP 1 SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID "
                             + " WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdlProductTypes.ProductTypeType=" + ((int)ProductTypeTypes.Accommodation).ToString()
                             + " OR SdlProductTypes.ProductTypeType=" + ((int)ProductTypeTypes.Conference).ToString() + ")";
                // When pUseOriginal is set, charges moved away from this reservation still count,
                // as well as charges that now sit on it.
                if (pUseOriginal) {
                    sql += " AND (SdTransactions.TransferedFrom_ReservationID=" + pResID.ToString() + " OR SdTransactions.ReservationID=" + pResID.ToString() + ")";
                } else {
                    sql += " AND SdTransactions.ReservationID=" + pResID.ToString();
                }
                // SqlDateTime.MinValue is used as "no date given". Any other date filters on the
                // day only, because the parameter below passes pEffectiveDate.Date.
                if (pEffectiveDate != SqlDateTime.MinValue.Value) {
                    sql += " AND SdTransactions.DateEffective=@DateEffective";
                }
                // A contact ID of zero or below means all contacts.
                if (pContactID > 0) {
                    sql += " AND SdTransactions.ContactID=" + pContactID.ToString();
                }
                using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                    DB.CreateCommand(sql, null);
                    // Must match the check above. The parameter is only added when the SQL text
                    // refers to @DateEffective.
                    if (pEffectiveDate != SqlDateTime.MinValue.Value) {
                        DB.AddParameter("@DateEffective", DbType.DateTime, pEffectiveDate.Date, ParameterDirection.Input);
                    }
                    result = await DB.ExecuteScalar();
                }
                // Only an int result is kept. A DBNull or any other type stays in result and makes
                // the cast below throw, and that throw is outside the try.
                if (result != null && result != DBNull.Value && result.GetType() == typeof(int)) {
                    result = (int)result;
                }
                if (result == null) {
                    result = -1;
                }
            }
            catch (Exception ex) {
                // The inner exception is kept, so the database error is still available to
                // callers.
                throw new Exception("Could not check if accommodation charges exist", ex);
            }
            // Transaction IDs are positive, so any ID found gives true, and -1 gives false.
            return (int)result > 0;
        }
        #endregion
        #region Non Queries
        /// <summary>
        /// refresh the list removing all the transactions that are cancelled
        /// </summary>
        /// <param name="pTranArr"></param>
        public static void RefreshTranArray(ref List<SdhTransactionModel> pTranArr) {
            // Rebuilds the list rather than removing from it in place. The caller's reference is
            // replaced by a new list.
            List<SdhTransactionModel> oldArray = null;
            oldArray = pTranArr;
            // After this, pTranArr is null until the first charge that is not cancelled is added.
            // If every charge is cancelled, or the input is null, the caller gets back null and
            // not an empty list.
            pTranArr = null;
            if (oldArray != null) {
                for (int i = 0; i < oldArray.Count; i++) {
                    if (!(oldArray[i].IsCancelled)) {
                        // This also flattens each charge's levies into the same list and drops
                        // cancelled levies.
                        AddTranToTranArray(oldArray[i], ref pTranArr);
                    }
                }
            }
        }

        /// <summary>
        /// Load an array of transactions
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTranArr"></param>
        public static void AddTransToTranArray(List<SdhTransactionModel> pTrans, ref List<SdhTransactionModel> pTranArr) {
            // The list is created before the null check on pTrans, so a caller passing a null list
            // still gets an empty list back.
            if (pTranArr == null) {
                pTranArr = new List<SdhTransactionModel>();
            }
            if (pTrans == null) {
                return;
            }
            for (int i = 0; i < pTrans.Count; i++) {
                AddTranToTranArray(pTrans[i], ref pTranArr);
            }
        }

        /// <summary>
        /// Load as Transaction and all its levies (if any)
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pTranArr"></param>
        public static void AddTranToTranArray(SdhTransactionModel pTrans, ref List<SdhTransactionModel> pTranArr) {
            // Creates the list on first use. RefreshTranArray depends on this after it sets the
            // list to null.
            if (pTranArr == null) {
                pTranArr = new List<SdhTransactionModel>();
            }
            // A cancelled charge is skipped together with all of its levies.
            if (pTrans.IsCancelled) {
                return;
            }
            // The levies are detached before the parent is added, so the flat list holds each levy
            // once as its own entry and not also nested under its parent. The parent's LevyTrans
            // is left null.
            List<SdhTransactionModel> levyTrans = pTrans.LevyTrans;
            pTrans.LevyTrans = null;
            pTranArr.Add(pTrans);
            // Levies are only expanded for a parent that has a product. If ProductID is zero or
            // below, the detached levies are dropped.
            if (pTrans.ProductID > 0 && levyTrans != null) {
                // add levies as well
                foreach (SdhTransactionModel levyTran in levyTrans) {
                    // A levy takes the reservation, account, conference reservation and contact of
                    // its parent, so it is billed to the same payer. This happens before the
                    // recursive call, so levies nested under this levy take the same values in
                    // turn.
                    levyTran.ReservationID = pTrans.ReservationID;
                    levyTran.AccountID = pTrans.AccountID;
                    levyTran.ConfResID = pTrans.ConfResID;
                    levyTran.ContactID = pTrans.ContactID;
                    AddTranToTranArray(levyTran, ref pTranArr);
                }
            }
        }

        public static async Task<SdhTransactionModel> UpdateCommissionAmount(SdhTransactionModel pModel, int pActiveUserID, IDatabase DB, DbTransaction pDBTran) {
            // The audit text shows the new amount with two decimals, for example 12.5 is written
            // as "Amount changed to 12.50".
            return await EditTransaction(pModel, "Amount changed to " + pModel.Amount.ToString("0.00"), pActiveUserID, DB, pDBTran);
        }

        public static async Task<int> GetReceiptID(int pTranID) {
            try {
                string sql = "SELECT ReceiptID FROM SdReceipts WITH (NOLOCK) WHERE TransactionID=" + pTranID.ToString();
                using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                    DB.CreateCommand(sql, null);
                    Object _result = await DB.ExecuteScalar();
                    // Returns 0 when there is no receipt, the value is DBNull, or the value is not
                    // an int.
                    if (_result != null && _result != DBNull.Value && _result.GetType() == typeof(int)) {
                        return (int)_result;
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not get receipt ID", ex);
            }
            return 0;
        }

        public static async Task<int> GetExpenseTypeID(int pTranID) {
            try {
                string sql = "SELECT ExpenseTypeID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTranID.ToString();
                using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                    DB.CreateCommand(sql, null);
                    Object result = await DB.ExecuteScalar();
                    if (result != null && result != DBNull.Value && result.GetType() == typeof(int)) {
                        return (int)result;
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not get expense type ID", ex);
            }
            return 0;
        }

        /// <summary>
        /// get the credit card reference from the database
        /// </summary>
        /// <param name="pTranID"></param>
        public static async Task<string> GetCreditCardReference(int pTranID) {
            // Empty string when no row is found. If several rows come back, the last one read
            // wins.
            String oid = "";
            try {
                string sql = "SELECT CreditCardReference FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTranID.ToString();
                using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                    DB.CreateCommand(sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true)) {
                        while (await SQLdta.ReadAsync()) {
                            oid = await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not get credit card reference", ex);
            }
            return oid;
        }

        /// <summary>
        /// Get the reason of a given credit note transaction 
        /// </summary>
        /// <param name="pInvoiceID"></param>
        /// <returns></returns>
        public static async Task<string> GetCreditNoteReason(int pInvoiceID) {
            // An invoice ID of zero or below is treated as no credit note, and the database is not
            // queried.
            if (pInvoiceID <= 0) {
                return string.Empty;
            }
            try {
                string sql = "SELECT CreditNote_Reason FROM SdTransactions WITH (NOLOCK) WHERE CreditNote_InvoiceID=" + pInvoiceID.ToString();
                using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                    DB.CreateCommand(sql, null);
                    using (var SQLdta = await DB.ExecuteReader(true)) {
                        // Only the first matching row is used. Several charges can share one
                        // CreditNote_InvoiceID.
                        if (await SQLdta.ReadAsync()) {
                            return await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not get credit card reference", ex);
            }
            return string.Empty;
        }


        /// <summary>
        /// get the productID of transaction
        /// </summary>
        /// <param name="pTranID"></param>
        public static async Task<int> GetProductID(int pTranID) {
            try {
                string sql = "SELECT ProductID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTranID.ToString();
                using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                    DB.CreateCommand(sql, null);
                    Object result = await DB.ExecuteScalar();
                    if (result != null && result != DBNull.Value && result.GetType() == typeof(int)) {
                        return (int)result;
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not get product ID", ex);
            }
            return 0;
        }
        
        /// <summary>
        /// Same as GetProductID but for multiple transactions
        /// </summary>
        /// <param name="pTransactionIDs"></param>
        private static async Task<Dictionary<int, int>> getProductIDsByTransIDs(IReadOnlyCollection<int> pTransactionIDs) {
            // TransactionID : ProductID
            Dictionary<int, int> result = new Dictionary<int, int>();
            // A null or empty input returns an empty dictionary without touching the database.
            if (pTransactionIDs == null || pTransactionIDs.Count == 0) {
                return result;
            }

            // Copied into a list so GetRange can cut it into batches. For example, 2500 IDs give
            // batches of 1000, 1000 and 500.
            List<int> list = new List<int>(pTransactionIDs);
            var batchTasks = new List<Task<Dictionary<int, int>>>();

            // Split into batches of 1000 and query in parallel
            for (int i = 0; i < list.Count; i += 1000) {
                var batchIds = list.GetRange(i, Math.Min(1000, list.Count - i));
                // Each batch opens its own database handler, so the queries run at the same time.
                batchTasks.Add(getProductIDsByTransIDsBatch(batchIds));
            }
            try {
                // Await ALL batch queries in parallel
                await Task.WhenAll(batchTasks);
            } catch (Exception ex) {
                // The error is logged before it is rethrown, so it is recorded even if the caller
                // swallows the exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.EXCEPTION, "Could not bulk-load ProductIDs by TransactionIDs", ex, false);
                throw new Exception("Could not bulk-load ProductIDs by TransactionIDs", ex);
            }
            

            // Merge all batch results
            foreach (var batch in batchTasks) {
                // Reading Result is safe here because WhenAll has already completed every task
                // without a fault.
                foreach (var kvp in batch.Result) {
                    result[kvp.Key] = kvp.Value;
                }
            }

            return result;
        }

        private static async Task<Dictionary<int, int>> getProductIDsByTransIDsBatch(List<int> pBatchIDs) {
            var result = new Dictionary<int, int>();

            // The IN list is built from ints only. Rows with a NULL ProductID are excluded, so
            // those transactions have no entry in the result.
            string sql = "SELECT TransactionID, ProductID FROM SdTransactions WITH (NOLOCK) WHERE ProductID IS NOT NULL AND TransactionID IN (" + String.Join(",", pBatchIDs) + ")";

            using (var DB = DatabaseHandler.GetDatabaseHandler("")) {
                DB.CreateCommand(sql, null);
                using (var reader = await DB.ExecuteReader(true)) {
                    while (await reader.ReadAsync()) { 
                        int tranID = await DB.SQLGetId(reader, 0);
                        int productID = await DB.SQLGetId(reader, 1);
                        // Pairs where either ID is zero or below are left out. Callers should
                        // treat a missing key as "no product".
                        if (tranID > 0 && productID > 0) {
                            result[tranID] = productID;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// change the payee in all the transactions associated to the reservation 
        /// if AccountID>0 then user should already know that that AccountID and any trasaction from that account will change the payee
        /// if AccountID==0 then user should know that all groups and levies which does not have with specific contactID will be change to this AccountID (newAccountID)
        /// </summary>
        /// <param name="pOldAccountID">account to change</param>
        /// <param name="pNewAccountID">new account to set for the payee</param>
        /// <param name="pActiveUserID">Active User</param>
        /// <param name="pReser">Reservation to change trans</param>
        public static async Task<bool> ChangeTransResponsable(int pOldAccountID, int pNewAccountID, SdhReservationModel pReser, int pActiveUserID) {
            List<SdhTransactionModel> tranArr;
            // For a group folio, the charges of the whole group are loaded and not just those of
            // this reservation.
            if (pReser.GroupReservationFolio > 0) {
                tranArr = await GetResGroupTrans(pReser.GroupReservationFolio, true);
            } else {
                tranArr = await GetResGroupTrans(pReser.ReservationID);
            }
            return await changeTransResponsable(pOldAccountID, pNewAccountID, pReser, tranArr, pActiveUserID);
        }

        /// <summary>
        /// change the payee in all the transactions associated to the reservation 
        /// if AccountID>0 then user should already know that that AccountID and any trasaction from that account will change the payee
        /// if AccountID==0 then user should know that all groups and levies which does not have with specific contactID will be change to this AccountID (newAccountID)
        /// </summary>
        /// <param name="pOldAccountID">account to change</param>
        /// <param name="pNewAccountID">new account to set for the payee</param>
        /// <param name="pReser">Reservation to change trans</param>
        /// <param name="pTransList">Transaction to be changed</param>
        /// <param name="pActiveUserID">Active User</param>
        private static async Task<bool> changeTransResponsable(int pOldAccountID, int pNewAccountID, SdhReservationModel pReser, List<SdhTransactionModel> pTransList, int pActiveUserID) {
            // A null list returns false. Otherwise the result is true, even when no charge was
            // changed.
            if (pTransList == null) {
                return false;
            }
            for (int i = 0; i < pTransList.Count; i++) {
                // Levies are not changed here directly.
                if (pTransList[i].LevyID > 0) {
                    // do not process levies inside the list
                } else {
                    int rateNameID;
                    // A conference uses each charge's own rate name, while other bookings use the
                    // reservation's rate name. This decides the package check below.
                    if (pReser.IsConference) {
                        rateNameID = pTransList[i].RateNameID;
                    } else {
                        rateNameID = pReser.RateNameID;
                    }
                    // When moving from the contact to an account, charges that are not
                    // accommodation stay with the guest unless the rate is a package.
                    if (pOldAccountID <= 0 && pNewAccountID > 0 && SdhProduct.IsNonAccommodation(pTransList[i].ProductID) && !SdhRateName.IsPackage(rateNameID)) {
                        // do not overwrite non accommodated trans
                    } else {
                        // Charges with expense type 2 always go to the reservation's other
                        // account, whatever the old and new accounts are. Charges already on that
                        // account are left alone.
                        if (pTransList[i].ExpenseTypeID == 2) {
                            if (pReser.OtherAccID > 0 && pTransList[i].AccountID != pReser.OtherAccID) {
                                // Invoiced or exported charges are never moved, because their
                                // payer has already been billed.
                                if (!IsInvoiced(pTransList[i].TransactionID) && !(await IsExported(pTransList[i].TransactionID))) {
                                    // -1 marks that a charge is billed to an account rather than
                                    // to a contact.
                                    pTransList[i].ContactID = -1;
                                    pTransList[i].AccountID = pReser.OtherAccID;
                                    pTransList[i] = await UpdateAccountID(pTransList[i], pReser.OtherAccID, pActiveUserID);
                                }
                            }
                        } else if ((pOldAccountID > 0 && pTransList[i].AccountID == pOldAccountID) || (pOldAccountID <= 0 && pTransList[i].ContactID == pReser.ContactID)) {
                            if (!IsInvoiced(pTransList[i].TransactionID) && !(await IsExported(pTransList[i].TransactionID))) {
                                // With a new account of zero or below, the charge goes back to the
                                // reservation's contact.
                                if (pNewAccountID <= 0) {
                                    // with account = 0 the trans should have a contact
                                    pTransList[i].ContactID = pReser.ContactID;
                                } else {
                                    pTransList[i].ContactID = -1;
                                }
                                pTransList[i].AccountID = pNewAccountID;
                                // The list entry is replaced with the model returned from the
                                // update, so later reads see the values that were saved.
                                pTransList[i] = await UpdateAccountID(pTransList[i], pNewAccountID, pActiveUserID);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks the transactions dates of a reservation and update them accordingly
        /// </summary>
        /// <param name="pReser"></param>
        /// <param name="pActiveUserID">Active User</param>
        /// <param name="pOriginalDateArrival">Original date arrival for the reservation</param>
        /// <returns>The result of the check of the trans dates</returns>
        public static async Task<CheckTransactionDatesResult> CheckTransactionDatesAsync(SdhReservationModel pReser, int pActiveUserID, DateTime pOriginalDateArrival) {
            List<SdhTransactionModel> tranArr;
            // The order matters here. A conference ID takes priority over a group folio, and a
            // group folio is only used when this reservation is the charge master.
            if (pReser.ConfResID > 0) {
                // this is a conference
                tranArr = await GetResGroupTrans(pReser.ConfResID);
            } else if(pReser.GroupReservationFolio > 0 && pReser.ChargeMaster) {
                //in this case, we need to update all guests trans as well 
                tranArr = await GetResGroupTrans(pReser.GroupReservationFolio, true);
            } else {
                tranArr = await GetResGroupTrans(pReser.ReservationID);
            }
            return await CheckTransactionDatesAsync(pReser.ReservationID, pReser.Is24Hours, pReser.IsConfRoom, pReser.IsConference, pReser.DateArrival, pReser.DateDeparture, tranArr, pActiveUserID, pOriginalDateArrival);
        }

        /// <summary>
        /// Checks the transactions dates of a reservation and update  them accordingly
        /// </summary>
        /// <param name="pReser"></param>
        /// <param name="pTransList"></param>
        /// <param name="pActiveUserID">Active User</param>
        /// <param name="pOriginalDateArrival">Original date arrival for the reservation</param>
        /// <returns>The result of the check of the trans dates</returns>
        public static async Task<CheckTransactionDatesResult> CheckTransactionDatesAsync(SdhReservationModel pReser, List<SdhTransactionModel> pTransList, int pActiveUserID, DateTime pOriginalDateArrival) {
            // Uses the caller's charge list as given and does not reload it from the database.
            return await CheckTransactionDatesAsync(pReser.ReservationID, pReser.Is24Hours, pReser.IsConfRoom, pReser.IsConference, pReser.DateArrival, pReser.DateDeparture, pTransList, pActiveUserID, pOriginalDateArrival);
        }
        #endregion
    }
}
