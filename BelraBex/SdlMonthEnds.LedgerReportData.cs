/*
 * Builds report data for a reconciliation's deposit, in-house guest and debtor ledgers, each
 * returned as an AccountingReconStruct holding the transaction list, current and previous recon
 * dates and an opening balance. The deposit report resolves its dates through an inline SQL batch
 * picked by report type, then loads transactions either through GetLedgerTransactions (day-end) or
 * from the GetAccountingSummaryTransactions stored procedure. The guest and debtor reports
 * delegate to a GetLedgerTransactions overload that also returns the opening balance and both
 * dates. GetDayEndDates finds the preceding day-end and is shared by the deposit opening balance
 * and the final GetLedgerTransactions overload. The remaining helpers return SQL text fragments
 * that callers splice into larger queries.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;

namespace BelraBex
{
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// Passing pPrevReconID as -1 makes the method read the current and previous dates from the
        /// database; any other value makes it trust pReconDate and pPrevReconDate as given.
        /// Exceptions are logged, not thrown, so callers always get a struct back, possibly half
        /// filled.
        /// </summary>
        public static AccountingReconStruct GetDepositLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent, int pAccountingReportType = DayEndAnalysisClass.ACC_REPORT_TYPE_DAYEND, int pLedgerID = 0)
        {
            // Assigned before the try so the out parameter is set even when an exception is caught
            // and logged below.
            pMoveMent = new DayEndAnalysisClass.LedgerMovements();
            AccountingReconStruct ret = new AccountingReconStruct();
            try
            {
                // This text is kept only when pAccountingReportType matches none of the switch
                // cases.
                string sqlDealLast = "SELECT MIN (SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE DebtorLedger_Opening IS NOT NULL";
                // Nothing else sets MinReconID on success, so it stays -1 then; the catch block
                // raises it to 0.
                ret.MinReconID = -1;

                using (IDatabase _dbManager = DatabaseHandler.GetDatabaseHandler())
                {
                    switch (pAccountingReportType)
                    {
                        // Month-end to date: finds the highest MonthEndID below pReconID and its
                        // date, then returns that ID, the current month-end's date and the
                        // previous date as columns 0, 1 and 2.
                        case DayEndAnalysisClass.ACC_REPORT_TYPE_MONTH_END_MTD:
                            sqlDealLast = "DECLARE @MonthEndID AS INT; " +
                                "SET @MonthEndID = " +
                                "(SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID<" + pReconID.ToString() + " ORDER BY MonthEndID DESC); " +
                                "DECLARE @MonthEndDate AS DATETIME; " +
                                "SET @MonthEndDate = " +
                                "(SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=@MonthEndID); " +
                                "SELECT @MonthEndID,R1.MonthEndDate,@MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " R1 WITH (NOLOCK) WHERE R1.MonthEndID=" + pReconID.ToString();

                            break;

                        // Day-end: the same three-column shape, built from SdSalesRecon, where the
                        // previous recon is the highest SalesReconID below pReconID.
                        case DayEndAnalysisClass.ACC_REPORT_TYPE_DAYEND:
                            sqlDealLast = "DECLARE @SalesReconID AS INT; " +
                                "SET @SalesReconID = " +
                                "(SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<" + pReconID.ToString() + " ORDER BY SalesReconID DESC); " +
                                "DECLARE @SalesReconDate AS DATETIME; " +
                                "SET @SalesReconDate = " +
                                "(SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID); " +
                                "SELECT @SalesReconID,R1.SalesReconDate,@SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R1 WITH (NOLOCK) WHERE R1.SalesReconID=" + pReconID.ToString();

                            break;

                        // Accounting export: the same shape, with AccountingExportID as the ID and
                        // DateClosed as the date.
                        case DayEndAnalysisClass.ACC_REPORT_TYPE_PASTELEXPORT:
                            sqlDealLast = "DECLARE @Pastel_ExportID AS INT; " +
                                "SET @Pastel_ExportID = " +
                                "(SELECT TOP 1 AccountingExportID FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID<" + pReconID.ToString() + " ORDER BY AccountingExportID DESC); " +
                                "DECLARE @DateClosed AS DATETIME; " +
                                "SET @DateClosed = " +
                                "(SELECT DateClosed FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=@Pastel_ExportID); " +
                                "SELECT @Pastel_ExportID,R1.DateClosed,@DateClosed FROM " + SdlCache.GetSharedTableName("SdlAccountingExports") + " R1 WITH (NOLOCK) WHERE R1.AccountingExportID=" + pReconID.ToString();

                            break;
                    }

                    // The batch is prepared here but is only executed in the branch below where
                    // the dates still have to be looked up.
                    _dbManager.CreateCommand(sqlDealLast, null);
                    _dbManager.SetCommandTimeout(0);

                    // -1 is the marker for an unknown previous recon; it is replaced by the ID
                    // read from column 0 of the batch.
                    if (pPrevReconID == -1)
                    {
                        pPrevReconID = -1;
                        using (DbDataReader objDR = _dbManager.ExecuteReader(true).Result)
                        {
                            if (objDR.Read())
                            {
                                // Column order matches the final SELECT of every switch case:
                                // previous ID, current date, previous date.
                                pPrevReconID = _dbManager.SQLGetId(objDR, 0).Result;
                                ret.ReconDate = _dbManager.SQLGetDateTime(objDR, 1).Result;
                                ret.PrevReconDate = _dbManager.SQLGetDateTime(objDR, 2).Result;
                            }
                        }
                    }
                    else
                    {
                        ret.ReconDate = pReconDate;
                        ret.PrevReconDate = pPrevReconDate;
                    }

                    decimal decOpeningBal = 0;
                    // An opening balance is only computed for a whole-ledger (pLedgerID 0) day-end
                    // report with a known previous recon; every other combination leaves it at 0.
                    if ((pLedgerID == 0) && (pAccountingReportType == DayEndAnalysisClass.ACC_REPORT_TYPE_DAYEND) && (pPrevReconID != -1))
                    {
                        // close balance for previous reconciliation to be displayed as open balance on current accounting summary
                        int intPrevPrevReconID = -1;
                        // SqlDateTime.MinValue is the earliest value SQL Server's datetime type
                        // holds, so this default can still be passed to the database.
                        DateTime datPrevPrevCloseDate = SqlDateTime.MinValue.Value;
                        // Only a positive ID is looked up; a previous ID of 0 keeps -1 and the
                        // minimum date as its own baseline.
                        if (pPrevReconID > 0)
                        {
                            DateTime datPrevDateClosed;
                            SdlMonthEnds.GetDayEndDates(pPrevReconID, out datPrevDateClosed, out intPrevPrevReconID, out datPrevPrevCloseDate);
                        }

                        DayEndAnalysisClass.LedgerMovements objLedgerMovements;
                        // The previous recon is run in closing-balance-only mode against its own
                        // predecessor. Example: for recon 10 with previous 9, GetDayEndDates(9)
                        // yields 8 and its date, recon 9 is measured from 8, and its ClosingBal
                        // becomes recon 10's opening balance.
                        SdlMonthEnds.GetLedgerTransactions(pPrevReconID, LedgerType.DepositLedger, intPrevPrevReconID, datPrevPrevCloseDate, out objLedgerMovements, true, false);
                        decOpeningBal = objLedgerMovements.ClosingBal;
                    }

                    // Starts as an empty list so the result never carries a null list, even if
                    // loading fails.
                    ret.Transactions = new List<AccountingTransStruct>();
                    // Only the day-end path fills pMoveMent; the other report types return the
                    // empty instance created at the top.
                    if (pAccountingReportType == DayEndAnalysisClass.ACC_REPORT_TYPE_DAYEND)
                        ret.Transactions = SdlMonthEnds.GetLedgerTransactions(pReconID, LedgerType.DepositLedger, pPrevReconID, ret.PrevReconDate, out pMoveMent, false);
                    else
                    {
                        // StartSalesReconID and SalesReconID are both pReconID, so the procedure
                        // covers exactly one recon, bounded by the previous and current dates
                        // resolved above.
                        _dbManager.CreateCommand("GetAccountingSummaryTransactions");
                        _dbManager.SetCommandType(CommandType.StoredProcedure);

                        _dbManager.AddParameter("@StartSalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                        _dbManager.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                        _dbManager.AddParameter("@LedgerID", DbType.Int32, pLedgerID, ParameterDirection.Input);
                        _dbManager.AddParameter("@ReportType", DbType.Int32, pAccountingReportType, ParameterDirection.Input);
                        _dbManager.AddParameter("@PrevSalesReconDate", DbType.DateTime, ret.PrevReconDate, ParameterDirection.Input);
                        _dbManager.AddParameter("@SalesReconDate", DbType.DateTime, ret.ReconDate, ParameterDirection.Input);
                        _dbManager.SetCommandTimeout(0);

                        // The reader's lifetime ends when this block ends, before the opening
                        // balance is stored.
                        using (DbDataReader objDR = _dbManager.ExecuteReader(true).Result)
                        {
                            try
                            {
                                // Each row becomes one AccountingTransStruct read by column
                                // position, so the procedure's column order must stay in step with
                                // these indexes; columns 28 to 36 are not read here and BankDate
                                // comes from 37.
                                while (objDR.Read())
                                {
                                    AccountingTransStruct strTrans = new AccountingTransStruct();

                                    strTrans.TransactionID = _dbManager.SQLGetId(objDR, 0).Result;
                                    strTrans.ReservationID = _dbManager.SQLGetId(objDR, 1).Result;
                                    strTrans.PaymentTypeID = _dbManager.SQLGetId(objDR, 2).Result;
                                    strTrans.ExpenseTypeID = _dbManager.SQLGetId(objDR, 3).Result;
                                    strTrans.ReconID = _dbManager.SQLGetId(objDR, 4).Result;
                                    strTrans.FromSalesReconID = _dbManager.SQLGetId(objDR, 5).Result;
                                    strTrans.EffectiveDate = _dbManager.SQLGetDateTime(objDR, 6).Result;
                                    strTrans.Amount = _dbManager.SQLGetDecimal(objDR, 7).Result;
                                    strTrans.Description = _dbManager.SQLGetString(objDR, 8).Result;
                                    strTrans.ReverseReconID = _dbManager.SQLGetId(objDR, 9).Result;
                                    // A row counts as a reversal when the recon that reversed it
                                    // is the one being reported.
                                    strTrans.IsReversal = strTrans.ReverseReconID == pReconID;
                                    // A NULL in this flag column reads as false; column 17 below
                                    // is handled the same way.
                                    strTrans.IsReFund = (objDR.IsDBNull(10) ? false : Convert.ToBoolean(objDR.GetValue(10)));
                                    strTrans.PaymentTypeDescription = _dbManager.SQLGetString(objDR, 11).Result;
                                    strTrans.ToSalesReconID = _dbManager.SQLGetId(objDR, 12).Result;
                                    strTrans.RefundID = _dbManager.SQLGetId(objDR, 13).Result;
                                    strTrans.CancellationID = _dbManager.SQLGetId(objDR, 14).Result;
                                    strTrans.LedgerTypeID = _dbManager.SQLGetId(objDR, 15).Result;
                                    // Kept only to derive OrigTranIsDeposit below.
                                    int ApprovedMasterTranID = _dbManager.SQLGetId(objDR, 16).Result;
                                    strTrans.Refunded = (objDR.IsDBNull(17) ? false : Convert.ToBoolean(objDR.GetValue(17)));
                                    strTrans.ProductID = _dbManager.SQLGetId(objDR, 18).Result;
                                    strTrans.AccountID = _dbManager.SQLGetId(objDR, 19).Result;
                                    strTrans.ContactID = _dbManager.SQLGetId(objDR, 20).Result;
                                    strTrans.LevyID = _dbManager.SQLGetId(objDR, 21).Result;
                                    strTrans.LevySourceTranID = _dbManager.SQLGetId(objDR, 22).Result;
                                    strTrans.CreatedDate = _dbManager.SQLGetDateTime(objDR, 23).Result;
                                    strTrans.RefundedAmount = _dbManager.SQLGetDecimal(objDR, 24).Result;
                                    strTrans.RefundedNowAmount = _dbManager.SQLGetDecimal(objDR, 25).Result;
                                    strTrans.OrigTranEffectiveDate = _dbManager.SQLGetDateTime(objDR, 26).Result;
                                    strTrans.OrigTranAmount = _dbManager.SQLGetDecimal(objDR, 27).Result;
                                    strTrans.BankDate = _dbManager.SQLGetDateTime(objDR, 37).Result;

                                    // Non-refund rows that belong to a different recon are
                                    // sign-flipped. Example: reporting recon 8, a 100.00 row with
                                    // ReconID 7 is added as -100.00, while a refund row keeps its
                                    // sign.
                                    if ((strTrans.ReconID != pReconID) && (!strTrans.IsReFund))
                                        strTrans.Amount *= -1;

                                    // True only when the row has a positive approved master
                                    // transaction and the original transaction took effect after
                                    // the previous recon date.
                                    strTrans.OrigTranIsDeposit = (ApprovedMasterTranID > 0) && (strTrans.OrigTranEffectiveDate > ret.PrevReconDate); // do not use refund original tran effectivedate

                                    ret.Transactions.Add(strTrans);
                                }
                            }
                            catch (Exception)
                            {
                                // Rethrown so the outer handler logs it and still returns the
                                // partly filled result.
                                throw;
                            }
                        }
                    }                    
                    // Set only after the transactions load; if loading throws, the opening balance
                    // keeps its default.
                    ret.DepositLedgerOpening = decOpeningBal;
                }
            }
            catch (Exception ex)
            {
                // Marks a failed load by raising the -1 start value to 0.
                if (ret.MinReconID < 0)
                    ret.MinReconID = 0;

                // Logged against the active venue; the caller gets no exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return ret;

        }///public static AccountingReconStruct GetDepositLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent, int pAccountingReportType, int pLedgerID)

        /// <summary>
        /// Returns 0 without querying when pReconID is -1 or 0; otherwise takes the total-deposits
        /// figure for that day-end, through the out value of AccountingSummaryDeposits.
        /// </summary>
        private static decimal getDepositAllOnHandBalance(int pReconID, DateTime pCloseDate)
        {
            decimal decBal = 0;
            if (((pReconID == -1) || ((pReconID == 0))))
                return decBal;

            // Only the close date is filled in on the export struct passed along; the balance
            // comes back through the out argument.
            DayEndAnalysisClass.AccountingSummaryDeposits(new AccountingExportStruct() { Balances = new AccountingExportBalances() { CloseDate = pCloseDate } }, AccountingSummaryDepositsReportType.TotalDeposits, ReportAccountingType.DayEndAccounting, pReconID, out decBal);

            return decBal;
        }

        /// <summary>
        /// Returns a parenthesised scalar subquery for the sum of qualifying SdTransactions amounts
        /// up to a recon. Both arguments are pasted in as SQL text, so they must already be valid
        /// SQL expressions, such as a column name or a quoted date and a numeric recon ID.
        /// </summary>
        private static string balanceString(string pDateString, string pSalesReconIDStr)
        {
            // ISNULL turns the sum over no rows into 0 instead of NULL.
            string sql = "(SELECT ISNULL(SUM(T.Amount),0)";

            // Both refund predicates look up the ShowRefund flag of the row's payment type through
            // a correlated subquery, one for true and one for false.
            string showRefund = "((SELECT P.ShowRefund FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T.PaymentTypeID) = " + DatabaseHandler.SQLBoolean(true) + ")";
            string noShowRefund = "((SELECT P.ShowRefund FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T.PaymentTypeID) = " + DatabaseHandler.SQLBoolean(false) + ")";
            string isLevy = "(T.ProductID=" + ((int)Products.Levy).ToString() + ")";

            // After this base filter a row must meet one of two branches. First: effective after
            // the given date (days only), and either cash, or a non-show-refund payment that is
            // positive or whose amount plus linked earlier refund, cancellation or levy rows of
            // the same reservation and account or contact stays below zero. Second: positive cash,
            // show-refund or levy rows up to the recon whose latest matching refund or
            // cancellation counterpart is dated after the date; with no counterpart, ISNULL falls
            // back to the date itself, which is not later than itself, so the row is left out.
            sql += " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ((T.PaymentTypeID IS NOT NULL) OR (" + isLevy + ")) AND ReservationID IS NOT NULL AND ";

            // include valid cash payments or have a previous payments (refund adjustment)
            sql += string.Format("((({0}>{1}) AND ((T.PaymentTypeID={2} AND T.ReservationID IS NOT NULL)", SQLSetDateNoTimeStr("T.DateEffective"), SQLSetDateNoTimeStr(pDateString), (int)PaymentTypes.Cash) +
                " OR (" + noShowRefund + " AND T.PaymentTypeID IS NOT NULL" +

                " AND ((T.Amount > 0) OR " +
                "((T.Amount + ISNULL((SELECT SUM(T3.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T3 WITH (NOLOCK) WHERE (T3.SalesReconID IS NOT NULL AND T3.SalesReconID < " + pSalesReconIDStr + ") AND " +
                "(T3.Reversed_SalesReconID IS NULL OR T3.Reversed_SalesReconID > " + pSalesReconIDStr + ") AND T3.ReservationID =T.ReservationID AND ((T.AccountID IS NOT NULL AND T3.AccountID=T.AccountID) OR (T.ContactID IS NOT NULL AND T3.ContactID=T.ContactID)) AND " +
                "((T3.Refund_TransactionID IS NOT NULL AND T3.Refund_TransactionID=T.TransactionID) OR (T3.Cancellation_TransactionID IS NOT NULL AND T3.Cancellation_TransactionID=T.TransactionID) OR (T3.LevySource_TransactionID IS NOT NULL AND " +
                "((SELECT CF.TransactionID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " CF WITH (NOLOCK) WHERE CF.TransactionID=T3.LevySource_TransactionID AND CF.Cancellation_TransactionID IS NOT NULL AND CF.Cancellation_TransactionID=T.TransactionID) IS NOT NULL))" +
                string.Format(" OR (((T3.ProductID={0})", (int)Products.Levy) + // not valid refund adjustment if previous levy with levies after cancellation
                string.Format(" OR (T3.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.ProductID FROM {0} CF WITH (NOLOCK) WHERE CF.TransactionID=T3.LevySource_TransactionID)={1}))", SdlCache.GetSharedTableName("SdTransactions"), (int)Products.Levy) +
                " OR (T3.PaymentTypeID IS NOT NULL AND ((T3.DateCreated<T.DateCreated) OR ((SELECT P.ShowRefund FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T3.PaymentTypeID) = " + DatabaseHandler.SQLBoolean(true) + ")))" +
                ") AND ((SELECT COUNT(*) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK) WHERE (T2.SalesReconID IS NOT NULL AND T2.SalesReconID < " + pSalesReconIDStr + ") AND " +
                "T2.TransactionID<>T3.TransactionID AND T2.ReservationID =T3.ReservationID AND ((T3.AccountID IS NOT NULL AND T2.AccountID=T3.AccountID) OR (T3.ContactID IS NOT NULL AND T2.ContactID=T3.ContactID)) AND " +
                "((T2.Refund_TransactionID IS NOT NULL AND T2.Refund_TransactionID=T.TransactionID) OR (T2.Cancellation_TransactionID IS NOT NULL AND T2.Cancellation_TransactionID=T.TransactionID))) <= 0))) AND " +

                // ignore originally partial paid cancellations or levy charges on partial paid cancellations
                    "((SELECT COUNT(*) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK) WHERE (T2.SalesReconID IS NOT NULL AND T2.SalesReconID < " + pSalesReconIDStr + ") AND " +
                    "T2.ReservationID =T3.ReservationID AND ((T3.AccountID IS NOT NULL AND T2.AccountID=T3.AccountID) OR (T3.ContactID IS NOT NULL AND T2.ContactID=T3.ContactID)) AND (" +
                    string.Format("(T2.ProductID={0})", (int)Products.Levy) +
                    " OR (T2.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.TransactionID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " CF WITH (NOLOCK) WHERE CF.TransactionID=T2.LevySource_TransactionID AND CF.Cancellation_TransactionID IS NOT NULL AND CF.Cancellation_TransactionID=T.TransactionID) IS NOT NULL))" +
                    " OR (" + GetIsRefundString(true, "T2", "") + "))) > 0)),0)) < 0)))))" +

                // include previous refunds (refund adjustment)
                " OR " +
                string.Format("((((T.PaymentTypeID={0}) AND T.ReservationID IS NOT NULL AND T.Amount > 0) OR ((T.PaymentTypeID<>{1}) AND {2}) OR ({3}))", (int)PaymentTypes.Cash,
                    (int)PaymentTypes.Cash, showRefund, isLevy) +
                " AND T.SalesReconID<=" + pSalesReconIDStr +
                " AND (ISNULL(" +
                "(SELECT TOP 1 " + SQLSetDateNoTimeStr("T2.DateEffective") + " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK) WHERE (T2.TransactionID<>T.TransactionID) AND (T2.ReservationID=T.ReservationID) AND " +
                "((T.AccountID IS NOT NULL AND T2.AccountID=T.AccountID) OR (T.ContactID IS NOT NULL AND T2.ContactID=T.ContactID))" +
                    string.Format(" AND ((T2.PaymentTypeID={0} AND (T2.Amount < 0)) OR ((SELECT P.ShowRefund FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T2.PaymentTypeID) = {1}))", (int)PaymentTypes.Cash, DatabaseHandler.SQLBoolean(false)) +
                    " AND (((" + isLevy + ") AND (" + GetCancellationIDString("T") + "=T2.TransactionID)) OR ((" +
                    GetRefundIDString("T") + "=T2.TransactionID))" +
                " ) ORDER BY " + SQLSetDateNoTimeStr("T2.DateEffective") + " DESC)," + SQLSetDateNoTimeStr(pDateString) + ")>" + SQLSetDateNoTimeStr(pDateString) + ")))";
            // Limits the rows to those posted to a recon, and only up to the given one.
            sql += getExportIDString("T.SalesReconID", pSalesReconIDStr);
            // A row reversed at or before the recon drops out; one reversed in a later recon still
            // counts. The last parenthesis closes the subquery opened at the start.
            sql += " AND ((T.Reversed_SalesReconID IS NULL) OR (T.Reversed_SalesReconID > " + pSalesReconIDStr + ")))";
            return sql;
        }///private static string balanceString(string pDateString, string pSalesReconIDStr)  

        /// <summary>
        /// Counts whole days from day zero of SQL Server's datetime and adds them back, dropping
        /// the time of day, so a 14:30 value becomes midnight of the same day and comparisons work
        /// by day.
        /// </summary>
        public static string SQLSetDateNoTimeStr(string pDBField)
        {
            return "DATEADD(dd, DATEDIFF(dd, 0, " + pDBField + "), 0)";
        }///public static string SQLSetDateNoTimeStr(string pDBField)   

        /// <summary>
        /// Returns two AND conditions to append to an existing WHERE clause: the field must be set
        /// and no greater than pReconID, which is inserted as raw SQL text.
        /// </summary>
        private static string getExportIDString(string pDBField, string pReconID)
        {
            string sql = string.Empty;
            sql += " AND " + pDBField + " IS NOT NULL";
            sql += " AND " + pDBField + "<=" + pReconID;
            return sql;
        }///private static string getExportIDString(string pDBField, string pReconID)  

        /// <summary>
        /// Uses -1 and DateTime.MinValue as the defaults for the previous recon and both dates, and
        /// throws away the movements.
        /// </summary>
        public static AccountingReconStruct GetGuestLedgerReportData(int pReconID)
        {
            DayEndAnalysisClass.LedgerMovements objRoomsLedgerMovement;
            return GetGuestLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, out objRoomsLedgerMovement);
        }///public static AccountingReconStruct GetGuestLedgerReportData(int pReconID)    

        /// <summary>
        /// Same defaults as the overload above, but passes the movements back to the caller.
        /// </summary>
        public static AccountingReconStruct GetGuestLedgerReportData(int pReconID, out DayEndAnalysisClass.LedgerMovements pMoveMent)
        {
            return GetGuestLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, out pMoveMent);
        }///public static AccountingReconStruct GetGuestLedgerReportData(int pReconID, out DayEndAnalysisClass.LedgerMovements pMoveMent)

        /// <summary>
        /// Delegates the whole load to the GetLedgerTransactions overload for the in-house guest
        /// ledger and copies its results into the struct, including InHouseLedgerOpening and
        /// ReconID.
        /// </summary>
        public static AccountingReconStruct GetGuestLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent)
        {
            pMoveMent = new DayEndAnalysisClass.LedgerMovements();
            AccountingReconStruct ret = new AccountingReconStruct();
            try
            {
                ret.MinReconID = -1;
                decimal decOpeningBal;
                DateTime datPrevDay;

                // pReconDate is reassigned by this call, so the date stored below is the one the
                // ledger query returns.
                ret.Transactions = SdlMonthEnds.GetLedgerTransactions(pReconID, LedgerType.InHouseGuestLedger, out pMoveMent, out decOpeningBal, out pReconDate, out datPrevDay);

                ret.ReconDate = pReconDate;
                ret.PrevReconDate = datPrevDay;
                ret.InHouseLedgerOpening = decOpeningBal;

                // Set only after a successful load; on failure the struct keeps whatever was
                // assigned before the exception.
                ret.ReconID = pReconID;
            }
            catch (Exception ex)
            {
                // Same failure marker as in the deposit report.
                if (ret.MinReconID < 0)
                    ret.MinReconID = 0;

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
            }
            return ret;

        }///public static AccountingReconStruct GetGuestLedgerReportData(int pReconID,  DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent)

        /// <summary>
        /// SQL predicate for rows that belong to the in-house ledger of recon N: never moved to
        /// debtors (Debtors_DayEnd 0), or posted in N but moved to debtors after N, or reversed in
        /// N and not among the rows getSQLDebtorString assigns to N. Example with N 12: a row
        /// posted in 12 with Debtors_DayEnd 15 counts as in-house for 12.
        /// </summary>
        private static string getSQLInHouseString(string pTableAlias, int pReconID)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("(");
            strSQL.Append("((" + pTableAlias + ".Debtors_DayEnd = 0) OR ((" + pTableAlias + ".Debtors_DayEnd > " + pReconID.ToString() + ") AND (" + pTableAlias + ".SalesReconID = " + pReconID.ToString() + "))) OR ");
            strSQL.Append("((" + pTableAlias + ".Reversed_SalesReconID = " + pReconID.ToString() + ") AND (" + pTableAlias + ".TransactionID NOT IN (SELECT TransactionID FROM SdTransactions T2 WITH (NOLOCK) WHERE " + getSQLDebtorString("T2", pReconID) + ")))");
            strSQL.Append(")");
            return strSQL.ToString();

        }///private static string getSQLInHouseString(string pTableAlias, int pReconID)    

        /// <summary>
        /// SQL predicate for debtor rows of recon N: moved to debtors in N; reversed in N after
        /// moving to debtors in an earlier recon, or reversed with no reservation; or never moved,
        /// with no reservation, and posted in N. Example with N 12: a row with Debtors_DayEnd 9
        /// reversed in 12 matches.
        /// </summary>
        private static string getSQLDebtorString(string pTableAlias, int pReconID)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("(");
            strSQL.Append("(" + pTableAlias + ".Debtors_DayEnd = " + pReconID.ToString() + ") OR ");
            strSQL.Append("((" + pTableAlias + ".Reversed_SalesReconID = " + pReconID.ToString() + ") AND (((" + pTableAlias + ".Debtors_DayEnd > 0) AND (" + pTableAlias + ".Debtors_DayEnd < " + pReconID.ToString() + ")) OR (" + pTableAlias + ".ReservationID IS NULL))) OR ");
            strSQL.Append("((" + pTableAlias + ".Debtors_DayEnd = 0) AND (" + pTableAlias + ".ReservationID IS NULL) AND (" + pTableAlias + ".SalesReconID = " + pReconID.ToString() + "))");
            strSQL.Append(")");
            return strSQL.ToString();

        }///private static string getSQLDebtorString(string pTableAlias, int pReconID)

        /// <summary>
        /// Uses the same defaults as the guest overloads and throws away the movements.
        /// </summary>
        public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID)
        {
            DayEndAnalysisClass.LedgerMovements objRoomsLedgerMovement;
            return GetDebtorLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, out objRoomsLedgerMovement);
        }///public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID)    

        /// <summary>
        /// Same defaults, but passes the movements back to the caller.
        /// </summary>
        public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID, out DayEndAnalysisClass.LedgerMovements pMoveMent)
        {
            return GetDebtorLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, out pMoveMent);
        }///public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID, out DayEndAnalysisClass.LedgerMovements pMoveMent)

        /// <summary>
        /// Same flow as the guest report but for the debtors ledger, storing the opening balance in
        /// DebtorLedgerOpening.
        /// </summary>
        public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID, DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent)
        {
            pMoveMent = new DayEndAnalysisClass.LedgerMovements();
            AccountingReconStruct ret = new AccountingReconStruct();
            try
            {
                decimal decOpeningBal;
                DateTime datPrevDay;

                // pReconDate is reassigned by this call as well, so the stored date comes from the
                // ledger query.
                ret.Transactions = SdlMonthEnds.GetLedgerTransactions(pReconID, LedgerType.DebtorsLedger, out pMoveMent, out decOpeningBal, out pReconDate, out datPrevDay);

                ret.ReconDate = pReconDate;
                ret.PrevReconDate = datPrevDay;
                ret.DebtorLedgerOpening = decOpeningBal;

                ret.ReconID = pReconID;
            }
            catch (Exception ex)
            {
                // Same failure marker as the other report methods, with the exception logged.
                if (ret.MinReconID < 0)
                    ret.MinReconID = 0;

                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);

            }
            return ret;

        }///public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID,  DateTime pReconDate, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent)  

        /// <summary>
        /// Looks up the day-end just before pReconID and the dates of both recons.
        /// </summary>
        public static void GetDayEndDates(int pReconID, out DateTime pReconDate, out int pPrevReconID, out DateTime pPrevReconDate)
        {
            // Defaults are set first, so when no row comes back callers get -1 and the minimum SQL
            // date.
            pReconDate = SqlDateTime.MinValue.Value;
            pPrevReconDate = SqlDateTime.MinValue.Value;
            pPrevReconID = -1;

            // The CTE picks the highest SalesReconID below pReconID and CROSS JOINs it to the
            // current recon. For the first recon the CTE is empty, so the join returns no row and
            // the defaults stand; the same holds when pReconID does not exist.
            string sqlDealLast = string.Format(@"WITH PreviousRecon AS (
												SELECT TOP 1 SalesReconID, SalesReconDate
												FROM {0} WITH (NOLOCK)
												WHERE SalesReconID < {1}
												ORDER BY SalesReconID DESC
											)
											SELECT 
												p.SalesReconID AS PrevReconID,
												p.SalesReconDate AS PrevReconDate,
												c.SalesReconDate AS CurrentReconDate
											FROM {2} c WITH (NOLOCK)
											CROSS JOIN PreviousRecon p
											WHERE c.SalesReconID = {3};
											", SdlCache.GetSharedTableName("SdSalesRecon"), pReconID,
											SdlCache.GetSharedTableName("SdSalesRecon"), pReconID);

            using (IDatabase _dbManager = DatabaseHandler.GetDatabaseHandler())
            {
                _dbManager.CreateCommand(sqlDealLast);

                _dbManager.SetCommandTimeout(0);
                using (DbDataReader objDR = _dbManager.ExecuteReader(true).Result)
                {
                    // Only the first row is read.
                    if (objDR.Read())
                    {
                        // Column order differs from the out parameters: column 2 is the current
                        // recon's date, column 1 the previous one.
                        pPrevReconID = _dbManager.SQLGetId(objDR, 0).Result;
                        pPrevReconDate = _dbManager.SQLGetDateTime(objDR, 1).Result;
                        pReconDate = _dbManager.SQLGetDateTime(objDR, 2).Result;
                    }
                }
            }
        }//public static void GetDayEndDates(int pReconID, out DateTime pReconDate,out int pPrevReconID, out DateTime pPrevReconDate) 

        /// <summary>
        /// For a positive pReconID the previous recon and its date are looked up and replace the
        /// caller's pPrevReconDate; otherwise -1 and the caller's date are passed on. The
        /// seven-argument overload does the actual work.
        /// </summary>
        public static List<AccountingTransStruct> GetLedgerTransactions(int pReconID, LedgerType pLedgerType, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent, bool pDoOnlyClosingBal = false, bool pDoVerify = false)
        {
            int intPrevReconID = -1;
            if (pReconID > 0)
            {
                DateTime datReconDate;
                SdlMonthEnds.GetDayEndDates(pReconID, out datReconDate, out intPrevReconID, out pPrevReconDate);
            }

            return GetLedgerTransactions(pReconID, pLedgerType, intPrevReconID, pPrevReconDate, out pMoveMent, pDoOnlyClosingBal, pDoVerify);
        }
    }///public class SdlMonthEnds
}///namespace BelraBex
