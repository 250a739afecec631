/*
 * Builds a debtor ageing report as of a cut-off date, and gathers a debtor's uninvoiced
 * reservation balances. GetDebtorAgeingAnalysis puts several SELECT statements into one SQL batch,
 * and its flags switch some of them on or off. Every statement returns the same nine columns: ids,
 * account and contact names, an amount, an ageing date, comments and the reservation's IsActive
 * flag. Each result set is read in turn, each row's amount goes into an age bucket, and rows for
 * the same debtor are merged through a dictionary of list positions. readDebtorName picks each
 * row's display name, and LoadDebtorUnInvoiced adds two concurrent loads onto a running total.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Returns one DebtorAgeing per debtor with a non-zero total balance, in the order each
        /// debtor first appears in the batch's results. Rows come from invoice-linked transactions,
        /// unlinked payments and the unallocated remainder of allocated payments. Unlinked and
        /// part-allocated expenses are added only when pIncludeUnallocatedExpenses is set.
        /// Account-credit payments are added only when pIncludeRetainCredit is set, and unlinked
        /// product or levy charges only when pIncludeUnInvoicedTrans is set. Any failure is
        /// rethrown wrapped in a single exception.
        /// </summary>
        public static async Task<List<DebtorAgeing>> GetDebtorAgeingAnalysis(bool pIncludeGuests, DateTime pDate, bool pIncludeUnallocatedExpenses, bool pExcludeDeposits, bool pIncludeRetainCredit, bool pIncludeUnInvoicedTrans = false)
        {
            string SQL = "";
            List<DebtorAgeing> debtors = new List<DebtorAgeing>();
            // Maps a debtor key to that debtor's position in debtors, so rows from any result set,
            // in any order, add into one entry.
            Dictionary<string, int> debtorIndex = new Dictionary<string, int>();

            // Accounts and contacts come from shared tables whose names are looked up here and put
            // straight into every statement's joins.
            string sharedAccounts = SdlCache.GetSharedTableName("SdAccounts");
            string sharedContacts = SdlCache.GetSharedTableName("SdContacts");

            try
            {
                // Moves the cut-off to one second before the next midnight, so anything dated at
                // any time on the given day passes the <=@Date tests below.
                pDate = pDate.Date.AddDays(1).AddSeconds(-1);
                // First result set: invoice-linked transactions, summed per debtor and per invoice
                // IssueDate, so they age by the invoice's issue date. A link counts if it is
                // unallocated, or if it is allocated with the link created by the cut-off and the
                // payment banked (or expense effective) by then. Links to cancelled invoices or
                // invoices issued after the cut-off are excluded. Non-payment transactions must
                // also be effective by the cut-off.
                SQL = "select i.AccountID,i.ReservationID,i.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),SUM(x.Amount),i.IssueDate,A.Comment AS Comments,Res.IsActive " +
                "FROM SxInvoiceTransaction AS x WITH (NOLOCK) " +
                "INNER JOIN SdTransactions AS t WITH (NOLOCK) ON x.TransactionID=t.TransactionID " +
                "INNER JOIN SdInvoices AS i WITH (NOLOCK) ON x.TransactionID=t.TransactionID " +
                "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = i.AccountID " +
                "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = i.ContactID " +
                "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = i.ReservationID " +
                  "WHERE x.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL " +
                  " AND (x.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " or (x.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ((t.PaymentTypeID IS NOT NULL AND t.BankDate<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) and x.DateCreated<=@Date)) " +
                  "AND ((t.PaymentTypeID IS NOT NULL) OR ((T.PaymentTypeID IS NULL) AND (t.DateEffective<=@Date))) " +
                  "AND x.InvoiceID=i.InvoiceID AND i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND i.IssueDate<=@Date";

                // With deposits excluded, a payment in this set counts only once it is both
                // effective and banked by the cut-off.
                if (pExcludeDeposits)
                {
                    SQL += " AND (t.PaymentTypeID IS NULL OR (t.PaymentTypeID IS NOT NULL AND t.DateEffective<=@Date AND t.BankDate<=@Date))";
                }

                // Guests are rows with a reservation but no account; without pIncludeGuests only
                // account-holder rows are kept.
                if (pIncludeGuests)
                {
                    SQL += " AND ((i.AccountID IS NOT NULL) OR (i.ReservationID IS NOT NULL))";
                }
                else
                {
                    SQL += " AND i.AccountID IS NOT NULL";
                }

                // HAVING drops groups that net to zero. The later merge does not depend on this
                // ORDER BY, because it looks debtors up by key.
                SQL += " GROUP BY i.AccountID,i.ReservationID, i.ContactID, i.IssueDate, A.Name, A.Comment, C.Firstname, C.Lastname, Res.IsActive HAVING SUM(x.Amount) <> 0 ORDER BY i.AccountID,i.ReservationID,i.ContactID";

                // Second result set: payments created by the cut-off that are not account credits
                // and have no counting invoice link, aged by BankDate.
                SQL += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.BankDate,A.Comment AS Comments,Res.IsActive " +
                      "FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                      "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                      "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                      "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                      "WHERE SdTransactions.Cancel_TransactionID IS NULL";

                // With deposits excluded, unlinked payments not yet effective by the cut-off are
                // also dropped.
                if (pExcludeDeposits)
                {
                    SQL += " AND SdTransactions.DateEffective<=@Date";
                }

                if (pIncludeGuests)
                {
                    SQL += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                }
                else
                {
                    SQL += " AND SdTransactions.AccountID IS NOT NULL";
                }

                // The NOT IN subquery treats a payment as linked if it has an uncancelled link
                // that is either unallocated to an uncancelled invoice issued by the cut-off, or
                // allocated and created by the cut-off. Links made after the cut-off leave the
                // payment in this set.
                SQL += " AND SdTransactions.DateCreated<=@Date AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID<>" + ((int)TransactionPaymentTypes.AccountCredit) + " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID" +
                      " FROM SxInvoiceTransaction WITH (NOLOCK) " +
                      " WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ((SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.InvoiceID in (select sdinvoices.invoiceid from sdinvoices where sdinvoices.iscancelled=" + DatabaseHandler.SQLBoolean(false) + " and sdinvoices.issuedate<=@Date)) OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)))";

                SQL += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.BankDate,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                                " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";

                // Unlinked expenses, aged by DateEffective rather than BankDate, are added as
                // their own result set only when requested.
                if (pIncludeUnallocatedExpenses)
                {
                    SQL += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.DateEffective,A.Comment AS Comments,Res.IsActive " +
                              "FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                              "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                              "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                              "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                              "WHERE SdTransactions.Cancel_TransactionID IS NULL";

                    if (pIncludeGuests)
                    {
                        SQL += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        SQL += " AND SdTransactions.AccountID IS NOT NULL";
                    }

                    // Uses the same linked-as-of-cut-off test as the unlinked payment set, but for
                    // transactions that have an ExpenseTypeID.
                    SQL += " AND SdTransactions.DateEffective<=@Date AND SdTransactions.ExpenseTypeID IS NOT NULL " +
                            "AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID" +
                        " FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ((SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.InvoiceID in (select sdinvoices.invoiceid from sdinvoices where sdinvoices.iscancelled=" + DatabaseHandler.SQLBoolean(false) + " and sdinvoices.issuedate<=@Date)) OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)))";

                    SQL += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateEffective,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                                    " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // Next result set: payments with at least one allocated link, reported as the
                // amount minus the allocations created by the cut-off. Example: a payment of 500
                // with allocations of 300 before the cut-off and 100 after it gives 500 - 300 =
                // 200, aged by BankDate.
                SQL += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount) - (select SUM(SxInvoiceTransaction.amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date),SdTransactions.BankDate,A.Comment AS Comments,Res.IsActive " +
                      "FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                      "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                      "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                      "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                      "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID is not null and SdTransactions.DateCreated<=@Date AND SdTransactions.PaymentTypeID<>" + ((int)TransactionPaymentTypes.AccountCredit);

                if (pExcludeDeposits)
                {
                    SQL += " AND SdTransactions.DateEffective<=@Date";
                }

                if (pIncludeGuests)
                {
                    SQL += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                }
                else
                {
                    SQL += " AND SdTransactions.AccountID IS NOT NULL";
                }

                // The IN subquery has no date filter, so any uncancelled allocated link qualifies
                // a payment. Only the subtraction above is limited to links created by the
                // cut-off.
                SQL += " AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) " +
                                        "WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ")";

                // TransactionID is in the GROUP BY because the subtracted allocation total is per
                // transaction, so each payment gives its own row.
                SQL += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.BankDate,SdTransactions.TransactionID,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                      "HAVING (sum(SdTransactions.Amount) - (select SUM(amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)) <> 0 " +
                      "ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";

                // Same remainder calculation as the allocated payment set, but for expenses, aged
                // by DateEffective; it runs only when unallocated expenses are requested.
                if (pIncludeUnallocatedExpenses)
                {
                    SQL += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount) - (select SUM(SxInvoiceTransaction.amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date),SdTransactions.DateEffective,A.Comment AS Comments,Res.IsActive " +
                              "FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                              "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                              "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                              "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                              "WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID is not null and SdTransactions.DateEffective<=@Date";

                    if (pIncludeGuests)
                    {
                        SQL += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        SQL += " AND SdTransactions.AccountID IS NOT NULL";
                    }

                    SQL += " AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) " +
                        "WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ")";

                    SQL += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateEffective,SdTransactions.TransactionID,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                    "HAVING (sum(SdTransactions.Amount) - (select SUM(amount) from SxInvoiceTransaction where SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID and SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)) <> 0 " +
                    "ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // Account-credit payments are left out of both payment sets above and reported
                // here only on request, aged by DateCreated.
                if (pIncludeRetainCredit)
                {
                    SQL += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.DateCreated,A.Comment AS Comments,Res.IsActive " +
                    "FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                    "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                    "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                     "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                    "WHERE SdTransactions.Cancel_TransactionID IS NULL";

                    if (pIncludeGuests)
                    {
                        SQL += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        SQL += " AND SdTransactions.AccountID IS NOT NULL";
                    }

                    // Account-credit payments that are already linked as of the cut-off are
                    // excluded by the same NOT IN test used for the unlinked payment set.
                    SQL += " AND SdTransactions.DateCreated<=@Date AND SdTransactions.PaymentTypeID=" + ((int)TransactionPaymentTypes.AccountCredit) + " AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID" +
                          " FROM SxInvoiceTransaction WITH (NOLOCK) " +
                          " WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ((SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.InvoiceID in (select sdinvoices.invoiceid from sdinvoices where sdinvoices.iscancelled=" + DatabaseHandler.SQLBoolean(false) + " and sdinvoices.issuedate<=@Date)) OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)))";

                    SQL += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateCreated,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                                    " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // These charges are aged by DateEffective and must be effective by the cut-off.
                if (pIncludeUnInvoicedTrans)
                {//Include individual reservation transactions that have not been invoiced by their parent transaction
                    SQL += " select SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,ISNULL(A.Name,''),ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),sum(SdTransactions.Amount),SdTransactions.DateEffective,A.Comment AS Comments,Res.IsActive " +
                                                                      "FROM SdTransactions AS SdTransactions WITH (NOLOCK) " +
                                                                      "LEFT JOIN " + sharedAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                                                                      "LEFT JOIN " + sharedContacts + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                                                                      "LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID " +
                                                                      "WHERE SdTransactions.Cancel_TransactionID IS NULL";

                    if (pIncludeGuests)
                    {
                        SQL += " AND ((SdTransactions.AccountID IS NOT NULL) OR (SdTransactions.ReservationID IS NOT NULL))";
                    }
                    else
                    {
                        SQL += " AND SdTransactions.AccountID IS NOT NULL";
                    }

                    // Only transactions that have a ProductID or a LevyID are taken, and only if
                    // no link counts as of the cut-off.
                    SQL += " AND SdTransactions.DateEffective<=@Date AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
                            "AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK)" +
                            " WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND ((SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " and SxInvoiceTransaction.InvoiceID in (select sdinvoices.invoiceid from sdinvoices where sdinvoices.iscancelled=" + DatabaseHandler.SQLBoolean(false) + " and sdinvoices.issuedate<=@Date)) OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)))";

                    SQL += " GROUP BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,SdTransactions.DateEffective,A.Name,A.Comment,C.Firstname,C.Lastname,Res.IsActive " +
                                                    " HAVING SUM(SdTransactions.Amount) <> 0 ORDER BY SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID";
                }

                // The database handle and its reader are disposed when reading ends, including
                // when a read throws.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);

                    DB.SetCommandTimeout(0);
                    // The one @Date parameter serves every statement in the batch, so every date
                    // test uses the same end-of-day cut-off.
                    DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);

                    // The first result set is read by the loop below, and any later sets by the
                    // NextResultAsync loop. Both loops rely on every statement keeping the same
                    // nine-column layout.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            DebtorAgeing debtor = new DebtorAgeing();
                            debtor.AccountID = await DB.SQLGetId(SQLdta, 0);
                            debtor.ReservationID = await DB.SQLGetId(SQLdta, 1);
                            debtor.ContactID = await DB.SQLGetId(SQLdta, 2);
                            // Columns 3 and 4 are the account name and the joined contact name.
                            // readDebtorName chooses between them.
                            debtor.DebtorName = await readDebtorName(SQLdta, 3, 4);

                            // A NULL amount is treated as 0, so the row still creates or finds its
                            // debtor entry but changes no totals.
                            decimal amount = await SQLdta.IsDBNullAsync(5) ? 0 : SQLdta.GetDecimal(5);
                            // A NULL ageing date becomes DateTime.MinValue, which is older than
                            // every cut-off, so that amount always lands in Days120.
                            DateTime invDate = await SQLdta.IsDBNullAsync(6) ? DateTime.MinValue : SQLdta.GetDateTime(6);

                            debtor.Comments = await DB.SQLGetString(SQLdta, 7);
                            // An existing "(Cancelled)" in the name stops a second suffix. The
                            // suffix is added only when the joined reservation exists and its
                            // IsActive is false; a NULL flag, meaning no reservation, leaves the
                            // name unchanged.
                            if (!debtor.DebtorName.Contains("(Cancelled)"))
                            {
                                if (!await SQLdta.IsDBNullAsync(8))
                                {
                                    if (!SQLdta.GetBoolean(8))
                                    {
                                        debtor.DebtorName += " (Cancelled)";
                                    }
                                }
                            }

                            // Each new row starts at zero, so Balance and exactly one bucket both
                            // equal this row's amount before any merge.
                            debtor.Balance += amount;

                            // Buckets are tested from oldest to newest, and each test includes its
                            // boundary. Example: an item dated exactly two months before the
                            // cut-off fails the -4 and -3 tests and passes -2, so it goes to
                            // Days60. One dated two weeks before goes to Current.
                            if (invDate <= pDate.AddMonths(-4))
                            {
                                debtor.Days120 += amount;
                            }
                            else if (invDate <= pDate.AddMonths(-3))
                            {
                                debtor.Days90 += amount;
                            }
                            else if (invDate <= pDate.AddMonths(-2))
                            {
                                debtor.Days60 += amount;
                            }
                            else if (invDate <= pDate.AddMonths(-1))
                            {
                                debtor.Days30 += amount;
                            }
                            else
                            {
                                debtor.Current += amount;
                            }

                            // Account holders merge by account alone, whatever their reservation
                            // or contact. Rows with AccountID zero or less merge per reservation
                            // and contact pair, so one reservation with two contacts gives two
                            // entries.
                            string key = debtor.AccountID <= 0 ? "G" + debtor.ReservationID + "_" + debtor.ContactID : "A" + debtor.AccountID;
                            int index;
                            // On a repeat key only the money fields are added in. The name,
                            // comments and ids of the first row seen for that debtor are kept.
                            if (debtorIndex.TryGetValue(key, out index))
                            {
                                DebtorAgeing existing = debtors[index];
                                existing.Balance += debtor.Balance;
                                existing.Days120 += debtor.Days120;
                                existing.Days90 += debtor.Days90;
                                existing.Days60 += debtor.Days60;
                                existing.Days30 += debtor.Days30;
                                existing.Current += debtor.Current;
                                // Writing the copy back keeps the new sums even if DebtorAgeing is
                                // a value type, where changing the local copy alone would be lost.
                                debtors[index] = existing;
                            }
                            else
                            {
                                // The entry's index is recorded before the Add, while Count still
                                // equals the new item's position.
                                debtorIndex[key] = debtors.Count;
                                debtors.Add(debtor);
                            }
                        }//While

                        // Reads each later result set, whichever optional statements were added,
                        // and applies the same row handling as the first loop so all sets merge
                        // into the same debtor entries.
                        while (await SQLdta.NextResultAsync())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                DebtorAgeing debtor = new DebtorAgeing();
                                debtor.AccountID = await DB.SQLGetId(SQLdta, 0);
                                debtor.ReservationID = await DB.SQLGetId(SQLdta, 1);
                                debtor.ContactID = await DB.SQLGetId(SQLdta, 2);
                                debtor.DebtorName = await readDebtorName(SQLdta, 3, 4);

                                decimal amount = await SQLdta.IsDBNullAsync(5) ? 0 : SQLdta.GetDecimal(5);
                                DateTime invDate = await SQLdta.IsDBNullAsync(6) ? DateTime.MinValue : SQLdta.GetDateTime(6);

                                debtor.Comments = await DB.SQLGetString(SQLdta, 7);
                                if (!debtor.DebtorName.Contains("(Cancelled)"))
                                {
                                    if (!await SQLdta.IsDBNullAsync(8))
                                    {
                                        if (!SQLdta.GetBoolean(8))
                                        {
                                            debtor.DebtorName += " (Cancelled)";
                                        }
                                    }
                                }

                                debtor.Balance += amount;

                                if (invDate <= pDate.AddMonths(-4))
                                {
                                    debtor.Days120 += amount;
                                }
                                else if (invDate <= pDate.AddMonths(-3))
                                {
                                    debtor.Days90 += amount;
                                }
                                else if (invDate <= pDate.AddMonths(-2))
                                {
                                    debtor.Days60 += amount;
                                }
                                else if (invDate <= pDate.AddMonths(-1))
                                {
                                    debtor.Days30 += amount;
                                }
                                else
                                {
                                    debtor.Current += amount;
                                }

                                // Same key rule as for the first result set, so a debtor seen in
                                // any earlier set is found here and added to.
                                string key = debtor.AccountID <= 0 ? "G" + debtor.ReservationID + "_" + debtor.ContactID : "A" + debtor.AccountID;
                                int index;
                                if (debtorIndex.TryGetValue(key, out index))
                                {
                                    DebtorAgeing existing = debtors[index];
                                    existing.Balance += debtor.Balance;
                                    existing.Days120 += debtor.Days120;
                                    existing.Days90 += debtor.Days90;
                                    existing.Days60 += debtor.Days60;
                                    existing.Days30 += debtor.Days30;
                                    existing.Current += debtor.Current;
                                    debtors[index] = existing;
                                }
                                else
                                {
                                    debtorIndex[key] = debtors.Count;
                                    debtors.Add(debtor);
                                }
                            }//While
                        }//While - More results
                    }//Using
                }//Using
            }
            catch (Exception e)
            {
                // Every failure, including SQL errors, timeouts and cast errors, comes out as this
                // one exception, with the cause kept as its inner exception.
                throw new Exception("Could not load ageing", e);
            }

            // Debtors whose total nets to zero are dropped even if their buckets are not zero, for
            // example +100 in Days120 and -100 in Current.
            return debtors.Where(D => D.Balance != 0).ToList();
        }

        /// <summary>
        /// Returns the account name if it is not null or whitespace, otherwise the contact name if
        /// it is not null or whitespace, otherwise "Unspecified".
        /// </summary>
        private static async Task<string> readDebtorName(DbDataReader pReader, int pAccountNameCol, int pContactNameCol)
        {
            // The query sends '' when there is no account, so the whitespace check below, not this
            // NULL check, usually moves rows without an account on to the contact name.
            if (!await pReader.IsDBNullAsync(pAccountNameCol))
            {
                string accountName = pReader.GetString(pAccountNameCol);
                if (!string.IsNullOrWhiteSpace(accountName))
                {
                    return accountName;
                }
            }

            // The contact column is built as first name + ' ' + last name, so with no contact it
            // is a single space. That is whitespace, which leads to "Unspecified".
            if (!await pReader.IsDBNullAsync(pContactNameCol))
            {
                string contactName = pReader.GetString(pContactNameCol);
                if (!string.IsNullOrWhiteSpace(contactName))
                {
                    return contactName;
                }
            }

            return "Unspecified";
        }

        /// <summary>
        /// Returns the uninvoiced and partially invoiced reservation entries for one account and
        /// date range, with RunningTotal equal to pRunningTotal plus every returned entry's
        /// Balance. Example: a starting total of 100 and balances of 20 and -5 give 115.
        /// </summary>
        public static async Task<DebtorUninvoicedReservationsStruct> LoadDebtorUnInvoiced(int pAccountID, DateTime pStartDate, DateTime pEndDate, decimal pRunningTotal, bool pCustomChecked)
        {
            DebtorUninvoicedReservationsStruct debtorReseres = new DebtorUninvoicedReservationsStruct();
            debtorReseres.RunningTotal = pRunningTotal;
            debtorReseres.DebtorReservations = new List<DebtorUninvoicedReservations>();

            // Both loads are started before either is awaited, so their queries run at the same
            // time.
            var uninvoicedTask = loadUnInvoicedCharges(pAccountID, pStartDate, pEndDate, pCustomChecked);
            var partialTask = loadPartiallyInvoiced(pAccountID, pStartDate, pEndDate, pCustomChecked);
            // WhenAll finishes only after both tasks end and rethrows a fault from either, so
            // reading .Result below does not block.
            await Task.WhenAll(uninvoicedTask, partialTask);

            // Uninvoiced entries are added first and partially invoiced ones after them, so the
            // list keeps that order.
            foreach (DebtorUninvoicedReservations resV in uninvoicedTask.Result)
            {
                debtorReseres.RunningTotal += resV.Balance;
                debtorReseres.DebtorReservations.Add(resV);
            }

            // Partially invoiced balances are added into the same running total after the
            // uninvoiced ones.
            foreach (DebtorUninvoicedReservations resV in partialTask.Result)
            {
                debtorReseres.RunningTotal += resV.Balance;
                debtorReseres.DebtorReservations.Add(resV);
            }

            return debtorReseres;
        }
    }
}
