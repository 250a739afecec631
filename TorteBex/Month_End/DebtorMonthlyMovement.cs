/*
 * Builds the Debtors Monthly Movement spreadsheet for one month-end and returns it as a
 * ReportModel. GetMonthEndMovementReport drives the sequence: it reads the month-end date and the
 * opening balance, then writes the opening-balance row and the column headers. It then has
 * getDebtorsMovement query transactions grouped per reservation and account, write one row per
 * group plus a red reversal row where reversals exist, and close with two totals rows. The sheet
 * wrapper mExcelView and the row cursor mRow are shared instance state, so the writing steps
 * depend on running in this order. getBillAccountSQL supplies the condition that ties each
 * per-category subquery to the current group.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using BelraBex;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Keeps one report's sheet and row position between the private helpers, so each method writes
    /// where the previous one stopped.
    /// </summary>
    public class DebtorMonthlyMovement
    {
        /// <summary>
        /// Sheet being built; GetMonthEndMovementReport creates a new one on every call before any
        /// helper writes to it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Row cursor shared by the writing steps, starting at 1 when the object is constructed.
        /// The opening balance takes row 1, the headers row 2, and data rows start at 3 because
        /// getDebtorsMovement advances the cursor before each row.
        /// </summary>
        private int mRow = 1;

        /// <summary>
        /// 'GetMonthEndMovementReport' gets the movement report in excel form
        /// </summary>
        /// <param name="pMonthEndID">Int value</param>
        /// <returns>Report Model</returns>
        public async Task<ReportModel> GetMonthEndMovementReport(int pMonthEndID)
        {
            // Must be created before any setCellValue or column call below, since every later step
            // writes into this sheet.
            mExcelView = new ClosedXML("Debtors Monthly Movement");
            var openBal = 0.0M;
            // look for the dates
            var monthEndDate = await getMonthEndDate(pMonthEndID);

            // Description lines passed through to the converter together with the title and
            // sub-header.
            List<string> description = new List<string>
            {
                "This report will generate a list of all the debtor accounts after completing a Month-end.",
                "User is given the option of which Month-end to use to generate the report.",
                "The report shows any payments, expenses or reversals that were made by a debtor account in the chosen Month-end.",
                "An opening balance is given for the chosen month as well as the total debtors amount that will be carried forward to the next month and a total movement amount of debtors within the selected month."

            };

            // The sub-header shows the month-end ID and the month from monthEndDate, for example
            // "(42 - March 2024)" for ID 42 and a date in March 2024.
            List<string> subHeaders = new List<string>()
            {
                string.Format("Debtors Monthly Movement for Month-end ({0} - {1:MMMM yyyy})", pMonthEndID, monthEndDate)
            };
            // get the Opening Balance
            openBal = await getOpeningBalance(pMonthEndID);

            //now write the opening balance
            mExcelView.setRowFontBold(mRow);
            // Row 1 holds the opening balance. It is written as text formatted to two decimals, so
            // 1234.5 appears as "1234.50".
            mExcelView.setCellValue(mRow, 1, "Open Balance");
            // The post-increment moves the cursor to row 2, which becomes the header row.
            mExcelView.setCellValue(mRow++, 2, openBal.ToString("0.00"));

            // Fixes the widths of the fourteen report columns before any data is written; column 8
            // (Description) is the widest.
            mExcelView.setColWidth(1, 12);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 15);
            mExcelView.setColWidth(4, 15);
            mExcelView.setColWidth(5, 12);
            mExcelView.setColWidth(6, 12);
            mExcelView.setColWidth(7, 12);
            mExcelView.setColWidth(8, 20);
            mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 12);
            mExcelView.setColWidth(11, 12);
            mExcelView.setColWidth(12, 12);
            mExcelView.setColWidth(13, 12);
            mExcelView.setColWidth(14, 12);
            // Right-aligns the six money columns, 9 to 14, so amounts line up.
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(13, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(14, XLDrawingHorizontalAlignment.Right);

            // Add headers
            mExcelView.addRowToColumnHeadersRange(mRow);
            // The header row is bold, 24 high and wraps its text, so long titles such as "Payments
            // (Receipts)" fit on two lines.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 24);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setCellValue(mRow, 1, "Folio");
            mExcelView.setCellValue(mRow, 2, "Guest");
            mExcelView.setCellValue(mRow, 3, "Company");
            mExcelView.setCellValue(mRow, 4, "Group");
            // Columns 5 and 6 get a day/month/year format, and the data rows also write those
            // dates as dd/MM/yyyy text.
            mExcelView.setColFormat(5, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 5, "Arrival Date");
            mExcelView.setColFormat(6, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, 6, "Departure Date");
            // "@" is the Excel text format, so product codes in column 7 are kept as typed rather
            // than converted to numbers.
            mExcelView.setColFormat(7, "@");
            mExcelView.setCellValue(mRow, 7, "Code");
            mExcelView.setCellValue(mRow, 8, "Description");
            // Columns 9 to 14 take the wrapper's currency format for the numeric values written in
            // getDebtorsMovement.
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 9, "Charges (Sales)");
            mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 10, "Levies");
            mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 11, "Expenses (COS)");
            mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 12, "Payments (Receipts)");
            mExcelView.setColFormat(13, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 13, "Tax");
            mExcelView.setColFormat(14, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 14, "Balance");

            // Needs the date and opening balance fetched above: the date feeds the export clause
            // builder and the parameter, and the balance feeds the carried-forward line.
            await getDebtorsMovement(pMonthEndID, monthEndDate, openBal);

            // The title is repeated here; the two default dates and the final flag are passed as
            // given.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Debtors Monthly Movement", subHeaders, description, default(DateTime), default(DateTime), true);
        }
        /// <summary>
        /// 'getMonthEndDate' gets the date of the given month end, or the current date if none is found
        /// </summary>
        /// <param name="pMonthEndID">Int</param>
        /// <returns>DateTime</returns>
        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            // Starts from the current date, so it is returned when the month-end ID matches no
            // row.
            var monthEndDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();

            try
            {
                // Runs a single-column lookup by ID. If several rows came back, the loop would
                // leave the value from the last one.
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID + "", ""))
                                    .Rows)
                {
                    monthEndDate = DBUtils.SQLObjectGetDateTime(dr.ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                // Any database or conversion failure is rethrown with this message, keeping the
                // original exception as the inner one.
                throw new Exception("Could not get Month-end Date", ex);
            }

            return monthEndDate;
        }
        /// <summary>
        /// 'getOpeningBalance' gets the opening balance of debtors for specific month end
        /// </summary>
        /// <param name="pMonthEndID">Int</param>
        /// <returns>Decimal</returns>
        private async Task<decimal> getOpeningBalance(int pMonthEndID)
        {
            // Stays 0 when the ID is zero or negative, or when no row is found.
            decimal total = 0.0M;
            string sql = "";

            try
            {
                // IDs of zero or below skip the query entirely and give an opening balance of 0.
                if (pMonthEndID <= 0)
                {
                    return total;
                }

                sql = "SELECT OpenBalance FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID + "";
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sql, ""));
                if (dt.Rows.Count > 0)
                {
                    // Reads the first column of the first row only.
                    total = DBUtils.SQLObjectGetDecimal(dt.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                // Failures are wrapped with the original exception kept as the inner one.
                throw new Exception("Could not get opening balance", ex);
            }

            return total;
        }
        /// <summary>
        /// 'getDebtorsMovement' gets the debtors movement for the month in question
        /// </summary>
        /// <param name="pMonthEndID">Int</param>
        /// <param name="pMonthEndDate">Date</param>
        /// <param name="pOpenBal">Decimal</param>
        private async Task getDebtorsMovement(int pMonthEndID, DateTime pMonthEndDate, decimal pOpenBal)
        {
            // Per-row values, overwritten for each group read from the result set.
            decimal charges = 0.0M;
            decimal levies = 0.0M;
            decimal expenses = 0.0M;
            decimal payments = 0.0M;
            decimal reversals = 0.0M;
            decimal tax = 0.0M;
            decimal amount = 0.0M;
            // Sums for items of this group reversed in a later month-end; they fill the red
            // reversal row.
            decimal reversedCharges = 0.0M;
            decimal reversedLevies = 0.0M;
            decimal reversedExpenses = 0.0M;
            decimal reversedPayments = 0.0M;
            // Running totals for the "Totals for the month" row. Each one is increased by exactly
            // the value written to its column, so the totals equal the column sums of the rows
            // shown.
            decimal totCharges = 0.0M;
            decimal totLevies = 0.0M;
            decimal totExpenses = 0.0M;
            decimal totPayments = 0.0M;
            decimal totReversals = 0.0M;
            decimal totTax = 0.0M;
            decimal totBalance = 0.0M;
            string sql = "";

            // Supplies the WHERE clauses that decide which transactions count as charges, levies,
            // expenses, payments and reversals for this month-end.
            SdlPastelExport pasteExport = new SdlPastelExport(pMonthEndID, pMonthEndDate, false);

            // Groups every transaction booked in or reversed in this month-end by ReservationID
            // and AccountID. Per group it adds the guest surname, account name, group name,
            // arrival and departure dates and product from the reservation. It sums charges,
            // levies, expenses and payments through the export clauses, with the table name
            // replaced by each alias. It adds reversals negated, the group's summed Tax1 and
            // Amount, and four negated sums of items booked on or before this month-end and
            // reversed in it or a later one. The column order must match the ItemArray indexes
            // read below.
            sql = " SELECT " +
                  "     t.ReservationID,t.AccountID, " +
                  "     (SELECT TOP 1 g.Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " g WITH (NOLOCK) WHERE g.Contactid=(SELECT TOP 1 Contactid FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID))," +
                  "     (SELECT TOP 1 a.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " a WITH (NOLOCK) WHERE a.AccountID=t.AccountID), " +
                  "     (SELECT TOP 1 Groupname FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID), " +
                  "     (SELECT TOP 1 DateArrival FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID), " +
                  "     (SELECT TOP 1 DateDepart FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID), " +
                  "     (SELECT TOP 1 ProductID FROM SdReservations r WITH (NOLOCK) WHERE r.ReservationID=t.ReservationID), " +
                  "     (SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc WITH (NOLOCK) " + pasteExport.GetChargesSQLWhere().Replace("SdTransactions", "tc") + " AND " + getBillAccountSQL("tc") + " )," +
                  "     (SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l WITH (NOLOCK) " + pasteExport.GetLeviesSQLWhere().Replace("SdTransactions", "l") + " AND " + getBillAccountSQL("l") + "), " +
                  "     (SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e WITH (NOLOCK) " + pasteExport.GetExpensesSQLWhere().Replace("SdTransactions", "e") + " AND " + getBillAccountSQL("e") + "), " +
                  "     (SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p WITH (NOLOCK) " + pasteExport.GetPaymentsSQLWhere().Replace("SdTransactions", "p") + " AND " + getBillAccountSQL("p") + "), " +
                  "     (SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r WITH (NOLOCK) " + pasteExport.GetReversalsSQLWhere().Replace("SdTransactions.", "r.") + " AND " + getBillAccountSQL("r") + "), " +
                  "     SUM(t.Tax1), " +
                  "     SUM(t.Amount), " +
                  "     (SELECT TOP 1 SUM(tcr.Amount * -1) FROM SdTransactions tcr WITH (NOLOCK) " +
                  "         WHERE tcr.ProductID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " " +
                  "             AND tcr.Reversed_MonthEndID >= " + pMonthEndID + " AND tcr.MonthEndID <= " + pMonthEndID + " AND " +
                  "             ( " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NULL AND tcr.ReservationID IS NULL AND tcr.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND tcr.ReservationID=t.ReservationID AND tcr.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND tcr.ReservationID IS NULL AND tcr.AccountID=t.AccountID) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND tcr.ReservationID=t.ReservationID AND tcr.AccountID=t.AccountID) " +
                  "             ) " +
                  "     ) " +
                  " as ReversedCharges, " +
                  "     (SELECT TOP 1 SUM(lr.Amount * -1) FROM SdTransactions lr WITH (NOLOCK) " +
                  "         WHERE lr.LevyID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " " +
                  "             AND lr.Reversed_MonthEndID >= " + pMonthEndID + " AND lr.MonthEndID <= " + pMonthEndID + " AND " +
                  "             ( " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NULL AND lr.ReservationID IS NULL AND lr.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND lr.ReservationID=t.ReservationID AND lr.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND lr.ReservationID IS NULL AND lr.AccountID=t.AccountID) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND lr.ReservationID=t.ReservationID AND lr.AccountID=t.AccountID) " +
                  "             ) " +
                  "     ) " +
                  " as ReversedLevies, " +
                  "     (SELECT TOP 1 SUM(er.Amount * -1) FROM SdTransactions er WITH (NOLOCK) " +
                  "         WHERE er.ExpenseTypeID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " " +
                  "             AND er.Reversed_MonthEndID >= " + pMonthEndID + " AND er.MonthEndID <= " + pMonthEndID + " AND " +
                  "             ( " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NULL AND er.ReservationID IS NULL AND er.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND er.ReservationID=t.ReservationID AND er.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND er.ReservationID IS NULL AND er.AccountID=t.AccountID) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND er.ReservationID=t.ReservationID AND er.AccountID=t.AccountID) " +
                  "             ) " +
                  "     ) " +
                  " as ReversedExpenses, " +
                  "     (SELECT TOP 1 SUM(pr.Amount * -1) FROM SdTransactions pr WITH (NOLOCK) " +
                  "         WHERE pr.PaymentTypeID IS NOT NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " " +
                  "             AND pr.Reversed_MonthEndID >= " + pMonthEndID + " AND pr.MonthEndID <= " + pMonthEndID + " AND " +
                  "             ( " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NULL AND pr.ReservationID IS NULL AND pr.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND pr.ReservationID=t.ReservationID AND pr.AccountID IS NULL) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND pr.ReservationID IS NULL AND pr.AccountID=t.AccountID) OR " +
                  "                 (t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND pr.ReservationID=t.ReservationID AND pr.AccountID=t.AccountID) " +
                  "             ) " +
                  "     ) " +
                  " as ReversedPayments " +
                  " FROM SdTransactions t WITH (NOLOCK) WHERE " +
                  "     (t.MonthEndID=" + pMonthEndID + " OR t.Reversed_MonthEndID=" + pMonthEndID + ") " +
                  "GROUP BY t.ReservationID, t.AccountID ORDER BY t.ReservationID,t.AccountID";

            try
            {
                // Binds the month-end date as @DateChanged and runs the query through the
                // parameterised GetDataSet2 call.
                List<DBParam> parameters = new List<DBParam>();

                var param1 = new DBParam();
                param1.Name = "@DateChanged";
                param1.DBType = DbType.DateTime;
                param1.Value = pMonthEndDate;
                parameters.Add(param1);

                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters)).Rows)
                {
                    // Indexes 0 to 18 follow the SELECT list order; adding or moving a column
                    // shifts every index after it.
                    var reservationId = BelraBex.DBUtils.SQLObjectGetId(dr.ItemArray[0]);
                    var accountId = BelraBex.DBUtils.SQLObjectGetId(dr.ItemArray[1]);
                    var guestName = BelraBex.DBUtils.SQLObjectGetString(dr.ItemArray[2]);
                    var accountName = BelraBex.DBUtils.SQLObjectGetString(dr.ItemArray[3]);
                    var groupName = BelraBex.DBUtils.SQLObjectGetString(dr.ItemArray[4]);
                    var dateArr = BelraBex.DBUtils.SQLObjectGetDateTime(dr.ItemArray[5]);
                    var dateDep = BelraBex.DBUtils.SQLObjectGetDateTime(dr.ItemArray[6]);
                    var productId = BelraBex.DBUtils.SQLObjectGetId(dr.ItemArray[7]);
                    charges = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[8]);
                    levies = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[9]);
                    expenses = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[10]);
                    payments = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[11]);
                    // Reversals, already negated in SQL; when non-zero they trigger the extra red
                    // row.
                    reversals = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[12]);
                    tax = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[13]);
                    amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[14]);
                    // Negated sums of this group's reversed charges, levies, expenses and
                    // payments; they appear only in the red row.
                    reversedCharges = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[15]);
                    reversedLevies = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[16]);
                    reversedExpenses = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[17]);
                    reversedPayments = BelraBex.DBUtils.SQLObjectGetDecimal(dr.ItemArray[18]);

                    // A group with neither a reservation nor an account is shown as "Casual Sales"
                    // in the guest column.
                    if (reservationId <= 0 && accountId <= 0)
                    {
                        guestName = "Casual Sales";
                    }
                    // Advances the cursor before writing, so each group starts on a fresh row
                    // after the header or the previous group.
                    mRow++;
                    // The folio column is left blank when there is no reservation.
                    if (reservationId > 0)
                    {
                        mExcelView.setCellValue(mRow, 1, reservationId.ToString());
                    }
                    mExcelView.setCellValue(mRow, 2, guestName);
                    mExcelView.setCellValue(mRow, 3, accountName);
                    mExcelView.setCellValue(mRow, 4, groupName);
                    // A date equal to SqlDateTime.MinValue (1 January 1753) is left blank instead
                    // of being printed.
                    if (dateArr != SqlDateTime.MinValue.Value)
                    {
                        mExcelView.setCellValue(mRow, 5, dateArr.ToString("dd/MM/yyyy"));
                    }
                    if (dateDep != SqlDateTime.MinValue.Value)
                    {
                        mExcelView.setCellValue(mRow, 6, dateDep.ToString("dd/MM/yyyy"));
                    }
                    // Code and description both come from the reservation's product ID.
                    mExcelView.setCellValue(mRow, 7, SdhProduct.GetProductName(productId));
                    mExcelView.setCellValue(mRow, 8, SdhProduct.GetProductDescription(productId));

                    mExcelView.setCellValue(mRow, 9, charges);
                    mExcelView.setCellValue(mRow, 10, levies);
                    mExcelView.setCellValue(mRow, 11, expenses);
                    mExcelView.setCellValue(mRow, 12, payments);
                    // When a group has reversals, its tax goes only in the red row (negated) and
                    // this row shows 0.
                    if (reversals == 0.0M)
                    {
                        mExcelView.setCellValue(mRow, 13, tax);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 13, 0);
                    }
                    // The balance here is the group's total amount plus reversals. For example, an
                    // amount of 500 with reversals of -120 shows 380.
                    mExcelView.setCellValue(mRow, 14, (amount + reversals));

                    // Writes a second, red row for the same group, repeating its identifying
                    // columns and showing the reversed amounts.
                    if (reversals != 0.0M)
                    {
                        // The red row sits directly below its group's main row.
                        mRow++;
                        mExcelView.setRowFontColor(mRow, Color.Red);
                        if (reservationId > 0)
                        {
                            mExcelView.setCellValue(mRow, 1, reservationId.ToString());
                        }
                        mExcelView.setCellValue(mRow, 2, guestName);
                        mExcelView.setCellValue(mRow, 3, accountName);
                        mExcelView.setCellValue(mRow, 4, groupName);
                        if (dateArr != SqlDateTime.MinValue.Value)
                        {
                            mExcelView.setCellValue(mRow, 5, dateArr.ToString("dd/MM/yyyy"));
                        }
                        if (dateDep != SqlDateTime.MinValue.Value)
                        {
                            mExcelView.setCellValue(mRow, 6, dateDep.ToString("dd/MM/yyyy"));
                        }
                        mExcelView.setCellValue(mRow, 7, SdhProduct.GetProductName(productId));
                        mExcelView.setCellValue(mRow, 8, SdhProduct.GetProductDescription(productId));

                        mExcelView.setCellValue(mRow, 9, reversedCharges);
                        mExcelView.setCellValue(mRow, 10, reversedLevies);
                        mExcelView.setCellValue(mRow, 11, reversedExpenses);
                        mExcelView.setCellValue(mRow, 12, reversedPayments);
                        // The tax is shown negated, so a group tax of 65 appears as -65.
                        mExcelView.setCellValue(mRow, 13, (tax * -1));
                        // The red row's balance is the reversals alone. The main row's balance
                        // already includes them too, so the balance total adds reversals from both
                        // rows.
                        mExcelView.setCellValue(mRow, 14, reversals);

                        // Totals take the red row's figures here, then the main row's figures
                        // below.
                        totCharges = totCharges + reversedCharges;
                        totLevies = totLevies + reversedLevies;
                        totExpenses = totExpenses + reversedExpenses;
                        totPayments = totPayments + reversedPayments;
                        totReversals = totReversals + reversals;
                        totTax = totTax + (tax * -1);
                        totBalance = totBalance + reversals;
                    }

                    // Main-row values are added for every group, whether or not it has reversals.
                    totCharges = totCharges + charges;
                    totLevies = totLevies + levies;
                    totExpenses = totExpenses + expenses;
                    totPayments = totPayments + payments;
                    // Mirrors the tax column: tax is counted here only when the main row displayed
                    // it.
                    if (reversals == 0.0M)
                    {
                        totTax = totTax + tax;
                    }
                    // Adds the same amount-plus-reversals value written to column 14 of the main
                    // row.
                    totBalance = totBalance + (amount + reversals);
                }
                // Two increments leave one empty row between the last group and the totals.
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                // Merges columns 1 and 2 so the label spans both, left-aligned and vertically
                // centred.
                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 1, "Totals for the month");
                mExcelView.setCellValue(mRow, 9, totCharges);
                mExcelView.setCellValue(mRow, 10, totLevies);
                mExcelView.setCellValue(mRow, 11, totExpenses);
                mExcelView.setCellValue(mRow, 12, totPayments);
                mExcelView.setCellValue(mRow, 13, totTax);
                // The post-increment moves to the next row for the carried-forward line.
                mExcelView.setCellValue(mRow++, 14, totBalance);

                // Month movement adds the charges, levies, expenses and payments totals only; tax
                // and the balance column are not included.
                var totalMonth = totCharges + totLevies + totExpenses + totPayments;

                mExcelView.setRowFontBold(mRow);
                mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 1, "Debtors total carried forward");
                // Carried forward is the opening balance plus the month movement. For example,
                // 1000 + 400 + 20 + 30 + (-350) gives 1100.
                mExcelView.setCellValue(mRow, 14, (pOpenBal + totalMonth));
                // Called last, after every row has been written.
                mExcelView.setPageOrientation(true);
            }
            catch (Exception ex)
            {
                // Any failure while querying or writing is rethrown with this message and the
                // original as the inner exception; rows already written remain in the sheet.
                throw new Exception("Could not load the data", ex);
            }
        }
        /// <summary>
        /// 'getBillAccountSQL' gets the bill account sql
        /// </summary>
        /// <param name="pTableName">String</param>
        /// <returns>String</returns>
        private string getBillAccountSQL(string pTableName)
        {
            // Matches a subquery row to the outer group t, treating NULL keys as equal. Both rows
            // must have the same ReservationID or both none, and the same AccountID or both none.
            // For example, a group with ReservationID 17 and no account matches rows for
            // reservation 17 without an account, but not reservation 17 with account 5.
            string result = " ((t.AccountID IS NULL AND t.ReservationID IS NULL AND " + pTableName + ".ReservationID IS NULL AND " + pTableName + ".AccountID IS NULL) OR " +
                            "  (t.AccountID IS NULL AND t.ReservationID IS NOT NULL AND " + pTableName + ".ReservationID=t.ReservationID AND " + pTableName + ".AccountID IS NULL) OR " +
                            "  (t.AccountID IS NOT NULL AND t.ReservationID IS NULL AND " + pTableName + ".ReservationID IS NULL AND " + pTableName + ".AccountID=t.AccountID) OR " +
                            "  (t.AccountID IS NOT NULL AND t.ReservationID IS NOT NULL AND " + pTableName + ".ReservationID=t.ReservationID AND " + pTableName + ".AccountID=t.AccountID)) ";

            // The result begins and ends with a space, so it can be joined after "AND" without
            // further padding.
            return result;
        }
    }
}
