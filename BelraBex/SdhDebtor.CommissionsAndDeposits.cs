/*
 * Reads commission-paid and deposit transactions for one account from the database into an
 * SdhDebtorModel, and supplies helpers that append items to the model's lists. Each loader builds
 * a SQL string, opens a database handler, binds the account ID (plus the reservation ID in the
 * "AccOnRes" variants), reads rows, maps each row to an item and passes it to an add helper. The
 * add helpers mutate the model they receive, return that same model, and create a list only when
 * its first item arrives, so a list with no rows stays null. The deposit loaders reset
 * DepositTrans to null before reading, while the commission loaders append to whatever
 * DebtorCommisionsPaid already holds. Any failure is rethrown as a new Exception with the original
 * as its inner exception.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using SdlDB = DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        #region Commissions Paid
        /// <summary>
        /// Collects commission rows for the account across every reservation. A row qualifies if it
        /// has a reservation, is not cancelled, and is of type Paid_Comm or Agent_Comm, or of type
        /// Loan with CommissionPaid set. It is also left out if an invoice link exists that is
        /// neither cancelled nor allocated. Rows arrive in TransactionID order, and the add helper
        /// keeps that order.
        /// </summary>
        private static async Task<SdhDebtorModel> loadCommsPaid(SdhDebtorModel pModel)
        {
            try
            {
                // The second column is the DateCreated of the transaction whose Comm_TransactionID
                // points back at this row, or NULL if there is none. More than one such row makes
                // the scalar subquery fail. Enum values are inlined as integers and booleans as
                // database literals from SQLBoolean; only the account ID is a parameter.
                string SQLTxt = "" +
                    "SELECT SdTransactions.DateEffective," +
                              "(SELECT c.DateCreated FROM SdTransactions c WITH (NOLOCK) WHERE c.Comm_TransactionID=SdTransactions.TransactionID)," +
                              "SdTransactions.Comments," +
                              "SdTransactions.Amount," +
                              "SdTransactions.CommissionPaid " +
                     "FROM SdTransactions WITH (NOLOCK) " +
                    "WHERE SdTransactions.AccountID=@AccountID " +
                      "AND SdTransactions.ReservationID IS NOT NULL " +
                      "AND SdTransactions.Cancel_TransactionID IS NULL " +
                      "AND SdTransactions.ExpenseTypeID IS NOT NULL " +
                      "AND (SdTransactions.ExpenseTypeID = " + Convert.ToInt32(ExpenseType.Paid_Comm).ToString() + " " +
                       "OR SdTransactions.ExpenseTypeID = " + Convert.ToInt32(ExpenseType.Agent_Comm).ToString() + " " +
                       "OR (SdTransactions.ExpenseTypeID = " + Convert.ToInt32(ExpenseType.Loan).ToString() + " AND CommissionPaid=" + SdlDB.DatabaseHandler.SQLBoolean(true) + ")) " +
                      "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + SdlDB.DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + SdlDB.DatabaseHandler.SQLBoolean(false) + ") " +
                    "ORDER BY SdTransactions.TransactionID";
                // The using block disposes the handler even when reading throws.
                using (SdlDB.DatabaseInterface.IDatabase DB = SdlDB.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLTxt);
                    // The account ID is bound as Int32, so the model's AccountID must fit that
                    // type.
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    // Disposing the reader closes it before the handler is disposed.
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns 0 and 4 are read without a null check, so the query relies
                            // on them being non-null. When no commission row links back (column 1
                            // is NULL), the paid date falls back to today with the time stripped.
                            // For example, a row read at 15:40 gets midnight of the same day.
                            DebtorCommTrans dt = new DebtorCommTrans
                            {
                                mDate = SQLdta.GetDateTime(0),
                                mDatePaid = SQLdta.IsDBNull(1) ? Methods.GetCurrentDate().Date : SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mIsPaid = SQLdta.GetBoolean(4)
                            };
                            // The helper returns the same model it was given, and reassigning
                            // keeps the call chain uniform with the other loaders.
                            pModel = addCommsPaidToArray(pModel, dt);
                            dt = new DebtorCommTrans();
                        }
                }
            }
            catch (Exception er)
            {
                // Whatever failed, whether opening, binding or reading, callers get this wrapper,
                // and the cause is kept in InnerException.
                throw new Exception("Could not load expenses", er);
            }
            return pModel;
        }

        /// <summary>
        /// Same filter and mapping as loadCommsPaid. The difference is that the rows must belong to
        /// the model's ReservationID instead of to any reservation. The results are also appended
        /// to DebtorCommisionsPaid.
        /// </summary>
        private static async Task<SdhDebtorModel> loadCommsPaidAccOnRes(SdhDebtorModel pModel)
        {
            try
            {
                string SQLTxt = "" +
                    "SELECT SdTransactions.DateEffective," +
                              "(SELECT c.DateCreated FROM SdTransactions c WITH (NOLOCK) WHERE c.Comm_TransactionID=SdTransactions.TransactionID)," +
                              "SdTransactions.Comments," +
                              "SdTransactions.Amount," +
                              "SdTransactions.CommissionPaid " +
                     "FROM SdTransactions WITH (NOLOCK) " +
                    "WHERE SdTransactions.AccountID=@AccountID " +
                      "AND SdTransactions.ReservationID=@ReservationID " +
                      "AND SdTransactions.Cancel_TransactionID IS NULL " +
                      "AND SdTransactions.ExpenseTypeID IS NOT NULL " +
                      "AND (SdTransactions.ExpenseTypeID = " + Convert.ToInt32(ExpenseType.Paid_Comm).ToString() + " " +
                       "OR SdTransactions.ExpenseTypeID = " + Convert.ToInt32(ExpenseType.Agent_Comm).ToString() + " " +
                       "OR (SdTransactions.ExpenseTypeID = " + Convert.ToInt32(ExpenseType.Loan).ToString() + " AND CommissionPaid=" + SdlDB.DatabaseHandler.SQLBoolean(true) + ")) " +
                      "AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + SdlDB.DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + SdlDB.DatabaseHandler.SQLBoolean(false) + ") " +
                    "ORDER BY SdTransactions.TransactionID";
                using (SdlDB.DatabaseInterface.IDatabase DB = SdlDB.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLTxt);
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    // The reservation is bound as Int32, the same as the account.
                    DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorCommTrans dt = new DebtorCommTrans
                            {
                                mDate = SQLdta.GetDateTime(0),
                                mDatePaid = SQLdta.IsDBNull(1) ? Methods.GetCurrentDate().Date : SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mIsPaid = SQLdta.GetBoolean(4)
                            };
                            pModel = addCommsPaidToArray(pModel, dt);
                            dt = new DebtorCommTrans();
                        }
                }
            }
            catch (Exception er)
            {
                // Failures are wrapped with the cause kept as InnerException, as in the other
                // loaders.
                throw new Exception("Could not load account commissions paid", er);
            }
            return pModel;
        }
        #endregion

        #region Deposit Transactions
        /// <summary>
        /// Rebuilds DepositTrans from deposits on the account that are dated today or later. Each
        /// deposit carries its reservation, the reservation status, the contact's name and the
        /// amount refunded against it.
        /// </summary>
        public static async Task<SdhDebtorModel> LoadDepositTransactions(SdhDebtorModel pModel)
        {
            // Clearing first means the list holds only this query's rows. If reading fails
            // partway, the list keeps the rows appended before the failure, or stays null.
            pModel.DepositTrans = null;
            try
            {
                // Column 9 is 0 when the deposit has no PaymentTypeID or is not marked refunded.
                // Otherwise it sums the positive, uncancelled transactions whose
                // Refund_TransactionID or Cancellation_TransactionID equals this deposit's ID.
                // With refund rows of 50 and 30, it yields 80. If no row matches, SUM gives NULL.
                // The contacts table name comes from SdlCache at run time, and GetIsDepositString
                // supplies the deposit predicate for the SdTransactions alias. A deposit is
                // excluded by any uncancelled invoice link, whether allocated or not. Refunded
                // appears in the GROUP BY because the CASE reads it outside an aggregate. There is
                // no ORDER BY, so row order is up to the database.
                string SQLTxt = "" +
                    "SELECT SdTransactions.TransactionID," +
                              "SdTransactions.DateEffective," +
                              "SdTransactions.Comments," +
                              "SdTransactions.Amount," +
                              "SdTransactions.PaymentTypeID," +
                              "SdReservations.ReservationID," +
                              "SdReservations.ReservationStatusID," +
                              SdlCache.GetSharedTableName("SdContacts") + ".Firstname," +
                              SdlCache.GetSharedTableName("SdContacts") + ".Lastname," +
                              "(CASE WHEN (SdTransactions.PaymentTypeID IS NULL OR SdTransactions.Refunded=" + SdlDB.DatabaseHandler.SQLBoolean(false) + ") " +
                                    "THEN (SELECT 0) " +
                                    "ELSE (SELECT SUM(T.Amount) " +
                                            "FROM SdTransactions T WITH (NOLOCK) " +
                                           "WHERE (T.Amount > 0) " +
                                             "AND (T.Cancel_TransactionID IS NULL) " +
                                             "AND (((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)) " +
                                             "OR ((T.Refund_TransactionID IS NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID)))) " +
                               "END)" +
                    " FROM SdTransactions WITH (NOLOCK)" +
                         " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID" +
                         " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID" +
                    " WHERE SdTransactions.AccountID=@AccountID" +
                     " AND SdTransactions.Cancel_TransactionID IS NULL" +
                     " AND SdTransactions.ReservationID IS NOT NULL" +
                     " AND " + SdhTransaction.GetIsDepositString("SdTransactions") +
                     " AND SdTransactions.DateEffective>=@DateEffective" +
                     " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + SdlDB.DatabaseHandler.SQLBoolean(false) + ")" +
                    " GROUP BY SdReservations.ReservationID,SdTransactions.DateEffective,SdTransactions.TransactionID,SdTransactions.Refunded,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationStatusID," + SdlCache.GetSharedTableName("SdContacts") + ".Firstname," + SdlCache.GetSharedTableName("SdContacts") + ".Lastname";
                // One handler serves the command and the reader, and it is disposed when the block
                // exits.
                using (SdlDB.DatabaseInterface.IDatabase DB = SdlDB.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLTxt);
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    // Today's date at midnight is the lower bound, so deposits dated any time
                    // today are still included.
                    DB.AddParameter("@DateEffective", DbType.DateTime, Methods.GetCurrentDate().Date, System.Data.ParameterDirection.Input);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                        while (await SQLdta.ReadAsync())
                        {
                            // Every row is tagged as a Deposit. The contact's first and last names
                            // are joined with one space, so "Ann" and "Lee" become "Ann Lee".
                            ResTrans rt = new ResTrans()
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mType = TransType.Deposit,
                                mReservationID = await DB.SQLGetId(SQLdta, 5),
                                mResStatusID = await DB.SQLGetId(SQLdta, 6),
                                mResDetails = await DB.SQLGetString(SQLdta, 7) + " " + await DB.SQLGetString(SQLdta, 8),
                                mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 9)
                            };
                            // The first append creates a fresh list, because DepositTrans was
                            // cleared above. If no rows are read, DepositTrans stays null.
                            pModel = addResDepositToArray(pModel, rt);
                        }
                }
            }
            catch (Exception er)
            {
                throw new Exception("Could not load transactions", er);
            }
            return pModel;
        }

        /// <summary>
        /// A single-reservation variant of LoadDepositTransactions that filters on the model's
        /// ReservationID. It selects no refunded-amount column, so mRefundedAmount keeps its
        /// default on every item.
        /// </summary>
        private static async Task<SdhDebtorModel> loadDepositTransactionsAccOnRes(SdhDebtorModel pModel)
        {
            // Resetting here means the list holds only this reservation's deposits, not what a
            // previous load left behind.
            pModel.DepositTrans = null;
            try
            {
                // The filters, including today's lower date bound and the exclusion of invoiced
                // deposits, match LoadDepositTransactions. Without the refund CASE, Refunded is
                // not needed in the GROUP BY.
                string SQLTxt = "" +
                    "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationID,SdReservations.ReservationStatusID," + SdlCache.GetSharedTableName("SdContacts") + ".Firstname," + SdlCache.GetSharedTableName("SdContacts") + ".Lastname" +
                    " FROM SdTransactions WITH (NOLOCK)" +
                         " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID" +
                         " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON SdReservations.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID" +
                    " WHERE SdTransactions.AccountID=@AccountID" +
                     " AND SdTransactions.Cancel_TransactionID IS NULL" +
                     " AND SdTransactions.ReservationID=@ReservationID" +
                     " AND " + SdhTransaction.GetIsDepositString("SdTransactions") +
                     " AND SdTransactions.DateEffective>=@DateEffective" +
                     " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + SdlDB.DatabaseHandler.SQLBoolean(false) + ")" +
                    " GROUP BY SdReservations.ReservationID,SdTransactions.DateEffective,SdTransactions.TransactionID,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.PaymentTypeID,SdReservations.ReservationStatusID," + SdlCache.GetSharedTableName("SdContacts") + ".Firstname," + SdlCache.GetSharedTableName("SdContacts") + ".Lastname";
                using (SdlDB.DatabaseInterface.IDatabase DB = SdlDB.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLTxt);
                    DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, System.Data.ParameterDirection.Input);
                    // As in LoadDepositTransactions, the bound is today's date with the time
                    // stripped.
                    DB.AddParameter("@DateEffective", DbType.DateTime, Methods.GetCurrentDate().Date, System.Data.ParameterDirection.Input);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                        while (await SQLdta.ReadAsync())
                        {
                            // Columns 0 to 8 line up with the same indexes as in
                            // LoadDepositTransactions, so both methods map rows the same way.
                            ResTrans rt = new ResTrans()
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mType = TransType.Deposit,
                                mReservationID = await DB.SQLGetId(SQLdta, 5),
                                mResStatusID = await DB.SQLGetId(SQLdta, 6),
                                mResDetails = await DB.SQLGetString(SQLdta, 7) + " " + await DB.SQLGetString(SQLdta, 8)
                            };
                            // The first row creates a new DepositTrans list, because it was set to
                            // null above.
                            pModel = addResDepositToArray(pModel, rt);
                        }
                }
            }
            catch (Exception er)
            {
                throw new Exception("Could not load account deposit transactions", er);
            }
            return pModel;
        }
        #endregion

        #region Support Functions
        /// <summary>
        /// Add invoice to array
        /// </summary>
        private static List<DebtorInvoice> addInvoiceToArray(List<DebtorInvoice> pInvoiceArray, DebtorInvoice pInvoice)
        {
            // When the caller passes null, a new list is created that only the return value
            // carries. Callers must therefore use the result rather than their original reference.
            if (pInvoiceArray == null)
            {
                pInvoiceArray = new List<DebtorInvoice>();
            }
            pInvoiceArray.Add(pInvoice);
            return pInvoiceArray;
        }

        /// <summary>
        /// Add transaction to list
        /// </summary>
        private static SdhDebtorModel addTransToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            // Lists are created lazily, so a model that never gets a transaction keeps
            // DebtorTransactions null rather than empty.
            if (pModel.DebtorTransactions == null)
            {
                pModel.DebtorTransactions = new List<DebtorTrans>();
            }
            pModel.DebtorTransactions.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add an invoice refund to array
        /// </summary>
        private static SdhDebtorModel addInvRefundToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            // Items are appended in call order, with no check for duplicates.
            if (pModel.InvoiceRefunds == null)
            {
                pModel.InvoiceRefunds = new List<DebtorTrans>();
            }
            pModel.InvoiceRefunds.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add a payment to array
        /// </summary>
        private static SdhDebtorModel addPaymentToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            // The model is changed in place; returning it only lets callers chain assignments.
            if (pModel.DebtorPayments == null)
            {
                pModel.DebtorPayments = new List<DebtorTrans>();
            }
            pModel.DebtorPayments.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add a payment allocation to array
        /// </summary>
        private static SdhDebtorModel addPaymentAllocationToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            // Like the other helpers, a null list is created on first use.
            if (pModel.PaymentAllocations == null)
            {
                pModel.PaymentAllocations = new List<DebtorTrans>();
            }
            pModel.PaymentAllocations.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add a payment refund to array
        /// </summary>
        private static SdhDebtorModel addPaymentRefundsToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            // Like the other helpers, a null list is created on first use.
            if (pModel.PaymentRefunds == null)
            {
                pModel.PaymentRefunds = new List<DebtorTrans>();
            }
            pModel.PaymentRefunds.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add an expense to array
        /// </summary>
        private static SdhDebtorModel addExpenseToArray(SdhDebtorModel pModel, DebtorTrans trans)
        {
            // Like the other helpers, a null list is created on first use.
            if (pModel.DebtorExpenses == null)
            {
                pModel.DebtorExpenses = new List<DebtorTrans>();
            }
            pModel.DebtorExpenses.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add commission paid to array
        /// </summary>
        private static SdhDebtorModel addCommsPaidToArray(SdhDebtorModel pModel, DebtorCommTrans trans)
        {
            // Both commission loaders append here, and neither clears the list beforehand.
            if (pModel.DebtorCommisionsPaid == null)
            {
                pModel.DebtorCommisionsPaid = new List<DebtorCommTrans>();
            }
            pModel.DebtorCommisionsPaid.Add(trans);
            return pModel;
        }

        /// <summary>
        /// Add deposit transaction to array
        /// </summary>
        private static SdhDebtorModel addResDepositToArray(SdhDebtorModel pModel, ResTrans trans)
        {
            // The deposit loaders null this list before reading, so the first append after a load
            // creates a new list. A load with no rows leaves it null.
            if (pModel.DepositTrans == null)
            {
                pModel.DepositTrans = new List<ResTrans>();
            }
            pModel.DepositTrans.Add(trans);
            return pModel;
        }
        #endregion
    }
}
