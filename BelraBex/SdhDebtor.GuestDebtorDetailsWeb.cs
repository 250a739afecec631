/*
 * Gathers, for one reservation and one debtor, everything needed to allocate money against
 * invoices: live invoices with their totals, payments and expenses not yet placed on an invoice as
 * open lines, and the allocations already made. When the model reports a statement, expenses are
 * reloaded and commission lines are added. The debtor is an account when pAccountID is positive,
 * and a contact otherwise. The queries run one after another, each filling its own list, and any
 * error ends the load with a wrapped exception.
 */
using Infrastructure.Common.Structs;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using System.Data.Common;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Load debtor details for a given res
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public static async Task<ReservationAllocateDetails> LoadGuestDebtorDetailsWebForReservation(int pResID, int pContactID, int pAccountID)
        {
            // The result is created before the try so it can be returned after the handler is
            // disposed. Each list on it is replaced with a fresh one before its query runs.
            ReservationAllocateDetails pResAllocDetails = new ReservationAllocateDetails();
            // The try covers opening the handler as well as every query.
            try
            {
                // Every query shares one handler, and each reader is disposed before the next
                // command is created on it.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Debtor Invoices
                    pResAllocDetails.DebtorInvoices = new List<DebtorInvoice>();
                    // Invoice totals come from SxInvoiceTransaction lines whose transaction is not
                    // cancelled. Charges are lines with neither a payment type nor an expense
                    // type. Payments and expenses are split by type, and Total adds up every
                    // unallocated line. Payments, Expenses and Total are wrapped in IsNULL so an
                    // invoice with no such lines reads 0. Charges is not wrapped and stays NULL
                    // when there are none.
                    string SQLCommand = @"SELECT SdInvoices.InvoiceID,SdInvoices.IssueDate,SdInvoices.Comments,(SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL) AS Charges,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NOT NULL), 0) AS Payments,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL), 0) AS Expenses,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID), 0) AS Total,SdReservations.DateArrival,SdReservations.DateDepart,(ISNULL(C.FirstName,'') + ' ' + C.LastName),SdInvoices.ReservationID,A.Name,SdReservations.Voucher,(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.CreditNote_InvoiceID = SdInvoices.InvoiceID AND SdTransactions.Cancel_TransactionID IS NULL) FROM SdInvoices WITH (NOLOCK)  FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID=SdReservations.Agent_AccountID FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID WHERE SdInvoices.ReservationID = " + pResID + " AND " + (pAccountID > 0 ? "SdInvoices.AccountID = " + pAccountID : "SdInvoices.ContactID = " + pContactID) + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY SdInvoices.IssueDate";
                    // The debtor filter uses SdInvoices.AccountID when pAccountID is positive and
                    // SdInvoices.ContactID otherwise; for example, pAccountID 0 and pContactID 55
                    // give "SdInvoices.ContactID = 55". Cancelled invoices are excluded, and rows
                    // come in IssueDate order.
                    DB.CreateCommand(SQLCommand, null);
                    // Because the WHERE clause tests SdInvoices columns, only rows that have an
                    // invoice survive the outer joins. The agent and contact columns may still
                    // come back NULL when those rows are missing.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // For example, an invoice with a 500 charge line, an unallocated -200
                        // payment line and an allocated -100 payment line reads Charges 500,
                        // Payments -300, Expenses 0 and Total 300, because Total skips allocated
                        // lines.
                        while (await SQLdta.ReadAsync())
                        {
                            // Fields are read by position, so the reads must follow the SELECT
                            // list, from invoice ID at column 0 to credit-note transaction ID at
                            // column 13. mPayResp takes the agent account's name, and
                            // mCreditNoteTransID takes the live transaction that credits this
                            // invoice. IssueDate is read with GetDateTime and must not be NULL,
                            // while arrival and departure fall back to SqlDateTime.MinValue when
                            // NULL.
                            DebtorInvoice di = new DebtorInvoice
                            {
                                mInvoiceID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mCharges = await DB.SQLGetDecimal(SQLdta, 3),
                                mPayments = await DB.SQLGetDecimal(SQLdta, 4),
                                mExpenses = await DB.SQLGetDecimal(SQLdta, 5),
                                mTotal = await DB.SQLGetDecimal(SQLdta, 6),
                                mArrivalDate = await SQLdta.IsDBNullAsync(7) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7),
                                mDateDeparture = await SQLdta.IsDBNullAsync(8) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(8),
                                mGuestName = await DB.SQLGetString(SQLdta, 9),
                                mReservationID = await DB.SQLGetId(SQLdta, 10),
                                mPayResp = await DB.SQLGetString(SQLdta, 11),
                                mVoucher = await DB.SQLGetString(SQLdta, 12),
                                mCreditNoteTransID = await DB.SQLGetId(SQLdta, 13)
                            };
                            // Rows are added in reading order, so the list keeps the IssueDate
                            // order.
                            pResAllocDetails.DebtorInvoices.Add(di);
                        }
                    }
                    // Payments 
                    pResAllocDetails.DebtorPayments = new List<DebtorTrans>();
                    // Each payment also carries the sum of refund and cancellation transactions
                    // that point back to it, counting only live, non-cancelled ones that have not
                    // been put on an invoice as unallocated lines. The sum is NULL when there are
                    // none, and it is read into mRefundedAmount.
                    SQLCommand = @"SELECT SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid,SdTransactions.PaymentTypeID,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID) AND T.Cancel_TransactionID IS NULL AND NOT EXISTS(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=T.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ")) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = " + pResID + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID : ("SdTransactions.ContactID = " + pContactID + " AND SdTransactions.AccountID IS NULL")) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND NOT EXISTS(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY BankDate";
                    // For a contact, the filter also requires AccountID IS NULL, so that contact's
                    // transactions billed to an account are left out; the invoice query has no
                    // such extra test. Only live payment transactions count, ordered by BankDate.
                    DB.CreateCommand(SQLCommand, null);
                    // A payment linked to an invoice only through allocated lines still appears
                    // here, and also in the allocation query below; only open invoice lines hide
                    // it.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // For example, a -300 payment with two live refunds of 50 and 70 pointing
                        // at it, neither on an invoice as an open line, reads a refunded amount of
                        // 120.
                        while (await SQLdta.ReadAsync())
                        {
                            // mRefundedAmount holds the column 7 sum, mCreditNotePaid is read
                            // through SQLGetBoolean, and every row is marked as a payment.
                            pResAllocDetails.DebtorPayments.Add(new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mCreditNotePaid = await DB.SQLGetBoolean(SQLdta, 5),
                                mPaymentTypeID = await DB.SQLGetId(SQLdta, 6),
                                mRefundedAmount = await DB.SQLGetDecimal(SQLdta, 7),
                                mType = TransType.Payment
                            });
                        }
                    }
                    // Expenses 
                    pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
                    // Expenses follow the same rule as payments. Those already on an invoice as
                    // unallocated lines are left out.
                    SQLCommand = @"SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid,SdTransactions.ExpenseTypeID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = " + pResID + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID : ("SdTransactions.ContactID = " + pContactID + " AND SdTransactions.AccountID IS NULL")) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateEffective";
                    // The debtor filter matches the payments query, but expenses are ordered by
                    // DateEffective and exclude invoiced rows with NOT IN instead of NOT EXISTS.
                    DB.CreateCommand(SQLCommand, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // CreditNotePaid is read with GetBoolean directly, so the column must
                            // not be NULL here. A NULL fails the row and, through the catch, the
                            // whole load.
                            pResAllocDetails.DebtorExpenses.Add(new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SQLdta.GetDateTime(1),
                                mDescription = await DB.SQLGetString(SQLdta, 2),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                mReservationID = await DB.SQLGetId(SQLdta, 4),
                                mCreditNotePaid = SQLdta.GetBoolean(5),
                                mExpenseTypeID = await DB.SQLGetId(SQLdta, 6),
                                mType = TransType.Expense
                            });
                        }
                    }
                    // Payment Allocations
                    pResAllocDetails.PaymentAllocations = new List<DebtorTrans>();
                    // Only rows flagged as both allocated and payment are read, covering payments
                    // and also expenses. The type is decided below from ExpenseTypeID. Some
                    // conditions appear twice in the text, which changes nothing in the result.
                    SQLCommand = @"SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.Amount,SdTransactions.Comments,SdTransactions.ExpenseTypeID FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID WHERE SdInvoices.ReservationID=" + pResID + " AND " + (pAccountID > 0 ? "SdInvoices.AccountID=" + pAccountID : "SdInvoices.ContactID=" + pContactID) + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.PaymentTypeID IS NOT NULL OR  (SdTransactions.ExpenseTypeID IS NOT NULL)) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true);
                    // There is no ORDER BY, so allocations come in whatever order the database
                    // returns them.
                    DB.CreateCommand(SQLCommand, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Each row is one allocated invoice line, so a transaction split over two
                        // invoices gives two entries with different mInvoiceID values.
                        while (await SQLdta.ReadAsync())
                        {
                            // The column order differs from the field order: amount is column 2
                            // and the comment is column 3. The query reads no date, so mDate is
                            // SqlDateTime.MinValue. A row with a positive ExpenseTypeID becomes an
                            // expense, and any other row becomes a payment.
                            pResAllocDetails.PaymentAllocations.Add(new DebtorTrans
                            {
                                mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                mDate = SqlDateTime.MinValue.Value,
                                mDescription = await DB.SQLGetString(SQLdta, 3),
                                mAmount = await DB.SQLGetDecimal(SQLdta, 2),
                                mInvoiceID = await DB.SQLGetId(SQLdta, 1),
                                mType = (await DB.SQLGetId(SQLdta, 4)) > 0 ? TransType.Expense : TransType.Payment
                            });
                        }
                    }
                    // Statement Specifics
                    if (pResAllocDetails.IsStatement)
                    {
                        // Expenses 
                        pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
                        // This runs only when IsStatement is set on the model created at the start
                        // of this method. The expense list built above is discarded and reloaded
                        // with the same filter and order, but without ExpenseTypeID, so
                        // mExpenseTypeID keeps its default in this list.
                        SQLCommand = @"SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.CreditNotePaid FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=" + pResID + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID : ("SdTransactions.ContactID = " + pContactID + " AND SdTransactions.AccountID IS NULL")) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateEffective";
                        DB.CreateCommand(SQLCommand, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // As in the first expense read, CreditNotePaid is read directly
                                // and must not be NULL.
                                pResAllocDetails.DebtorExpenses.Add(new DebtorTrans
                                {
                                    mTransactionID = await DB.SQLGetId(SQLdta, 0),
                                    mDate = SQLdta.GetDateTime(1),
                                    mDescription = await DB.SQLGetString(SQLdta, 2),
                                    mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                    mReservationID = await DB.SQLGetId(SQLdta, 4),
                                    mCreditNotePaid = SQLdta.GetBoolean(5),
                                    mType = TransType.Expense
                                });
                            }
                        }
                        // Commissions paid
                        pResAllocDetails.DebtorCommisionsPaid = new List<DebtorCommTrans>();
                        // Only expense types 2 and 6 are included, plus type 14 when
                        // CommissionPaid is set. The rows are ordered by transaction ID.
                        SQLCommand = @"SELECT SdTransactions.DateEffective,(SELECT c.DateCreated FROM SdTransactions c WITH (NOLOCK) WHERE c.Comm_TransactionID=SdTransactions.TransactionID),SdTransactions.Comments,SdTransactions.Amount,SdTransactions.CommissionPaid FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = " + pResID + " AND " + (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID : ("SdTransactions.ContactID = " + pContactID + " AND SdTransactions.AccountID IS NULL")) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.ExpenseTypeID = " + 2 + " OR SdTransactions.ExpenseTypeID = " + 6 + " OR (SdTransactions.ExpenseTypeID = " + 14 + " AND CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + ")) AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY SdTransactions.TransactionID";
                        // Reads each qualifying transaction's effective date, comment, amount and
                        // CommissionPaid flag, plus the DateCreated of the transaction whose
                        // Comm_TransactionID points at it.
                        DB.CreateCommand(SQLCommand, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // When no linked transaction exists, mDatePaid falls back to
                                // today's date from Methods.GetCurrentDate, so an unpaid
                                // commission row shows today as its paid date. mDate and mIsPaid
                                // use direct reads, so DateEffective and CommissionPaid must not
                                // be NULL.
                                pResAllocDetails.DebtorCommisionsPaid.Add(new DebtorCommTrans
                                {
                                    mDate = SQLdta.GetDateTime(0),
                                    mDatePaid = (await SQLdta.IsDBNullAsync(1) ? Methods.GetCurrentDate().Date : SQLdta.GetDateTime(1)),
                                    mDescription = await DB.SQLGetString(SQLdta, 2),
                                    mAmount = await DB.SQLGetDecimal(SQLdta, 3),
                                    mIsPaid = SQLdta.GetBoolean(4)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one on a single row, discards everything loaded so far.
                // The original error is kept as the inner exception.
                throw new Exception("Could not load details", ex);
            }
            // This is reached only when every query succeeded. When IsStatement is false,
            // DebtorCommisionsPaid is never assigned here.
            return pResAllocDetails;
        }
    }
}
