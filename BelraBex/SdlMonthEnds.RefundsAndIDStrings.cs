/*
 * Works out refund, cancellation and levy links for accounting transactions, both by querying the
 * shared transactions table and by building SQL fragments that other queries can embed. The async
 * getRefundAmounts branches on payment type or product, then fills refunded amounts, linked refund
 * or cancellation IDs, and the linked row's recon, debtors day end, effective date and summed
 * amount on the struct it returns. For payments that are not refunds it calls the synchronous
 * overload twice: once for earlier recons and once for the current one. GetPaymentIDString builds
 * a correlated subquery for the first unlinked payment, and the ID-string builders nest it with
 * GetIsRefundString inside CASE expressions. Each query is set with DB.CreateCommand and read
 * before the next CreateCommand replaces it.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common;

using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// Takes the struct by value, fills its refund fields and returns the updated copy. The
        /// caller must use the return value. pReconID is the recon being processed, and linked rows
        /// are looked up relative to it.
        /// </summary>
        private static async Task<AccountingTransStruct> getRefundAmounts(AccountingTransStruct pTran, IDatabase DB, int pReconID)
        {
            // Rows with a payment type go through refund handling. Rows without one are handled
            // only when ProductID is 3. Any other row is returned unchanged.
            if (pTran.PaymentTypeID > 0)
            {
                // For payment type 31 the cache lookup is skipped, so the incoming
                // PaymentTypeDescription and IsReFund values stay as they are.
                if (pTran.PaymentTypeID != 31)
                {
                    SdlPaymentTypeModel paymentType = SdlCache.PaymentTypes.Find(delegate (SdlPaymentTypeModel pType) { return pType.ID == pTran.PaymentTypeID; });
                    pTran.PaymentTypeDescription = paymentType.Description;
                    pTran.IsReFund = paymentType.ShowAsRefund;
                }

                // An already refunded payment sums, from earlier recons only, the amounts of rows
                // that name this transaction as their cancellation or refund target.
                if (pTran.Refunded)
                {
                    DB.CreateCommand(string.Format("SELECT SUM(T2.Amount) FROM {0} T2 WITH (NOLOCK) WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<{1} AND (T2.Cancellation_TransactionID={2} OR T2.Refund_TransactionID={3})",
                        SdlCache.GetSharedTableName("SdTransactions"),
                        pReconID, pTran.TransactionID, pTran.TransactionID
                        ));
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            pTran.RefundedAmount = await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }

                    // Adds the amount of a levy row whose source row cancels this transaction. The
                    // query selects plain amounts rather than a SUM and the reader is read once,
                    // so only the first returned row is added.
                    DB.CreateCommand(string.Format("SELECT (T2.Amount) FROM {0} T2 WITH (NOLOCK) INNER JOIN {1} T3 WITH (NOLOCK) ON (T2.LevySource_TransactionID IS NOT NULL AND T3.TransactionID=T2.LevySource_TransactionID) WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<{2} AND T3.Cancellation_TransactionID={3}",
                        SdlCache.GetSharedTableName("SdTransactions"),
                        SdlCache.GetSharedTableName("SdTransactions"),
                        pReconID, pTran.TransactionID
                        ));
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            pTran.RefundedAmount += await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
                else
                {
                    // A refund row with no linked payment yet looks one up. A contact or account
                    // of zero or less is passed as null, so GetPaymentIDString requires that
                    // column to be NULL on the payment.
                    if (pTran.IsReFund && pTran.RefundID <= 0 && (pTran.ReservationID > 0))
                    {
                        // For type 31 the lookup happens only when the amount is positive. Other
                        // refund types always search.
                        if ((pTran.PaymentTypeID != 31) || (pTran.Amount > 0))
                        {
                            // The fragment is a parenthesised SELECT, so it runs as a standalone
                            // query here with the recon and reservation values inlined as
                            // literals.
                            DB.CreateCommand(GetPaymentIDString(pTran.ReconID.ToString(), pTran.ReservationID.ToString(), (pTran.ContactID <= 0 ? null : pTran.ContactID.ToString()), (pTran.AccountID <= 0 ? null : pTran.AccountID.ToString()), "T", ReportAccountingType.SalesRecon));
                            using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                            {
                                if (await SQLdta.ReadAsync())
                                {
                                    pTran.RefundID = await DB.SQLGetId(SQLdta, 0);
                                }
                            }
                        }
                    }

                    // A transaction may not be its own refund target. Setting -1 skips the
                    // linked-row block below. If IsReFund is false, the row then falls through to
                    // the payment branch.
                    if (pTran.RefundID == pTran.TransactionID)
                    {
                        pTran.RefundID = -1;
                    }
                    if (pTran.RefundID > 0)
                    {
                        // Reads the linked payment's recon, debtors day end and effective date. If
                        // that transaction is not found, these fields keep their incoming values.
                        DB.CreateCommand(string.Format(@"SELECT T2.SalesReconID, T2.Debtors_DayEnd, T2.DateEffective FROM {0} T2 WITH (NOLOCK) WHERE T2.TransactionID={1}",
                           SdlCache.GetSharedTableName("SdTransactions"), pTran.RefundID));
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                pTran.OrigTranReconID = await DB.SQLGetId(SQLdta, 0);
                                pTran.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 1);
                                pTran.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 2);
                            }
                        }

                        // Sums non-refund payments up to and including pReconID: type 31 rows with
                        // negative amounts, plus other types whose ShowRefund is false. Format
                        // index 2 is the SQL false literal and index 3 is 31.
                        String SQL = string.Format("SELECT SUM(T2.Amount) FROM {0} T2 WITH (NOLOCK) " +
                                       "INNER JOIN SdlPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T2.PaymentTypeID " +
                                       "WHERE T2.SalesReconID IS NOT NULL " +
                                       "AND T2.SalesReconID<={1} AND ((T2.PaymentTypeID={3} AND T2.Amount < 0) OR (T2.PaymentTypeID<>{3} AND P.ShowRefund={2}))",
                                           SdlCache.GetSharedTableName("SdTransactions"),
                                           pReconID, DatabaseHandler.SQLBoolean(false), 31);
                        // Reservation scoping wins over account scoping, and contact is added only
                        // alongside a reservation. With no reservation and no account, the sum
                        // runs over every matching payment in the table.
                        if (pTran.ReservationID > 0)
                        {
                            SQL += string.Format(" AND T2.ReservationID={0}", pTran.ReservationID);
                            if (pTran.ContactID > 0)
                            { SQL += string.Format(" AND T2.ContactID={0}", pTran.ContactID); }
                        }
                        else if (pTran.AccountID > 0)
                        { SQL += string.Format(" AND T2.AccountID={0}", pTran.AccountID); }
                        DB.CreateCommand(SQL);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                pTran.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 0);
                            }
                        }
                    }
                    else if (!pTran.IsReFund && pTran.ReservationID > 0)
                    {
                        // RefPayAmnt is the refund total from the overload and PrevPayAmnt is the
                        // prior payment total it returns through out. Their sum is what gets
                        // clamped.
                        decimal RefPayAmnt;
                        decimal PrevPayAmnt;

                        // First pass, pSameDayEnd false, looks only at recons before pReconID.
                        // Example: Amount 100, refunds 40 and prior 20 give 60, which is not above
                        // 100, so RefundedAmount becomes 60.
                        RefPayAmnt = getRefundAmounts(pTran.ReservationID, pTran.AccountID, pTran.ContactID, pReconID, pTran.DebtorsDayEnd, pTran.ReconID, pTran.ReverseReconID, pTran.TransactionID, pTran.CreatedDate, DB, false, out PrevPayAmnt);
                        if (RefPayAmnt != 0)
                        {
                            RefPayAmnt += PrevPayAmnt;
                            // Clamps to the payment's size in either sign. Example: Amount -50
                            // with a combined 80 gives 80 > 50, so RefundedAmount becomes 50.
                            if ((pTran.Amount > 0) && (RefPayAmnt > pTran.Amount))
                            {
                                pTran.RefundedAmount = pTran.Amount;
                            }
                            else if ((pTran.Amount < 0) && (RefPayAmnt > (-1 * pTran.Amount)))
                            {
                                pTran.RefundedAmount = -1 * pTran.Amount;
                            }
                            else
                            {
                                pTran.RefundedAmount = RefPayAmnt;
                            }
                            // RefundedAmount is always stored as a positive magnitude, whatever
                            // the sign of the inputs.
                            if (pTran.RefundedAmount < 0) { pTran.RefundedAmount *= -(1); }

                            pTran.Refunded = true;
                        }

                        // Second pass, pSameDayEnd true, covers only rows in pReconID itself. Its
                        // result is stored signed and unclamped, and Refunded is not touched.
                        RefPayAmnt = getRefundAmounts(pTran.ReservationID, pTran.AccountID, pTran.ContactID, pReconID, pTran.DebtorsDayEnd, pTran.ReconID, pTran.ReverseReconID, pTran.TransactionID, pTran.CreatedDate, DB, true, out PrevPayAmnt);
                        if (RefPayAmnt != 0)
                        {
                            RefPayAmnt += PrevPayAmnt;
                            pTran.RefundedNowAmount = RefPayAmnt;
                        }
                    }
                }
            }
            else if (pTran.ProductID == 3)
            {
                // Product 3 rows mirror the refund path: find the payment they cancel when no link
                // is stored, then read that payment's details.
                if ((pTran.CancellationID <= 0) && (pTran.ReservationID > 0))
                {
                    DB.CreateCommand(GetPaymentIDString(pTran.ReconID.ToString(), pTran.ReservationID.ToString(), (pTran.ContactID <= 0 ? null : pTran.ContactID.ToString()), (pTran.AccountID <= 0 ? null : pTran.AccountID.ToString()), "T", ReportAccountingType.SalesRecon));
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            pTran.CancellationID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }

                if (pTran.CancellationID > 0)
                {
                    // Only the first three columns are read into the struct.
                    DB.CreateCommand(string.Format(@"SELECT T2.SalesReconID, T2.Debtors_DayEnd, T2.DateEffective, T2.Amount FROM {0} T2 WITH (NOLOCK) WHERE T2.TransactionID={1}",
                       SdlCache.GetSharedTableName("SdTransactions"), pTran.CancellationID));
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            pTran.OrigTranReconID = await DB.SQLGetId(SQLdta, 0);
                            pTran.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 1);
                            pTran.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 2);
                        }
                    }

                    // Uses the same non-refund condition as the inline refund-path query.
                    // GetIsRefundString also requires PaymentTypeID and ReservationID to be
                    // non-null.
                    String SQL = string.Format("SELECT SUM(T2.Amount) FROM {0} T2 WITH (NOLOCK) INNER JOIN SdlPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T2.PaymentTypeID" +
                        " WHERE T2.SalesReconID IS NOT NULL AND T2.SalesReconID<={1} AND {2}",
                            SdlCache.GetSharedTableName("SdTransactions"),
                            pReconID, GetIsRefundString(false, "T2", "P")
                            );
                    if (pTran.ReservationID > 0)
                    {
                        SQL += string.Format(" AND T2.ReservationID={0}", pTran.ReservationID);
                        if (pTran.ContactID > 0)
                        { SQL += string.Format(" AND T2.ContactID={0}", pTran.ContactID); }
                    }
                    else if (pTran.AccountID > 0)
                    { SQL += string.Format(" AND T2.AccountID={0}", pTran.AccountID); }
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            pTran.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }

            return pTran;
        }

        /// <summary>
        /// Returns refund-side amounts for the reservation, with non-refund payments passed back
        /// through pPrevPayments. pSameDayEnd switches between rows before pReconID and rows in
        /// exactly pReconID. Both totals start at zero, so a reservation with no rows returns 0 and
        /// 0.
        /// </summary>
        private static decimal getRefundAmounts(int pReservationID, int pAccountID, int pContactID, int pReconID, int pDebtorsDayEnd, int pTranReconID, int pReverseReconID, int pTransactionID, DateTime pCreatedDate, IDatabase DB, bool pSameDayEnd, out decimal pPrevPayments)
        {
            decimal pRefAmnt = 0;
            pPrevPayments = 0;

            // Matches rows that were not reversed before pReconID and lie below a debtors day end
            // earlier than pReconID and below any reverse recon. It also requires the same
            // reservation, exact account and contact (or NULL when zero or less), and a different
            // transaction ID. A row then passes if it is an unlinked refund or one linked to this
            // transaction, or a non-refund created before pCreatedDate.
            String SQL = "SELECT Amount,T.SalesReconID,T.PaymentTypeID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) " +
                " INNER JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID=T.PaymentTypeID" +
                " WHERE" +
                string.Format(" T.SalesReconID IS NOT NULL AND T.SalesReconID{0}{1}", pSameDayEnd ? "=" : "<", pReconID) +
                string.Format(" AND (T.Reversed_SalesReconID IS NULL OR T.Reversed_SalesReconID>={0})", pReconID) +
                (pDebtorsDayEnd != 0 && pDebtorsDayEnd < pReconID ? string.Format(" AND T.SalesReconID<{0}", pDebtorsDayEnd) : "") + (pReverseReconID > 0 ? string.Format(" AND T.SalesReconID<{0}", pReverseReconID) : "") +
                string.Format(" AND (T.ReservationID={0})", pReservationID) +
                " AND (T.AccountID" + (pAccountID > 0 ? "=" + pAccountID : " is NULL") + ") AND (T.ContactID" + (pContactID > 0 ? "=" + pContactID : " is NULL") + ")" +
                string.Format(" AND T.TransactionID<>{0}", pTransactionID) +
                " AND (" +
                string.Format(" (({0}) AND ((T.Refund_TransactionID IS NULL) OR (T.Refund_TransactionID={1})))", GetIsRefundString(true, "T", "PT"), pTransactionID) +
                " OR ((" + GetIsRefundString(false, "T", "PT") + ") AND T.DateCreated < @Date)"
                + ")";
            DB.CreateCommand(SQL);
            // The @Date parameter has to be added after CreateCommand and before execution,
            // because the SQL text refers to it.
            DB.AddParameter("@Date", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pCreatedDate), ParameterDirection.Input);
            using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
            {
                while (SQLdta.Read())
                {
                    int iReconID = DB.SQLGetId(SQLdta, 1).Result;
                    // Repeats the debtors day end cut per row, including the case the SQL omits.
                    // Example: pDebtorsDayEnd equal to pReconID adds no SQL filter, but a same-day
                    // row has iReconID equal to pReconID and is skipped, so that pass contributes
                    // nothing here.
                    if (pDebtorsDayEnd == 0 || pDebtorsDayEnd > pReconID || iReconID < pDebtorsDayEnd)
                    {
                        int iPayTypeID = DB.SQLGetId(SQLdta, 2).Result;
                        if (iPayTypeID > 0)
                        {
                            // Rows counted as refunds are type 31 with a positive amount, or other
                            // types that SdlPaymentType.IsRefund accepts. Everything else,
                            // including rows with a payment type of zero or less, goes to prior
                            // payments.
                            if ((iPayTypeID == 31 && DB.SQLGetDecimal(SQLdta, 0).Result > 0) ||
                                (iPayTypeID != 31 && SdlPaymentType.IsRefund(iPayTypeID)))
                            {
                                pRefAmnt += DB.SQLGetDecimal(SQLdta, 0).Result;
                                continue;
                            }
                        }

                        pPrevPayments += DB.SQLGetDecimal(SQLdta, 0).Result;
                    }
                }
            }

            // Second query adds product 3 rows that are unlinked or linked to this transaction,
            // plus levies on reservations whose source is such a row. Unlike the first query, it
            // uses <= for the debtors day end test and has no reversed or creation-date filter.
            SQL = "SELECT Amount,T.SalesReconID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE" +
                string.Format(" T.SalesReconID IS NOT NULL AND T.SalesReconID{0}{1}", pSameDayEnd ? "=" : "<", pReconID) +
                (pDebtorsDayEnd != 0 && pDebtorsDayEnd <= pReconID ? string.Format(" AND T.SalesReconID<{0}", pDebtorsDayEnd) : "") + (pReverseReconID > 0 ? string.Format(" AND T.SalesReconID<{0}", pReverseReconID) : "") +
                string.Format(" AND (T.ReservationID={0})", pReservationID) +
                " AND (T.AccountID" + (pAccountID > 0 ? "=" + pAccountID : " is NULL") + ") AND (T.ContactID" + (pContactID > 0 ? "=" + pContactID : " is NULL") + ")" +
                " AND (" +
                string.Format(" ((T.ProductID={0}) AND (T.Cancellation_TransactionID IS NULL OR T.Cancellation_TransactionID={1})) OR", 3, pTransactionID) +
                "((T.LevySource_TransactionID IS NOT NULL) AND (T.ReservationID IS NOT NULL) AND " +
                string.Format("((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID=T.LevySource_TransactionID AND (CF.Cancellation_TransactionID IS NULL OR CF.Cancellation_TransactionID={0}))={1})", pTransactionID, 3) +
                "))";
            DB.CreateCommand(SQL);
            using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
            {
                while (SQLdta.Read())
                {
                    int iReconID = DB.SQLGetId(SQLdta, 1).Result;
                    // Same per-row debtors day end cut as in the first loop.
                    if (pDebtorsDayEnd == 0 || pDebtorsDayEnd > pReconID || iReconID < pDebtorsDayEnd)
                    {
                        pRefAmnt += DB.SQLGetDecimal(SQLdta, 0).Result;
                    }
                }
            }

            // Drops refund totals that do not exceed the negated prior payments. Example: prior
            // 100 with refunds -100 returns 0, but refunds -60 return -60. With prior 0, only a
            // positive refund total survives.
            if (pRefAmnt <= -pPrevPayments)
            {
                pRefAmnt = 0;
            }

            return pRefAmnt;
        }

        /// <summary>
        /// Builds a WHERE predicate for refund rows (pShowRefund true) or non-refund rows (false).
        /// Type 31 is judged by the sign of its amount, and other types by ShowRefund. Without a
        /// payment alias, ShowRefund is read through a correlated subquery; with one, the caller
        /// must already have joined SdlPaymentTypes under that alias.
        /// </summary>
        public static string GetIsRefundString(bool pShowRefund, string pTableAlies = "T", string pPaymentTableAlias = "")
        {
            return
                "((" + pTableAlies + ".PaymentTypeID IS NOT NULL) AND (" + pTableAlies + ".ReservationID IS NOT NULL) AND (" +
                (pShowRefund ? string.Format("({0}.PaymentTypeID={1} AND {2}.Amount > 0) OR ", pTableAlies, 31, pTableAlies) :
                               string.Format("({0}.PaymentTypeID={1} AND {2}.Amount < 0) OR ", pTableAlies, 31, pTableAlies)
                 ) +
                string.Format("({0}.PaymentTypeID<>{1}", pTableAlies, 31) +
                " AND (" +
                (string.IsNullOrEmpty(pPaymentTableAlias) ? "(SELECT SdlPaymentTypes.ShowRefund FROM SdlPaymentTypes WITH (NOLOCK) WHERE " + pTableAlies + ".PaymentTypeID=SdlPaymentTypes.PaymentTypeID)" : pPaymentTableAlias + ".ShowRefund") + "=" + DatabaseHandler.SQLBoolean(pShowRefund)
                + "))))";
        }

        /// <summary>
        /// Yields the stored Refund_TransactionID when present. Otherwise, for refund-type rows, it
        /// yields the payment found by GetPaymentIDString, and NULL for any other row. The literal
        /// T. arguments are rewritten to pTableAlias inside GetPaymentIDString.
        /// </summary>
        public static string GetRefundIDString(string pTableAlias = "T")
        {
            string sSQL = "(CASE WHEN (" + pTableAlias + ".Refund_TransactionID IS NOT NULL) THEN (SELECT " + pTableAlias + ".Refund_TransactionID) ELSE " +
                "CASE WHEN (" + GetIsRefundString(true, pTableAlias) + ") THEN " + GetPaymentIDString(pTableAlias + ".SalesReconID", "T.ReservationID", "T.ContactID", "T.AccountID", pTableAlias) + " ELSE (SELECT NULL) END END)";

            return sSQL;
        }

        /// <summary>
        /// Same pattern for cancellations: the stored Cancellation_TransactionID, or a payment
        /// lookup for product 3 rows on a reservation, else NULL.
        /// </summary>
        public static string GetCancellationIDString(string pTableAlias = "T")
        {
            string sSQL = "(CASE WHEN (" + pTableAlias + ".Cancellation_TransactionID IS NOT NULL) THEN (SELECT " + pTableAlias + ".Cancellation_TransactionID) ELSE " +
                "CASE WHEN " + string.Format("(({0}.ProductID={1}) AND ({2}.ReservationID IS NOT NULL)) THEN {3} ELSE (SELECT NULL) END END)", pTableAlias, 3, pTableAlias,
                    GetPaymentIDString(pTableAlias + ".SalesReconID", "T.ReservationID", "T.ContactID", "T.AccountID", pTableAlias)
                );

            return sSQL;
        }

        /// <summary>
        /// For a levy row on a reservation, returns the row's own TransactionID when its LevySource
        /// matches the cancellation ID that GetCancellationIDString computes for that same row.
        /// Otherwise it returns NULL.
        /// </summary>
        public static string GetLevyOnCancellationIDString(string pTableAlias = "T")
        {
            string sSQL = "(CASE WHEN ((" + pTableAlias + ".LevySource_TransactionID IS NOT NULL) AND (" + pTableAlias + ".ReservationID IS NOT NULL)) THEN " +
                "(CASE WHEN (" + GetCancellationIDString(pTableAlias) + "=" + pTableAlias + ".LevySource_TransactionID) THEN (SELECT " + pTableAlias + ".TransactionID) ELSE (SELECT NULL) END) ELSE (SELECT NULL) END)";

            return sSQL;
        }

        /// <summary>
        /// True for levy rows on a reservation whose source row has ProductID 3. If the source row
        /// is missing, the subquery is NULL and the comparison is not true.
        /// </summary>
        public static string GetISLevyOnCancellationString(string pTableAlias = "T")
        {
            string sSQL = "((" + pTableAlias + ".LevySource_TransactionID IS NOT NULL) AND (" + pTableAlias + ".ReservationID IS NOT NULL) AND " +
                               string.Format("((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID={0}.LevySource_TransactionID)={1})", pTableAlias, 3)
                                + ")";
            return sSQL;
        }

        /// <summary>
        /// Complement of the previous predicate for rows without a levy source or reservation. A
        /// levy on a reservation whose source row is missing makes both predicates not true, so
        /// such a row matches neither.
        /// </summary>
        public static string GetISNotLevyOnCancellationString(string pTableAlias = "T")
        {
            string sSQL = "((" + pTableAlias + ".LevySource_TransactionID IS NULL) OR (" + pTableAlias + ".ReservationID IS NULL) OR " +
                               string.Format("((SELECT CF.ProductID FROM SdTransactions CF WITH (NOLOCK) WHERE CF.TransactionID={0}.LevySource_TransactionID)<>{1})", pTableAlias, 3)
                                + ")";
            return sSQL;
        }

        /// <summary>
        /// Arguments are inlined SQL: column expressions or literal values. Passing null for
        /// contact or account forces pay.ContactID or pay.AccountID to be NULL. The returned text
        /// opens with a parenthesis so it can be embedded as a scalar subquery.
        /// </summary>
        public static string GetPaymentIDString(string pReconID, string pResIDSTR = "T.ReservationID", string pContactID = "T.ContactID", string pAccountID = "T.AccountID", string pTableAlias = "T", ReportAccountingType pReportAccountingType = ReportAccountingType.SalesRecon)
        {
            // Only arguments starting with T. are rewritten. Any other expression or literal is
            // left as given.
            if (pTableAlias != "T")
            {
                if (pResIDSTR.StartsWith("T.")) { pResIDSTR = pResIDSTR.Replace("T.", pTableAlias + "."); }
                if (pContactID.StartsWith("T.")) { pContactID = pContactID.Replace("T.", pTableAlias + "."); }
                if (pAccountID.StartsWith("T.")) { pAccountID = pAccountID.Replace("T.", pTableAlias + "."); }
            }
            string sReconID = "pay.SalesReconID";
            // Selects which recon column bounds the payments. Enum values without a case keep the
            // SalesReconID default.
            switch (pReportAccountingType)
            {
                case ReportAccountingType.MonthEnd:
                    sReconID = "pay.MonthEndID";
                    break;
                case ReportAccountingType.SalesRecon:
                    sReconID = "pay.SalesReconID";
                    break;
                case ReportAccountingType.PastelExport:
                    sReconID = "pay.PastelExportID";
                    break;
            }

            string TRANTABLE = SdlCache.GetSharedTableName("SdTransactions");
            string SQL = "(SELECT TOP 1 pay.TransactionID FROM " + TRANTABLE + " pay WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON pay.PaymentTypeID=SdlPaymentTypes.PaymentTypeID WHERE pay.PaymentTypeID IS NOT NULL AND (" + sReconID + "<=" + pReconID + ") AND pay.ReservationID=" + pResIDSTR;
            if (pContactID == null)
            {
                SQL += " AND pay.ContactID IS NULL";
            }
            else
            {
                // Matches either the same contact or both sides NULL, so a NULL outer column does
                // not exclude payments without a contact.
                SQL += " AND (((" + pContactID + " IS NULL) AND (pay.ContactID IS NULL)) OR (pay.ContactID=" + pContactID + "))";
            }
            if (pAccountID == null)
            {
                SQL += " AND pay.AccountID IS NULL";
            }
            else
            {
                SQL += " AND (((" + pAccountID + " IS NULL) AND (pay.AccountID IS NULL)) OR (pay.AccountID=" + pAccountID + "))";
            }

            // Skips payments already named by any row's Refund_TransactionID or
            // Cancellation_TransactionID on the same reservation and contact. This stops one
            // payment from being linked twice.
            SQL += " AND (NOT EXISTS(SELECT (Ref.TransactionID) FROM " + TRANTABLE + " Ref WITH (NOLOCK) WHERE (Ref.ContactID=Pay.ContactID OR (Ref.ContactID IS NULL AND Pay.ContactID IS NULL)) AND Ref.ReservationID=Pay.ReservationID AND ((Ref.Refund_TransactionID IS NOT NULL AND Ref.Refund_TransactionID=Pay.TransactionID) OR (Ref.Cancellation_TransactionID IS NOT NULL AND Ref.Cancellation_TransactionID=Pay.TransactionID))))";
            // Restricts to non-refund payments. The final two parentheses close this condition
            // group and the subquery opened at the start.
            SQL += " AND ((pay.PaymentTypeID=" + 31 + " AND pay.Amount < 0) OR SdlPaymentTypes.ShowRefund=" +
                DatabaseHandler.SQLBoolean(false) + "))";
            return SQL;
        }

        /// <summary>
        /// Fetches the export date synchronously for pExportID, then defers to the overload that
        /// takes that date.
        /// </summary>
        public static bool CanExport(ReportAccountingType pReportAccountingType, int pExportID, out string pMessage)
        { return CanExport(pReportAccountingType, pExportID,getExportDate(pExportID, pReportAccountingType).Result, out pMessage); }
    }
}
