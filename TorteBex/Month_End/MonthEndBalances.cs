/*
 * Builds a month-end balance worksheet for a range of months. The start and end dates are each
 * resolved to a MonthEndID, and the opening balance is read from the start month-end. Transactions
 * tied to any month-end in that ID range are then summed by category in three sections: casual
 * sales (no account and no reservation), guest reservations with no account, and company accounts.
 * Each section writes one row per group, and all rows feed shared running totals. After the last
 * section, a totals row is written and the closing balance and debtors position are filled into
 * rows reserved near the top. The sheet lives in the instance fields mExcelView and mRow, and is
 * then converted into a ReportModel.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Holds the sheet and its row cursor as instance state, so the helper methods write into
    /// whatever GetMonthEndBalanceReport set up.
    /// </summary>
    public class MonthEndBalances
    {
        /// <summary>
        /// Current row on the sheet. It is 1 only when the object is constructed and is never
        /// reset. A second call on the same instance therefore begins writing wherever the previous
        /// call left off, on the new sheet.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Replaced with a new sheet at the start of each GetMonthEndBalanceReport call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// mStartDate and mEndDate are used only for the sub-header and the converter. The month
        /// lookups use the parameters directly.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Resolves both months to IDs, builds the sheet if the range is usable, and always returns
        /// a converted report, even when the sheet holds nothing.
        /// </summary>
        public async Task<ReportModel> GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Month-end Balance");

            int monthEndID = -1;
            int monthEndToID = -1;

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> description = new List<string> { "This report produces an outstanding balance per company account between the “from” and “to” months selected (both months inclusive).", 
                                                            "This is done by adding all transactions (i.e. sales, expenses, levies and payments) for all reservations and any other transactions for each company together.",
                                                            "For guest accounts each one is displayed separately.Only transactions that have accrued on a month-end will be taken into account.",
                                                            "The opening balance displayed in this report is the “From” month opening balance as displayed on your month-end screen.",
                                                            "The Closing Balance is the Opening balance less that total of all transactions for the period selected.The debtors position is the difference between your opening and closing balance for the period selected."};

            // The MMMM yyyy format shows only the month and year. The day is ignored here, just as
            // getMonthEndID ignores it.
            List<string> subHeaders = new List<string> { String.Format("Month-end Balance for Months ({0:MMMM yyyy} to {1:MMMM yyyy})", mStartDate, mEndDate) };

            // Each call returns -1 when its month has no SdlMonthEnds row.
            monthEndID = await getMonthEndID(pStartDate);
            monthEndToID = await getMonthEndID(pEndDate);
            // If only the end month is missing (-1), this test fails and no data rows are written.
            // If only the start month is missing, -1 passes the test: the opening balance reads as
            // 0 and the range lower bound becomes -1. If both are missing, generateReport runs
            // with -1 to -1.
            if (monthEndToID >= monthEndID)
                await generateReport(monthEndID, monthEndToID);

            // Called whether or not generateReport ran, so an unusable range still yields a report
            // with headers and description.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Month-end Balance", subHeaders, description,mStartDate, mEndDate, true);
        }

        /// <summary>
        /// Finds the month-end whose MonthEndDate equals the last second of the given month.
        /// Returns -1 when there is none; when several rows match, the last one read wins.
        /// </summary>
        private async Task<int> getMonthEndID(DateTime pMonthEndDate)
        {
            int monthEndID = -1;

            try
            {
                // Example: any day in March becomes March 1, then April 1 after AddMonths(1), then
                // March 31 at 23:59:59 after AddSeconds(-1). Going through the first of the month
                // keeps month lengths and leap years correct.
                DateTime testDate = new DateTime(pMonthEndDate.Year, pMonthEndDate.Month, 1);
                testDate = testDate.AddMonths(1);
                testDate = testDate.AddSeconds(-1);

                // The match is an exact equality on the datetime, so a month-end stored with any
                // other time of day is not found.
                string sql = "SELECT MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndDate=@testDate";
                DBParam param;
                List<DBParam> pars = new List<DBParam>();

                param = new DBParam();
                param.Name = "@testDate";
                param.DBType = DbType.DateTime;
                param.Value = testDate;
                pars.Add(param);

                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, pars)).Rows)
                {
                    monthEndID = DBUtils.SQLObjectGetId(dr[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end ID", ex);
            }

            return monthEndID;
        }

        /// <summary>
        /// Returns 0 without querying when the ID is 0 or negative, which includes the -1 that
        /// getMonthEndID gives for a missing month.
        /// </summary>
        private async Task<decimal> getOpeningBalance(int pMonthEndID)
        {
            decimal total = 0;
            try
            {
                if (pMonthEndID <= 0)
                    return total;

                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT OpenBalance FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), ""));
                // Only the first row is read. An ID with no row leaves the balance at 0.
                if (dt.Rows.Count > 0)
                {
                    total = DBUtils.SQLObjectGetDecimal(dt.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get opening balance", ex);
            }

            return total;
        }

        /// <summary>
        /// Lays out the summary block and column headers, writes one data row per group in three
        /// sections, then a totals row, and finally goes back to fill the two reserved summary
        /// rows.
        /// </summary>
        private async Task generateReport (int pMonthEndID, int pMonthEndToID)
        {
            int rAccountsID;
            string sCompany;
            int rReservationID;
            string sGuest;
            string sGroup;
            DateTime dtArrival;
            DateTime dtDepart;
            decimal dCharges;
            decimal dLevies;
            decimal dExpenses;
            decimal dPayments;
            decimal dReversals;
            decimal dTotal;
            int closingBalRow = 0;
            int debtPositionRow = 0;
            // Read before anything is written so it can go straight into the summary block.
            decimal openBal = await getOpeningBalance(pMonthEndID);

            // Row 1 receives a single apostrophe, and the summary block starts on the next row.
            mExcelView.setCellValue(mRow, 1, "'");
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Opening Balance");
            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 2, openBal);
            mRow++;
            // With mRow starting at 1, the opening balance is on row 2. Rows 3 and 4 are reserved
            // here for the closing balance and debtors position, which are only known after all
            // sections are summed. Row 5 is left blank and the column headers go on row 6.
            closingBalRow = mRow++;
            debtPositionRow = mRow++;

            mRow++;
            mExcelView.setColWidth(1, 22);
            mExcelView.setColWidth(2, 12);
            mExcelView.setColWidth(3, 20);
            mExcelView.setColWidth(4, 12);
            mExcelView.setColWidth(5, 12);
            mExcelView.setColWidth(6, 15);
            mExcelView.setColWidth(7, 15);
            mExcelView.setColWidth(8, 15);
            mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 15);
            mExcelView.setColWidth(11, 15);
            mExcelView.setColWidth(12, 15);

            // The header row is registered with the sheet's column header range before it is
            // styled and filled.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 24);
            mExcelView.setRowWrapText(mRow);

            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, 1, "Company");
            mExcelView.setCellValue(mRow, 2, "Folio");
            mExcelView.setCellValue(mRow, 3, "Guest");
            mExcelView.setCellValue(mRow, 4, "Arrival Date");
            mExcelView.setCellValue(mRow, 5, "Departure Date");
            mExcelView.setCellValue(mRow, 6, "Group");
            mExcelView.setCellValue(mRow, 7, "Charges (Sales)");
            mExcelView.setCellValue(mRow, 8, "Levies");
            mExcelView.setCellValue(mRow, 9, "Expenses (COS)");
            mExcelView.setCellValue(mRow, 10, "Payments (Receipts)");
            mExcelView.setCellValue(mRow, 11, "Reversals");
            mExcelView.setCellValue(mRow, 12, "Balance");

            // Columns 4 and 5 get a date format, and columns 7 to 12 get the currency format. The
            // format is set per column, so it covers every data row written later.
            mExcelView.setColFormat(4, "dd/MM/yyyy");
            mExcelView.setColFormat(5, "dd/MM/yyyy");
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());

            // Running totals shared by all three sections. They feed the totals row and the
            // closing balance.
            decimal total = 0;
            decimal totalCharges = 0;
            decimal totalLevies = 0; 
            decimal totalExpenses = 0; 
            decimal totalPayments = 0; 
            decimal totalReversals = 0;

            try
            {
                // Casual sales: a single aggregate over transactions with neither an AccountID nor
                // a ReservationID in the month-end range. Grouping on two columns that are both
                // NULL gives at most one row, and none when no such transactions exist. Each
                // subquery reuses an SdlPastelExport WHERE clause for one category, rewritten to
                // its own alias. For reversals, only the qualified "SdTransactions." references
                // are rewritten to "r.", and the sum is multiplied by -1. The final column is the
                // outer SUM(t.Amount).
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(" SELECT (SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "tc") +
                                                                                                                                     " AND tc.AccountID IS NULL AND tc.ReservationID IS NULL)," +
                                                                                                 "(SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "l") +
                                                                                                                                     " AND l.AccountID IS NULL AND l.ReservationID IS NULL)," +
                                                                                                 "(SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "e") +
                                                                                                                                     " AND e.AccountID IS NULL AND e.ReservationID IS NULL)," +
                                                                                                 "(SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "p") +
                                                                                                                                     " AND p.AccountID IS NULL AND p.ReservationID IS NULL)," +
                                                                                                 "(SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions.", "r.") +
                                                                                                                                     " AND r.AccountID IS NULL AND r.ReservationID IS NULL),SUM(t.Amount) FROM SdTransactions t WITH (NOLOCK)" +
                                                                                                 " WHERE  t.AccountID IS NULL AND t.ReservationID IS NULL AND" +
                                                                                                        " t.MonthEndID>=" + pMonthEndID.ToString() + " AND t.MonthEndID<=" + pMonthEndToID.ToString() + 
                                                                                                 " GROUP BY t.AccountID,t.ReservationID", "")).Rows)
                {
                    // Columns 0 to 4 are the five category sums and column 5 is the overall sum.
                    // The row's Balance is computed from the five category values.
                    dCharges = DBUtils.SQLObjectGetDecimal(dr[0]);
                    dLevies = DBUtils.SQLObjectGetDecimal(dr[1]);
                    dExpenses = DBUtils.SQLObjectGetDecimal(dr[2]);
                    dPayments = DBUtils.SQLObjectGetDecimal(dr[3]);
                    dReversals = DBUtils.SQLObjectGetDecimal(dr[4]);
                    dTotal = DBUtils.SQLObjectGetDecimal(dr[5]);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "<Guest>");
                    mExcelView.setCellValue(mRow, 3, "Casual Sales");

                    mExcelView.setCellValue(mRow, 7, dCharges);
                    mExcelView.setCellValue(mRow, 8, dLevies);
                    mExcelView.setCellValue(mRow, 9, dExpenses);
                    mExcelView.setCellValue(mRow, 10, dPayments);
                    mExcelView.setCellValue(mRow, 11, dReversals);
                    // Balance is the plain sum of the five category cells. For example, charges
                    // 100, levies 10, expenses 0, payments -80 and reversals 5 give 35.
                    mExcelView.setCellValue(mRow, 12, dCharges + dLevies + dExpenses + dPayments + dReversals);

                    // Every section adds its row to the same totals, so the totals row and closing
                    // balance cover all three sections.
                    total += dCharges + dLevies + dExpenses + dPayments + dReversals;
                    totalCharges += dCharges;
                    totalLevies += dLevies;
                    totalExpenses += dExpenses;
                    totalPayments += dPayments;
                    totalReversals += dReversals;
                }

                // Guest reservations: one row per ReservationID among transactions with no
                // AccountID, in ascending order. The guest name comes from the shared SdContacts
                // table through the reservation's Contactid. Group name and arrival and departure
                // dates come from SdReservations. Each category subquery is tied to the outer row
                // by ReservationID and also requires AccountID IS NULL.
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(" SELECT t.ReservationID," + 
                                                                                                 "(SELECT TOP 1 (g.Firstname + ' ' + g.Lastname) FROM " +SdlCache.GetSharedTableName("SdContacts") + " g WITH (NOLOCK) WHERE g.Contactid=(SELECT TOP 1 Contactid FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID))," +
                                                                                                 "(SELECT TOP 1 Groupname FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 DateArrival FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 DateDepart FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "tc") +
                                                                                                                                     " AND tc.AccountID IS NULL AND tc.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "l") +
                                                                                                                                     " AND l.AccountID IS NULL AND l.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "e") +
                                                                                                                                     " AND e.AccountID IS NULL AND e.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "p") +
                                                                                                                                     " AND p.AccountID IS NULL AND p.ReservationID=t.ReservationID)," +
                                                                                                 "(SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions.", "r.") +
                                                                                                                                     " AND r.AccountID IS NULL AND r.ReservationID=t.ReservationID),SUM(t.Amount) FROM SdTransactions t WITH (NOLOCK)" +
                                                                                                 " WHERE  t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND" +
                                                                                                        " t.MonthEndID>=" + pMonthEndID.ToString() + " AND t.MonthEndID<=" + pMonthEndToID.ToString() +
                                                                                                 " GROUP BY t.ReservationID ORDER BY t.ReservationID", "")).Rows)
                {
                    // Column order follows the SELECT: reservation ID, guest name, group, arrival,
                    // departure, the five category sums, then the overall sum.
                    rReservationID = DBUtils.SQLObjectGetId(dr[0]);
                    sGuest = DBUtils.SQLObjectGetString(dr[1]);
                    sGroup = DBUtils.SQLObjectGetString(dr[2]);
                    dtArrival = DBUtils.SQLObjectGetDateTime(dr[3]);
                    dtDepart = DBUtils.SQLObjectGetDateTime(dr[4]);
                    dCharges = DBUtils.SQLObjectGetDecimal(dr[5]);
                    dLevies = DBUtils.SQLObjectGetDecimal(dr[6]);
                    dExpenses = DBUtils.SQLObjectGetDecimal(dr[7]);
                    dPayments = DBUtils.SQLObjectGetDecimal(dr[8]);
                    dReversals = DBUtils.SQLObjectGetDecimal(dr[9]);
                    dTotal = DBUtils.SQLObjectGetDecimal(dr[10]);

                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "<Guest>");
                    mExcelView.setCellValue(mRow, 2, rReservationID.ToString());
                    mExcelView.setCellValue(mRow, 3, sGuest);
                    // The dates are written as DateTime.ToString() text, so they appear in the
                    // current culture's format.
                    mExcelView.setCellValue(mRow, 4, dtArrival.ToString());
                    mExcelView.setCellValue(mRow, 5, dtDepart.ToString());
                    mExcelView.setCellValue(mRow, 6, sGroup);

                    mExcelView.setCellValue(mRow, 7, dCharges);
                    mExcelView.setCellValue(mRow, 8, dLevies);
                    mExcelView.setCellValue(mRow, 9, dExpenses);
                    mExcelView.setCellValue(mRow, 10, dPayments);
                    mExcelView.setCellValue(mRow, 11, dReversals);
                    mExcelView.setCellValue(mRow, 12, dCharges + dLevies + dExpenses + dPayments + dReversals);

                    total += dCharges + dLevies + dExpenses + dPayments + dReversals;
                    totalCharges += dCharges;
                    totalLevies += dLevies;
                    totalExpenses += dExpenses;
                    totalPayments += dPayments;
                    totalReversals += dReversals;
                }

                // Company accounts: one row per AccountID, in ascending order, with the name
                // looked up in the shared SdAccounts table. The subqueries filter only on
                // AccountID, so an account's row also includes its transactions that carry a
                // ReservationID. Those transactions are excluded from the reservation section by
                // its AccountID IS NULL filter.
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(" SELECT t.AccountID," +
                                                                                                 "(SELECT TOP 1 a.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " a WITH (NOLOCK) WHERE a.AccountID=t.AccountID)," +
                                                                                                 "(SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "tc") +
                                                                                                                                     " AND tc.AccountID=t.AccountID)," +
                                                                                                 "(SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "l") +
                                                                                                                                     " AND l.AccountID=t.AccountID)," +
                                                                                                 "(SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "e") +
                                                                                                                                     " AND e.AccountID=t.AccountID)," +
                                                                                                 "(SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "p") +
                                                                                                                                     " AND p.AccountID=t.AccountID)," +
                                                                                                 "(SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r WITH (NOLOCK) " +
                                                                                                                                     SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions.", "r.") +
                                                                                                                                     " AND r.AccountID=t.AccountID),SUM(t.Amount) FROM SdTransactions t WITH (NOLOCK)" +
                                                                                                 " WHERE  t.AccountID IS NOT NULL AND" +
                                                                                                        " t.MonthEndID>=" + pMonthEndID.ToString() + " AND t.MonthEndID<=" + pMonthEndToID.ToString() +
                                                                                                 " GROUP BY t.AccountID ORDER BY t.AccountID", "")).Rows)
                {
                    rAccountsID = DBUtils.SQLObjectGetId(dr[0]);
                    sCompany = DBUtils.SQLObjectGetString(dr[1]);
                    dCharges = DBUtils.SQLObjectGetDecimal(dr[2]);
                    dLevies = DBUtils.SQLObjectGetDecimal(dr[3]);
                    dExpenses = DBUtils.SQLObjectGetDecimal(dr[4]);
                    dPayments = DBUtils.SQLObjectGetDecimal(dr[5]);
                    dReversals = DBUtils.SQLObjectGetDecimal(dr[6]);
                    dTotal = DBUtils.SQLObjectGetDecimal(dr[7]);

                    mRow++;
                    // Company rows fill only the name and the amount columns. Folio, guest, dates
                    // and group stay empty.
                    mExcelView.setCellValue(mRow, 1, sCompany);

                    mExcelView.setCellValue(mRow, 7, dCharges);
                    mExcelView.setCellValue(mRow, 8, dLevies);
                    mExcelView.setCellValue(mRow, 9, dExpenses);
                    mExcelView.setCellValue(mRow, 10, dPayments);
                    mExcelView.setCellValue(mRow, 11, dReversals);
                    mExcelView.setCellValue(mRow, 12, dCharges + dLevies + dExpenses + dPayments + dReversals);

                    total += dCharges + dLevies + dExpenses + dPayments + dReversals;
                    totalCharges += dCharges;
                    totalLevies += dLevies;
                    totalExpenses += dExpenses;
                    totalPayments += dPayments;
                    totalReversals += dReversals;
                }

                // The totals row goes directly under the last data row, or directly under the
                // headers when no section returned rows.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 6, "Total");
                mExcelView.setCellValue(mRow, 7, totalCharges);
                mExcelView.setCellValue(mRow, 8, totalLevies);
                mExcelView.setCellValue(mRow, 9, totalExpenses);
                mExcelView.setCellValue(mRow, 10, totalPayments);
                mExcelView.setCellValue(mRow, 11, totalReversals);
                mExcelView.setCellValue(mRow, 12, total);

                // Closing is opening plus the signed total. For example, an opening of 500 with a
                // total of 180 gives a closing of 680.
                decimal closing = openBal + total;
                mExcelView.setRowFontBold(closingBalRow);
                mExcelView.setCellValue(closingBalRow, 1, "Closing Balance");
                mExcelView.setCellFormat(closingBalRow, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(closingBalRow, 2, closing);

                mExcelView.setRowFontBold(debtPositionRow);
                mExcelView.setCellValue(debtPositionRow, 1, "Debtors Position");
                mExcelView.setCellFormat(debtPositionRow, 2, mExcelView.getCurrencyFormat());
                // Closing minus opening, which equals the total of all rows; 180 in the example
                // above.
                mExcelView.setCellValue(debtPositionRow, 2, closing - openBal);

                mExcelView.setPageOrientation(true);
            }
            catch (Exception ex)
            {
                // Any failure in the queries or in writing the sheet ends up here. The rethrow
                // propagates out of GetMonthEndBalanceReport, so no report is returned.
                throw new Exception("Could not load the data", ex);
            }
        }
    }
}
