/*
 * Checks whether an accounting period may be exported, stamps it as exported, and lists day-ends
 * and their transactions. There are three kinds of period: bank summaries, month-end
 * close-and-post, and day-ends. CanExport runs one SQL query whose columns depend on the
 * ReportAccountingType and turns the first row into at most one blocking message.
 * UpdateDateExported then sets DateExported on the chosen row, but only in ID order. ListDayEnds
 * reads the day-end summaries, and ListDayEndTransactions reads one day-end's transactions, with
 * display names from getPaymentType and SdlCache. The public methods that reach the database each
 * open their own handler, log exceptions through CustomLogger and return a default instead of
 * throwing.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace BelraBex
{
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// Returns true with pMessage empty when the export may go ahead; otherwise pMessage holds
        /// the text of the first check that failed.
        /// </summary>
        public static bool CanExport(ReportAccountingType pReportAccountingType, int pExportID, DateTime pExportDate, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                // For AccountingSystem 3, 5, 4 or 0 with a pExportDate other than the SQL minimum
                // date, every database check is skipped and true is returned.
                if ((SdlCache.ActiveVenue.AccountingSystem == 3 || SdlCache.ActiveVenue.AccountingSystem == 5 || SdlCache.ActiveVenue.AccountingSystem == 4 || SdlCache.ActiveVenue.AccountingSystem == 0) && pExportDate != SqlDateTime.MinValue.Value)
                {
                    return true;
                }
                using (var DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    // The query text embeds pExportID directly, and @CurrentDate is its only
                    // parameter. Column 0 of every variant yields a date when the ordering rule
                    // holds and NULL when it is broken.
                    var query = "SELECT";
                    switch (pReportAccountingType)
                    {
                        case ReportAccountingType.BankSummaries:
                            // Column 0: when a lower AccountingExportID exists, it is the
                            // DateExported of the next lower one, which is NULL if that row is not
                            // yet exported. With no lower ID it is @CurrentDate, so the first
                            // export always passes this column.
                            query += "(CASE WHEN (SELECT TOP 1 AccountingExportID FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID < " + pExportID.ToString() + " ORDER BY AccountingExportID DESC) IS NOT NULL";
                            query += " THEN (SELECT DateExported FROM SdlAccountingExports E1 WITH (NOLOCK) WHERE E1.AccountingExportID = (SELECT TOP 1 E2.AccountingExportID FROM SdlAccountingExports E2 WITH (NOLOCK) WHERE AccountingExportID < " + pExportID.ToString() + " ORDER BY AccountingExportID DESC))";
                            query += " ELSE @CurrentDate END)";
                            // Columns 1 and 2 find any exported month-end and any exported day-end
                            // of any ID. Once either kind has been exported, bank summaries are
                            // blocked.
                            query += ",(SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY MonthEndID DESC)";
                            query += ",(SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY SalesReconID DESC)";
                            break;
                        case ReportAccountingType.ClosePost:
                            // Month-ends only enforce order once some lower month-end has been
                            // exported. Example with pExportID 10: if 9 is unexported and 8
                            // exported, column 0 is 9's NULL DateExported and fails. If neither 9
                            // nor 8 is exported, it is @CurrentDate and passes.
                            query += "(CASE WHEN (SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID < " + pExportID.ToString() + " ORDER BY MonthEndID DESC) IS NOT NULL"; ;
                            query += " THEN (CASE WHEN (SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE DateExported IS NOT NULL AND MonthEndID < " + pExportID.ToString() + " ORDER BY MonthEndID DESC) IS NOT NULL";
                            query += " THEN (SELECT DateExported FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID = (SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID < " + pExportID.ToString() + " ORDER BY MonthEndID DESC))";
                            query += " ELSE @CurrentDate END) ELSE @CurrentDate END)";
                            // Columns 1 and 2 report whether any day-end or any accounting export
                            // has ever been exported.
                            query += ",(SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY SalesReconID DESC)";
                            query += ",(SELECT TOP 1 AccountingExportID FROM SdlAccountingExports WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY AccountingExportID DESC)";
                            // Column 3 is the DateExported of the lowest exported month-end above
                            // pExportID that has transactions through MonthEndID or
                            // Reversed_MonthEndID. A non-NULL value means a later period has
                            // already gone out.
                            query += ",(SELECT M.DateExported FROM SdlMonthEnds M WHERE M.MonthEndID = (SELECT TOP 1 M1.MonthEndID FROM SdlMonthEnds M1 WHERE M1.DateExported IS NOT NULL AND M1.MonthEndID > " + pExportID.ToString() + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.MonthEndID = M1.MonthEndID OR T.Reversed_MonthEndID = M1.MonthEndID) IS NOT NULL) ORDER BY M1.MonthEndID))";
                            break;
                        case ReportAccountingType.DayEnd:
                            // Day-ends compare only against lower day-ends that have transactions
                            // through SalesReconID or Reversed_SalesReconID. Example with
                            // pExportID 10: if day-end 9 has no transactions and day-end 8 has
                            // transactions and is exported, column 0 takes day-end 8's date and
                            // passes.
                            query += "(CASE WHEN (SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID < " + pExportID.ToString() + " ORDER BY SalesReconID DESC) IS NOT NULL";
                            query += " THEN (CASE WHEN (SELECT TOP 1 S.SalesReconID FROM SdSalesRecon S WITH (NOLOCK) WHERE S.DateExported IS NOT NULL AND S.SalesReconID < " + pExportID.ToString() + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.SalesReconID = S.SalesReconID OR T.Reversed_SalesReconID = S.SalesReconID) IS NOT NULL) ORDER BY S.SalesReconID DESC) IS NOT NULL";
                            query += " THEN (SELECT S.DateExported FROM SdSalesRecon S WHERE S.SalesReconID = (SELECT TOP 1 S1.SalesReconID FROM SdSalesRecon S1 WHERE S1.SalesReconID < " + pExportID.ToString() + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.SalesReconID = S1.SalesReconID OR T.Reversed_SalesReconID = S1.SalesReconID) IS NOT NULL) ORDER BY S1.SalesReconID DESC))";
                            query += " ELSE @CurrentDate END) ELSE @CurrentDate END)";
                            // Columns 1 and 2 here find any exported accounting export and any
                            // exported month-end.
                            query += ",(SELECT TOP 1 AccountingExportID FROM SdlAccountingExports WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY AccountingExportID DESC)";
                            query += ",(SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE DateExported IS NOT NULL ORDER BY MonthEndID DESC)";
                            // Column 3 mirrors the month-end case: the lowest exported day-end
                            // above pExportID that has transactions.
                            query += ",(SELECT S.DateExported FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID = (SELECT TOP 1 S1.SalesReconID FROM SdSalesRecon S1 WHERE S1.DateExported IS NOT NULL AND S1.SalesReconID > " + pExportID.ToString() + " AND ((SELECT TOP 1 TransactionID FROM SdTransactions T WITH (NOLOCK) WHERE T.SalesReconID = S1.SalesReconID OR T.Reversed_SalesReconID = S1.SalesReconID) IS NOT NULL) ORDER BY S1.SalesReconID))";
                            break;
                    }
                    DB.CreateCommand(query);
                    // @CurrentDate only serves as a non-NULL fallback in column 0, so its exact
                    // value does not affect the result.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    using (var SQLdta = DB.ExecuteReader(true).Result)
                    {
                        // Only the first row is read. If no row comes back, pMessage stays empty
                        // and the method returns true.
                        if (SQLdta.Read())
                        {
                            switch (pReportAccountingType)
                            {
                                case ReportAccountingType.BankSummaries:
                                    // The checks run in column order and stop at the first that
                                    // fails, so only one message is reported. SQLGetId above 0
                                    // means that column found an exported ID.
                                    if (SQLdta.IsDBNull(0))
                                        pMessage = "Accounting periods closed must be exported in sequence. Please export your previous closed periods before continuing !";
                                    else if (DB.SQLGetId(SQLdta, 1).Result > 0)
                                        pMessage = "Export has already been done from Month-end";
                                    else if (DB.SQLGetId(SQLdta, 2).Result > 0)
                                        pMessage = "Export has already been done from Day-end";
                                    break;
                                case ReportAccountingType.ClosePost:
                                    // Same column order as above. Column 3 is tested with IsDBNull
                                    // because it holds a date, not an ID.
                                    if (SQLdta.IsDBNull(0))
                                        pMessage = "Accounting periods closed must be exported in sequence. Please export your previous closed periods before continuing !";
                                    else if (DB.SQLGetId(SQLdta, 1).Result > 0)
                                        pMessage = "Export has already been done from Day-end";
                                    else if (DB.SQLGetId(SQLdta, 2).Result > 0)
                                        pMessage = "Export has already been done from Close and Post";
                                    else if (!SQLdta.IsDBNull(3))
                                        pMessage = "Future Month-end already posted !";
                                    break;
                                case ReportAccountingType.DayEnd:
                                    if (SQLdta.IsDBNull(0))
                                        pMessage = "Accounting periods closed must be exported in sequence. Please export your previous closed periods before continuing !";
                                    else if (DB.SQLGetId(SQLdta, 1).Result > 0)
                                        pMessage = "Export has already been done from Close and Post";
                                    else if (DB.SQLGetId(SQLdta, 2).Result > 0)
                                        pMessage = "Export has already been done from Month-end";
                                    else if (!SQLdta.IsDBNull(3))
                                        pMessage = "Future Day-end already posted !";
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. pMessage keeps whatever was set before
                // it, and the return value follows from that.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, string.Empty, ex);
            }
            // The result is true exactly when no check set a message.
            return string.IsNullOrEmpty(pMessage);
        }
        /// <summary>
        /// Reads every row of the shared day-end table named through SdlCache.GetSharedTableName.
        /// The query has no ORDER BY, so rows arrive in whatever order the database returns.
        /// </summary>
        public static async Task<List<DayEndModel>> ListDayEnds()
        {
            var dayEnds = new List<DayEndModel>();
            try
            {
                var query = "SELECT SalesReconID,SalesReconDate,DayEndTotal,TotalSales,TotalExpenses,TotalPayments FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK)";
                using (var database = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    database.CreateCommand(query);
                    using (var SQLdta = await database.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var dayEnd = new DayEndModel();
                            dayEnd.No = await database.SQLGetId(SQLdta, 0);
                            dayEnd.Date = await database.SQLGetDateTime(SQLdta, 1);
                            dayEnd.DayEndTotal = await database.SQLGetDecimal(SQLdta, 2);
                            dayEnd.TotalSales = await database.SQLGetDecimal(SQLdta, 3);
                            dayEnd.TotalExpenses = await database.SQLGetDecimal(SQLdta, 4);
                            dayEnd.TotalPayments = await database.SQLGetDecimal(SQLdta, 5);
                            dayEnds.Add(dayEnd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The day-ends already read stay in dayEnds and are returned after the exception
                // is logged.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, string.Empty, ex);
            }
            return dayEnds;
        }
        /// <summary>
        /// Lists the transactions whose SalesReconID or Reversed_SalesReconID equals pDayEndNo, so
        /// a row matching either column appears once.
        /// </summary>
        public static async Task<List<DayEndTransactionModel>> ListDayEndTransactions(int pDayEndNo)
        {
            var emptyList = new List<DayEndTransactionModel>();
            try
            {
                // The current time is read once, so every row is compared against the same
                // instant.
                var now = Methods.GetCurrentDateTime();
                var query = new StringBuilder();
                query.Append("SELECT TransactionID,DateClosed,Description,Total,PaymentRef,WaiterID,PaymentType,SaleTypeID,TransactionTypeID");
                query.Append(" FROM " + SdlCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID = " + pDayEndNo.ToString());
                query.Append(" OR Reversed_SalesReconID = " + pDayEndNo.ToString());
                var transactions = new List<DayEndTransactionModel>();
                using (var database = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    database.CreateCommand(query.ToString());
                    using (var SQLdta = await database.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var transaction = new DayEndTransactionModel();
                            transaction.No = await database.SQLGetId(SQLdta, 0);
                            transaction.Date = await database.SQLGetDateTime(SQLdta, 1);
                            transaction.Description = await database.SQLGetString(SQLdta, 2);
                            transaction.Total = await database.SQLGetDecimal(SQLdta, 3);
                            transaction.PaymentRef = await database.SQLGetString(SQLdta, 4);
                            transaction.WaiterID = await database.SQLGetInt(SQLdta, 5);
                            // The payment type ID becomes text through getPaymentType. Sale type
                            // and transaction type names come from SdlCache lookups by ID.
                            transaction.Type = getPaymentType(await database.SQLGetInt(SQLdta, 6));
                            transaction.SaleType = SdlCache.GetSaleTypeName(await database.SQLGetInt(SQLdta, 7));
                            transaction.TransactionType = SdlCache.GetTransactionTypeName(await database.SQLGetInt(SQLdta, 8));
                            // Waiter is left unset when SdlCache has no user for the WaiterID.
                            var user = SdlCache.GetUser(transaction.WaiterID);
                            if (user != null)
                            {
                                transaction.Waiter = user.Name;
                            }
                            // Truncating to midnight counts whole calendar days. Example: with now
                            // at 15:00 on the 10th and Date at 23:00 on the 7th, temp is the 7th
                            // at 00:00 and the span is 3 days 15 hours. Days is 3, so ViewAudit is
                            // set when NumberOfDaysForAuditing is 3 or more.
                            var temp = new DateTime(transaction.Date.Year, transaction.Date.Month, transaction.Date.Day);
                            if ((now - temp).Days <= SdlCache.ActiveVenue.NumberOfDaysForAuditing)
                            {
                                transaction.ViewAudit = true;
                            }
                            transactions.Add(transaction);
                        }
                    }
                }
                // The list is returned from inside the try. On an exception the empty list is
                // returned instead, so rows read before the failure are dropped, unlike
                // ListDayEnds.
                return transactions;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, string.Empty, ex);
            }
            return emptyList;
        }
        /// <summary>
        /// Maps a payment type ID to display text. IDs 3 and 22 both give "Cheque", and an ID not
        /// listed, such as 6 or 10, gives an empty string.
        /// </summary>
        private static string getPaymentType(int paymentTypeID)
        {
            switch (paymentTypeID)
            {
                case 1: return "Cash";
                case 2: return "Credit Card";
                case 3: return "Cheque";
                case 4: return "Bank Transfer";
                case 5: return "Postal Order";
                case 7: return "Debit Card";
                case 8: return "Internet Transfer";
                case 9: return "Transfer";
                case 12: return "Internet CC";
                case 14: return "Forex Cash";
                case 15: return "Forex Travellers Cheques";
                case 16: return "Change";
                case 17: return "mPay";
                case 22: return "Cheque";
                default: return string.Empty;
            }
        }
        /// <summary>
        /// Sets DateExported to the current date on one row of the table for the given accounting
        /// type. It returns true only when the database reports a row changed.
        /// </summary>
        public static async Task<bool> UpdateDateExported(ReportAccountingType pAccountingType, int pReconID)
        {
            var updated = false;
            try
            {
                var tableName = string.Empty;
                var columnName = string.Empty;
                // Each accounting type maps to one table and its ID column. These are the same
                // pairs that CanExport's column 0 checks for order.
                switch (pAccountingType)
                {
                    case ReportAccountingType.ClosePost:
                        tableName = "SdlMonthEnds";
                        columnName = "MonthEndID";
                        break;
                    case ReportAccountingType.DayEnd:
                        tableName = "SdSalesRecon";
                        columnName = "SalesReconID";
                        break;
                    case ReportAccountingType.BankSummaries:
                        tableName = "SdlAccountingExports";
                        columnName = "AccountingExportID";
                        break;
                    default:
                        // Any other accounting type returns false before a database handler is
                        // opened.
                        return updated;
                }
                // The added DateExported IS NULL condition makes the update match nothing for a
                // row already exported. Calling it twice for the same ID therefore returns false
                // the second time.
                var query = "UPDATE " + tableName + " SET " + tableName + ".DateExported = @DateExported WHERE " + tableName + "." + columnName + " =" + pReconID.ToString();
                // When any row with a lower ID exists, the row with the next lower ID must already
                // carry DateExported, or the update matches no row. Unlike the day-end check in
                // CanExport, that row is the plain previous ID, whether or not it has transactions.
                query += " AND " + tableName + ".DateExported IS NULL AND (NOT EXISTS (SELECT 1 FROM " + tableName + " E3 WITH (NOLOCK) WHERE E3." + columnName + " <" + pReconID.ToString() + ") OR (SELECT E1.DateExported FROM " + tableName + " E1 WITH (NOLOCK) WHERE E1." + columnName + " = (SELECT TOP 1 E2." + columnName + " FROM " + tableName + " E2 WITH (NOLOCK) WHERE E2." + columnName + " <" + pReconID.ToString() + " ORDER BY E2." + columnName + " DESC)) IS NOT NULL)";
                using (var DB = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    DB.CreateCommand(query);
                    DB.AddParameter("@DateExported", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    var result = await DB.ExecuteNonQuery();
                    // The affected row count is 0 when the ID does not exist, is already exported,
                    // or breaks the ordering rule. Each of these cases yields false.
                    updated = result > 0;
                }
            }
            catch (Exception ex)
            {
                // After logging, updated keeps its value, false unless the update had already
                // reported a row.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, string.Empty, ex);
            }
            return updated;
        }
    }
}
