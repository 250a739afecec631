/*
 * Reads reservation and transaction data for debtor verification screens. Each method builds SQL
 * text, runs it through the DatabaseHandler database interface, and returns a typed list or a
 * DataTable. A private builder produces a status-grouped reservation summary query, which three
 * public methods reuse. The web payment verification and per-status debtor queries are assembled
 * inline instead. Every method finishes the full command text, then opens a handler, creates the
 * command, binds date parameters, and reads or fills the results. Any failure is rethrown as a new
 * Exception with a fixed message and the original as its inner exception.
 */
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using System;
using System.Data;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Data.Common;
using System.Text;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// Class that provides all methods for retrieving debtor information
    /// </summary>
    public partial class SdhDebtor
    {

        /// <summary>
        /// Runs one of two verification queries, chosen by pVerifyZeroValueAccom. Zero-value
        /// accommodation mode reuses the status-grouped summary, and each row becomes a status id,
        /// name, reservation count and balance. Otherwise it lists reservation-linked payment or
        /// expense transactions that are not yet invoiced, with debtor name, type name and amount.
        /// pDoCount swaps the select list for a COUNT and drops the ORDER BY.
        /// </summary>
        public static async Task<List<VerifyTransactionsStruct>> GetWebVerificationTransactions(Boolean pDoCount, TransactionsVerifyStruct pTransVerify)
        {
            List<VerifyTransactionsStruct> trans = new List<VerifyTransactionsStruct>();
            StringBuilder plainSB = new StringBuilder();
            StringBuilder webSB = new StringBuilder();
            try
            {
                if (pTransVerify.pVerifyZeroValueAccom)
                {   //Web Accommodation Verificaiton

                    // The third argument picks the historic filter (departure before @DateArrival)
                    // when either date's date part equals DateTime.MinValue's. Otherwise it picks
                    // the range filter, which uses both @DateDepart and @DateArrival.
                    plainSB.Append(getVerificationTransStatusSQLString(false, pDoCount, pTransVerify.pStartDate.Date == DateTime.MinValue.Date || pTransVerify.pEndDate.Date == DateTime.MinValue.Date));
                }
                else
                {   //Web Payment Verificaiton

                    if (pDoCount)
                        plainSB.Append("SELECT COUNT(T.ReservationID)");
                    else
                    {
                        plainSB.Append("SELECT T.ReservationID");
                        // The name falls back to 'Guest' when no account row matches, which
                        // includes a NULL T.AccountID.
                        plainSB.Append(",ISNULL((SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID = T.AccountID),'Guest')");
                        // The type name comes from the payment type when PaymentTypeID is set, and
                        // from the expense type otherwise.
                        plainSB.Append(",CASE WHEN T.PaymentTypeID IS NOT NULL THEN (SELECT P.Name FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID = T.PaymentTypeID) ELSE (SELECT E.Name FROM SdlExpenseTypes E WHERE E.ExpenseTypeID = T.ExpenseTypeID) END");
                        plainSB.Append(",T.Amount");
                    }

                    plainSB.Append(" FROM SdTransactions T WITH (NOLOCK)");
                    // Drops cancelled transactions (those with Cancel_TransactionID set) and
                    // transactions not tied to a reservation.
                    plainSB.Append(" WHERE T.Cancel_TransactionID IS NULL" + " AND T.ReservationID IS NOT NULL");
                    // Keeps a transaction only if its reservation is active and departed before
                    // @CurrentDate. A missing or inactive reservation makes the subquery NULL, the
                    // comparison is not true, and the row is dropped.
                    plainSB.Append(" AND (SELECT R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationID = T.ReservationID)" + " < @CurrentDate");

                    // When neither pPayments nor pExpenses is set, no type condition is added, so
                    // every transaction type passes.
                    if (pTransVerify.pPayments && pTransVerify.pExpenses)
                        plainSB.Append(" AND ((T.PaymentTypeID IS NOT NULL) OR (T.ExpenseTypeID IS NOT NULL))");
                    else if (pTransVerify.pPayments)
                        plainSB.Append(" AND T.PaymentTypeID IS NOT NULL");
                    else if (pTransVerify.pExpenses)
                        plainSB.Append(" AND T.ExpenseTypeID IS NOT NULL");

                    // Leaves out transactions already linked to an invoice row with IsCancelled
                    // false. A link marked cancelled does not exclude the transaction.
                    plainSB.Append(" AND T.TransactionID NOT IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")");

                    // The start date only caps DateEffective from above. With no start date there
                    // is no effective-date limit, and pEndDate plays no part in this branch.
                    if (pTransVerify.pStartDate.Date != DateTime.MinValue.Date)
                    {
                        plainSB.Append(" AND T.DateEffective <= @DateArrival");
                    }


                    // Sorting by account and then reservation keeps each debtor's transactions
                    // together.
                    if (!pDoCount)
                        plainSB.Append(" ORDER BY T.AccountID,T.ReservationID");
                }
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(plainSB.ToString(), null);
                    // SQL Server datetime cannot hold DateTime.MinValue (year 1), so an unset
                    // start date is sent as SqlDateTime.MinValue (1753-01-01) to keep the
                    // parameter in range.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pTransVerify.pStartDate.Date == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : pTransVerify.pStartDate.Date, ParameterDirection.Input);
                    // Bound in both modes, although only the payment query's text references
                    // @CurrentDate.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    if (pTransVerify.pVerifyZeroValueAccom)
                        DB.AddParameter("@DateDepart", DbType.DateTime, pTransVerify.pEndDate.Date == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : pTransVerify.pEndDate.Date, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            VerifyTransactionsStruct tran = new VerifyTransactionsStruct();
                            if (pTransVerify.pVerifyZeroValueAccom)
                            {
                                // Column 0 of the summary is the NoShow flag and is skipped.
                                // Columns 1 to 4 are the status id (-2 for no-show groups), the
                                // status name, the reservation count and the truncated balance.
                                tran.StatusID = await DB.SQLGetId(SQLdta, 1);
                                tran.Status = await DB.SQLGetString(SQLdta, 2);
                                // SQLGetId is read twice, and a -1 result is stored as a count of
                                // 0.
                                tran.Reservations = Convert.ToInt32((await DB.SQLGetId(SQLdta, 3)) == -1 ? 0 : await DB.SQLGetId(SQLdta, 3));
                                tran.AmountDuo = await DB.SQLGetDecimal(SQLdta, 4);
                            }
                            else
                            {
                                // These ordinals follow the select list built above: reservation
                                // id, debtor name, type name, amount.
                                tran.ReservationID = await DB.SQLGetId(SQLdta, 0);
                                tran.DebtorName = await DB.SQLGetString(SQLdta, 1);
                                tran.ReservationType = await DB.SQLGetString(SQLdta, 2);
                                tran.AmountDuo = await DB.SQLGetDecimal(SQLdta, 3);
                            }
                            trans.Add(tran);

                        }
                    }
                }
            }
            catch (Exception ex)
            { throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex); }
            return trans;
        }

        /// <summary>
        /// Returns the status summary for active reservations that are neither checked out nor
        /// cancelled, as a DataTable. Its five columns are the NoShow flag, the status id or -2,
        /// the status name or 'No Show', the count and the balance. The all-reservations branch
        /// references no parameters, so none are bound.
        /// </summary>
        public static async Task<System.Data.DataTable> GetAllReservationTransactionsDataTable()
        {
            DataTable allReservationTransactions = new DataTable();
            StringBuilder plainSB = new StringBuilder();

            try
            {
                plainSB.Append(getVerificationTransStatusSQLString(true, false));

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(plainSB.ToString(), null);
                    DataSet dataSet = new DataSet();

                    using (DbDataAdapter adapter = await DB.CreateAdapter())
                    {
                        adapter.Fill(dataSet);
                    }
                    // If the adapter produced no table, the empty DataTable created at the start
                    // is returned.
                    if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                        allReservationTransactions = dataSet.Tables[0];
                }
            }
            catch (Exception ex)
            { throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex); }
            return allReservationTransactions;
        }
        /// <summary>
        /// Builds the status-grouped summary query; the date parameters it needs depend on the
        /// flags. pAllReservationsByStatus covers active, non-checked-out, non-cancelled
        /// reservations. Without it, the query narrows to non-no-show, non-complimentary
        /// reservations with fewer non-zero accommodation charges than nights, inside a date
        /// window.
        /// </summary>
        private static string getVerificationTransStatusSQLString(bool pAllReservationsByStatus, bool pDoCount, bool pOnlyHistoric = false)
        {
            string split = "";

            // In count mode the GROUP BY still applies, so the result is one count per status
            // group rather than one total.
            if (pDoCount)
                split += "SELECT COUNT (NoShow)";
            else
                split += "SELECT DISTINCT (NoShow),case when NoShow = 1 then " + (-2) + " else SdlReservationStatuses.ReservationStatusID end,case when NoShow = 1 then 'No Show' else SdlReservationStatuses.Description end,COUNT(ReservationID),ROUND(SUM(BalanceCompany) + SUM(BalanceGuest), 2, 1)";

            //All Active reservations 
            string where = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID <> " + (int)ReservationEnums.ReservationStatusEnum.CheckedOut;

            // Conditions are written against an R. prefix and rewritten to the real table name
            // before they are appended.
            if (pAllReservationsByStatus)
                where += " AND R.ReservationStatusID<>" + ((int)ReservationEnums.ReservationStatusEnum.Cancelled).ToString();
            else
            {
                where += " AND R.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND R.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                ") AND (DATEDIFF(dd, R.DateArrival, R.DateDepart)  > (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
                "WHERE SdlProductTypes.ProductTypeType=" + ((int)ProductEnums.TypeType.AccomProduct).ToString() +
                " AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL" +
                " AND SdTransactions.TransferedFrom_ReservationID=R.ReservationID))";

                // The historic window keeps reservations that departed before @DateArrival. The
                // range window keeps reservations arriving by @DateArrival and departing after
                // @DateDepart.
                if (pOnlyHistoric)
                    where += " AND R.DateDepart<@DateArrival";
                else
                    where += " AND R.DateDepart>@DateDepart AND R.DateArrival<=@DateArrival";            
            }
            // No R alias is declared in FROM, so every "R." becomes "SdReservations.". For
            // example, "R.IsActive" becomes "SdReservations.IsActive". ROUND(...,2,1) in the
            // select list truncates rather than rounds, so 10.457 gives 10.45.
            split += " FROM SdReservations WITH (NOLOCK) "
                    + " INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdReservations.ReservationStatusID=SdlReservationStatuses.ReservationStatusID" +
                    where.Replace("R.", "SdReservations.") +
                    " GROUP BY NoShow,SdlReservationStatuses.ReservationStatusID,SdlReservationStatuses.Description";

            return split;
        }

        /// <summary>
        /// Reads the all-reservations status summary into a list. When pFormTypeAllReservations is
        /// set, it folds every no-show row into one trailing "No Shows" entry.
        /// </summary>
        public static async Task<List<AllResersTransactionsStruct>> GetAllWebReservationTransactions(Boolean pFormTypeAllReservations)
        {
            List<AllResersTransactionsStruct> trans = new List<AllResersTransactionsStruct>();
            StringBuilder plainSB = new StringBuilder();
            StringBuilder webSB = new StringBuilder();
            try
            {
                plainSB.Append(getVerificationTransStatusSQLString(true, false));

                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(plainSB.ToString(), null);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            AllResersTransactionsStruct tran = new AllResersTransactionsStruct();

                            tran.ReservationStatusID = await DB.SQLGetId(SQLdta, 1);
                            tran.ReservationStatusName = await DB.SQLGetString(SQLdta, 2);
                            tran.ReservationsCount = await DB.SQLGetId(SQLdta, 3);
                            tran.AmountDuo = await DB.SQLGetDecimal(SQLdta, 4);

                            trans.Add(tran);
                        }
                    }

                    // The SQL groups by NoShow, status id and description, so no-show reservations
                    // with different underlying statuses come back as separate rows, each carrying
                    // id -2. For example, -2 rows of (3, 100.50) and (2, 40) become one row of
                    // count 5 and amount 140.50.
                    if (pFormTypeAllReservations)
                    {
                        int noShowCount = 0;
                        decimal noShowValue = 0;

                        List<AllResersTransactionsStruct> noShowTrans = new List<AllResersTransactionsStruct>();

                        for(int i=0;i<trans.Count;i++)
                        {
                            if (trans[i].ReservationStatusID == (-2))
                            {
                                noShowTrans.Add(trans[i]);
                            }
                        }
                        // After a removal the following element shifts into index i. Decrementing
                        // i makes the loop test that element next instead of skipping it.
                        for (int i = 0; i < trans.Count;i++)
                        {
                            if (trans[i].ReservationStatusID == (-2))
                            {
                                trans.Remove(trans[i]);
                                i--;
                            }
                        }
                        for(int i=0;i<noShowTrans.Count;i++)
                        {
                            if (noShowTrans[i].ReservationStatusID == (-2))
                            {
                                noShowValue += noShowTrans[i].AmountDuo;
                                noShowCount += Convert.ToInt32(noShowTrans[i].ReservationsCount);
                            }
                        }

                        // The merged row is appended even when there were no no-shows, carrying a
                        // count of 0 and an amount of 0.
                        AllResersTransactionsStruct drTran = new AllResersTransactionsStruct();

                        drTran.ReservationStatusID = (-2);
                        drTran.ReservationStatusName = "No Shows";
                        drTran.ReservationsCount = noShowCount;
                        drTran.AmountDuo = noShowValue;

                        trans.Add(drTran);
                    }
                }
            }
            catch (Exception ex)
            { throw new Exception("BelraBex.SdhDebtors : Error getting Verification Transactions DataSet...", ex); }
            return trans;
        }

        /// <summary>
        /// Lists reservations with one status, or the no-shows when pReservationStatusID is -2, as
        /// a DataTable or a count. It can narrow by agent account and by either the zero-value
        /// accommodation window or an arrival/departure overlap window.
        /// </summary>
        public static async Task<System.Data.DataTable> GetResDebtorsByResStatusDataTable(Boolean pDoCount, Boolean pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            DataTable allReservationDebtors = new DataTable();
            StringBuilder plainSB = new StringBuilder();
            StringBuilder plainSBBalPay = new StringBuilder();

            try
            {
                // Correlated subquery that sums allocated payment amounts on non-cancelled
                // invoices of the outer SdReservations row. ISNULL yields 0 when no rows match. It
                // only works inside a query over SdReservations.
                plainSBBalPay.Append("(SELECT ISNULL(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK)");
                plainSBBalPay.Append(" INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID");
                plainSBBalPay.Append(" INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID WHERE (SdInvoices.AccountID IS NOT NULL)");
                plainSBBalPay.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled="
                + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.Cancel_TransactionID IS NULL)");
                plainSBBalPay.Append(" AND (SdTransactions.PaymentTypeID IS NOT NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdInvoices.AccountID IS NOT NULL)");
                plainSBBalPay.Append(" AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                // AND binds tighter than OR, so the WHERE splits here into two alternatives. The
                // first needs PaymentTypeID set and the second needs ExpenseTypeID set. Both also
                // need the invoice and link not cancelled, IsPayment and IsAllocated true, and the
                // transaction uncancelled.
                plainSBBalPay.Append(" OR (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ")");
                plainSBBalPay.Append(" AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID)");
                plainSBBalPay.Append(" AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.ExpenseTypeID IS NOT NULL))");

                if (pDoCount)
                    plainSB.Append("SELECT COUNT(SdReservations.ReservationID)");
                else
                {
                    plainSB.Append("SELECT SdReservations.ReservationID");
                    // The contact table name comes from SdlCache.GetSharedTableName. ISNULL on
                    // each part keeps a missing first name from nulling the whole value, so a
                    // contact with only a last name yields a leading space.
                    plainSB.Append(",(SELECT ISNULL(Firstname,'') + ' ' + ISNULL(Lastname,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID)");
                    plainSB.Append(",(SELECT P.Name + ' - ' + P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdReservations.ProductID)");
                    plainSB.Append(",SdReservations.DateArrival");
                    plainSB.Append(",SdReservations.DateDepart");
                    // Balance is the reservation's uncancelled transaction total plus the
                    // allocated-payment subquery. When pAccountID > 0, only that account's
                    // transactions enter the first term.
                    string sdbalamt = "SELECT ISNULL(SUM(Amount), 0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID" + (pAccountID > 0 ? " AND SdTransactions.AccountID = " + pAccountID.ToString() : "");
                    plainSB.Append(",((" + sdbalamt + ") + " + plainSBBalPay.ToString() + ")");
                    plainSB.Append(",SdReservations.ReservationStatusID");
                }
                plainSB.Append(" FROM SdReservations WITH (NOLOCK)" +
                    " INNER JOIN SdlReservationStatuses WITH (NOLOCK) ON SdReservations.ReservationStatusID=SdlReservationStatuses.ReservationStatusID");
                plainSB.Append(" WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true));

                // -2 selects no-show reservations that are not cancelled. Any other id selects
                // that exact status among reservations that are not no-shows.
                if (pReservationStatusID == (-2))
                    plainSB.Append(" AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationStatuses.ReservationStatusID <>" + (int)ReservationEnums.ReservationStatusEnum.Cancelled);
                else
                    plainSB.Append(" AND SdReservations.ReservationStatusID=" + pReservationStatusID.ToString() + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false));

                // The same pAccountID that limits the balance term here filters reservations by
                // agent account.
                if (pAccountID > 0)
                {
                    plainSB.Append(" AND SdReservations.Agent_AccountID=" + pAccountID.ToString());
                }

                // Applies the same date window and nights-versus-charges test as the summary
                // builder's range branch, so its rows match a zero-value status group.
                if (pVerifyZeroValueAccom)
                {


                    plainSB.Append(" AND SdReservations.DateDepart>@DateDepart AND SdReservations.DateArrival<=@DateArrival");
                    plainSB.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));
                    plainSB.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                    plainSB.Append(" AND (DATEDIFF(dd, SdReservations.DateArrival, SdReservations.DateDepart) >");
                    plainSB.Append(" (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK)");
                    plainSB.Append(" INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID");
                    plainSB.Append(" INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID");
                    plainSB.Append(" WHERE SdlProductTypes.ProductTypeType=" + ((int)ProductEnums.TypeType.AccomProduct).ToString());
                    plainSB.Append(" AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID))");
                }
                else
                {
                    // The overlap filter needs both bounds. For a window from 1 Mar to 5 Mar, a
                    // stay from 4 Mar to 6 Mar is kept, a departure on 28 Feb is dropped, and an
                    // arrival on 5 Mar is dropped because arrival must be before the end.
                    if (pStartDate.Date != DateTime.MinValue.Date
                        && pEndDate.Date != DateTime.MaxValue.Date)
                    {
                        plainSB.Append(" AND SdReservations.DateDepart >= @DateArrival AND SdReservations.DateArrival < @DateDepart");

                        plainSB.Append(" AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false));

                        plainSB.Append(" AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")");
                    }

                }
                using (DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(plainSB.ToString(), null);
                    // @DateArrival is bound for the zero-value accommodation filter or when both range bounds are set.
                    if (pVerifyZeroValueAccom
                        || pStartDate.Date != DateTime.MinValue.Date
                        && pEndDate.Date != DateTime.MaxValue.Date)
                    {
                        // C# && binds tighter than ||, so parameters are bound exactly when either
                        // filter block above added them to the text. An unset start is sent as
                        // SqlDateTime.MinValue.
                        DB.AddParameter("@DateArrival", DbType.DateTime, pStartDate.Date == DateTime.MinValue ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : pStartDate.Date, ParameterDirection.Input);
                    }
                    // @DateDepart takes pEndDate's date as given, with no minimum-value
                    // substitution.
                    if (pVerifyZeroValueAccom
                        || pStartDate.Date != DateTime.MinValue.Date
                        && pEndDate.Date != DateTime.MaxValue.Date)
                        DB.AddParameter("@DateDepart", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);

                    DataSet dataSet = new DataSet();

                    using (DbDataAdapter adapter = await DB.CreateAdapter())
                    {
                        adapter.Fill(dataSet);
                    }
                    // If no table was filled, the empty DataTable from the start is returned.
                    if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                        allReservationDebtors = dataSet.Tables[0];
                }
            }
            catch (Exception ex)
            { throw new Exception("BelraBex.SdhDebtors : Error getting Res DebtorsBy Res Status DataTable...", ex); }
            return allReservationDebtors;
        }
    }

}
