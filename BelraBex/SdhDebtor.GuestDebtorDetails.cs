/*
 * Reads invoice, payment, expense, allocation and commission data for a reservation's debtor from
 * the SdInvoices, SdTransactions and SxInvoiceTransaction tables and returns it in structures the
 * caller supplies. Each method builds its SQL text by concatenation and opens a handler from
 * DatabaseHandler.GetDatabaseHandler for the length of the call. Rows are read by position through
 * the DB.SQLGet* helpers, so every column index in a reader block must match its place in the
 * SELECT. SxInvoiceTransaction links a transaction to an invoice, and its IsAllocated and
 * IsCancelled flags decide which sums and lists a link counts toward. Any failure is rethrown as a
 * new Exception that wraps the original.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlTypes;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Fills pResAllocDetails with one reservation's invoices, unallocated payments and
        /// expenses, and allocation links for one debtor, and adds expense and commission lists
        /// when IsStatement is set. A positive pAccountID makes the account the debtor and
        /// pContactID is then ignored; otherwise the contact is the debtor. The queries run one
        /// after another on the same handler and each replaces its list just before reading, so if
        /// a later query fails, the earlier lists are already filled.
        /// </summary>
        public static void LoadGuestDebtorDetailsForReservation(int pResID, int pContactID, int pAccountID, ref ReservationAllocateDetails pResAllocDetails)
        {
            // With no reservation id, or with neither a contact id nor an account id above zero,
            // the method returns before it touches any list in pResAllocDetails.
            if (pResID <= 0 || (pContactID <= 0 && pAccountID <= 0)) { return; }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    pResAllocDetails.DebtorInvoices = new List<DebtorInvoice>();
                    string q;

                    q = "SELECT SdInvoices.InvoiceID,"; //0
                    q += "SdInvoices.IssueDate,"; //1
                    q += "SdInvoices.Comments,"; //2
                    // Charges sums the linked amounts of transactions that are neither payments
                    // nor expenses, counting only non-cancelled links to live transactions; unlike
                    // the next three columns it is not wrapped in IsNULL, so an invoice with no
                    // such lines yields NULL here.
                    q += "(SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL) AS Charges,"; //3
                    q += "IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NOT NULL), 0) AS Payments,"; //4
                    q += "IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL), 0) AS Expenses,"; //5
                    // Total sums every non-cancelled, non-allocated link of any type, while the
                    // three columns above ignore IsAllocated. Example: an unallocated 300 charge,
                    // an unallocated 100 expense and an allocated 50 payment give Charges 300,
                    // Expenses 100, Payments 50 and Total 400.
                    q += "IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID), 0) AS Total,"; //6
                    q += "SdReservations.DateArrival,"; //7
                    q += "SdReservations.DateDepart,"; //8
                    // The guest name is the contact's first name (empty when NULL), a space and
                    // the last name, taken from the shared contacts table that
                    // SdlCache.GetSharedTableName names.
                    q += "(SELECT ISNULL(C.FirstName,'') + ' ' + C.LastName FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID),"; //9
                    q += "SdInvoices.ReservationID,"; //10
                    // Column 11 is the name of the reservation's agent account and column 12 is
                    // the reservation voucher; both are read back as strings.
                    q += "(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=SdReservations.Agent_AccountID)," + //11
                    "(SELECT Voucher FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID),"; //12
                    // Column 13 is the id of the live transaction that records a credit note
                    // against this invoice.
                    q += "(SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.CreditNote_InvoiceID = SdInvoices.InvoiceID AND SdTransactions.Cancel_TransactionID IS NULL) ";//13
                    // The join is FULL OUTER, but the WHERE clause tests SdInvoices columns, so
                    // only invoice rows come back. Reservation columns are NULL when no
                    // reservation row matches, which is why dates 7 and 8 are checked for DBNull
                    // below.
                    q += "FROM SdInvoices WITH (NOLOCK) " +
                           " FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID";
                    // With an account, invoices are matched by AccountID, and otherwise by
                    // ContactID. Cancelled invoices are left out and the rows come in issue-date
                    // order.
                    q += " WHERE SdInvoices.ReservationID = " +
                              pResID.ToString() + " AND " +
                              (pAccountID > 0 ? "SdInvoices.AccountID = " + pAccountID.ToString() : "SdInvoices.ContactID = " + pContactID.ToString()) +
                              " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                              " ORDER BY SdInvoices.IssueDate";

                    DB.CreateCommand(q);
                    // The reader task's Result is taken synchronously, and the reader is disposed
                    // before the next command is created on the same handler.
                    using (DbDataReader dr = DB.ExecuteReader(true).Result)
                    {
                        while (dr.Read())
                        {
                            // IssueDate is read with GetDateTime and so must not be NULL. A
                            // missing arrival or departure date becomes SqlDateTime.MinValue, 1
                            // January 1753, instead of DateTime.MinValue, which keeps it inside
                            // the SQL datetime range.
                            pResAllocDetails.DebtorInvoices.Add(new DebtorInvoice()
                            {
                                mInvoiceID = DB.SQLGetId(dr, 0).Result,
                                mDate = dr.GetDateTime(1),
                                mDescription = DB.SQLGetString(dr, 2).Result,
                                mCharges = DB.SQLGetDecimal(dr, 3).Result,
                                mPayments = DB.SQLGetDecimal(dr, 4).Result,
                                mExpenses = DB.SQLGetDecimal(dr, 5).Result,
                                mTotal = DB.SQLGetDecimal(dr, 6).Result,
                                mArrivalDate = !dr.IsDBNull(7) ? dr.GetDateTime(7) : SqlDateTime.MinValue.Value,
                                mDateDeparture = !dr.IsDBNull(8) ? dr.GetDateTime(8) : SqlDateTime.MinValue.Value,
                                mGuestName = DB.SQLGetString(dr, 9).Result,
                                mReservationID = DB.SQLGetId(dr, 10).Result,
                                mPayResp = DB.SQLGetString(dr, 11).Result,
                                mVoucher = DB.SQLGetString(dr, 12).Result,
                                mCreditNoteTransID = DB.SQLGetId(dr, 13).Result
                            });
                        }
                    }

                    // The payments list holds this reservation's payment transactions for the
                    // debtor that are not cancelled. For a contact, the added AccountID IS NULL
                    // condition keeps payments billed to an account out of the guest's list.
                    pResAllocDetails.DebtorPayments = new List<DebtorTrans>();
                    q = "SELECT SdTransactions.TransactionID,"; //0
                    q += "SdTransactions.BankDate,"; //1
                    q += "SdTransactions.Comments,"; //2
                    q += "SdTransactions.Amount,"; //3
                    q += "SdTransactions.ReservationID,"; //4
                    q += "SdTransactions.CreditNotePaid,"; //5
                    q += "SdTransactions.PaymentTypeID,"; //6
                    // Column 7 totals the live transactions that refund or cancel this payment,
                    // and it is NULL when there are none.
                    q += "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Refund_TransactionID=SdTransactions.TransactionID OR T.Cancellation_TransactionID=SdTransactions.TransactionID) AND T.Cancel_TransactionID IS NULL) ";//7
                    q += "FROM SdTransactions WITH (NOLOCK)";
                    // The NOT IN subquery drops transactions already tied to an invoice by a
                    // non-cancelled, non-allocated link; transactions that have only allocated
                    // links still appear here.
                    q += " WHERE SdTransactions.ReservationID = " +
                              pResID.ToString() + " AND " +
                              (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
                              " AND SdTransactions.Cancel_TransactionID IS NULL" +
                              " AND SdTransactions.PaymentTypeID IS NOT NULL" +
                              " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                              " ORDER BY BankDate";

                    DB.CreateCommand(q);
                    using (DbDataReader dr = DB.ExecuteReader(true).Result)
                    {
                        while (dr.Read())
                        {
                            // mDate comes from BankDate, which must be non-NULL, and every row is
                            // tagged TransType.Pay.
                            pResAllocDetails.DebtorPayments.Add(new DebtorTrans()
                            {
                                mTransactionID = DB.SQLGetId(dr, 0).Result,
                                mDate = dr.GetDateTime(1),
                                mDescription = DB.SQLGetString(dr, 2).Result,
                                mAmount = DB.SQLGetDecimal(dr, 3).Result,
                                mReservationID = DB.SQLGetId(dr, 4).Result,
                                mCreditNotePaid = dr.GetBoolean(5),
                                mPaymentTypeID = DB.SQLGetId(dr, 6).Result,
                                mRefundedAmount = DB.SQLGetDecimal(dr, 7).Result, 
                                mType = TransType.Pay
                            });
                        }
                    }

                    // The expenses list uses the same debtor and link filters as the payments but
                    // requires an ExpenseTypeID and orders by DateEffective; each row is tagged
                    // TransType.Charge.
                    pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
                    q = "SELECT SdTransactions.TransactionID,"; //0
                    q += "SdTransactions.DateEffective,"; //1
                    q += "SdTransactions.Comments,"; //2
                    q += "SdTransactions.Amount,"; //3
                    q += "SdTransactions.ReservationID,"; //4
                    q += "SdTransactions.CreditNotePaid,"; //5
                    q += "SdTransactions.ExpenseTypeID "; //6
                    q += "FROM SdTransactions WITH (NOLOCK)";
                    q += " WHERE SdTransactions.ReservationID = " +
                              pResID.ToString() + " AND " +
                              (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
                              " AND SdTransactions.Cancel_TransactionID IS NULL" +
                              " AND SdTransactions.ExpenseTypeID IS NOT NULL" +
                              " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                              " ORDER BY DateEffective";

                    DB.CreateCommand(q);
                    using (DbDataReader dr = DB.ExecuteReader(true).Result)
                    {
                        while (dr.Read())
                        {
                            pResAllocDetails.DebtorExpenses.Add(new DebtorTrans()
                            {
                                mTransactionID = DB.SQLGetId(dr, 0).Result,
                                mDate = dr.GetDateTime(1),
                                mDescription = DB.SQLGetString(dr, 2).Result,
                                mAmount = DB.SQLGetDecimal(dr, 3).Result,
                                mReservationID = DB.SQLGetId(dr, 4).Result,
                                mCreditNotePaid = dr.GetBoolean(5),
                                mExpenseTypeID = DB.SQLGetId(dr, 6).Result,
                                mType = TransType.Charge
                            });
                        }
                    }

                    // PaymentAllocations holds the allocated, payment-flagged links between this
                    // debtor's invoices for the reservation and live payment or expense
                    // transactions, one entry per link, with the amount allocated to each invoice.
                    pResAllocDetails.PaymentAllocations = new List<DebtorTrans>();
                    q = "SELECT SxInvoiceTransaction.TransactionID,"; //0
                    q += "SxInvoiceTransaction.InvoiceID,"; //1
                    q += "SxInvoiceTransaction.Amount,"; //2
                    q += "SdTransactions.Comments,"; //3
                    q += "SdTransactions.ExpenseTypeID "; //4
                    q += "FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN " +
                              " SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=" +
                              "SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON " +
                              "SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID";
                    // The query has no ORDER BY, so the rows come back in whatever order the
                    // server returns them.
                    q += " WHERE SdInvoices.ReservationID=" + pResID.ToString() + " AND " +
                             (pAccountID > 0 ? "SdInvoices.AccountID=" + pAccountID.ToString() : "SdInvoices.ContactID=" + pContactID.ToString()) +
                             (" AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false)) +
                             (" AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)) +
                             (" AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true)) +
                             (" AND SdTransactions.Cancel_TransactionID IS NULL" +
                             " AND (SdTransactions.PaymentTypeID IS NOT NULL OR " +
                             " (SdTransactions.ExpenseTypeID IS NOT NULL))" +
                             " AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) +
                             " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                             " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                             " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true));

                    DB.CreateCommand(q);
                    using (DbDataReader dr = DB.ExecuteReader(true).Result)
                    {
                        while (dr.Read())
                        {
                            // The query selects no date, so mDate is fixed at
                            // SqlDateTime.MinValue. The amount is read from column 2 and the
                            // invoice id from column 1. A row whose ExpenseTypeID reads as a
                            // positive id is typed Charge, and any other row is typed Pay.
                            pResAllocDetails.PaymentAllocations.Add(new DebtorTrans()
                            {
                                mTransactionID = DB.SQLGetId(dr, 0).Result,
                                mDate = SqlDateTime.MinValue.Value,
                                mDescription = DB.SQLGetString(dr, 3).Result,
                                mAmount = DB.SQLGetDecimal(dr, 2).Result,
                                mInvoiceID = DB.SQLGetId(dr, 1).Result,
                                mType = DB.SQLGetId(dr,4).Result > 0 ? TransType.Charge : TransType.Pay
                            });
                        }
                    }

                    // IsStatement adds a rebuilt expense list and the commission list. Both
                    // branches then return, which leaves the using block and disposes the handler.
                    if (pResAllocDetails.IsStatement)
                    {
                        // DebtorExpenses is replaced by a list built with the same filter as
                        // before but without ExpenseTypeID, so mExpenseTypeID keeps its default
                        // value on these entries.
                        pResAllocDetails.DebtorExpenses = new List<DebtorTrans>();
                        q = "SELECT SdTransactions.TransactionID," +
                            "SdTransactions.DateEffective," +
                            "SdTransactions.Comments," +
                            "SdTransactions.Amount," +
                            "SdTransactions.ReservationID," +
                            "SdTransactions.CreditNotePaid " +
                            "FROM SdTransactions WITH (NOLOCK)" +
                            " WHERE SdTransactions.ReservationID=" +
                                pResID.ToString() + " AND " +
                                (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
                                " AND SdTransactions.Cancel_TransactionID IS NULL" +
                                " AND SdTransactions.ExpenseTypeID IS NOT NULL" +
                                " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                                " ORDER BY DateEffective";

                        DB.CreateCommand(q);
                        using (DbDataReader dr = DB.ExecuteReader(true).Result)
                        {
                            while (dr.Read())
                            {
                                pResAllocDetails.DebtorExpenses.Add(new DebtorTrans()
                               {
                                   mTransactionID = DB.SQLGetId(dr, 0).Result,
                                   mDate = dr.GetDateTime(1),
                                   mDescription = DB.SQLGetString(dr, 2).Result,
                                   mAmount = DB.SQLGetDecimal(dr, 3).Result,
                                   mReservationID = DB.SQLGetId(dr, 4).Result,
                                   mCreditNotePaid = dr.GetBoolean(5),
                                   mType = TransType.Charge
                               });
                            }
                        }

                        // Commissions are expense transactions of type Accommodation or
                        // ExtraBookingCommission, or of type OTA_Commission only when
                        // CommissionPaid is set. Those with a live unallocated invoice link are
                        // again left out, and the rows are ordered by transaction id.
                        pResAllocDetails.DebtorCommisionsPaid = new List<DebtorCommTrans>();
                        q = "SELECT SdTransactions.DateEffective,"; //0
                        // Column 1 is the creation date of the transaction whose
                        // Comm_TransactionID points back to this one.
                        q += "(SELECT C.DateCreated FROM SdTransactions C WITH (NOLOCK) WHERE C.Comm_TransactionID=SdTransactions.TransactionID),"; //1
                        q += "SdTransactions.Comments,"; //2
                        q += "SdTransactions.Amount,"; //3
                        q += "SdTransactions.CommissionPaid "; //4
                        q += "FROM SdTransactions WITH (NOLOCK)";
                        q += " WHERE SdTransactions.ReservationID = " +
                                  pResID.ToString() + " AND " +
                                  (pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID.ToString() : "SdTransactions.ContactID = " + pContactID.ToString() + " AND SdTransactions.AccountID IS NULL") +
                                  " AND SdTransactions.Cancel_TransactionID IS NULL" +
                                  " AND SdTransactions.ExpenseTypeID IS NOT NULL" +
                                  " AND (SdTransactions.ExpenseTypeID = " + ((int)eTransExpenseTypes.Accommodation).ToString() +
                                  " OR SdTransactions.ExpenseTypeID = " + ((int)eTransExpenseTypes.ExtraBookingCommission).ToString() +
                                  " OR (SdTransactions.ExpenseTypeID = " + ((int)eTransExpenseTypes.OTA_Commission).ToString() + " AND CommissionPaid=" + DatabaseHandler.SQLBoolean(true) + ")) "+
                                  " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") " +
                                  " ORDER BY SdTransactions.TransactionID";

                        DB.CreateCommand(q);
                        using (DbDataReader dr = DB.ExecuteReader(true).Result)
                        {
                            while (dr.Read())
                            {
                                // When no such transaction exists, the paid date falls back to
                                // today's date from Methods.GetCurrentDate. mIsPaid is read
                                // directly from CommissionPaid and must not be NULL.
                                DebtorCommTrans comm = new DebtorCommTrans()
                                {
                                    mDate = dr.GetDateTime(0),
                                    mDatePaid = dr.IsDBNull(1) ? Methods.GetCurrentDate().Date : dr.GetDateTime(1),
                                    mDescription = DB.SQLGetString(dr, 2).Result,
                                    mAmount = DB.SQLGetDecimal(dr, 3).Result,
                                    mIsPaid = dr.GetBoolean(4)
                                };
                                pResAllocDetails.DebtorCommisionsPaid.Add(comm);
                            }
                        }
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure inside, including a SQL error or a NULL read by GetDateTime or
                // GetBoolean, surfaces as this exception with the original kept as InnerException.
                throw new Exception("Could not load details", ex);
            }
        }

        /// <summary>
        /// Appends one InvoiceDetailsStruct for each matching non-cancelled invoice to
        /// pInvDetailsList, which must already exist and is not cleared first. pResID and pID each
        /// narrow the set only when above zero, so with both at zero every non-cancelled invoice is
        /// returned.
        /// </summary>
        public static void LoadInvoiceDetailsForGuestOrAcc(int pResID, int pID, bool pIsAccount, ref List<InvoiceDetailsStruct> pInvDetailsList, bool pOnlyAllocated, bool pGroup)
        {
            try
            {
                string q = "SELECT SdInvoices.InvoiceID,";	//0
                // With pOnlyAllocated, Payments and Expenses count only allocated links; otherwise
                // they count every non-cancelled link to a live transaction.
                q += "IsNULL((SELECT SUM(i.Amount) " +
                        "FROM " +
                        "SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN " +
                        "SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                        " WHERE i.IsCancelled=  0" +
                        " AND t.Cancel_TransactionID IS NULL " +
                        "AND i.InvoiceID=SdInvoices.InvoiceID " +
                        "AND t.PaymentTypeID IS NOT NULL" + (pOnlyAllocated ? " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) : "") + " ), 0) AS Payments,";	//1
                // Expenses also leave out transactions that carry a WriteOff_InvoiceID.
                q += "ISNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                        "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                        " AND t.Cancel_TransactionID IS NULL " +
                        "AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL" + (pOnlyAllocated ? " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) : "") +
                        " AND t.WriteOff_InvoiceID IS NULL), 0) AS Expenses,";	//2
                // Total does not depend on pOnlyAllocated and always sums only the non-allocated
                // links.
                q += "IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
                        "WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                        " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) +
                        " AND t.Cancel_TransactionID IS NULL" +
                        " AND i.InvoiceID=SdInvoices.InvoiceID)" +
                            ", 0) AS Total,"; //3

                q += "ISNULL((SELECT SUM(i.Amount) " +
                            "FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN " +
                            "SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID" +
                            " WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                            " AND t.Cancel_TransactionID IS NULL" +
                            " AND i.InvoiceID=SdInvoices.InvoiceID" +
                            " AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL), 0) AS Charges";	//4
                // pGroup turns pResID into a group reservation id that matches every reservation
                // whose Group_ReservationID equals it, which is why the reservation table is
                // joined. pIsAccount chooses AccountID over ContactID as the column that pID
                // filters. Example: pResID 12, pGroup true and pID 0 list the invoices of all
                // reservations in group 12 for any debtor.
                q += " FROM SdInvoices WITH (NOLOCK) " +
                        " FULL OUTER JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID" +
                        " WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                        (pResID > 0 ? pGroup ? " AND SdReservations.Group_ReservationID=" + pResID.ToString() : " AND SdInvoices.ReservationID=" + pResID.ToString() : "") +
                         (pID > 0 ? pIsAccount ? " AND SdInvoices.AccountID = " + pID.ToString() : " AND SdInvoices.ContactID = " + pID.ToString() : "") +
                         " ORDER BY SdInvoices.IssueDate";

                // The SQL is built before the handler is opened, so the connection is held only
                // while the rows are read.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(q);
                    using (DbDataReader dr = DB.ExecuteReader(true).Result)
                    {
                        while (dr.Read())
                        {
                            pInvDetailsList.Add(new InvoiceDetailsStruct()
                            {
                                InvoiceID = DB.SQLGetId(dr, 0).Result,                                
                                Payments = DB.SQLGetDecimal(dr, 1).Result,
                                Expenses = DB.SQLGetDecimal(dr, 2).Result,
                                Total = DB.SQLGetDecimal(dr, 3).Result, 
                                Charges = DB.SQLGetDecimal(dr, 4).Result
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load invoices for guest or account", ex);
            }
        }

        /// <summary>
        /// Returns a DataTable of transactions for a verification check, or a single count when
        /// pDoCount is true. With pVerifyZeroValueAccom the SQL text comes from
        /// getVerificationTransStatusSQLString; otherwise it is built here. Parameters are bound
        /// only after the text is complete, so every parameter name the text uses must be added
        /// below.
        /// </summary>
        public async static Task<DataTable> GetVerificationTransactionsDataTable(bool pDoCount, TransactionsVerifyStruct pTransVerify )
        {
            DataTable verificationTransTable = new DataTable();
            StringBuilder strSQLCommand = new StringBuilder();
            try
            {
                if (pTransVerify.pVerifyZeroValueAccom)
                {
                    // The third argument is true when either the start date or the end date is
                    // unset, that is, equal to DateTime.MinValue.
                    strSQLCommand.Append(getVerificationTransStatusSQLString(false, pDoCount, pTransVerify.pStartDate.Date == DateTime.MinValue.Date || pTransVerify.pEndDate.Date == DateTime.MinValue.Date));
                }
                else
                {
                    // Count mode selects only COUNT, so the result is one row with one column.
                    if (pDoCount)
                    { strSQLCommand.Append("SELECT COUNT(T.ReservationID)"); }
                    else
                    {
                        strSQLCommand.Append("SELECT T.ReservationID");
                        // A transaction with no account shows 'Guest' as the debtor name. The type
                        // column takes the payment type name for payments and the expense type
                        // name for all other rows.
                        strSQLCommand.Append(",ISNULL((SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID = T.AccountID),'Guest')");
                        strSQLCommand.Append(",CASE WHEN T.PaymentTypeID IS NOT NULL THEN (SELECT P.Name FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) ELSE (SELECT E.Name FROM SdlExpenseTypes E WHERE E.ExpenseTypeID = T.ExpenseTypeID) END");
                        strSQLCommand.Append(",T.Amount");
                    }
                    strSQLCommand.Append(" FROM SdTransactions T WITH (NOLOCK)");
                    strSQLCommand.Append(" WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IS NOT NULL");
                    // Only transactions of active reservations that departed before @CurrentDate
                    // qualify; for an inactive or missing reservation the subquery yields NULL,
                    // the comparison is not true and the row drops out.
                    strSQLCommand.Append(" AND (SELECT R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationID = T.ReservationID) < @CurrentDate");
                    // When neither pPayments nor pExpenses is set, no type condition is added, so
                    // charge transactions are included as well.
                    if (pTransVerify.pPayments && pTransVerify.pExpenses)
                    { strSQLCommand.Append(" AND ((T.PaymentTypeID IS NOT NULL) OR (T.ExpenseTypeID IS NOT NULL))"); } //Payments and Expenses 
                    else if (pTransVerify.pPayments)
                    { strSQLCommand.Append(" AND T.PaymentTypeID IS NOT NULL"); } //Payments only
                    else if (pTransVerify.pExpenses)
                    { strSQLCommand.Append(" AND T.ExpenseTypeID IS NOT NULL"); } //Expenses only
                    // Unlike the reservation loader, this drops any transaction that has a
                    // non-cancelled invoice link, whether allocated or not.
                    strSQLCommand.Append(" AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")");
                    // A set start date keeps only transactions effective on or before that date,
                    // which is bound through @DateArrival.
                    if (pTransVerify.pStartDate.Date != DateTime.MinValue.Date)
                    { strSQLCommand.Append(" AND T.DateEffective <= @DateArrival"); } //Arrival Date filter

                    // Ordering is skipped in count mode because the aggregate returns a single
                    // row.
                    if (!pDoCount)
                    { strSQLCommand.Append(" ORDER BY T.AccountID,T.ReservationID"); }
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQLCommand.ToString());
                    // The timeout is set to 0; an ADO.NET CommandTimeout of 0 waits without a
                    // limit.
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    // DateTime.MinValue, in year 1, is below the range of the SQL datetime type,
                    // so an unset start date is sent as SqlDateTime.MinValue. @DateArrival is
                    // bound even when the text has no date filter.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pTransVerify.pStartDate.Date == DateTime.MinValue ? SqlDateTime.MinValue.Value : pTransVerify.pStartDate.Date, ParameterDirection.Input);
                    // @DateDepart is bound only in the zero-value accommodation mode; the SQL
                    // built here for the other mode does not use it.
                    if (pTransVerify.pVerifyZeroValueAccom)
                    { DB.AddParameter("@DateDepart", DbType.DateTime, pTransVerify.pEndDate.Date == DateTime.MinValue ? SqlDateTime.MinValue.Value : pTransVerify.pEndDate.Date, ParameterDirection.Input); }

                    DataSet dataSet = new DataSet();
                    // The adapter from DB.CreateAdapter fills the DataSet. Only the first table is
                    // returned, and an empty DataTable is returned when no table was produced.
                    using (DbDataAdapter adapter = await DB.CreateAdapter()) { adapter.Fill(dataSet); }
                    if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                    { verificationTransTable = dataSet.Tables[0]; }
                }

            }
            catch (Exception ex)
            {
                // Errors are rethrown with this message and the original exception as
                // InnerException; on success the method returns a DataTable and never null.
                throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex);
            }
            return verificationTransTable;
        }
    }
}
