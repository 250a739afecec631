/*
 * Reads month-end accounting summary data from the database in two forms: a single balances row,
 * and a list of posted transactions that are then enriched row by row. The transaction path first
 * looks up the close date of the given month end and of the month end before it, binds both as
 * parameters to the caller's SQL, and maps each result row into an AccountingTransStruct. A second
 * pass over the list runs follow-up queries on the same database handle to link refunds and
 * cancellations, fill original-transaction dates and amounts, and work out refunded amounts. Each
 * query is created, read and its reader disposed before the next CreateCommand on that handle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;


namespace BelraBex
{
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// Runs the caller's balances query and maps only its first row: debtor in column 0,
        /// opening and closing balances in 1 and 2, then close, previous close and from dates in 3
        /// to 5. Any further rows are ignored. If the query returns no row, the freshly constructed
        /// AccountingExportBalances is returned unchanged.
        /// </summary>
        private static async System.Threading.Tasks.Task<AccountingExportBalances> getAccountingSummaryBalances(string balancesSQLstr)
        {
            AccountingExportBalances Balances = new AccountingExportBalances();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(balancesSQLstr, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        // Fields are filled on a separate instance and assigned to Balances only
                        // after all six columns are read.
                        var item = new AccountingExportBalances();
                        item.Debtor = await DB.SQLGetString(SQLdta, 0);
                        item.OpeningBalance = await DB.SQLGetDecimal(SQLdta, 1);
                        item.ClosingBalance = await DB.SQLGetDecimal(SQLdta, 2);
                        item.CloseDate = await DB.SQLGetDateTime(SQLdta, 3);
                        item.PrevCloseDate = await DB.SQLGetDateTime(SQLdta, 4);
                        item.FromDate = await DB.SQLGetDateTime(SQLdta, 5);
                        Balances = item;
                    }
                }
            }
            return Balances;
        }

        private static async System.Threading.Tasks.Task<List<AccountingTransStruct>> getAccountingSummaryTransactions(string SQLstr, int pReconID, ReportAccountingType pType)
        {
            var Transactions = new List<AccountingTransStruct>();

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // In a single batch, takes the MonthEndDate of the highest MonthEndID below
                // pReconID into @MonthEndDate, then selects the date of pReconID itself alongside
                // it. For example, with month ends 40, 41 and 42 and pReconID 42, it returns the
                // date of 42 and the date of 41.
                string reconDatesSQLstr = "DECLARE @MonthEndDate AS DATETIME; SET @MonthEndDate = (SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID<" + pReconID.ToString() + " ORDER BY MonthEndID DESC); SELECT R1.MonthEndDate,@MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " R1 WITH (NOLOCK) WHERE R1.MonthEndID=" + pReconID.ToString();
                DB.CreateCommand(reconDatesSQLstr, null);
                DB.SetCommandTimeout(0);
                // Both dates start at SqlDateTime.MinValue and keep that value if the month end is
                // not found.
                DateTime ReconDate = SqlDateTime.MinValue.Value;
                DateTime PrevReconDate = SqlDateTime.MinValue.Value;
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        ReconDate = await DB.SQLGetDateTime(SQLdta, 0);
                        PrevReconDate = await DB.SQLGetDateTime(SQLdta, 1);
                    }
                }
                DB.CreateCommand(SQLstr, null);
                // The two dates bound here are the only parameters this method supplies to the
                // caller's query.
                DB.AddParameter("@SalesReconDate", DbType.DateTime, ReconDate, ParameterDirection.Input);
                DB.AddParameter("@PrevSalesReconDate", DbType.DateTime, PrevReconDate, ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var item = new AccountingTransStruct();
                        // Column 0 of the caller's query is not read; mapping starts at column 1.
                        item.GLCode = await DB.SQLGetString(SQLdta, 1);
                        item.GLDescription = await DB.SQLGetString(SQLdta, 2);
                        item.Amount = await DB.SQLGetDecimal(SQLdta, 3);
                        item.TaxAmount = await DB.SQLGetDecimal(SQLdta, 4);
                        // Column 5 is converted by DBUtils.SQLGetDouble from the raw value rather
                        // than through the handler's async getters.
                        item.TaxPercentage = DBUtils.SQLGetDouble(SQLdta[5]);
                        item.PaymentTypeID = await DB.SQLGetId(SQLdta, 6);
                        item.ExpenseTypeID = await DB.SQLGetId(SQLdta, 7);
                        item.InvoiceID = await DB.SQLGetId(SQLdta, 8);
                        item.ProductID = await DB.SQLGetId(SQLdta, 9);
                        item.CreditNoteID = await DB.SQLGetId(SQLdta, 10);
                        item.Description = await DB.SQLGetString(SQLdta, 11);
                        // A NULL flag counts as false; otherwise the value goes through
                        // Convert.ToBoolean, so numeric 0 or 1 columns work as well as bit
                        // columns.
                        item.IsReFund = !(await SQLdta.IsDBNullAsync(12)) && Convert.ToBoolean(SQLdta.GetValue(12));
                        item.TransactionID = await DB.SQLGetId(SQLdta, 13);
                        item.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 14);
                        item.BankDate = await DB.SQLGetDateTime(SQLdta, 15);
                        item.CreatedDate = await DB.SQLGetDateTime(SQLdta, 16);
                        item.ReservationID = await DB.SQLGetId(SQLdta, 17);
                        item.AccountID = await DB.SQLGetId(SQLdta, 18);
                        item.CompanyName = await DB.SQLGetString(SQLdta, 19);
                        item.GuestName = await DB.SQLGetString(SQLdta, 20);
                        item.IsReversal = !(await SQLdta.IsDBNullAsync(21)) && Convert.ToBoolean(SQLdta.GetValue(21));
                        // Reversal rows are sign-flipped right after reading, so every later
                        // comparison of Amount with zero, and the refund caps below, see the
                        // reversed sign. For example, a reversal read as 100 and tax 15 becomes
                        // -100 and -15.
                        if (item.IsReversal)
                        {
                            item.Amount *= decimal.MinusOne;
                            item.TaxAmount *= decimal.MinusOne;
                        }
                        item.LevyID = await DB.SQLGetId(SQLdta, 22);
                        item.ReconID = await DB.SQLGetId(SQLdta, 23);
                        item.DebtorsDayEnd = await DB.SQLGetId(SQLdta, 24);
                        item.InHouseDayEnd = await DB.SQLGetId(SQLdta, 25);
                        // A missing GL code falls back to the alternative code in column 26, and
                        // to the literal "Undefined" when that is empty too. Rows are therefore
                        // never left without a GL code.
                        if (string.IsNullOrEmpty(item.GLCode))
                        {
                            string GLCode2 = await DB.SQLGetString(SQLdta, 26);
                            if (string.IsNullOrEmpty(GLCode2))
                            {
                                item.GLCode = "Undefined";
                            }
                            else
                            {
                                item.GLCode = GLCode2;
                            }
                        }
                        if (string.IsNullOrEmpty(item.GLDescription))
                        {
                            item.GLDescription = "Undefined";
                        }
                        item.ReturnedDate = await DB.SQLGetDateTime(SQLdta, 27);
                        // Any returned date other than SqlDateTime.MinValue marks the row as
                        // returned.
                        item.IsReturned = item.ReturnedDate != SqlDateTime.MinValue.Value;
                        item.TaxID = await DB.SQLGetId(SQLdta, 28);
                        item.PosRevenueID = await DB.SQLGetId(SQLdta, 29);
                        // Zero and negative POS revenue IDs are both normalised to -1, so
                        // consumers test a single sentinel.
                        if (item.PosRevenueID <= 0)
                        {
                            item.PosRevenueID = -1;
                        }
                        item.RefundID = await DB.SQLGetId(SQLdta, 30);
                        item.CancellationID = await DB.SQLGetId(SQLdta, 31);
                        item.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 32);
                        item.OrigTranReconID = await DB.SQLGetId(SQLdta, 33);
                        item.Refunded = (!(await SQLdta.IsDBNullAsync(34)) && Convert.ToBoolean(SQLdta.GetValue(34)));
                        item.CreditNotePaid = (!(await SQLdta.IsDBNullAsync(35)) && Convert.ToBoolean(SQLdta.GetValue(35)));
                        item.ContactID = await DB.SQLGetId(SQLdta, 36);
                        item.LevySourceTranID = await DB.SQLGetId(SQLdta, 37);
                        item.ReverseReconID = await DB.SQLGetId(SQLdta, 38);
                        item.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 39);
                        item.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 40);
                        item.RefundedAmount = await DB.SQLGetDecimal(SQLdta, 41);
                        item.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 42);
                        item.OrigTranIsDeposit = (!(await SQLdta.IsDBNullAsync(43)) && Convert.ToBoolean(SQLdta.GetValue(43)));
                        item.DateChanged = await DB.SQLGetDateTime(SQLdta, 44);
                        item.OrigTranGUID = await DB.SQLGetGuid(SQLdta, 45);
                        Transactions.Add(item);
                        item = default(AccountingTransStruct);
                    }
                }
                // Second pass: each entry is copied into transact, adjusted through follow-up
                // queries on the same handle, and stored back at the end of the body. A return
                // from inside the loop leaves the current and later entries as they were read.
                if (!SdlCache.ListIsNullOrEmpty(Transactions))
                {
                    for (int i = 0; i < Transactions.Count; i++)
                    {
                        AccountingTransStruct transact = Transactions[i];

                        // A reversal with no refund link gets OrigTranCloseDate from the month end
                        // named by its own ReconID. This lookup always uses the month-end table,
                        // whatever pType is.
                        if (transact.RefundID <= 0 && transact.IsReversal)
                        {
                            string closeDateSQLstr = string.Format("SELECT M.MonthEndDate FROM {0} M WITH (NOLOCK) WHERE M.MonthEndID={1}", SdlCache.GetSharedTableName("SdlMonthEnds"), transact.ReconID);
                            DB.CreateCommand(closeDateSQLstr, null);

                            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                            {
                                if (await SQLdta.ReadAsync())
                                {
                                    transact.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 0);
                                }
                            }
                        }

                        // Payment rows (PaymentTypeID above zero) go through the refund logic.
                        // Non-payment rows for product 3 go through the cancellation logic further
                        // down. All other rows are only written back.
                        if (transact.PaymentTypeID > 0)
                        {
                            // A negative payment of type 31 on a reservation is treated as not a
                            // refund, so the refund-ID lookup below is skipped for it.
                            if (transact.PaymentTypeID == 31 && transact.ReservationID > 0 && transact.Amount < decimal.Zero)
                            {
                                transact.IsReFund = false;
                            }
                            // Rows already flagged Refunded by the query keep their values. Only
                            // unrefunded payments get a refund link or a computed RefundedAmount.
                            if (!transact.Refunded)
                            {
                                // The refund ID is looked up only for refund rows on a reservation
                                // that have no link yet. Type 31 qualifies only when positive and
                                // not reversed. For example, a type 31 row of 100 that is not a
                                // reversal is looked up, while a type 31 row of -100 was already
                                // cleared at the check above. The query always uses the "T" source
                                // and Sales_Recon, whatever pType is.
                                if (transact.IsReFund && transact.RefundID <= 0 && transact.ReservationID > 0 && (transact.PaymentTypeID != 31 || (transact.Amount > decimal.Zero && !transact.IsReversal)))
                                {
                                    DB.CreateCommand(GetPaymentIDString(transact.ReconID.ToString(), transact.ReservationID.ToString(), (transact.ContactID <= 0) ? null : transact.ContactID.ToString(), (transact.AccountID <= 0) ? null : transact.AccountID.ToString(), "T", ReportAccountingType.Sales_Recon), null);

                                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                    {
                                        if (await SQLdta.ReadAsync())
                                        {
                                            transact.RefundID = await DB.SQLGetId(SQLdta, 0);
                                        }
                                    }
                                }
                                // A refund that resolves to the transaction itself is unlinked
                                // with -1, so it is not treated as its own original.
                                if (transact.RefundID == transact.TransactionID)
                                {
                                    transact.RefundID = -1;
                                }
                                // With a valid refund link, the original transaction's recon, day
                                // end, effective date and close date are fetched unless the row
                                // already carried OrigTranReconID.
                                if (transact.RefundID > 0)
                                {
                                    if (transact.OrigTranReconID <= 0)
                                    {

                                        string origTranSQLstr;
                                        // Both queries return the same four columns: recon ID,
                                        // debtors day end, effective date and close date. The
                                        // Debtors_Recon form has no day end and returns NULL in
                                        // its place. It takes the close date from the month-end
                                        // join, while the Sales_Recon form uses a subquery on the
                                        // sales recon table.
                                        switch (pType)
                                        {
                                            case ReportAccountingType.Debtors_Recon:
                                                origTranSQLstr = string.Format("SELECT T2.MonthEndID, NULL, T2.DateEffective, M.MonthEndDate FROM {0} T2 WITH (NOLOCK) INNER JOIN SdlMonthEnds M WITH (NOLOCK) ON M.MonthEndID=T2.MonthEndID WHERE T2.TransactionID={1}", SdlCache.GetSharedTableName("SdTransactions"), transact.RefundID);
                                                break;
                                            case ReportAccountingType.Sales_Recon:
                                                origTranSQLstr = string.Format("SELECT T2.SalesReconID, T2.Debtors_DayEnd, T2.DateEffective, (SELECT D.SalesReconDate FROM SdSalesRecon D WITH (NOLOCK) WHERE D.SalesReconID=T2.SalesReconID) FROM {0} T2 WITH (NOLOCK) WHERE T2.TransactionID={1}", SdlCache.GetSharedTableName("SdTransactions"), transact.RefundID);
                                                break;
                                            default:
                                                // For any other report type, the list is returned at
                                                // once, without the write-back for this entry and
                                                // without visiting the rest.
                                                return Transactions;
                                        }
                                        DB.CreateCommand(origTranSQLstr, null);

                                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                        {
                                            if (await SQLdta.ReadAsync())
                                            {
                                                transact.OrigTranReconID = await DB.SQLGetId(SQLdta, 0);
                                                transact.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 1);
                                                transact.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 2);
                                                transact.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 3);
                                            }
                                        }
                                    }
                                    // Only filled when the row gave no original amount. Sums
                                    // non-refund payments (type 31 by its sign) up to and including pReconID for the
                                    // reservation and contact, or else for the account. With
                                    // neither ID set, no owner filter is added.
                                    if (transact.OrigTranAmount == decimal.Zero)
                                    {
                                        // The placeholders take pReconID for {1}, the false
                                        // literal from DatabaseHandler.SQLBoolean for {2}, and the
                                        // payment type 31 for {3}. The owner filters below are
                                        // appended to this text before the command is created.
                                        string origAmountSQLstr = string.Format("SELECT SUM(T2.Amount) FROM {0} T2 WITH (NOLOCK) INNER JOIN SdlPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T2.PaymentTypeID WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<={1} AND ((T2.PaymentTypeID={3} AND T2.Amount < 0) OR (T2.PaymentTypeID<>{3} AND P.ShowRefund={2}))", SdlCache.GetSharedTableName("SdTransactions"), pReconID, DatabaseHandler.SQLBoolean(false), 31);
                                        // Reservation takes precedence over account. Contact
                                        // narrows only a reservation match, so an account filter
                                        // is never combined with a reservation.
                                        if (transact.ReservationID > 0)
                                        {

                                            origAmountSQLstr += string.Format(" AND T2.ReservationID={0}", transact.ReservationID);
                                            if (transact.ContactID > 0)
                                            {
                                                origAmountSQLstr += string.Format(" AND T2.ContactID={0}", transact.ContactID);
                                            }
                                        }
                                        else if (transact.AccountID > 0)
                                        {
                                            origAmountSQLstr += string.Format(" AND T2.AccountID={0}", transact.AccountID);
                                        }
                                        DB.CreateCommand(origAmountSQLstr, null);
                                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                        {
                                            if (await SQLdta.ReadAsync())
                                            {
                                                transact.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 0);
                                            }
                                        }
                                    }
                                }
                                else if (!transact.IsReFund && transact.ReservationID > 0)
                                {
                                    // Rows must be in a sales recon before pReconID and not
                                    // reversed at or before pReconID. When DebtorsDayEnd is set
                                    // and below pReconID, they must also be before that day end.
                                    // They must share this row's reservation, and its account and
                                    // contact, with an ID of zero or less matching NULL, and must
                                    // not be this row. Refund-showing types count only when not
                                    // linked to another refund, or when linked to this one. Other
                                    // types count only when created before this row's CreatedDate.
                                    string prevPaymentsSQLstr = "SELECT Amount,T.SalesReconID,T.PaymentTypeID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK)  INNER JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID=T.PaymentTypeID WHERE" + string.Format(" T.SalesReconID IS NOT NULL AND T.SalesReconID<{0}", pReconID) + string.Format(" AND (T.Reversed_SalesReconID IS NULL OR T.Reversed_SalesReconID>{0})", pReconID) + ((transact.DebtorsDayEnd != 0 && transact.DebtorsDayEnd < pReconID) ? string.Format(" AND T.SalesReconID<{0}", transact.DebtorsDayEnd) : "") + string.Format(" AND (T.ReservationID={0})", transact.ReservationID) + " AND (T.AccountID" + ((transact.AccountID <= 0) ? " is NULL" : ("=" + transact.AccountID.ToString())) + ") AND (T.ContactID" + ((transact.ContactID <= 0) ? " is NULL" : ("=" + transact.ContactID.ToString())) + ")" + string.Format(" AND T.TransactionID<>{0}", transact.TransactionID) + " AND (" + string.Format(" ((PT.ShowRefund={0}) AND ((T.Refund_TransactionID IS NULL) OR (T.Refund_TransactionID={1})))", DatabaseHandler.SQLBoolean(true), transact.TransactionID) + " OR ((PT.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ") AND T.DateCreated < @Date))";
                                    decimal refunds = default(decimal);
                                    decimal prevPayments = default(decimal);
                                    DB.CreateCommand(prevPaymentsSQLstr, null);

                                    // @Date carries this transaction's CreatedDate for the
                                    // DateCreated comparison above.
                                    DB.AddParameter("@Date", DbType.DateTime, DBUtils.SQLSetDateTimeParm(transact.CreatedDate), ParameterDirection.Input);

                                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                    {
                                        while (await SQLdta.ReadAsync())
                                        {
                                            int salesReconID = await DB.SQLGetId(SQLdta, 1);
                                            // The day-end cut is applied again per row. For
                                            // example, with pReconID 50 and DebtorsDayEnd 40, only
                                            // recon IDs below 40 pass, matching the SQL filter.
                                            // With DebtorsDayEnd 0 or 60, every row returned by
                                            // the query passes.
                                            if (transact.DebtorsDayEnd == 0 || transact.DebtorsDayEnd > pReconID || salesReconID < transact.DebtorsDayEnd)
                                            {
                                                int payID = await DB.SQLGetId(SQLdta, 2);
                                                // A type 31 row counts as a refund only when
                                                // positive. Other types count as refunds when
                                                // SdlPaymentType.IsRefund says so. Rows with no
                                                // payment type, and all the rest, go to
                                                // prevPayments.
                                                if (payID > 0 && ((payID == 31) ? (await DB.SQLGetDecimal(SQLdta, 0) > 0m) : (payID != 31 && SdlPaymentType.IsRefund(payID))))
                                                {
                                                    refunds += await DB.SQLGetDecimal(SQLdta, 0);
                                                }
                                                else
                                                {
                                                    prevPayments += await DB.SQLGetDecimal(SQLdta, 0);
                                                }
                                            }
                                        }
                                    }

                                    // Collects earlier product 3 rows on the same reservation,
                                    // account and contact that are uncancelled or cancelled by
                                    // this transaction. It also collects levy rows whose source
                                    // transaction is such a product 3 row. Here the day-end cut
                                    // applies when DebtorsDayEnd is at most pReconID, not strictly
                                    // below it as in the payments query.
                                    string cancellationsSQLstr = "SELECT Amount,T.SalesReconID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE" + string.Format(" T.SalesReconID IS NOT NULL AND T.SalesReconID<{0}", pReconID) + string.Format(" AND T.TransactionID<>{0}", transact.TransactionID) + ((transact.DebtorsDayEnd != 0 && transact.DebtorsDayEnd <= pReconID) ? string.Format(" AND T.SalesReconID<{0}", transact.DebtorsDayEnd) : "") + string.Format(" AND (T.ReservationID={0})", transact.ReservationID) + " AND (T.AccountID" + ((transact.AccountID <= 0) ? " is NULL" : ("=" + transact.AccountID.ToString())) + ") AND (T.ContactID" + ((transact.ContactID <= 0) ? " is NULL" : ("=" + transact.ContactID.ToString())) + ")" + " AND (" + string.Format(" ((T.ProductID={0}) AND (T.Cancellation_TransactionID IS NULL OR T.Cancellation_TransactionID={1})) OR ", 3, transact.TransactionID) + "((T.LevySource_TransactionID IS NOT NULL) AND (T.ReservationID IS NOT NULL) AND " + string.Format("((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID=T.LevySource_TransactionID AND (CF.Cancellation_TransactionID IS NULL OR CF.Cancellation_TransactionID={0}))={1})", transact.TransactionID, 3) + "))";
                                    DB.CreateCommand(cancellationsSQLstr, null);

                                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                    {
                                        while (await SQLdta.ReadAsync())
                                        {
                                            int salesReconID = await DB.SQLGetId(SQLdta, 1);
                                            if (transact.DebtorsDayEnd == 0 || transact.DebtorsDayEnd > pReconID || salesReconID < transact.DebtorsDayEnd)
                                            {
                                                // Cancellation amounts are added to refunds under
                                                // the same day-end check as the payments loop.
                                                refunds += await DB.SQLGetDecimal(SQLdta, 0);
                                            }
                                        }
                                    }

                                    // Refunds that fully cancel or exceed the earlier payments in
                                    // the negative direction are dropped. For example, with
                                    // prevPayments 200 and refunds -250, the test -250 <= -200
                                    // holds and refunds becomes 0. With refunds -150 it does not
                                    // hold, and the value is kept.
                                    if (refunds <= decimal.MinusOne * prevPayments)
                                    {
                                        refunds = default(decimal);
                                    }
                                    if (refunds != decimal.Zero)
                                    {
                                        // Refunds are netted against earlier payments and capped
                                        // at the size of this payment. For example, with Amount
                                        // 100, refunds -150 and prevPayments 200, the net is 50
                                        // and RefundedAmount is 50. With net 300 and Amount 100,
                                        // the cap gives 100. For a negative Amount of -80 and net
                                        // 120, the cap gives 80.
                                        refunds += prevPayments;
                                        if (transact.Amount > decimal.Zero && refunds > transact.Amount)
                                        {
                                            transact.RefundedAmount = transact.Amount;
                                        }
                                        else if (transact.Amount < decimal.Zero && refunds > decimal.MinusOne * transact.Amount)
                                        {
                                            transact.RefundedAmount = decimal.MinusOne * transact.Amount;
                                        }
                                        else
                                        {
                                            transact.RefundedAmount = refunds;
                                        }
                                        // Whatever the signs above, RefundedAmount is stored as a
                                        // positive figure, and Refunded is then set.
                                        if (transact.RefundedAmount < decimal.Zero)
                                        {
                                            transact.RefundedAmount *= decimal.MinusOne;
                                        }
                                        transact.Refunded = true;
                                    }
                                    // A reversal that still has no close date gets one from the
                                    // recon named by its ReconID. The table used depends on pType:
                                    // the month-end table for Debtors_Recon and the sales recon
                                    // table for Sales_Recon.
                                    if (transact.IsReversal && transact.OrigTranCloseDate <= SqlDateTime.MinValue.Value)
                                    {
                                        string closeDateSQLstr = string.Empty;

                                        switch (pType)
                                        {
                                            case ReportAccountingType.Debtors_Recon:
                                                closeDateSQLstr = string.Format("SELECT M.MonthEndDate FROM SdlMonthEnds M WITH (NOLOCK) WHERE M.MonthEndID={0}", transact.ReconID);
                                                break;
                                            case ReportAccountingType.Sales_Recon:
                                                closeDateSQLstr = string.Format("SELECT D.SalesReconDate FROM SdSalesRecon D WITH (NOLOCK) WHERE D.SalesReconID={0}", transact.ReconID);
                                                break;
                                            default:
                                                // As above, an unhandled report type returns the
                                                // list at once, skipping the write-back for this and
                                                // later entries.
                                                return Transactions;
                                        }

                                        DB.CreateCommand(closeDateSQLstr, null);

                                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                        {
                                            if (await SQLdta.ReadAsync())
                                            {
                                                transact.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (transact.ProductID == 3)
                        {
                            // The cancellation link is looked up with the same GetPaymentIDString
                            // call as refunds, always with "T" and Sales_Recon.
                            if (transact.CancellationID <= 0 && transact.ReservationID > 0)
                            {
                                DB.CreateCommand(GetPaymentIDString(transact.ReconID.ToString(), transact.ReservationID.ToString(), (transact.ContactID <= 0) ? null : transact.ContactID.ToString(), (transact.AccountID <= 0) ? null : transact.AccountID.ToString(), "T", ReportAccountingType.Sales_Recon), null);

                                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                {
                                    if (await SQLdta.ReadAsync())
                                    {
                                        transact.CancellationID = await DB.SQLGetId(SQLdta, 0);
                                    }
                                }
                            }
                            // Unlike the refund path, this always fetches the original
                            // transaction's details, even when the row already carried them, and
                            // always recomputes OrigTranAmount. A returned row therefore replaces
                            // the values read from the main query.
                            if (transact.CancellationID > 0)
                            {

                                string origTranSQLstr;
                                switch (pType)
                                {
                                    case ReportAccountingType.Debtors_Recon:
                                        origTranSQLstr = string.Format("SELECT T2.MonthEndID, NULL, T2.DateEffective, M.MonthEndDate FROM {0} T2 WITH (NOLOCK) INNER JOIN SdlMonthEnds M WITH (NOLOCK) ON M.MonthEndID=T2.MonthEndID WHERE T2.TransactionID={1}", SdlCache.GetSharedTableName("SdTransactions"), transact.CancellationID);
                                        break;
                                    case ReportAccountingType.Sales_Recon:
                                        origTranSQLstr = string.Format("SELECT T2.SalesReconID, T2.Debtors_DayEnd, T2.DateEffective, (SELECT D.SalesReconDate FROM SdSalesRecon D WITH (NOLOCK) WHERE D.SalesReconID=T2.SalesReconID) FROM {0} T2 WITH (NOLOCK) WHERE T2.TransactionID={1}", SdlCache.GetSharedTableName("SdTransactions"), transact.CancellationID);
                                        break;
                                    default:
                                        return Transactions;
                                }
                                DB.CreateCommand(origTranSQLstr, null);

                                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                {
                                    if (await SQLdta.ReadAsync())
                                    {
                                        transact.OrigTranReconID = await DB.SQLGetId(SQLdta, 0);
                                        transact.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 1);
                                        transact.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 2);
                                        transact.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 3);
                                        // The original counts as a deposit when its effective date
                                        // falls after its recon close date.
                                        transact.OrigTranIsDeposit = (transact.OrigTranEffectiveDate > transact.OrigTranCloseDate);
                                    }
                                }

                                // This is the same owner-filtered sum of non-refund payments up to
                                // pReconID as in the refund path, with reservation taking
                                // precedence over account.
                                string origAmountSQLstr = string.Format("SELECT SUM(T2.Amount) FROM {0} T2 WITH (NOLOCK) INNER JOIN SdlPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T2.PaymentTypeID WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<={1} AND ((T2.PaymentTypeID={3} AND T2.Amount < 0) OR (T2.PaymentTypeID<>{3} AND P.ShowRefund={2}))", SdlCache.GetSharedTableName("SdTransactions"), pReconID, DatabaseHandler.SQLBoolean(false), 31);
                                if (transact.ReservationID > 0)
                                {
                                    origAmountSQLstr += string.Format(" AND T2.ReservationID={0}", transact.ReservationID);
                                    if (transact.ContactID > 0)
                                    {
                                        origAmountSQLstr += string.Format(" AND T2.ContactID={0}", transact.ContactID);
                                    }
                                }
                                else if (transact.AccountID > 0)
                                {
                                    origAmountSQLstr += string.Format(" AND T2.AccountID={0}", transact.AccountID);
                                }
                                DB.CreateCommand(origAmountSQLstr, null);
                                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                                {
                                    if (await SQLdta.ReadAsync())
                                    {
                                        transact.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 0);
                                    }
                                }
                            }
                        }
                        // Stores the adjusted copy back into the list. Without this assignment,
                        // the changes made to transact in this pass would not reach the list.
                        Transactions[i] = transact;
                    }
                }
            }
            return Transactions;

        }

        /// <summary>
        /// Passes pReconID as both arguments to the two-integer overload.
        /// </summary>
        private static async System.Threading.Tasks.Task<List<AccountingTransStruct>> getAccountingSummaryTransactions(int pReconID)
        {
            return await getAccountingSummaryTransactions(pReconID, pReconID);
        }
    }
}
