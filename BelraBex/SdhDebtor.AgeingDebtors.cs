/*
 * Loads debtor figures from the database as lists of small records: uninvoiced reservation
 * balances, transactions with unallocated remainders, deposits paid for future dates, today's
 * point-of-sale tab total, and the debtor ageing list. Each query gets its own handler from
 * DatabaseHandler.GetDatabaseHandler and disposes it, so the methods share no state beyond their
 * arguments. For ageing, the public wrappers call getDebtorAgeingAsync, which supplies the current
 * date. It joins the SQL fragments into one batch bound only to @Date1 and fills the list through
 * getDebtorsAsync. enrichDebtorsAsync then adds invoice IDs, reservation IDs and contact text in a
 * second batch. The synchronous methods block on their async counterparts with
 * GetAwaiter().GetResult().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;


namespace BelraBex {
    public partial class SdhDebtor
    {
        /// <summary>
        /// For one account, sums the non-cancelled reservation transactions that have no
        /// non-cancelled invoice link and returns one entry per active reservation departing by the
        /// end date. When pCustomChecked is false, pStartDate and pEndDate are ignored and the
        /// current date is the end bound. Any failure is rethrown wrapped, with the cause as inner
        /// exception.
        /// </summary>
        private static async Task<List<DebtorUninvoicedReservations>> loadUnInvoicedCharges(int pAccountID, DateTime pStartDate, DateTime pEndDate, bool pCustomChecked)
        {
            List<DebtorUninvoicedReservations> results = new List<DebtorUninvoicedReservations>();
            try
            {
                // HAVING SUM<>0 drops reservations whose open items cancel out; a 500 charge and a
                // -500 payment give 0 and no row. The LEFT JOIN keeps reservations with no
                // contact, whose GuestName then becomes a single space from '' + ' ' + ''.
                string strSQL = "WITH UnInvoicedBalance AS "
                              + "( "
                              + "  SELECT t.ReservationID, SUM(t.Amount) AS Balance "
                              + "  FROM SdTransactions t WITH (NOLOCK) "
                              + "  WHERE t.Cancel_TransactionID IS NULL "
                              + "  AND t.AccountID=@AccountID "
                              + "  AND t.ReservationID IS NOT NULL "
                              + "  AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=t.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" // check that it doesnt exist on an invoice
                              + "  GROUP BY t.ReservationID HAVING SUM(t.Amount)<>0 "
                              + ") "
                              + "SELECT b.ReservationID, "
                              + "ISNULL(c.Firstname,'') + ' ' + ISNULL(c.Lastname,'') AS GuestName, "
                              + "b.Balance, "
                              + "res.DateArrival "
                              + "FROM UnInvoicedBalance b "
                              + "INNER JOIN SdReservations res WITH (NOLOCK) ON res.ReservationID=b.ReservationID "
                              + "LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " c WITH (NOLOCK) ON c.ContactID=res.ContactID "
                              + "WHERE res.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                              + "AND res.DateDepart<=@EndDate ";
                // Start is exclusive and end inclusive: with start on the 1st and end on the 31st,
                // a departure on the 1st is left out and one on the 31st kept. This clause and the
                // @StartDate parameter below are added under the same flag, so they must change
                // together.
                if (pCustomChecked) { strSQL += "AND res.DateDepart>@StartDate "; }
                strSQL +=      "ORDER BY b.ReservationID;";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
                    if (pCustomChecked)
                    {
                        // Both custom bounds are cut to midnight by .Date before binding.
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    }
                    else
                    {
                        // In default mode only @EndDate is bound, since the SQL then has no
                        // @StartDate.
                        DB.AddParameter("@EndDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    }
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            DebtorUninvoicedReservations debtor = new DebtorUninvoicedReservations();
                            // Columns are read by ordinal in SELECT order: ReservationID,
                            // GuestName, Balance, DateArrival. Reordering the SELECT means
                            // changing these indexes.
                            debtor.ResID = await DB.SQLGetId(reader, 0);
                            debtor.DebtorName = await DB.SQLGetString(reader, 1);
                            debtor.Balance = await DB.SQLGetDecimal(reader, 2);
                            debtor.Arrival = await DB.SQLGetDateTime(reader, 3);
                            results.Add(debtor);
                            debtor = default(DebtorUninvoicedReservations);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load uninvoiced charges", ex);
            }
            return results;
        }

        /// <summary>
        /// Returns, per qualifying transaction on the account, its amount minus the total allocated
        /// to it through non-cancelled, allocated invoice links, keeping only non-zero remainders.
        /// A 300 payment with 200 allocated yields 100, and one with all 300 allocated yields
        /// nothing. The INNER JOIN to the allocation totals leaves out transactions with no
        /// allocated link at all. One reservation can yield several entries, one per transaction.
        /// Arrival is not read here. Failures are rethrown wrapped.
        /// </summary>
        private static async Task<List<DebtorUninvoicedReservations>> loadPartiallyInvoiced(int pAccountID, DateTime pStartDate, DateTime pEndDate, bool pCustomChecked)
        {
            List<DebtorUninvoicedReservations> results = new List<DebtorUninvoicedReservations>();
            try
            {
                // The CTE also filters on @AccountID, so the allocation totals are worked out only
                // for this account's transactions.
                string strSQL = "WITH AllocatedAmounts AS ( "
                              + "  SELECT xi.TransactionID, SUM(xi.Amount) AS AllocatedTotal "
                              + "  FROM SxInvoiceTransaction xi WITH (NOLOCK) "
                              + "  INNER JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID=xi.TransactionID "
                              + "  WHERE xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " "
                              + "  AND xi.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " "
                              + "  AND t.AccountID=@AccountID "
                              + "  GROUP BY xi.TransactionID "
                              + ") "
                              + "SELECT t.ReservationID, "
                              + "ISNULL(c.Firstname,'') + ' ' + ISNULL(c.Lastname,'') AS GuestName, "
                              + "t.Amount - a.AllocatedTotal AS Balance "
                              + "FROM SdTransactions t WITH (NOLOCK) "
                              + "INNER JOIN AllocatedAmounts a ON a.TransactionID=t.TransactionID "
                              + "LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " c WITH (NOLOCK) ON c.ContactID=t.ContactID "
                              + "INNER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " acc WITH (NOLOCK) ON acc.AccountID=t.AccountID "
                              + "WHERE t.Cancel_TransactionID IS NULL ";
                // This date window applies to the transaction's DateEffective, not to a
                // reservation's departure, with the same exclusive-start, inclusive-end bounds.
                if (pCustomChecked) { strSQL += "AND t.DateEffective>@StartDate "; }
                // Only payments, or expenses whose type is not one of the two excluded IDs, count.
                // The ORDER BY returns each reservation's rows together.
                strSQL +=      "AND t.DateEffective<=@EndDate "
                              + "AND (t.PaymentTypeID IS NOT NULL OR (t.ExpenseTypeID IS NOT NULL AND t.ExpenseTypeID<>2 AND t.ExpenseTypeID<>6)) "
                              + "AND t.ReservationID IS NOT NULL "
                              + "AND t.AccountID=@AccountID "
                              + "AND acc.IsActive=" + DatabaseHandler.SQLBoolean(true) + " "
                              + "AND t.Amount - a.AllocatedTotal <> 0 "
                              + "ORDER BY t.ReservationID, t.ContactID;";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
                    if (pCustomChecked)
                    {
                        DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);
                    }
                    else
                    {
                        DB.AddParameter("@EndDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    }
                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        while (await reader.ReadAsync())
                        {
                            // Only three columns are selected, so only ResID, DebtorName and
                            // Balance are set.
                            DebtorUninvoicedReservations debtor = new DebtorUninvoicedReservations();
                            debtor.ResID = await DB.SQLGetId(reader, 0);
                            debtor.DebtorName = await DB.SQLGetString(reader, 1);
                            debtor.Balance = await DB.SQLGetDecimal(reader, 2);
                            results.Add(debtor);
                            debtor = default(DebtorUninvoicedReservations);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load partially invoiced transactions", ex);
            }
            return results;
        }

        /// <summary>
        /// Across all accounts, finds reservation payments whose bank date is before their
        /// effective date and whose effective date is after the current date. These are paid ahead
        /// for a later date, and each reservation gets one entry. Sales is the total of
        /// non-cancelled product and levy transactions for the whole reservation. There is no
        /// try/catch, so database errors reach the caller unwrapped.
        /// </summary>
        public static async Task<List<DepositsPaid>> GetDepositsPaid()
        {
            List<DepositsPaid> deposits = new List<DepositsPaid>();
            // -1 differs from any positive reservation ID, so the first row always opens a new
            // entry.
            int prevReservationID = -1;
            // The name, dates, Sales and account name are worked out per reservation, contact or
            // account in subqueries. For a reservation split across several groups, the entry
            // keeps these values from its first row only.
            string strSQL = "SELECT Trans.ReservationID," +
                             "(SELECT (ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") + ".FirstName,'') + ' ' + ISNULL(" + GarletorCache.GetSharedTableName("SdContacts") + ".LastName,'')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = Trans.ContactID) AS GuestName," +
                             "(SELECT SdReservations.DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = Trans.ReservationID) AS DateArrival," + 
                             "(SELECT SdReservations.DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = Trans.ReservationID) as DateDepart," +
                             "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = Trans.ReservationID AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND SdTransactions.Cancel_TransactionID IS NULL) AS Sales," +
                             "SUM(Trans.Amount) AS DepositsPaid," +
                             "(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = Trans.AccountID) as AccountName " +
                             "FROM SdTransactions Trans WITH (NOLOCK) WHERE Trans.ReservationID IS NOT NULL AND Trans.Cancel_TransactionID IS NULL AND" +
                             " Trans.PaymentTypeID IS NOT NULL AND Trans.BankDate < Trans.DateEffective AND Trans.DateEffective > @CurrentDate GROUP BY Trans.ReservationID, Trans.ContactID, Trans.AccountID ORDER BY Trans.ReservationID";
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strSQL, null);
                DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                    while (await SQLdta.ReadAsync()) {
                        // Rows are grouped by reservation, contact and account, so one reservation
                        // can come back as several rows. Rows are ordered by ReservationID; the
                        // first row of each reservation supplies the details, and the DepositsPaid
                        // of all its rows is summed. For example, two rows for reservation 50 with
                        // 100 and 40 give one entry of 140.
                        int newReservationID = await DB.SQLGetId(SQLdta, 0);
                        if (prevReservationID != newReservationID)
                        {
                            DepositsPaid deposit = new DepositsPaid();
                            deposit.Folio = newReservationID;
                            deposit.GuestName = await DB.SQLGetString(SQLdta, 1);
                            deposit.ArrivalDate = await DB.SQLGetDateTime(SQLdta, 2);
                            deposit.DepartureDate = await DB.SQLGetDateTime(SQLdta, 3);
                            deposit.Sales = await DB.SQLGetDecimal(SQLdta, 4);
                            deposit.DespositPaid = await DB.SQLGetDecimal(SQLdta, 5);
                            deposit.CompanyName = await DB.SQLGetString(SQLdta, 6);
                            prevReservationID = newReservationID;
                            deposits.Add(deposit);
                            deposit = default(DepositsPaid);
                        }
                        else
                        {
                            // Reading the last entry, changing it and storing it back keeps the
                            // added amount whether DepositsPaid is a struct or a class.
                            DepositsPaid last = deposits[deposits.Count - 1];
                            last.DespositPaid += await DB.SQLGetDecimal(SQLdta, 5);
                            deposits[deposits.Count - 1] = last;
                        }
                    }
                }
            }
            return deposits;
        }

        /// <summary>
        /// Sums the amounts of the account's transactions that carry a PosTabID and were created on
        /// the current date, whatever the time of day, since the SQL casts DateCreated to DATE.
        /// Failures are rethrown wrapped with the method name.
        /// </summary>
        public static async Task<decimal> GetDailyTransactionsTotal(int pAccID)
        {
            string strSQL = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE AccountID = @AccountID AND CAST (DateCreated AS DATE) = @Date AND PosTabID IS NOT NULL;";
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL, null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@AccountID", DbType.Int32, pAccID, ParameterDirection.Input);
                    // .Date binds midnight, which matches the DATE-cast column for today.
                    DB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync()) { return await DB.SQLGetDecimal(SQLdta, 0); }
                        return new decimal(0);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error in SdhDebtors.GetDailyTransactionsTotal", ex);
            }
        }

#region debtors

        /// <summary>
        /// Passing -1 asks for all accounts, with uninvoiced items and guest debtors included.
        /// </summary>
        public static async Task<List<DebtorAgeing>> GetDebtorAgeingDebtorsAsync()
        {
            return await getDebtorAgeingAsync(-1, true, true);
        }

        /// <summary>
        /// Blocks the calling thread until the async version completes.
        /// </summary>
        public static List<DebtorAgeing> GetDebtorAgeingDebtors()
        {
            return GetDebtorAgeingDebtorsAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Guests are excluded here, and getDebtorAgeingAsync adds the guest fragment only when the
        /// account ID is not positive anyway.
        /// </summary>
        public static async Task<List<DebtorAgeing>> GetDebtorAgeingDebtorAsync(int pAccID)
        {
            return await getDebtorAgeingAsync(pAccID, true, false);
        }

        public static List<DebtorAgeing> GetDebtorAgeingDebtor(int pAccID)
        {
            return GetDebtorAgeingDebtorAsync(pAccID).GetAwaiter().GetResult();
        }

        // enrich debtor ageing results with InvoiceIDs (from SdInvoices) and, for accounts, ReservationIDs + ContactDisplayText
        private static async Task enrichDebtorsAsync(List<DebtorAgeing> pDebtors)
        {
            // An empty or null list returns at once, without opening a connection.
            if (pDebtors == null || pDebtors.Count == 0) return;

            HashSet<int> accountIDs = new HashSet<int>();
            HashSet<int> reservationIDs = new HashSet<int>();
            HashSet<int> contactIDs = new HashSet<int>();
            bool hasGuestDebtors = false;

            // Each debtor falls into exactly one tier: account if AccountID is positive, else
            // reservation, else contact, else guest. A debtor with AccountID 0, ReservationID 12
            // and ContactID 7 goes only into reservationIDs, and its contact is used later in a
            // combined key.
            foreach (var debtor in pDebtors)
            {
                if (debtor.AccountID > 0) accountIDs.Add(debtor.AccountID);
                else if (debtor.ReservationID > 0) reservationIDs.Add(debtor.ReservationID);
                else if (debtor.ContactID > 0) contactIDs.Add(debtor.ContactID);
                else hasGuestDebtors = true;
            }

            // The sets hold ints, so each joined list is digits and commas only, for example {4,
            // 9} gives "4,9". These lists are placed straight into the IN clauses below.
            string accIDList = string.Join(",", accountIDs);
            string resIDList = string.Join(",", reservationIDs);
            string conIDList = string.Join(",", contactIDs);

            Dictionary<int, List<string>> invoicesByAccount = new Dictionary<int, List<string>>();
            Dictionary<int, List<string>> invoicesByRes = new Dictionary<int, List<string>>();
            Dictionary<string, List<string>> invoicesByResContact = new Dictionary<string, List<string>>();
            Dictionary<int, List<string>> invoicesByContact = new Dictionary<int, List<string>>();
            List<string> invoicesNullNull = new List<string>();
            Dictionary<int, List<string>> reservationsByAccount = new Dictionary<int, List<string>>();
            Dictionary<int, string> contactInfoByAccount = new Dictionary<int, string>();
            // hasAccountEnrichment implies hasInvoiceQuery, because both need accountIDs to be
            // non-empty. So when the two account result sets exist, an invoice result set always
            // comes before them.
            bool hasAccountEnrichment = accountIDs.Count > 0;
            StringBuilder sql = new StringBuilder();
            bool hasInvoiceQuery = accountIDs.Count > 0 || reservationIDs.Count > 0 || contactIDs.Count > 0 || hasGuestDebtors;

            if (hasInvoiceQuery)
            {
                // invoice query at mutually exclusive tiers: most specific entity first, nulls excluded at higher tiers
                string strSQL = "SELECT AccountID, ReservationID, ContactID, CAST(InvoiceID AS NVARCHAR(20)) AS InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(false);
                // Each lower tier requires the higher tiers' columns to be NULL, so an invoice
                // lands in at most one chunk. An invoice whose AccountID is set but not in
                // accIDList matches none.
                var invoiceChunks = new List<string>();
                if (accountIDs.Count > 0) invoiceChunks.Add(strSQL + " AND AccountID IN (" + accIDList + ")");
                if (reservationIDs.Count > 0) invoiceChunks.Add(strSQL + " AND AccountID IS NULL AND ReservationID IN (" + resIDList + ")");
                if (contactIDs.Count > 0) invoiceChunks.Add(strSQL + " AND AccountID IS NULL AND ReservationID IS NULL AND ContactID IN (" + conIDList + ")");
                if (hasGuestDebtors) invoiceChunks.Add(strSQL + " AND AccountID IS NULL AND ReservationID IS NULL AND ContactID IS NULL");
                // UNION ALL merges the chunks into the batch's single first result set.
                sql.Append(string.Join(" UNION ALL ", invoiceChunks));
            }

            // account extracts: reservation IDs and contact info from SdContacts
            if (hasAccountEnrichment)
            {
                // The space separates this statement from the invoice SELECT so the batch has
                // separate result sets.
                if (sql.Length > 0) sql.Append(" ");
                // UNION removes duplicate pairs, so a reservation whose agent and other account
                // are both 4 gives one row for account 4. This forms the second result set, with
                // reservation IDs cast to text.
                sql.Append("SELECT Agent_AccountID AS AccountID, CAST(ReservationID AS NVARCHAR(20)) AS ReservationID FROM SdReservations WITH (NOLOCK) WHERE Agent_AccountID IN (" + accIDList + ") UNION SELECT Other_AccountID AS AccountID, CAST(ReservationID AS NVARCHAR(20)) AS ReservationID FROM SdReservations WITH (NOLOCK) WHERE Other_AccountID IN (" + accIDList + ")");
                // Third result set. Ordering by ContactID lets the reader below keep the
                // lowest-numbered contact per account. With SQL Server's default null
                // concatenation, any NULL part makes the whole ContactInfo NULL.
                sql.Append(" SELECT c.AccountID, c.Firstname + ' ' + c.Lastname + ' - ' + c.TelNumberWork + ' / ' + c.TelNumberCell AS ContactInfo FROM " + GarletorCache.GetSharedTableName("SdContacts") + " c WITH (NOLOCK) WHERE c.AccountID IN (" + accIDList + ") ORDER BY c.AccountID, c.ContactID");
            }

            if (sql.Length > 0)
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql.ToString(), null);

                    using (DbDataReader reader = await DB.ExecuteReader())
                    {
                        if (hasInvoiceQuery)
                        {
                            // invoice mapping into dictionaries by tier: AccountID, ReservationID, Reservation/Contact, ContactID or none
                            while (await reader.ReadAsync())
                            {
                                // Only InvoiceID was cast to text in the SQL, so the three ID
                                // columns are still read as Int32, and NULL becomes -1.
                                int accID = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                int resID = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
                                int conID = reader.IsDBNull(2) ? -1 : reader.GetInt32(2);
                                string invID = reader.GetString(3);

                                // Filling follows the SQL tiers. A reservation-tier invoice with a
                                // contact is stored twice: under its reservation and under the
                                // combined reservation/contact key.
                                if (accID > 0)
                                {
                                    if (!invoicesByAccount.ContainsKey(accID)) invoicesByAccount[accID] = new List<string>();
                                    invoicesByAccount[accID].Add(invID);
                                }
                                else if (resID > 0)
                                {
                                    if (!invoicesByRes.ContainsKey(resID)) invoicesByRes[resID] = new List<string>();
                                    invoicesByRes[resID].Add(invID);

                                    if (conID > 0)
                                    {
                                        // Reservation 12 with contact 7 gives the key "12_7". The
                                        // attach step builds the same key.
                                        string combinedKey = resID + "_" + conID;
                                        if (!invoicesByResContact.ContainsKey(combinedKey)) invoicesByResContact[combinedKey] = new List<string>();
                                        invoicesByResContact[combinedKey].Add(invID);
                                    }
                                }
                                else if (conID > 0)
                                {
                                    if (!invoicesByContact.ContainsKey(conID)) invoicesByContact[conID] = new List<string>();
                                    invoicesByContact[conID].Add(invID);
                                }
                                else
                                {
                                    // Invoices with no account, reservation or contact go into one
                                    // shared list that every guest debtor receives.
                                    invoicesNullNull.Add(invID);
                                }
                            }

                            // advance past the invoice result set when the account extracts follow
                            if (hasAccountEnrichment) {
                                // Reached only after the invoice rows are consumed; moves the
                                // reader to the reservation result set.
                                await reader.NextResultAsync();
                            }
                        }

                        // parse reservation result set if accountIDs.Count > 0
                        if (hasAccountEnrichment)
                        {
                            while (await reader.ReadAsync())
                            {
                                // ReservationID arrives already cast to NVARCHAR, so GetString
                                // reads it directly.
                                int val0 = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                string val1 = reader.GetString(1);

                                if (val0 > 0)
                                {
                                    if (!reservationsByAccount.ContainsKey(val0)) reservationsByAccount[val0] = new List<string>();
                                    reservationsByAccount[val0].Add(val1);
                                }
                            }

                            // move to the contact information result set
                            await reader.NextResultAsync();
                            // Only the first row per account is kept, so with the SQL ordering
                            // each account shows its lowest ContactID.
                            while (await reader.ReadAsync())
                            {
                                int val0 = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                if (val0 > 0 && !contactInfoByAccount.ContainsKey(val0))
                                {
                                    // A NULL ContactInfo becomes an empty string. Names with only
                                    // a cell number, "Ann Lee -  / 082", become "Ann Lee 082"
                                    // after Trim and Replace. An all-empty " -  / " trims to "-
                                    // /" and is cleared on the next line.
                                    string contStr = (reader.IsDBNull(1) ? "" : reader.GetString(1)).Trim().Replace("-  / ", "");
                                    if (contStr == "-  /") contStr = "";
                                    else if (contStr.EndsWith("/") || contStr.EndsWith("-")) contStr = contStr.Substring(0, contStr.Length - 1);
                                    contactInfoByAccount[val0] = contStr;
                                }
                            }
                        }
                    }
                }
            }

            // attach mapped data to debtors in memory
            foreach (var debtor in pDebtors)
            {
                // Attaching mirrors the tier order used when collecting IDs. A debtor with no
                // matching key keeps whatever InvoiceIDs, ReservationIDs or ContactDisplayText it
                // already had.
                if (debtor.AccountID > 0)
                {
                    if (invoicesByAccount.TryGetValue(debtor.AccountID, out var invAccList)) debtor.InvoiceIDs = invAccList.ToArray();
                    if (reservationsByAccount.TryGetValue(debtor.AccountID, out var resAccList)) debtor.ReservationIDs = resAccList.ToArray();
                    if (contactInfoByAccount.TryGetValue(debtor.AccountID, out var contInfoStr)) debtor.ContactDisplayText = contInfoStr;
                }
                else if (debtor.ReservationID > 0)
                {
                    // A reservation debtor's only reservation ID is its own, set without any
                    // lookup.
                    debtor.ReservationIDs = new string[] { debtor.ReservationID.ToString() };
                    // With a contact, only invoices for that exact reservation and contact pair
                    // are attached. Without one, every reservation-tier invoice for the
                    // reservation is attached.
                    if (debtor.ContactID > 0)
                    {
                        string combinedKey = debtor.ReservationID + "_" + debtor.ContactID;
                        if (invoicesByResContact.TryGetValue(combinedKey, out var invResConList)) debtor.InvoiceIDs = invResConList.ToArray();
                    }
                    else
                    {
                        if (invoicesByRes.TryGetValue(debtor.ReservationID, out var invResList)) debtor.InvoiceIDs = invResList.ToArray();
                    }
                }
                else if (debtor.ContactID > 0)
                {
                    if (invoicesByContact.TryGetValue(debtor.ContactID, out var invConList)) debtor.InvoiceIDs = invConList.ToArray();
                }
                else
                {
                    // Every guest debtor receives a fresh array holding the same shared invoice
                    // IDs.
                    if (invoicesNullNull.Count > 0) debtor.InvoiceIDs = invoicesNullNull.ToArray();
                }
            }
        }

        /// <summary>
        /// Uses Methods.GetCurrentDate() as the ageing date.
        /// </summary>
        private static async Task<List<DebtorAgeing>> getDebtorAgeingAsync(int pAccountID, bool pIncludeUninvoiced, bool pIncludeGuests)
        {
            return await getDebtorAgeingAsync(pAccountID, pIncludeUninvoiced, pIncludeGuests, Methods.GetCurrentDate());
        }

        /// <summary>
        /// Blocks the caller until the async ageing query finishes.
        /// </summary>
        private static List<DebtorAgeing> getDebtorAgeing(int pAccountID, bool pIncludeUninvoiced, bool pIncludeGuests)
        {
            return getDebtorAgeingAsync(pAccountID, pIncludeUninvoiced, pIncludeGuests).GetAwaiter().GetResult();
        }

        // builds all the ageing SQL together and runs it in a single db call
        private static async Task<List<DebtorAgeing>> getDebtorAgeingAsync(int pAccountID, bool pIncludeUninvoiced, bool pIncludeGuests, DateTime pDate)
        {
            List<DebtorAgeing> debtors = new List<DebtorAgeing>();

            string strSQL = "";
            // All fragments are joined into one batch with one result set each, then run in a
            // single round trip. Each fragment takes its open-ended bucket (AllPast for invoices,
            // Statement for the rest), which needs only @Date1 (pDate), and the rows fill Balance.
            strSQL += " " + invoicesSQL(totAgeing.AllPast, pAccountID);
            // The guest debtor allocations fragment is always included, whatever pIncludeGuests
            // is.
            strSQL += " " + guestDebtorsAllocationsSQL(totAgeing.Statement, pAccountID);
            // Both public entry points in this class pass true, so the reservation and charge
            // fragments are normally part of the batch.
            if (pIncludeUninvoiced) {
                strSQL += " " + reservationsSQL(totAgeing.Statement, pAccountID);
                strSQL += " " + chargesSQL(totAgeing.Statement, pAccountID);
            }
            strSQL += " " + paymentsSQL(totAgeing.Statement, pAccountID);
            strSQL += " " + expensesSQL(totAgeing.Statement, pAccountID);

            // add SQL for guest debtors
            if (pIncludeGuests && pAccountID <= 0) {
                strSQL += " " + guestDebtorsGuestsSQL(totAgeing.Statement, false);
            }
            // Only @Date1 is bound to the batch, so every fragment may reference only that
            // parameter.
            DBParam par = default(DBParam);
            par.Name = "@Date1";
            par.DBType = DbType.DateTime;
            par.Value = pDate;
            
            // Enrichment runs after all result sets have filled the list, so it sees every
            // debtor's final AccountID, ReservationID and ContactID.
            await getDebtorsAsync(debtors, strSQL, par, totAgeing.Statement);
            await enrichDebtorsAsync(debtors);
            return debtors;
        }

        private static List<DebtorAgeing> getDebtorAgeing(int pAccountID, bool pIncludeUninvoiced, bool pIncludeGuests, DateTime pDate)
        {
            return getDebtorAgeingAsync(pAccountID, pIncludeUninvoiced, pIncludeGuests, pDate).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks on the single-account ageing query and returns the first entry's balance, or zero
        /// when no entry comes back. Any further entries are ignored.
        /// </summary>
        public static decimal GetDebtorAgeingDebtorBalance(int pAccountID)
        {
            List<DebtorAgeing> l = GetDebtorAgeingDebtor(pAccountID);
            if (l != null && l.Count > 0)
            {
                return l[0].Balance;
            }
            else { return decimal.Zero; }
        }

        /// <summary>
        /// Forwards with pForceGuest set to false. A handler and transaction passed in by the
        /// caller are used as they are.
        /// </summary>
        private static void getDebtors(ref List<DebtorAgeing> debtors, string pSQL, DBParam pPar, totAgeing pAgeing, DatabaseInterface.IDatabase DB = null, DbTransaction pDBTran = null)
        {
            getDebtors(ref debtors, pSQL, pPar, pAgeing, false, DB, pDBTran);
        }

        /// <summary>
        /// Runs a batch and passes each result set in turn to the reader-level getDebtors overload
        /// with the same ageing bucket and guest flag. The handler is created here only when none
        /// is passed in.
        /// </summary>
        private static void getDebtors(ref List<DebtorAgeing> debtors, string pSQL, DBParam pPar, totAgeing pAgeing, bool pForceGuest, DatabaseInterface.IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // myTran records whether this call owns the handler. A handler supplied by the caller
            // is left open for the caller to dispose.
            bool myTran = (DB == null);
            try
            {
                if (myTran) {
                    // source from connection pool (no reason to open a transaction currently)
                    DB = DatabaseHandler.GetDatabaseHandler();
                }
                System.Threading.Tasks.Task.Delay(100).GetAwaiter().GetResult(); // throttle loop speed for debtor routine - give other connections a chance to get in
                DB.CreateCommand(pSQL, pDBTran);
                DB.SetCommandTimeout(0);
                DB.AddParameter(pPar.Name, pPar.DBType, pPar.Value);
                // ExecuteReader().Result blocks the thread. The first result set is read before
                // the loop because NextResult moves past the current set.
                using (DbDataReader SQLdta = DB.ExecuteReader().Result) {
                    getDebtors(ref debtors, DB, SQLdta, pAgeing, pForceGuest);
                    
                    while (SQLdta.NextResult()) {
                        getDebtors(ref debtors, DB, SQLdta, pAgeing, pForceGuest);
                    }
                }
            }

            finally {
                if (myTran) {
                    // Runs in finally, so an owned handler is disposed even when the query throws.
                    if (DB != null) DB.Dispose();
                }
            }
        }
#endregion

    }

}
