/*
 * Reads debtor ageing rows and an account's payments, payment allocations and expenses from the
 * database and shapes them into debtor models. getDebtors walks an already-open reader and folds
 * its rows into a list of DebtorAgeing entries, merging rows that belong to the same debtor. Each
 * async loader opens its own database handler, runs one query keyed on the model's AccountID (and
 * ReservationID for the AccOnRes variants), and turns each row into a DebtorTrans. It hands that
 * DebtorTrans to addPaymentToArray, addPaymentAllocationToArray or addExpenseToArray, carrying the
 * returned model forward row by row. Any failure is rethrown as a new Exception with a short
 * message and the original as inner exception.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Reads every remaining row of pSQLdta, expecting this column layout: 0 account, 1
        /// reservation, 2 contact, 3 and 4 names, 5 group, 6 arrival, 7 and 8 comments, 9 the
        /// amount for the bucket chosen by pAgeing, 10 account type, 11 invoice IDs, 12 reservation
        /// IDs, 13 contact text. The list is changed in place, so callers can build one list from
        /// several queries, one per ageing bucket.
        /// </summary>
        private static void getDebtors(ref List<DebtorAgeing> pDebtors, IDatabase DB, System.Data.Common.DbDataReader pSQLdta, totAgeing pAgeing, bool pForceGuest)
        {
            while (pSQLdta.Read())
            {
                var newDebtor = new DebtorAgeing();
                // The async database getters are waited on synchronously with .Result, since this
                // method is not async.
                var accountID = DB.SQLGetId(pSQLdta, 0).Result;
                var reservationID = DB.SQLGetId(pSQLdta, 1).Result;
                var contactID = DB.SQLGetId(pSQLdta, 2).Result;
                // A forced guest stores -1, so every later check on newDebtor.AccountID (group
                // name, arrival, merging) treats the row as a non-account debtor; the local
                // accountID still keeps the real value.
                if (pForceGuest)
                    newDebtor.AccountID = -1;
                else
                    newDebtor.AccountID = accountID;
                newDebtor.ReservationID = reservationID;
                newDebtor.ContactID = contactID;
                // Name falls back from column 3 to column 4, then to "Unspecified" when both are
                // NULL.
                newDebtor.DebtorName = pSQLdta.IsDBNull(3) ? (pSQLdta.IsDBNull(4) ? "Unspecified" : pSQLdta.GetString(4)) : pSQLdta.GetString(3);
                // Only non-account rows (AccountID zero or below) show a group; account rows get
                // "n/a", and a NULL group gives an empty string.
                newDebtor.GroupName = newDebtor.AccountID <= 0 ? (pSQLdta.IsDBNull(5) ? "" : pSQLdta.GetString(5)) : "n/a";
                // Account rows never carry an arrival and get SqlDateTime.MinValue (1 January
                // 1753); guest rows use column 6, with the same minimum when it is NULL.
                newDebtor.Arrival = (newDebtor.AccountID > 0) ? SqlDateTime.MinValue.Value : ((!pSQLdta.IsDBNull(6)) ? pSQLdta.GetDateTime(6) : SqlDateTime.MinValue.Value);
                // Comments fall back from column 7 to column 8, then to an empty string.
                newDebtor.Comments = pSQLdta.IsDBNull(7) ? (pSQLdta.IsDBNull(8) ? "" : pSQLdta.GetString(8)) : pSQLdta.GetString(7);
                // Column 9 fills just one bucket per row, so a debtor with amounts in several
                // buckets arrives as several rows that the merge below combines.
                switch (pAgeing)
                {
                    case totAgeing.balance: newDebtor.Balance = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                    case totAgeing.current: newDebtor.Current = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                    case totAgeing.days7: newDebtor.Days7 = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                    case totAgeing.days30: newDebtor.Days30 = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                    case totAgeing.days60: newDebtor.Days60 = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                    case totAgeing.days90: newDebtor.Days90 = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                    case totAgeing.days120: newDebtor.Days120 = pSQLdta.IsDBNull(9) ? 0m : pSQLdta.GetDecimal(9); break;
                }
                newDebtor.AccountTypeID = DB.SQLGetId(pSQLdta, 10).Result;
                var ids = DB.SQLGetString(pSQLdta, 11).Result.Trim();
                // The last character is dropped before splitting, so a trimmed value such as
                // "12,15," becomes ["12","15"]; an empty or whitespace-only column leaves
                // InvoiceIDs unset.
                if (!string.IsNullOrEmpty(ids)) newDebtor.InvoiceIDs = ids.Substring(0, ids.Length - 1).Split(',');
                var resids = DB.SQLGetString(pSQLdta, 12).Result.Trim();
                // Reservation IDs use the same trailing-separator handling as the invoice IDs
                // above.
                if (!string.IsNullOrEmpty(resids)) newDebtor.ReservationIDs = resids.Substring(0, resids.Length - 1).Split(',');
                // Tests the raw accountID rather than newDebtor.AccountID, so a forced-guest row
                // that has a real account still takes its contact text from column 13.
                if (accountID > 0)
                {
                    // Removes each "-  / " piece, e.g. "-  / 0821" becomes "0821". A bare "-  /"
                    // then becomes empty, and one trailing "/" or "-" is cut; because Trim ran
                    // first, text before that cut character can keep a trailing space.
                    var cont = DB.SQLGetString(pSQLdta, 13).Result.Trim().Replace("-  / ", "");
                    if (!string.IsNullOrEmpty(cont))
                    {
                        if (cont == "-  /") cont = "";
                        else if (cont.EndsWith("/") || cont.EndsWith("-")) cont = cont.Substring(0, cont.Length - 1);
                    }
                    newDebtor.ContactDisplayText = cont;
                }
                else newDebtor.ContactDisplayText = DB.SQLGetString(pSQLdta, 4).Result.Trim();
                // A row whose chosen bucket is zero by SdlCache.IsZero is skipped: continue moves
                // to the next Read before the merge, so it is neither added nor summed.
                switch (pAgeing)
                {
                    case totAgeing.balance: if (SdlCache.IsZero(newDebtor.Balance)) continue; break;
                    case totAgeing.current: if (SdlCache.IsZero(newDebtor.Current)) continue; break;
                    case totAgeing.days7: if (SdlCache.IsZero(newDebtor.Days7)) continue; break;
                    case totAgeing.days30: if (SdlCache.IsZero(newDebtor.Days30)) continue; break;
                    case totAgeing.days60: if (SdlCache.IsZero(newDebtor.Days60)) continue; break;
                    case totAgeing.days90: if (SdlCache.IsZero(newDebtor.Days90)) continue; break;
                    case totAgeing.days120: if (SdlCache.IsZero(newDebtor.Days120)) continue; break;
                }
                // Merge rule: an account row matches an entry with the same AccountID. A
                // non-account row matches a non-account entry with the same positive ReservationID
                // and the same ContactID. Non-account rows with ReservationID zero or below never
                // match and are always appended.
                var found = false;
                for (var index = 0; index < pDebtors.Count; index += 1)
                {
                    var debtor = pDebtors[index];
                    if (((newDebtor.AccountID > 0) && (debtor.AccountID == newDebtor.AccountID)) || ((newDebtor.AccountID <= 0) && (debtor.AccountID <= 0) && ((newDebtor.ReservationID > 0) && (debtor.ReservationID == newDebtor.ReservationID) && (debtor.ContactID == newDebtor.ContactID))))
                    {
                        found = true;
                        // Only amounts are summed; the first row's name, group, comments and ID
                        // lists are kept. E.g. rows for one account with Days30 100 and then
                        // Days60 50 end as one entry with Days30 100 and Days60 50.
                        debtor.Current += newDebtor.Current;
                        debtor.Days7 += newDebtor.Days7;
                        debtor.Days30 += newDebtor.Days30;
                        debtor.Days60 += newDebtor.Days60;
                        debtor.Days90 += newDebtor.Days90;
                        debtor.Days120 += newDebtor.Days120;
                        debtor.Balance += newDebtor.Balance;
                        // Writing the entry back keeps the sums even when DebtorAgeing is a value
                        // type and debtor is a copy.
                        pDebtors[index] = debtor;
                        break;
                    }
                }
                // New debtors are appended, so the list keeps the order in which each debtor first
                // appeared.
                if (!found)  pDebtors.Add(newDebtor);
            }
        }
        /// <summary>
        /// Loads the account's payments that are not tied to a reservation, not cancelled and have
        /// a payment type. It excludes those linked to an invoice by a row that is neither
        /// cancelled nor allocated, and orders them by BankDate. Compared with loadPayments it
        /// reads fewer columns (no payment type, refunded amount, credit-note flag, refund ID or
        /// POS tab) and uses NOT IN instead of NOT EXISTS.
        /// </summary>
        private static async Task<SdhDebtorModel> getUnprocessedReservations(SdhDebtorModel pModel)
        {
            try
            {
                // Boolean literals are inlined via DatabaseHandler.SQLBoolean; only @AccountID is
                // passed as a parameter.
                var SQL = "SELECT SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID"
                        + " FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID IS NULL AND "
                        + "SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND "
                        + "SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) "
                        + "WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY BankDate";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mType = TransType.payment
                            };
                            // Each row is added to the model returned by the previous call, so the
                            // result of addPaymentToArray is carried forward rather than
                            // discarded.
                            pModel = addPaymentToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any query or read failure, keeping the original exception as the inner
                // exception.
                throw new Exception("Could not load payments", ex);
            }
            return pModel;
        }
        /// <summary>
        /// Same selection of unlinked account-level payments as getUnprocessedReservations, but it
        /// also reads payment type, refunded amount, credit-note flag, refund transaction and POS
        /// tab. Rows are ordered by BankDate.
        /// </summary>
        private static async Task<SdhDebtorModel> loadPayments(SdhDebtorModel pModel)
        {
            try
            {
                // Column 6 is 0 when the transaction has no payment type or Refunded is false.
                // Otherwise it is the sum of positive, uncancelled transactions that point at this
                // one through Refund_TransactionID or Cancellation_TransactionID, read into
                // mRefundedAmount.
                var SQL = "SELECT SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.PaymentTypeID,"
                        + "(CASE WHEN (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND "
                        + "(T.Cancel_TransactionID IS NULL) AND (((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)) OR "
                        + "((T.Refund_TransactionID IS NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)))) END) ,"
                        + "SdTransactions.CreditNotePaid,SdTransactions.Refund_TransactionID,SdTransactions.PosTabID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID IS NULL AND "
                        + "SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY BankDate";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    // AccountID from the model is the only filter value bound as a parameter.
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mPaymentTypeID = await DB.SQLGetId(SQLdta, 5),
                                mType = TransType.payment,
                                mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 6),
                                mCreditNotePaid = SQLdta.GetBoolean(7),
                                mRefundID = await DB.SQLGetId(SQLdta, 8),
                                mPosTabID = await DB.SQLGetId(SQLdta, 9)
                            };
                            // Rows go through addPaymentToArray in BankDate order, each building
                            // on the previously returned model.
                            pModel = addPaymentToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the original as inner exception.
                throw new Exception("Could not load payments", ex);
            }
            return pModel;
        }
        /// <summary>
        /// Loads the account's unlinked, uncancelled payments that belong to the model's
        /// ReservationID, ordered by BankDate. Unlike loadPayments it reads no payment type,
        /// refunded amount or POS tab, and reads the credit-note flag through SQLGetBoolean.
        /// </summary>
        private static async Task<SdhDebtorModel> loadPaymentsAccOnRes(SdhDebtorModel pModel)
        {
            try
            {
                var SQL = "SELECT SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid,SdTransactions.Refund_TransactionID"
                        + " FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID=@ReservationID AND "
                        + "SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY BankDate";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    // Both AccountID and ReservationID must be set on the model, since the query
                    // matches each with equality.
                    DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mType = TransType.payment,
                                mCreditNotePaid = await DB.SQLGetBoolean(SQLdta, 5),
                                mRefundID = await DB.SQLGetId(SQLdta, 6)
                            };
                            // Each payment row is added through addPaymentToArray, carrying the
                            // returned model forward.
                            pModel = addPaymentToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses a separate message from the account-level loaders so reservation-scoped
                // failures can be told apart.
                throw new Exception("Could not load account payments", ex);
            }
            return pModel;
        }
        /// <summary>
        /// Loads allocations of payments and expenses to this account's invoices. It keeps rows
        /// where the invoice and the link are not cancelled, the link is a payment and allocated,
        /// and the transaction is not cancelled and has a payment or expense type. Amount and date
        /// come from the link row, not the transaction. Every row is tagged as a payment, and with
        /// no ORDER BY the row order is whatever the database returns.
        /// </summary>
        private static async Task<SdhDebtorModel> loadPaymentAllocations(SdhDebtorModel pModel)
        {
            try
            {
                // Column 5 uses the same refunded-amount expression as loadPayments, and column 6
                // the transaction's POS tab.
                var SQL = "SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.Amount,SdTransactions.Comments,SxInvoiceTransaction.DateCreated,"
                        + "(CASE WHEN (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND "
                        + "(T.Cancel_TransactionID IS NULL) AND (((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)) OR "
                        + "((T.Refund_TransactionID IS NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)))) END) ,"
                        + "SdTransactions.PosTabID FROM SxInvoiceTransaction WITH (NOLOCK) "
                        + "INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID "
                        + "INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID "
                        + "WHERE SdInvoices.AccountID=@AccountID AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND "
                        + "SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.PaymentTypeID IS NOT NULL OR  (SdTransactions.ExpenseTypeID IS NOT NULL)) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true);
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mInvoiceID = await DB.SQLGetId(SQLdta, 1),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 2),
                                mDescription = await DB.SQLGetString(SQLdta, 3),
                                mDate = await DB.SQLGetDateTime(SQLdta, 4),
                                mType = TransType.payment,
                                mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 5),
                                mPosTabID = await DB.SQLGetId(SQLdta, 6)
                            };
                            // Allocations go to addPaymentAllocationToArray instead of the payment
                            // list, carrying the returned model forward.
                            pModel = addPaymentAllocationToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the original as inner exception.
                throw new Exception("Could not load payments", ex);
            }
            return pModel;
        }
        /// <summary>
        /// Same allocation query as loadPaymentAllocations but limited to transactions on the
        /// model's ReservationID, and without the refunded-amount and POS tab columns.
        /// </summary>
        private static async Task<SdhDebtorModel> loadPaymentAllocationsAccOnRes(SdhDebtorModel pModel)
        {
            try
            {
                var SQL = "SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.Amount,SdTransactions.Comments,SxInvoiceTransaction.DateCreated"
                        + " FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID WHERE SdInvoices.AccountID=@AccountID "
                        + "AND SdTransactions.ReservationID=@ReservationID AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.PaymentTypeID IS NOT NULL OR  "
                        + "(SdTransactions.ExpenseTypeID IS NOT NULL)) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true);
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    // ReservationID filters the joined transaction, while AccountID filters the
                    // invoice.
                    DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mInvoiceID = await DB.SQLGetId(SQLdta, 1),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 2),
                                mDescription = await DB.SQLGetString(SQLdta, 3),
                                mDate = await DB.SQLGetDateTime(SQLdta, 4),
                                mType = TransType.payment
                            };
                            // Each allocation is passed to addPaymentAllocationToArray with the
                            // model carried forward.
                            pModel = addPaymentAllocationToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the original as inner exception.
                throw new Exception("Could not load account payments", ex);
            }
            return pModel;
        }
        /// <summary>
        /// Loads the account's expenses that are not on a reservation and not cancelled and have an
        /// expense type. It excludes those linked to an invoice by a row that is neither cancelled
        /// nor allocated. Dates come from DateEffective rather than BankDate, and rows are ordered
        /// by it.
        /// </summary>
        private static async Task<SdhDebtorModel> loadExpenses(SdhDebtorModel pModel)
        {
            try
            {
                var SQL = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid,SdTransactions.ExpenseTypeID,SdTransactions.PosTabID FROM "
                        + "SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateEffective";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // The credit-note flag is read directly with GetBoolean, while IDs and
                            // amounts go through the handler's getters.
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mCreditNotePaid = SQLdta.GetBoolean(5),
                                mExpenseTypeID = await DB.SQLGetId(SQLdta, 6),
                                mPosTabID = await DB.SQLGetId(SQLdta, 7),
                                mType = TransType.expense
                            };
                            // Expenses go to addExpenseToArray, carrying the returned model
                            // forward.
                            pModel = addExpenseToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the original as inner exception.
                throw new Exception("Could not load expenses", ex);
            }
            return pModel;
        }
        /// <summary>
        /// Same expense selection as loadExpenses but limited to the model's ReservationID, without
        /// the expense type and POS tab columns.
        /// </summary>
        private static async Task<SdhDebtorModel> loadExpensesAccOnRes(SdhDebtorModel pModel)
        {
            try
            {
                var SQL = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid FROM"
                        + " SdTransactions WITH (NOLOCK) WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID=@ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND "
                        + "SdTransactions.ExpenseTypeID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateEffective";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@AccountID", System.Data.DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    // Both AccountID and ReservationID from the model are matched with equality.
                    DB.AddParameter("@ReservationID", System.Data.DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var trans = new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mCreditNotePaid = SQLdta.GetBoolean(5),
                                mType = TransType.expense
                            };
                            // Each expense row is added through addExpenseToArray with the model
                            // carried forward.
                            pModel = addExpenseToArray(pModel, trans);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the original as inner exception.
                throw new Exception("Could not load account expenses", ex);
            }
            return pModel;
        }
    }
}
