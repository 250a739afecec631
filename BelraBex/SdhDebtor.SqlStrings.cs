/*
 * Builds the SQL for debtor ageing and loads its rows into a list with one entry per debtor. Seven
 * private builders each target one source of debt: account reservation balances, allocated
 * reservation transactions, charges, payments, expenses, invoice allocations and direct guest
 * balances. All seven return the same first eleven columns, so getDebtors can read every one by
 * ordinal. getDebtorsAsync runs one query with a single bound parameter. It then passes each
 * result set to getDebtors, which merges rows into the caller's list by account, reservation and
 * contact, adding each amount to the bucket chosen by totAgeing. GetDebtorAlloctionSQL is public
 * and returns a scalar subquery meant to be embedded in other SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Text;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using Logging;
using NightsbridgePosApi;

namespace BelraBex
{
    public partial class SdhDebtor
    {
        /// <summary>
        /// Returns non-zero balances of reservations billed to an account, counting only
        /// transactions that sit on no live invoice line. The columns are 0 account, 1 reservation,
        /// 2 contact, 3 account name, 4 contact name, 5 group, 6 arrival, 7 account comment, 8
        /// remarks, 9 balance, 10 account type.
        /// </summary>
        private static string reservationsSQL(totAgeing pAgeing, int pAccountID)
        {
            var ac = "";
            // A positive pAccountID narrows the query to one account, while zero or a negative
            // value keeps all accounts. The value is an int, so only digits are concatenated into
            // the SQL.
            if (pAccountID > 0)
                ac = " AND t.AccountID = " + pAccountID.ToString();
            // The inner aggregate takes non-cancelled transactions that carry both an account and
            // a reservation, and skips any transaction linked to a non-cancelled invoice line.
            // HAVING drops a group that nets to exactly zero, such as a 500 charge with a -500
            // payment.
            var aggSql = "SELECT t.AccountID,t.ReservationID,SUM(t.Amount) AS Balance FROM SdTransactions t WITH (NOLOCK) WHERE t.Cancel_TransactionID IS NULL AND t.AccountID IS NOT NULL" + ac + " AND t.ReservationID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=t.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") GROUP BY t.AccountID, t.ReservationID HAVING SUM(t.Amount) <> 0";
            // Column 2 is a literal NULL, so getDebtors keys these rows with contact -1. The
            // filter on R.DateDepart sits after the LEFT JOIN, so a group with no matching
            // reservation row has a NULL DateDepart and is not returned.
            var strSQL = "SELECT Agg.AccountID,Agg.ReservationID,NULL,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID FROM (" + aggSql + ") AS Agg LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID WHERE (R.DateDepart <= @Date1)";
            // Statement and Days120 are open-ended, so only the upper bound @Date1 applies to
            // them. Every other bucket also requires a departure strictly after @Date2, so the
            // query then references @Date2 as well.
            if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                strSQL += " AND (R.DateDepart > @Date2)";
            // The ordering keeps each account's rows together; getDebtors merges rows by key, so
            // correctness does not depend on this order.
            strSQL += " ORDER BY Agg.AccountID, Agg.ReservationID";
            return strSQL;
        }

        /// <summary>
        /// Uses the same column layout as reservationsSQL, but for account and reservation
        /// transactions that are on a non-cancelled, allocated invoice line. The date window here
        /// tests transaction dates rather than the departure date.
        /// </summary>
        private static string guestDebtorsAllocationsSQL(totAgeing pAgeing, int pAccountID)
        {
            var ac = "";
            if (pAccountID > 0)
                ac = " AND t.AccountID = " + pAccountID.ToString();
            // The upper bound is inclusive here (DateEffective<=@Date1), unlike the strict < used
            // by chargesSQL and expensesSQL.
            var aggSql = "SELECT t.AccountID,t.ReservationID,SUM(t.Amount) AS Balance FROM SdTransactions t WITH (NOLOCK) WHERE t.Cancel_TransactionID IS NULL AND t.AccountID IS NOT NULL" + ac + " AND t.ReservationID IS NOT NULL AND EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=t.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND t.DateEffective<=@Date1";
            // The lower bound tests BankDate rather than DateEffective. A row in a bounded bucket
            // therefore needs an effective date up to @Date1 and a bank date after @Date2.
            if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                aggSql += " AND t.BankDate>@Date2";
            // GROUP BY and HAVING are appended after the optional date filter so that the filter
            // still lands inside the WHERE clause.
            aggSql += " GROUP BY t.AccountID, t.ReservationID HAVING SUM(t.Amount) <> 0";
            // The outer query has no date filter, because the whole window is applied inside the
            // aggregate.
            var strSQL = "SELECT Agg.AccountID,Agg.ReservationID,NULL,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID FROM (" + aggSql + ") AS Agg LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID ORDER BY Agg.AccountID, Agg.ReservationID";
            return strSQL;
        }

        /// <summary>
        /// Returns account charges that have no reservation: transactions with a product or a levy,
        /// an account, no reservation, and no link to any non-cancelled invoice line. Results are
        /// grouped per account and contact.
        /// </summary>
        private static string chargesSQL(totAgeing pAgeing, int pAccountID)
        {
            var ac = "";
            if (pAccountID > 0)
                ac = " AND SdTransactions.AccountID = " + pAccountID.ToString() + " ";
            // ReservationID IS NULL makes column 1 NULL on every row, which getDebtors turns into
            // -1. The upper bound is strict, so a charge dated exactly @Date1 falls outside the
            // window.
            var aggSql = "SELECT SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,(SUM(Amount)) AS Balance FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Cancel_TransactionID IS NULL) AND SdTransactions.AccountID IS NOT NULL" + ac + " AND SdTransactions.ReservationID IS NULL AND DateEffective<@Date1";
            // For bounded buckets the window is DateEffective strictly between @Date2 and @Date1.
            // Statement and Days120 keep every earlier date.
            if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                aggSql += " AND DateEffective>@Date2";
            // Either a product or a levy qualifies a row as a charge. Any non-cancelled invoice
            // line, allocated or not, removes the transaction.
            aggSql += " AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") GROUP BY SdTransactions.AccountID, SdTransactions.ReservationID, SdTransactions.ContactID HAVING SUM(Amount) <> 0";
            // Contacts join on the aggregated ContactID, since these rows carry no reservation to
            // join through.
            var strSQL = "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID FROM (" + aggSql + ") AS Agg LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";
            return strSQL;
        }

        /// <summary>
        /// Returns account payments with no reservation (PaymentTypeID set), windowed on BankDate
        /// and grouped per account and contact.
        /// </summary>
        private static string paymentsSQL(totAgeing pAgeing, int pAccountID)
        {
            var ac = "";
            if (pAccountID > 0)
                ac = " AND SdTransactions.AccountID = " + pAccountID.ToString() + " ";
            var aggSql = "SELECT SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,(SUM(Amount)) AS Balance FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Cancel_TransactionID IS NULL) AND SdTransactions.AccountID IS NOT NULL" + ac + " AND SdTransactions.ReservationID IS NULL AND BankDate<@Date1";
            if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                aggSql += " AND BankDate>@Date2";
            // Only a non-cancelled, unallocated invoice line excludes a payment. A payment whose
            // links are all allocated or cancelled passes NOT EXISTS and is still summed here.
            aggSql += " AND (SdTransactions.PaymentTypeID IS NOT NULL) AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") GROUP BY SdTransactions.AccountID, SdTransactions.ReservationID, SdTransactions.ContactID HAVING SUM(Amount) <> 0";
            var strSQL = "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID FROM (" + aggSql + ") AS Agg LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";
            return strSQL;
        }

        /// <summary>
        /// Works like chargesSQL but selects transactions with an ExpenseTypeID. Like paymentsSQL,
        /// it excludes only transactions on non-cancelled, unallocated invoice lines.
        /// </summary>
        private static string expensesSQL(totAgeing pAgeing, int pAccountID)
        {
            var ac = "";
            if (pAccountID > 0)
                ac = " AND SdTransactions.AccountID = " + pAccountID.ToString() + " ";
            var aggSql = "SELECT SdTransactions.AccountID,SdTransactions.ReservationID,SdTransactions.ContactID,(SUM(Amount)) AS Balance FROM SdTransactions WITH (NOLOCK) WHERE (SdTransactions.Cancel_TransactionID IS NULL) AND SdTransactions.AccountID IS NOT NULL" + ac + " AND SdTransactions.ReservationID IS NULL AND DateEffective<@Date1";
            if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                aggSql += " AND DateEffective>@Date2";
            aggSql += " AND SdTransactions.ExpenseTypeID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ") GROUP BY SdTransactions.AccountID, SdTransactions.ReservationID, SdTransactions.ContactID HAVING SUM(Amount) <> 0";
            var strSQL = "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID FROM (" + aggSql + ") AS Agg LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Agg.ContactID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";
            return strSQL;
        }

        /// <summary>
        /// Returns allocated payment and expense amounts per invoice account, reservation and
        /// contact, summed from the invoice-transaction link amounts. It adds three trailing
        /// columns (InvoiceIDs, ReservationIDs, ContactInfo) that getDebtors does not read.
        /// </summary>
        private static string allocationsSQL(totAgeing pAgeing, int pAccountID, int pResID)
        {
            var ac = "";
            // With no account given, any invoice that has an account qualifies.
            if (pAccountID <= 0)
            {
                ac = " AND SdInvoices.AccountID IS NOT NULL";
                // With a reservation but no account, the paying transaction's account must be tied
                // to that reservation: its other, agent or second agent account, or one in its
                // bill-account list. pResID is an int, so only digits are inserted into the SQL.
                if (pResID > 0)
                    ac += " AND (SdTransactions.AccountID = (SELECT other_accountid FROM sdreservations WITH (NOLOCK) WHERE reservationid = " + pResID.ToString() + ") OR SdTransactions.AccountID = (SELECT agent_accountid FROM sdreservations WITH (NOLOCK) WHERE reservationid = " + pResID.ToString() + ") OR SdTransactions.AccountID = (SELECT agent2_accountid FROM sdreservations WITH (NOLOCK) WHERE reservationid = " + pResID.ToString() + ") OR SdTransactions.AccountID in (SELECT X.AccountID FROM SxReservationBillAccounts X WITH (NOLOCK) WHERE X.ReservationID = " + pResID.ToString() + "))";
            }
            else
            {
                // With an account given, both the invoice and the paying transaction must belong
                // to that account.
                ac = " AND SdInvoices.AccountID = " + pAccountID.ToString() + " AND SdTransactions.AccountID = " + pAccountID.ToString();
            }

            // This is applied after either branch, so a positive pResID always limits the
            // invoice's reservation.
            if (pResID > 0)
            {
                ac += " AND SdInvoices.ReservationID = " + pResID.ToString() + " ";
            }

            // Descriptive columns come from correlated subqueries on the grouped invoice keys,
            // which keeps them valid under GROUP BY. ContactInfo takes one of the account's
            // contacts using TOP 1 with no ORDER BY, so which contact is returned is not fixed.
            var strSQL = "SELECT SdInvoices.AccountID,SdInvoices.ReservationID,SdInvoices.ContactID,(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID),(SELECT ISNULL(Firstname,'') + ' ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdInvoices.ContactID),(SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdInvoices.ReservationID),(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdInvoices.ReservationID),(SELECT Comment FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID),(SELECT Remarks FROM SdReservations WITH (NOLOCK) WHERE ReservationID = SdInvoices.ReservationID),(SUM(SxInvoiceTransaction.Amount)) AS Balance,(SELECT AccountTypeID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID)" + getDebtorInvoicesSQLString("SdInvoices.AccountID", "SdInvoices.ContactID", "SdInvoices.ReservationID") + " AS InvoiceIDs" + getDebtorReservationSQLString("SdInvoices.AccountID", "SdInvoices.ReservationID") + " AS ReservationIDs,(CASE WHEN SdInvoices.AccountID IS NOT NULL THEN (SELECT TOP 1 (Firstname + ' ' + Lastname + ' - ' + TelNumberWork + ' / ' + TelNumberCell) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE AccountID = SdInvoices.AccountID) END) AS ContactInfo FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ac + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND BankDate<@Date1";
            // Applies the same bank-date window as paymentsSQL, with the lower bound skipped for
            // Statement and Days120.
            if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                strSQL += " AND BankDate>@Date2";
            // Both payments and expenses count, but only links flagged as allocated are summed.
            strSQL += " AND (SdTransactions.PaymentTypeID IS NOT NULL OR SdTransactions.ExpenseTypeID IS NOT NULL) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " GROUP BY SdInvoices.AccountID, SdInvoices.ReservationID, SdInvoices.ContactID ORDER BY SdInvoices.AccountID, SdInvoices.ReservationID, SdInvoices.ContactID";

            return strSQL;
        }

        /// <summary>
        /// Returns balances of guests billed directly, with no account, per reservation and
        /// contact. The INNER JOIN drops transactions whose reservation row is missing.
        /// </summary>
        private static string guestDebtorsGuestsSQL(totAgeing pAgeing, bool pAgeAnalasys)
        {
            var aggSql = "SELECT t.AccountID,t.ReservationID,t.ContactID,SUM(t.Amount) AS Balance FROM SdTransactions t WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=t.ReservationID WHERE t.Cancel_TransactionID IS NULL AND t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=t.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + ")";
            // When pAgeAnalasys is true, only departures before @Date1 are kept, and for bounded
            // buckets only those on or after @Date2. This lower bound is inclusive, unlike the >
            // used by the other builders.
            if (pAgeAnalasys)
            {
                aggSql += " AND (R.DateDepart<@Date1";
                if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                    aggSql += " AND R.DateDepart>=@Date2";
                aggSql += ")";
            }
            else
            {
                // Otherwise a reservation qualifies if any of three conditions holds. It has a
                // non-cancelled guest invoice for this contact with no account, or it departed
                // inside the window, or it is checked out or a no-show. For example, a checked-out
                // guest departing after @Date1 is still included.
                aggSql += " AND ((t.ReservationID IN (SELECT inv.ReservationID FROM SdInvoices inv WITH (NOLOCK) WHERE inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND inv.ContactID=t.ContactID AND inv.AccountID IS NULL AND inv.ReservationID IS NOT NULL)) OR ((R.DateDepart<@Date1";
                if (pAgeing != totAgeing.Statement && pAgeing != totAgeing.Days120)
                    aggSql += " AND R.DateDepart>=@Date2";
                // The status values are inlined as enum integers, and the closing parentheses end
                // the three-way OR.
                aggSql += ") OR ((R.ReservationStatusID=" + (int)ReservationStatus.CheckedOut + ") OR (R.ReservationStatusID=" + (int)ReservationStatus.NoShow + "))))";
            }
            // Groups by account, which is always NULL here, along with reservation and contact,
            // and drops groups netting to zero.
            aggSql += " GROUP BY t.AccountID, t.ReservationID, t.ContactID HAVING SUM(t.Amount) <> 0";
            var strSQL = "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID FROM (" + aggSql + ") AS Agg LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = Agg.AccountID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = Agg.ContactID ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";
            return strSQL;
        }

        /// <summary>
        /// Returns scalar SQL summing allocated payment and expense amounts on non-cancelled
        /// invoices that have an account and whose reservation equals pReservationIDField. That
        /// argument is inserted verbatim, so the caller can correlate it with an outer query.
        /// ISNULL turns an empty match into 0.
        /// </summary>
        public static string GetDebtorAlloctionSQL(bool pDoDates, string pParam1, string pParam2, string pReservationIDField)
        {
            var strSQL = "SELECT isnull(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK) INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID=SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID WHERE SdInvoices.AccountID IS NOT NULL AND SdInvoices.AccountID IS NOT NULL AND SdInvoices.ReservationID IS NOT NULL AND SdInvoices.ReservationID=" + pReservationIDField + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.Cancel_TransactionID IS NULL";
            // pParam1 and pParam2 are also inserted verbatim and form an inclusive BankDate range,
            // so they must be valid SQL expressions. With pDoDates false, every date counts.
            if (pDoDates)
            {
                strSQL += " AND BankDate >= " + pParam1 + " AND BankDate <= " + pParam2;
            }
            // The paying transaction itself must have no reservation, even though its invoice has
            // one.
            strSQL += " AND (SdTransactions.PaymentTypeID IS NOT NULL OR SdTransactions.ExpenseTypeID IS NOT NULL) AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND SdInvoices.AccountID IS NOT NULL AND SdInvoices.AccountID IS NOT NULL AND SdInvoices.ReservationID IS NOT NULL AND SdInvoices.ReservationID=" + pReservationIDField + " AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SdTransactions.ReservationID IS NULL";
            return strSQL;
        }

       /// <summary>
       /// Runs one of the queries above and merges its rows into pDebtors. When DB is null it opens
       /// its own handler and disposes it afterwards. A handler passed in, optionally with pDBTran,
       /// is left open for the caller.
       /// </summary>
       private static async System.Threading.Tasks.Task getDebtorsAsync(List<DebtorAgeing> pDebtors, string pSQL, DBParam pPar, totAgeing pAgeing, DatabaseInterface.IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool doDispose = DB == null;
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler();
                DB.CreateCommand(pSQL,pDBTran);
                DB.SetCommandTimeout(0);
                // Exactly one parameter, taken from pPar, is bound to the command.
                DB.AddParameter(pPar.Name, pPar.DBType, pPar.Value);
                // Maps each key to its list position so rows merge into debtors added by earlier
                // calls on the same list instead of being duplicated. The map is rebuilt on every
                // call, because the list may have grown since the last one. If a key appears twice
                // in the list, the later index wins.
                Dictionary<DebtorKey, int> debtorMap = new Dictionary<DebtorKey, int>();
                for (int i = 0; i < pDebtors.Count; i++)
                {
                    DebtorAgeing deb = pDebtors[i];
                    debtorMap[new DebtorKey(deb.AccountID, deb.ReservationID, deb.ContactID)] = i;
                }
                // Every result set is processed, not only the first.
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    getDebtors(pDebtors, debtorMap, SQLdta, pAgeing);

                    // NextResult returns true if there are more result sets
                    while (await SQLdta.NextResultAsync())
                    {
                        getDebtors(pDebtors, debtorMap, SQLdta, pAgeing);
                    }
                }
            }
            catch (Exception er)
            {
                // The error is logged against the active venue and rethrown, so the caller still
                // sees the failure; the finally block still disposes a handler this method opened.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Could not load debtor ageing", er);
                throw;
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
        }
 
       /// <summary>
       /// Reads rows by ordinal in the shared eleven-column layout and either adds each amount to
       /// an existing debtor or appends a new debtor.
       /// </summary>
       private static void getDebtors(List<DebtorAgeing> pDebtors, Dictionary<DebtorKey, int> pDebtorMap, DbDataReader pSQLdta, totAgeing pAgeing)
        {
            while (pSQLdta.Read())
            {
                // NULL IDs become -1, so a literal-NULL contact column and a genuinely missing
                // contact produce the same key.
                int accountID = pSQLdta.IsDBNull(0) ? -1 : pSQLdta.GetInt32(0);
                int resID = pSQLdta.IsDBNull(1) ? -1 : pSQLdta.GetInt32(1);
                int contactID = pSQLdta.IsDBNull(2) ? -1 : pSQLdta.GetInt32(2);

                // A NULL balance is read as zero and is then skipped below.
                decimal amount = pSQLdta.IsDBNull(9) ? decimal.Zero : pSQLdta.GetDecimal(9);
                bool zero = false;
                // Every listed bucket uses the same zero test. A totAgeing value not listed leaves
                // zero false, so its rows are kept even when the amount is zero.
                switch (pAgeing)
                {
                    case totAgeing.Statement: zero = SdlCache.IsZero(amount); break;
                    case totAgeing.Current: zero = SdlCache.IsZero(amount); break;
                    case totAgeing.Days7: zero = SdlCache.IsZero(amount); break;
                    case totAgeing.Days30: zero = SdlCache.IsZero(amount); break;
                    case totAgeing.Days60: zero = SdlCache.IsZero(amount); break;
                    case totAgeing.Days90: zero = SdlCache.IsZero(amount); break;
                    case totAgeing.Days120: zero = SdlCache.IsZero(amount); break;
                }
                if (!zero)
                {
                    DebtorKey key = new DebtorKey(accountID, resID, contactID);
                    if (pDebtorMap.TryGetValue(key, out int existingIdx))
                    {
                        // Existing debtor - update the correct aging bucket
                        DebtorAgeing deb = pDebtors[existingIdx];
                        // Only the bucket for this call's ageing changes, so repeated calls with
                        // different ageings build up one debtor's buckets across queries.
                        switch (pAgeing)
                        {
                            case totAgeing.Statement: deb.Balance += amount; break;
                            case totAgeing.Current: deb.Current += amount; break;
                            case totAgeing.Days7: deb.Days7 += amount; break;
                            case totAgeing.Days30: deb.Days30 += amount; break;
                            case totAgeing.Days60: deb.Days60 += amount; break;
                            case totAgeing.Days90: deb.Days90 += amount; break;
                            case totAgeing.Days120: deb.Days120 += amount; break;
                        }
                        // Writing the copy back keeps the update if DebtorAgeing is a value type,
                        // in which case deb is only a copy.
                        pDebtors[existingIdx] = deb;
                    }
                    else
                    {
                        // New debtor - populate all fields
                        DebtorAgeing deb = new DebtorAgeing();
                        deb.AccountID = accountID;
                        deb.ReservationID = resID;
                        deb.ContactID = contactID;
                        // The name falls back from account name to contact name to "Unspecified".
                        // The joined builders wrap names in ISNULL, so an unmatched contact gives
                        // a single space rather than NULL. "Unspecified" is reached only when
                        // column 4 is NULL, as when allocationsSQL's subquery finds no contact.
                        deb.DebtorName = pSQLdta.IsDBNull(3) ? (pSQLdta.IsDBNull(4) ? "Unspecified" : pSQLdta.GetString(4)) : pSQLdta.GetString(3);
                        // Account debtors get "n/a" and the minimum SQL date instead of
                        // reservation details. Guests keep their group and arrival, with an empty
                        // string or the minimum date standing in for NULL.
                        deb.GroupName = deb.AccountID > 0 ? "n/a" : (pSQLdta.IsDBNull(5) ? "" : pSQLdta.GetString(5));
                        deb.Arrival = deb.AccountID > 0 ? SqlDateTime.MinValue.Value : (pSQLdta.IsDBNull(6) ? SqlDateTime.MinValue.Value : pSQLdta.GetDateTime(6));
                        // The account comment is preferred, then reservation remarks, then an
                        // empty string.
                        deb.Comments = pSQLdta.IsDBNull(7) ? (pSQLdta.IsDBNull(8) ? "" : pSQLdta.GetString(8)) : pSQLdta.GetString(7);
                        // Set the correct aging bucket for initial amount
                        switch (pAgeing)
                        {
                            case totAgeing.Statement: deb.Balance = amount; break;
                            case totAgeing.Current: deb.Current = amount; break;
                            case totAgeing.Days7: deb.Days7 = amount; break;
                            case totAgeing.Days30: deb.Days30 = amount; break;
                            case totAgeing.Days60: deb.Days60 = amount; break;
                            case totAgeing.Days90: deb.Days90 = amount; break;
                            case totAgeing.Days120: deb.Days120 = amount; break;
                        }
                        // A NULL account type is stored as -1.
                        deb.AccountTypeID = pSQLdta.IsDBNull(10) ? -1 : pSQLdta.GetInt32(10);
                        // Contact text is set only for rows without a positive account; Trim turns
                        // a lone space from an unmatched contact into an empty string.
                        if (accountID <= 0)
                            deb.ContactDisplayText = ((pSQLdta.IsDBNull(4) ? "" : pSQLdta.GetString(4))).Trim();
                        pDebtors.Add(deb);
                        // Records the new index so later rows with the same key, in this result
                        // set or the next, merge into this entry.
                        pDebtorMap[key] = pDebtors.Count - 1;
                    }
                }
            }
        }
    }
}
