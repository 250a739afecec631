/*
 * Builds the day-end reconciliation spreadsheet for one recon and turns it into a report model.
 * doDayEnd first zeroes duplicate cancellation leftovers in SdTransactions, then loads the recon
 * date and builds the export helper whose ReconID and where clauses drive every query. It then
 * calls the section builders in a fixed order (charges, levies, returns, expenses, receipts,
 * supplier payments) in either a summarised or a detailed layout. All builders share the mRow/mCol
 * cursor on mExcelView, and each moves mRow down before writing, so the call order fixes the
 * vertical layout of the sheet. Each section except the summarised receipts block adds its totals
 * into the mTotal fields, and detailed payments also feed mCashTotal and mPayoutsTotal;
 * printCashAndPayoutTotal and the closing Day-end Total row read these.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Each doDayEnd call produces one spreadsheet. The fields below carry the cursor, the running
    /// totals and the export helper between the private section builders, so those builders only
    /// work when called from doDayEnd after its init block has run. Because that state lives on the
    /// instance, two overlapping runs on one object would write into the same sheet and totals.
    /// </summary>
    public class DayEnd
    {
        /// <summary>
        /// Accounting period of the recon date, counted from the venue's year-end month. doDayEnd
        /// recalculates it on every run, so the initial 1 only holds until the first run.
        /// </summary>
        private int mPeriod = 1;
        private ReportBuilder mBuilder;
        private DateTime mReconDate;
        /// <summary>
        /// Day-end running totals. Each section builder sums its own rows into local totals and
        /// then adds them here, and doDayEnd prints the Excl, Tax and Incl totals in the last row
        /// of the sheet.
        /// </summary>
        private decimal mTotalQty;
        private decimal mTotalExcl;
        private decimal mTotalTax;
        private decimal mTotal;
        /// <summary>
        /// Export helper created fresh for each run from the recon id and date. Its ReconID marks
        /// which reversal rows get negated, its Get...SQLWhere methods supply the row filters for
        /// every section, and IsDayEnd picks the recon column in the payments summary query.
        /// </summary>
        private BelraBex.GarletorPastelExport mExport;
        /// <summary>
        /// Sheet wrapper that every builder writes into. It is created per run with the day-end
        /// title and handed to ReportConverter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared 1-based cursor. Builders usually increment mRow before writing a row and reset
        /// mCol to 1 at the start of each row, so a new section always starts below the row the
        /// previous one left mRow on.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Field initializer, so the venue is read from the cache when the DayEnd object is
        /// constructed, not when doDayEnd runs. Its YearEnd month drives the period calculation.
        /// </summary>
        private Infrastructure.Common.Models.GarletorVenueInfoModel mActiveVenue = BelraBex.GarletorCache.ActiveVenue;
        /// <summary>
        /// Currency number format, read from the sheet once per run and applied to every money
        /// cell.
        /// </summary>
        private string mCurrencyFormat = string.Empty;

        /// <summary>
        /// Cash and payout totals for the whole run. Only the detailed getPayments branch adds to
        /// them, at each user break and at the end of its loop. printCashAndPayoutTotal prints
        /// them. doDayEnd resets both so a second run on the same object does not add to the first.
        /// </summary>
        private decimal mPayoutsTotal = 0;
        private decimal mCashTotal = 0;
        /// <summary>
        /// Builds and returns the report for one recon; pSummarised picks the five-column summary
        /// layout or the wide per-transaction layout. The order of steps matters: CheckReversals
        /// updates the database before anything is read, the recon date must be loaded before
        /// mExport is built from it, and mExcelView must exist before the currency format is read
        /// from it. Any exception is rethrown as "Could not run Day-end", with the original kept as
        /// the inner exception.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> doDayEnd(int pReconID, bool pSummarised)
        {
            // Reset here rather than only at field declaration, because the same instance may run
            // doDayEnd more than once.
            mPayoutsTotal = 0;
            mCashTotal = 0;
            try
            {
                // CheckReversals writes to SdTransactions, so running a day-end changes stored
                // rows before its own queries read them. Any duplicates it zeroes therefore add
                // nothing to the sums below.
                await CheckReversals();
                // Falls back to the current date when no SdSalesRecon row matches the id.
                mReconDate = await getDayEndDate(pReconID);
                bool pIsSummarised = pSummarised; // If summary, just add total amounts and not individual.
                
                // Init.
                mRow = 1;
                // Every builder assumes the cursor starts at row 1, column 1 and that all totals
                // start at zero.
                mCol = 1;
                mTotalQty = 0;
                mTotalExcl = mTotalTax = mTotal = 0;
                // The export helper is rebuilt for every run, so its ReconID and filters always
                // belong to the recon that is being reported.
                mExport = new BelraBex.GarletorPastelExport(pReconID, mReconDate, true);
                // A recon id of -2 is shown as 0 in the title. Example: -2 gives "Day-end No: 0",
                // and 57 gives "Day-end No: 57".
                mExcelView = new ClosedXML("Day-end No: " + (pReconID == -2 ? 0 : pReconID).ToString());
                // Read once so every money cell in the run uses the same format string.
                mCurrencyFormat = mExcelView.getCurrencyFormat();


                // Add period
                if (mReconDate.Month <= mActiveVenue.YearEnd)
                {
                    // When the recon month is at or before the year-end month, the count wraps
                    // around the calendar year. Example: YearEnd 2 and a March date is handled by
                    // the else branch, but a January date gives 1 + 12 - 2 = 11, and a February
                    // date gives 12.
                    mPeriod = mReconDate.Month + 12 - mActiveVenue.YearEnd;
                }
                else // >
                {
                    // Example: YearEnd 2 and a May date gives 5 - 2 = 3.
                    mPeriod = mReconDate.Month - mActiveVenue.YearEnd;
                }

                // Get data sums for charges & levies & payments

                // Reversals are shown inside each section
                bool pInclReversalsInSection = true;

                // Summarised layout: five columns (Code, Qty, Amount Excl, Tax, Amount Incl). Each
                // section writes one row per product, levy or type, followed by its own total row.
                if (pIsSummarised)
                {
                    // Header
                    mExcelView.setColWidth(mCol, 20); // Code
                    // Each header step sets the width and, for the numeric columns, right
                    // alignment of the current column, then writes the caption and moves mCol on.
                    // The widths come out as 20, 15, 19, 15 and 19.
                    mExcelView.setCellValue(mRow, mCol++, "Code");
                    mExcelView.setColWidth(mCol, 15); // Qty
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setColWidth(mCol, 19); // Amount Excl
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount Excl");
                    mExcelView.setColWidth(mCol, 15); // Tax
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 19); // Amount Incl
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount Incl");
                    // The cursor goes back to column 1 and moves past the header row, so the first
                    // section's blank spacer lands just below the header.
                    mCol = 1; //Reset
                    mRow++;

                    // Charges
                    await getCharges(true, pInclReversalsInSection);
                    // The separate reversal blocks run only when pInclReversalsInSection is false.
                    // With it true, the section queries already pull in reversal rows and negate
                    // them.
                    if (!pInclReversalsInSection)
                        await getReversals(true, Infrastructure.Common.Enums.ReversalTypes.Charges);
                    // Leaves a blank row between this section's total and the next section.
                    mRow++;

                    // Levies
                    await getLevies(true, pInclReversalsInSection);
                    if (!pInclReversalsInSection)
                        await getReversals(true, Infrastructure.Common.Enums.ReversalTypes.Levies);
                    mRow++;

                    // Returns
                    await getReturns(true, pInclReversalsInSection);
                    if (!pInclReversalsInSection)
                        await getReversals(true, Infrastructure.Common.Enums.ReversalTypes.Charges);
                    mRow++;
                    
                    // Expenses
                    await getExpenses(true, pInclReversalsInSection);
                    if (!pInclReversalsInSection)
                        await getReversals(true, Infrastructure.Common.Enums.ReversalTypes.Expenses);
                    mRow++;

                    // Payments
                    mRow++;
                    
                    // Payment headers start at column 2 so they sit above Qty, Amount, Adjustment
                    // and Total, next to the section title that getPayments writes in column 1.
                    mCol = 2; //To align headers
                    // Header
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setCellValue(mRow, mCol++, "Adjustment");
                    // The post-decrement moves mRow back up one. getPayments increments mRow
                    // before writing its title, so the title lands on this same header row.
                    // Example: headers on row 40, mRow becomes 39, and the title is then written
                    // at 40, column 1.
                    mExcelView.setCellValue(mRow--, mCol++, "Total");

                    // Summarised receipts without supplier payouts. This block adds nothing to the
                    // day-end totals; the detailed call that follows does.
                    await getPayments(true, false); // All payments incl total
                    mRow++;
                    mCol = 1;
                    // The detailed receipts listing, with reversal rows included. This call is
                    // what adds to mCashTotal.
                    await getPayments(false, false, true); // Payments
                    mRow++;

                    // Supplier Payments
                    mRow++;
                    mCol = 2; //To align headers
                    // Header
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setCellValue(mRow, mCol++, "Adjustment");
                    mExcelView.setCellValue(mRow--, mCol++, "Total");

                    // Summarised view of supplier payouts: rows of payment type 20 that have no
                    // invoice link.
                    await getPayments(true, true); // All payments incl total
                    mRow++;
                    mCol = 1;
                    // Detailed supplier payouts. This call is what adds to mPayoutsTotal.
                    await getPayments(false, true, true); // Supplier Payments

                    // Printed only after both detailed payment calls, because it needs both the
                    // cash total and the payout total.
                    printCashAndPayoutTotal();
                }
                else
                {
                    // Widths for the 19 detailed columns. mCol ends up at 20, but every section
                    // resets it before writing.
                    mExcelView.setColWidth(mCol++, 13); // Code
                    mExcelView.setColWidth(mCol++, 20); // Description
                    mExcelView.setColWidth(mCol++, 10); // Amount Excl
                    mExcelView.setColWidth(mCol++, 10); // Tax
                    mExcelView.setColWidth(mCol++, 10); // Amount Incl
                    mExcelView.setColWidth(mCol++, 8); // Trans.
                    mExcelView.setColWidth(mCol++, 20); // Created
                    mExcelView.setColWidth(mCol++, 20); // Effective
                    mExcelView.setColWidth(mCol++, 20); // Comment
                    mExcelView.setColWidth(mCol++, 10); // Res
                    mExcelView.setColWidth(mCol++, 10); // Guest
                    mExcelView.setColWidth(mCol++, 15); // Group
                    mExcelView.setColWidth(mCol++, 15); // Account
                    mExcelView.setColWidth(mCol++, 18); // User
                    mExcelView.setColWidth(mCol++, 14); // Edit/Cancel By
                    mExcelView.setColWidth(mCol++, 14); // Edit/Cancel Reason
                    mExcelView.setColWidth(mCol++, 14); // Cancel LinkID
                    mExcelView.setColWidth(mCol++, 20); // Day-end No
                    mExcelView.setColWidth(mCol++, 20); // Date Changed

                    // Charges
                    await getCharges(false, pInclReversalsInSection);
                    // Each detailed section writes its own title, header row, data rows and total
                    // row. The extra increment leaves a gap before the next section.
                    mRow++;

                    // Levies
                    await getLevies(false, pInclReversalsInSection);
                    mRow++;

                    // Returns
                    await getReturns(false, pInclReversalsInSection);
                    mRow++;

                    // Expenses
                    await getExpenses(false, pInclReversalsInSection);
                    mRow++;

                    // Payments & Supplier Payments
                    await getPayments(false, false, pInclReversalsInSection);
                    mRow++;
                    // Supplier payouts come after receipts, so the Payout Total block sits under
                    // the receipts grouping.
                    await getPayments(false, true, pInclReversalsInSection);
                    // Uses the cash and payout figures gathered by the two detailed payment calls
                    // above.
                    printCashAndPayoutTotal();

                    // Corrections rows
                    if (!pInclReversalsInSection)
                    {
                        // Only reached when the local flag is false. In that case all reversals
                        // are listed together in one block after the payments.
                        mRow++;
                        // Reversals
                        await getReversals(false);
                    }
                }

                // Total
                mRow++;
                // Together with the increments around it, this puts the grand total three rows
                // below the last written row, leaving two empty rows.
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                // Columns 9 to 12 match the Account, Amount Excl, Tax and Amount columns of the
                // detailed layout. In the summarised layout they sit to the right of the
                // five-column table.
                mExcelView.setCellValue(mRow, 9, "Day-end Total");
                mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                // These are the totals accumulated from every section that added to them during
                // this run, reversals already netted in.
                mExcelView.setCellValue(mRow, 10, mTotalExcl);
                mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 11, mTotalTax);
                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                mExcelView.setCellValue(mRow, 12, mTotal);
                mExcelView.setPageOrientation(true);


                // The recon date is passed as both the start and the end of the report range, with
                // an empty list as the third argument. The title uses the same -2 to 0 mapping as
                // the sheet title.
                return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Day-end No: " + (pReconID == -2 ? 0 : pReconID).ToString(), new List<string>(), mReconDate, mReconDate);
            }
            catch (Exception ex)
            {
                // Wraps any failure from the steps above, keeping the original exception as the
                // inner one.
                throw new Exception("Could not run Day-end", ex);
            }
        }


        #region "Payments"
        /// <summary>
        /// Writes three bold rows below one blank row: Cash Total (mCashTotal), Payout Total
        /// (mPayoutsTotal), and Cash Balance. Labels go in column 10 and values in column 12. The
        /// balance is a SUM formula over the two value cells, so it follows any edit to them in the
        /// sheet. Example: cash 500 and payouts -120 give a balance of 380; a positive payout
        /// figure would be added instead.
        /// </summary>
        private void printCashAndPayoutTotal()
        {
            int fromRow = 0;
            int toRow = 0;
            // Column 10 holds the labels and column 12 the values, matching the Adjustment and
            // Total positions used by the payment sections.
            int col = 10; // Adjustment column
            int colTotal = 12; // Total column

            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Cash Total");
            mExcelView.setCellFormat(mRow, colTotal, mCurrencyFormat);
            mExcelView.setCellValue(mRow, colTotal, mCashTotal);
            // fromRow and toRow mark the Cash Total and Payout Total rows. The formula below spans
            // exactly these two cells.
            fromRow = mRow;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Payout Total");
            mExcelView.setCellFormat(mRow, colTotal, mCurrencyFormat);
            mExcelView.setCellValue(mRow, colTotal, mPayoutsTotal);
            toRow = mRow;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Cash Balance");
            mExcelView.setCellFormat(mRow, colTotal, mCurrencyFormat);
            // Builds "=Sum(a:b)" from the addresses that getCellName gives for column 12 of the
            // two recorded rows.
            mExcelView.setCellSumFormula1(mRow, colTotal, "=Sum(" + mExcelView.getCellName(fromRow, colTotal) + ":" + mExcelView.getCellName(toRow, colTotal) + ")");
            // Leaves the cursor on the row after Cash Balance, so later writes start below it.
            mRow++;
        }
        #endregion

        #region "Check Reversals"
        /// <summary>
        /// Static database clean-up that can be called without a DayEnd instance. It finds
        /// Cancel_TransactionID values shared by more than one row. For each such group, it keeps
        /// only the row that the cancelled transaction's own Cancel_TransactionID points back to.
        /// Every other row in the group gets its amount and all tax columns set to zero and
        /// ExcludeMonthEnds set to true.
        /// </summary>
        public static async Task CheckReversals()
        {
            try
            {
                // All transactions where there are more than one with the same cancel transaction id - (This is leftovers from the old clearing)
                var SQLstr = "UPDATE SdTransactions SET Amount=0,Tax=0,Tax1=0,Tax2=0,Tax3=0,Tax4=0,Tax5=0,ExcludeMonthEnds=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE Cancel_TransactionID IN (SELECT x.Cancel_TransactionID FROM SdTransactions x WITH (NOLOCK) WHERE x.Cancel_TransactionID IS NOT NULL GROUP BY x.Cancel_TransactionID HAVING (count(*)>1)) AND TransactionID <> (SELECT t.Cancel_TransactionID FROM SdTransactions t WITH (NOLOCK) WHERE t.TransactionID = SdTransactions.Cancel_TransactionID)";
                // Example: rows 10 and 11 both have Cancel_TransactionID 5, and row 5 has
                // Cancel_TransactionID 11. Row 10 is zeroed and row 11 is kept. If row 5's
                // Cancel_TransactionID is NULL, the <> test is unknown in SQL, so neither row is
                // changed.
                await SetDataSet1(SQLstr, "");
            }
            catch (Exception ex)
            {
                // Failures are rethrown with this message, and the database error is kept as the
                // inner exception.
                throw new Exception("Could not verify Month-end reversals", ex);
            }
        }
        #endregion

        #region "Day-end"
        /// <summary>
        /// Returns the SalesReconDate stored for the recon id. If no row matches, it keeps the
        /// current date from GetCurrentDate. If several rows match, the last one read wins, because
        /// every loop pass overwrites currentDate.
        /// </summary>
        private async Task<DateTime> getDayEndDate(int pReconID)
        {
            DateTime currentDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            try
            {
                // The id is an int, so it is concatenated straight into the SQL text.
                var SQLstr = "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID;
                foreach (DataRow r in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, "")).Rows)
                {
                    currentDate = BelraBex.DBUtils.SQLObjectGetDateTime(r[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Day-end Date", ex);
            }
            return currentDate;
        }
        #endregion

        /// <summary>
        /// Runs a non-query SQL statement. An empty or null shared database name leaves db as "",
        /// and that value is passed to GetDatabaseHandler. The using block disposes the handler
        /// once the awaited ExecuteNonQuery finishes, and its integer result is returned to the
        /// caller.
        /// </summary>
        public static async Task<int> SetDataSet1(String pSQLstr, String pSharedDBName)
        {
            var db = "";

            if (!string.IsNullOrEmpty(pSharedDBName))
                db = pSharedDBName;

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(db))
            {
                DB.CreateCommand(pSQLstr, null);
                // A timeout of 0 is set on the command.
                DB.SetCommandTimeout(0);
                return await DB.ExecuteNonQuery();
            }
        }

        #region "Charges"
        /// <summary>
        /// Writes the Sales (Charges) section. Rows are product-linked transactions matched by the
        /// export's charges filter, plus (with pInclReversals) product rows matched by its
        /// reversals filter. A ReturnedDate at or before 1753-01-01 splits these rows from the
        /// returns section. Summarised mode writes one row per product; detailed mode writes one
        /// row per transaction. Either way, the section totals are added into the day-end totals.
        /// </summary>
        private async Task getCharges(bool pSummarised, bool pInclReversals)
        {
            try
            {
                if (pSummarised)
                {
                    // The scalar subquery gets each group's product name and description. ISNULL
                    // turns a quantity sum over only NULLs into 0.
                    var SQLstr = "SELECT (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    // Rows whose Reversed_SalesReconID equals this recon are summed negated, so
                    // reversals net out inside their product's row. Example: a 115 charge (tax 15)
                    // plus its 115 reversal in this recon gives Excl 100 - 100 = 0, Tax 0 and Incl
                    // 0.
                    if (pInclReversals)
                        SQLstr += string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.ReconID) +
                                  " FROM SdTransactions WITH (NOLOCK)";

                    else
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                    // Replace strips the WHERE keyword so each filter can be wrapped in
                    // parentheses and joined with OR. Every occurrence of that text is removed, so
                    // the filters must contain it only at their start. 1753-01-01 is the smallest
                    // SQL Server datetime, so rows at that value count as charges and later ones
                    // as returns.
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    else
                        SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";

                    // Grouping by ProductID yields one summary row per product; rows with no
                    // product form a single group.
                    SQLstr += " GROUP BY SdTransactions.ProductID ORDER BY SdTransactions.ProductID";

                    // Runs on the default database, since the shared database name is empty.
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    // Header
                    mRow++;
                    // In summarised mode, sections show only a bold title. The column captions
                    // come from the header row written by doDayEnd.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Sales (Charges)");
                    // No headers
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        var product = BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim();
                        // The quantity sum is read through the id helper, so it arrives as an int.
                        var qty = BelraBex.DBUtils.SQLObjectGetId(r[1]);
                        var amount = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        var tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);
                        var amountIncl = BelraBex.DBUtils.SQLObjectGetDecimal(r[4]);
                        // Write to excel
                        mRow++;
                        // Columns 1 to 5 follow the summarised header: code, quantity, and three
                        // currency-formatted amounts.
                        mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, product);
                        mExcelView.setCellValue(mRow, mCol++, qty);

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amountIncl);

                        // Local section totals are printed in the bold total row and then added
                        // into the day-end fields.
                        totalQty += qty;
                        totalExcl += amount;
                        totalTax += tax;
                        total += amountIncl;
                    }

                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total row uses the same five columns. Quantity gets the "0" format,
                    // meaning whole numbers with no decimals.
                    mExcelView.setCellValue(mRow, 1, "Total Sales (Charges)");
                    mExcelView.setCellFormat(mRow, 2, "0");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 3, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellFormat(mRow, 4, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
                else
                {
                    // Looks up the shared table names for contacts and accounts so the joins read
                    // from the right place.
                    string shareContacts = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
                    string shareAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

                    // Column map used by the loop below: 0 id, 1 created, 2 effective, 3 product,
                    // 4 comments, 5 reservation, 6 guest, 7 group, 8 account, 9 Tax1, 10 Amount,
                    // 11 user, 12 edit user, 13 change reason, 14 Cancel_TransactionID, 15 Amount
                    // minus Tax1, 16 the cancelled row's SalesReconID, 17 DateChanged, 18
                    // Reversed_SalesReconID. All lookups are LEFT JOINs, so a transaction with no
                    // match still appears.
                    var SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, ISNULL(P.Name, '') + ' ' + ISNULL(P.Description, '') AS Product, SdTransactions.Comments, SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp, ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount, ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = SdTransactions.ProductID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID LEFT JOIN " + shareContacts + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID LEFT JOIN " + shareAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                    // Same row selection as the summarised query, so the detailed and summarised
                    // totals agree.
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    else
                        SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    // Transactions are listed in creation order.
                    SQLstr += " ORDER BY SdTransactions.DateCreated";

                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    // Header
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The title goes on this row, and the post-increment puts the column header on
                    // the next row.
                    mExcelView.setCellValue(mRow++, 1, "Sales (Charges)");
                    // Passes pInclReversals so that the Edit/Cancel and Day-end No captions appear
                    // when reversal rows may be listed.
                    createHeader(false, pInclReversals);


                    // totalQty is never increased in the detailed branch, so detailed sections add
                    // 0 to the day-end quantity.
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;

                    foreach (DataRow r in dt.Rows)
                    {
                        mRow++;
                        mCol = 1;

                        // Excl is taken from the query's Amount minus Tax1 column, not worked out
                        // here.
                        decimal excl = BelraBex.DBUtils.SQLObjectGetDecimal(r[15]);
                        decimal tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[9]);
                        decimal incl = BelraBex.DBUtils.SQLObjectGetDecimal(r[10]);
                        int cancelTransID = BelraBex.DBUtils.SQLObjectGetId(r[14]);
                        int reconID = BelraBex.DBUtils.SQLObjectGetId(r[18]);

                        // A row reversed in this recon is shown and summed with its sign flipped.
                        // Example: Amount 115 and Tax1 15 become Excl -100, Tax -15 and Incl -115.
                        if (reconID == mExport.ReconID)
                        {
                            excl = excl * -1;
                            tax = tax * -1;
                            incl = incl * -1;
                        }

                        // Columns 1 to 9 are id, created, effective, code, comment, folio, guest,
                        // group and account, in the same order as the createHeader captions.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[0]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[2]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[4]).Trim());
                        // The id helper's -1 is treated as absent and written as an empty cell.
                        // The same rule is used for the cancel link and Day-end No below.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[5]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]).Trim());

                        // Columns 10 to 12 hold the signed Excl, Tax and Incl amounts in the
                        // currency format.
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, excl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, incl);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[13]).Trim());
                        // The Cancel LinkID column shows the row this transaction cancels, if
                        // there is one.
                        mExcelView.setCellValue(mRow, mCol++, cancelTransID != -1 ? cancelTransID.ToString() : "");
                        // The Day-end No column shows the recon in which the cancelled transaction
                        // was recorded.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[16]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[16]).ToString() : "");

                        // The Date Changed cell is written only for rows reversed in this recon;
                        // other rows leave it unwritten. A date equal to SqlDateTime.MinValue is
                        // written as blank.
                        if (pInclReversals && reconID == mExport.ReconID)
                        {
                            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[17]) != SqlDateTime.MinValue ? BelraBex.DBUtils.SQLObjectGetDateTime(r[17]).ToString() : "");
                        }

                        // Rows that carry a positive cancel link are coloured red for the whole
                        // row.
                        if (cancelTransID > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // Signed values are summed, so a charge and its reversal in the same recon
                        // cancel each other out in the section total.
                        totalExcl += excl;
                        totalTax += tax;
                        total += incl;
                    }

                    // find totals
                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total label sits in the Account column (9), with the amounts under their
                    // columns 10 to 12.
                    mExcelView.setCellValue(mRow, 9, "Total Sales (Charges)");
                    mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 10, totalExcl);
                    mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 11, totalTax);
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with this message, and the original error is kept as the
                // inner exception.
                throw new Exception("Could not get transactions", ex);
            }
        }
        #endregion

        #region "Levies"
        /// <summary>
        /// Writes the Levies section in the same way as charges, but rows are chosen by the
        /// export's levies filter, reversal rows are limited to levy-linked rows, and there is no
        /// ReturnedDate split. Summarised rows are grouped per LevyID, and detailed rows are
        /// ordered by LevyID.
        /// </summary>
        private async Task getLevies(bool pSummarised, bool pInclReversals)
        {
            try
            {
                if (pSummarised)
                {
                    // The scalar subquery gets each group's levy name. ISNULL turns a quantity sum
                    // over only NULLs into 0.
                    var SQLstr = "SELECT (SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, ISNULL(SUM(SdTransactions.Quantity), 0)";

                    // Uses the same negation rule as charges. Levy rows reversed in this recon are
                    // subtracted within their levy's group.
                    if (pInclReversals)
                        SQLstr += string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.ReconID) +
                                  " FROM SdTransactions WITH (NOLOCK)";
                    else
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                    // Reversal rows come in only when they are levy-linked, so charge or expense
                    // reversals don't land in this section.
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.LevyID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    else
                        SQLstr += mExport.GetLeviesSQLWhere();

                    // Gives one summary row per levy, in LevyID order.
                    SQLstr += " GROUP BY SdTransactions.LevyID ORDER BY SdTransactions.LevyID";

                    // The title is written before the query runs. If the query throws, the title
                    // is already on the sheet.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Levies");
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));

                    // No header
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        var product = BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim();
                        var qty = BelraBex.DBUtils.SQLObjectGetId(r[1]);
                        var amount = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        var tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);
                        var amountIncl = BelraBex.DBUtils.SQLObjectGetDecimal(r[4]);

                        // Write to excel
                        mRow++;
                        mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, product);

                        // The "0" format shows quantity as a whole number.
                        mExcelView.setCellFormat(mRow, mCol, "0"); //Number with 0 decimals
                        mExcelView.setCellValue(mRow, mCol++, qty);

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amountIncl);

                        totalQty += qty;
                        totalExcl += amount;
                        totalTax += tax;
                        total += amountIncl;
                    }

                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // Same five-column total row as the other summarised sections, added into the
                    // day-end totals below.
                    mExcelView.setCellValue(mRow, 1, "Total Levies");
                    mExcelView.setCellFormat(mRow, 2, "0");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 3, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellFormat(mRow, 4, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
                else
                {
                    string shareContacts = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
                    string shareAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

                    // Same column map as the charges query, except column 3 is the levy name from
                    // GarletorLevies.
                    var SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, ISNULL(L.Name, '') AS Levy, SdTransactions.Comments, SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp, ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount, ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorLevies L WITH (NOLOCK) ON L.LevyID = SdTransactions.LevyID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID LEFT JOIN " + shareContacts + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID LEFT JOIN " + shareAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.LevyID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    else
                        SQLstr += mExport.GetLeviesSQLWhere();
                    // Detailed levy rows are ordered by LevyID, so transactions for the same levy
                    // sit together.
                    SQLstr += " ORDER BY SdTransactions.LevyID";

                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    // Header
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The title goes on this row, and the post-increment puts the column header on
                    // the next row.
                    mExcelView.setCellValue(mRow++, 1, "Levies");
                    createHeader(false, pInclReversals);


                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;

                    foreach (DataRow r in dt.Rows)
                    {
                        mRow++;
                        mCol = 1;

                        decimal excl = BelraBex.DBUtils.SQLObjectGetDecimal(r[15]);
                        decimal tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[9]);
                        decimal incl = BelraBex.DBUtils.SQLObjectGetDecimal(r[10]);
                        int cancelTransID = BelraBex.DBUtils.SQLObjectGetId(r[14]);
                        int reconID = BelraBex.DBUtils.SQLObjectGetId(r[18]);

                        // Levy rows reversed in this recon have Excl, Tax and Incl negated before
                        // they are written and summed.
                        if (reconID == mExport.ReconID)
                        {
                            excl = excl * -1;
                            tax = tax * -1;
                            incl = incl * -1;
                        }

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[0]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[2]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[5]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]).Trim());

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, excl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, incl);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, cancelTransID != -1 ? cancelTransID.ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[16]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[16]).ToString() : "");

                        // Date Changed appears only for rows reversed in this recon; a date equal
                        // to SqlDateTime.MinValue is written as blank.
                        if (pInclReversals && reconID == mExport.ReconID)
                        {
                            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[17]) != SqlDateTime.MinValue ? BelraBex.DBUtils.SQLObjectGetDateTime(r[17]).ToString() : "");
                        }

                        if (cancelTransID > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // Signed values are summed, so reversals reduce the levy total.
                        totalExcl += excl;
                        totalTax += tax;
                        total += incl;
                    }

                    // find totals
                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total label sits in column 9, with the amounts under columns 10 to 12.
                    mExcelView.setCellValue(mRow, 9, "Total Levies");
                    mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 10, totalExcl);
                    mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 11, totalTax);
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }
        }
        #endregion

        #region "Returns"
        /// <summary>
        /// Writes the Returns (Charges) section. It uses the same product-linked charges filter as
        /// getCharges, but keeps only rows whose ReturnedDate is after 1753-01-01, so each charge
        /// row falls into exactly one of the two sections.
        /// </summary>
        private async Task getReturns(bool pSummarised, bool pInclReversals)
        {
            try
            {
                if (pSummarised)
                {
                    // The scalar subquery gets each group's product name. ISNULL turns a quantity
                    // sum over only NULLs into 0.
                    var SQLstr = "SELECT (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    // Returned rows reversed in this recon are summed negated, as in the charges
                    // section.
                    if (pInclReversals)
                        SQLstr += string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.ReconID) +
                                  " FROM SdTransactions WITH (NOLOCK)";

                    else
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                    // The strict greater-than test is the complement of the charges section's
                    // at-or-before test.
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    else
                        SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";

                    // Gives one summary row per product.
                    SQLstr += " GROUP BY SdTransactions.ProductID ORDER BY SdTransactions.ProductID";

                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    // Header
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Returns (Charges)");
                    // No headers
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        var product = BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim();
                        var qty = BelraBex.DBUtils.SQLObjectGetId(r[1]);
                        var amount = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        var tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);
                        var amountIncl = BelraBex.DBUtils.SQLObjectGetDecimal(r[4]);

                        // Write to excel
                        mRow++;
                        mCol = 1;

                        // Columns 1 to 5 follow the summarised header: code, quantity, Excl, Tax
                        // and Incl.
                        mExcelView.setCellValue(mRow, mCol++, product);
                        mExcelView.setCellValue(mRow, mCol++, qty);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellValue(mRow, mCol++, amountIncl);

                        totalQty += qty;
                        totalExcl += amount;
                        totalTax += tax;
                        total += amountIncl;
                    }

                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The section totals are written in the total row and then added into the
                    // day-end totals.
                    mExcelView.setCellValue(mRow, 1, "Total Returns (Charges)");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellValue(mRow, 5, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
                else
                {
                    string shareContacts = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
                    string shareAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

                    // Same column map as the charges query; only the ReturnedDate condition
                    // appended below differs.
                    var SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, ISNULL(P.Name, '') + ' ' + ISNULL(P.Description, '') AS Product, SdTransactions.Comments, SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp, ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount, ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = SdTransactions.ProductID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID LEFT JOIN " + shareContacts + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID LEFT JOIN " + shareAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetChargesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ProductID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    else
                        SQLstr += mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    // Detailed returns are listed in creation order.
                    SQLstr += " ORDER BY SdTransactions.DateCreated";

                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    // Header
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The title goes on this row, and the post-increment puts the column header on
                    // the next row.
                    mExcelView.setCellValue(mRow++, 1, "Returns (Charges)");
                    createHeader(false, pInclReversals);


                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;

                    foreach (DataRow r in dt.Rows)
                    {
                        mRow++;
                        mCol = 1;

                        decimal excl = BelraBex.DBUtils.SQLObjectGetDecimal(r[15]);
                        decimal tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[9]);
                        decimal incl = BelraBex.DBUtils.SQLObjectGetDecimal(r[10]);
                        int cancelTransID = BelraBex.DBUtils.SQLObjectGetId(r[14]);
                        int reconID = BelraBex.DBUtils.SQLObjectGetId(r[18]);

                        // Returned rows reversed in this recon are negated so they net against the
                        // original entries.
                        if (reconID == mExport.ReconID)
                        {
                            excl = excl * -1;
                            tax = tax * -1;
                            incl = incl * -1;
                        }

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[0]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[2]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[5]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]).Trim());

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, excl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, incl);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, cancelTransID != -1 ? cancelTransID.ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[16]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[16]).ToString() : "");

                        // Date Changed appears only for rows reversed in this recon; a date equal
                        // to SqlDateTime.MinValue is written as blank.
                        if (pInclReversals && reconID == mExport.ReconID)
                        {
                            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[17]) != SqlDateTime.MinValue ? BelraBex.DBUtils.SQLObjectGetDateTime(r[17]).ToString() : "");
                        }

                        if (cancelTransID > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // Signed values are summed into the section totals.
                        totalExcl += excl;
                        totalTax += tax;
                        total += incl;
                    }

                    // find totals
                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total label sits in column 9, with the amounts under columns 10 to 12.
                    mExcelView.setCellValue(mRow, 9, "Total Returns (Charges)");
                    mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 10, totalExcl);
                    mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 11, totalTax);
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }
        }
        #endregion

        #region "Expenses"
        /// <summary>
        /// Writes the Cost of Sales (Expenses) section. Rows are chosen by the export's expenses
        /// filter, plus expense-linked reversal rows when reversals are included. Summarised rows
        /// are grouped per ExpenseTypeID.
        /// </summary>
        private async Task getExpenses(bool pSummarised, bool pInclReversals)
        {
            try
            {
                if (pSummarised)
                {
                    // The scalar subquery gets each group's expense type name. ISNULL turns a
                    // quantity sum over only NULLs into 0.
                    var SQLstr = "SELECT (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    // Expense rows reversed in this recon are summed negated.
                    if (pInclReversals)
                        SQLstr += string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.ReconID) +
                                  string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.ReconID) +
                                  " FROM SdTransactions WITH (NOLOCK)";
                    else
                        SQLstr += ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)";

                    // Reversal rows come in only when they are expense-linked.
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    else
                        SQLstr += mExport.GetExpensesSQLWhere();

                    // Gives one summary row per expense type.
                    SQLstr += " GROUP BY SdTransactions.ExpenseTypeID ORDER BY SdTransactions.ExpenseTypeID";

                    // The title is written before the query runs.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Cost of Sales (Expenses)");
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));

                    // No header
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        var product = BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim();
                        var qty = BelraBex.DBUtils.SQLObjectGetId(r[1]);
                        var amount = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        var tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);
                        var amountIncl = BelraBex.DBUtils.SQLObjectGetDecimal(r[4]);

                        // Write to excel
                        mRow++;
                        mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, product);
                        mExcelView.setCellValue(mRow, mCol++, qty);

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amountIncl);

                        totalQty += qty;
                        totalExcl += amount;
                        totalTax += tax;
                        total += amountIncl;
                    }

                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The section totals go in the total row and are added into the day-end
                    // totals.
                    mExcelView.setCellValue(mRow, 1, "Total Cost of Sales (Expenses)");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 3, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellFormat(mRow, 4, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
                else
                {
                    string shareContacts = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
                    string shareAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

                    // Same column map as the charges query, except column 3 is the expense type
                    // name.
                    var SQLstr = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, ISNULL(ET.Name, '') AS Expense, SdTransactions.Comments, SdTransactions.ReservationID, ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest, ISNULL(Res.GroupName, '') AS Grp, ISNULL(A.Name, '') AS Account, SdTransactions.Tax1, SdTransactions.Amount, ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName, ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1), CancelT.SalesReconID, SdTransactions.DateChanged, SdTransactions.Reversed_SalesReconID FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorExpenseTypes ET WITH (NOLOCK) ON ET.ExpenseTypeID = SdTransactions.ExpenseTypeID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID LEFT JOIN " + shareContacts + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID LEFT JOIN " + shareAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID";
                    if (pInclReversals)
                        SQLstr += " WHERE ((" + mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.ExpenseTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    else
                        SQLstr += mExport.GetExpensesSQLWhere();
                    // Detailed expense rows are grouped by type through the ORDER BY.
                    SQLstr += " ORDER BY SdTransactions.ExpenseTypeID";

                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    // Header
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The title goes on this row, and the post-increment puts the column header on
                    // the next row.
                    mExcelView.setCellValue(mRow++, 1, "Cost of Sales (Expenses)");
                    createHeader(false, pInclReversals);


                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;

                    foreach (DataRow r in dt.Rows)
                    {
                        mRow++;
                        mCol = 1;

                        decimal excl = BelraBex.DBUtils.SQLObjectGetDecimal(r[15]);
                        decimal tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[9]);
                        decimal incl = BelraBex.DBUtils.SQLObjectGetDecimal(r[10]);
                        int cancelTransID = BelraBex.DBUtils.SQLObjectGetId(r[14]);
                        int reconID = BelraBex.DBUtils.SQLObjectGetId(r[18]);

                        // Expense rows reversed in this recon are negated.
                        if (reconID == mExport.ReconID)
                        {
                            excl = excl * -1;
                            tax = tax * -1;
                            incl = incl * -1;
                        }

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[0]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[2]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[5]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]).Trim());

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, excl);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, incl);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, cancelTransID != -1 ? cancelTransID.ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[16]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[16]).ToString() : "");

                        if (pInclReversals && reconID == mExport.ReconID)
                        {
                            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                            // Date Changed is written as a date-only dd/MM/yyyy string for rows
                            // reversed in this recon.
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[17]) != SqlDateTime.MinValue ? BelraBex.DBUtils.SQLObjectGetDateTime(r[17]).ToString("dd/MM/yyyy") : "");
                        }

                        if (cancelTransID > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // Signed values are summed into the section totals.
                        totalExcl += excl;
                        totalTax += tax;
                        total += incl;
                    }

                    // find totals
                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total label sits in column 9, with the amounts under columns 10 to 12.
                    mExcelView.setCellValue(mRow, 9, "Total Cost of Sales (Expenses)");
                    mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 10, totalExcl);
                    mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 11, totalTax);
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }
        }
        #endregion

        #region "Payments"

        /// <summary>
        /// Convenience overload that leaves reversal rows out of the detailed query.
        /// </summary>
        private async Task getPayments(bool pSummarised, bool pIsSupplierPayment)
        {
            await getPayments(pSummarised, pIsSupplierPayment, false);
        }

        /// <summary>
        /// Writes a receipts section. pIsSupplierPayment picks which rows are read: payment type 20
        /// rows with no invoice link are supplier payouts, and all other payment rows are receipts.
        /// The two calls therefore split the type-20 rows between them. Summarised mode writes one
        /// row per payment or expense type with a reversal adjustment. Detailed mode lists each
        /// transaction, grouped by user and then by type, and feeds the shared cash and payout
        /// totals.
        /// </summary>
        private async Task getPayments(bool pSummarised, bool pIsSupplierPayment, bool pInclReversals)
        {
            var currency = "";
            decimal amountIncl = 0;
            int totalQty = 0;
            decimal totalExcl = 0;
            decimal totalTax = 0;
            decimal total = 0;
            // Per-call cash and payout running totals. Payment type 1 adds to cashTotal and type
            // 20 adds to payoutsTotal.
            decimal payoutsTotal = 0;
            decimal cashTotal = 0;
            bool printedCashbalance = false;
            try
            {
                // Chooses which recon column the summary query compares against ReconID, depending
                // on whether the export is a day-end.
                var dayendOrMonthendCol = mExport.IsDayEnd ? "SalesReconID" : "MonthEndID";
                if (pSummarised)
                {
                    // Gives one row per payment type (or expense type when no payment type is
                    // set): quantity, summed amount, and an adjustment. The adjustment subquery
                    // renames SdTransactions to T inside the reversals filter, sums the reversed
                    // rows of the same payment type, and negates the result. Types 1 and 20 sort
                    // first. The type filter appended inside the WHERE is the same split as the
                    // one described for the detailed query.
                    var SQLstr = "SELECT  (SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) ELSE (SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment,ISNULL(SUM(SdTransactions.Quantity), 0),SUM(SdTransactions.Amount),(SELECT (SUM(T.Amount) * -1) FROM SdTransactions T WITH (NOLOCK)" + mExport.GetReversalsSQLWhere().Replace("SdTransactions", "T") + " AND T.PaymentTypeID IS NOT NULL AND T.PaymentTypeID=SdTransactions.PaymentTypeID),SdTransactions.PaymentTypeID ,SdTransactions.ExpenseTypeID " +
                                 " FROM SdTransactions WITH (NOLOCK)" +
                                 " WHERE (" + mExport.GetPaymentsSQLWhere().Replace("WHERE", String.Empty) +
                                 (!pIsSupplierPayment ?
                                                        " AND  ((SdTransactions.PaymentTypeID <> " + (20).ToString() + ") OR ((SdTransactions.PaymentTypeID = " + (20).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))" :
                                                        " AND  ((SdTransactions.PaymentTypeID = " + (20).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))") +
                                 ") GROUP BY SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID " +
                                 " ORDER BY " +
                                 " CASE WHEN (SdTransactions.PaymentTypeID=" + (1).ToString() + " OR SdTransactions.PaymentTypeID=" + (20).ToString() + ") THEN 0 ELSE 1 END" +
                                 ",SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                    // The title goes on the row after the caller's position. In the summarised
                    // layout, that is the row holding the Qty/Amount/Adjustment/Total captions.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, pIsSupplierPayment ? "Receipts & Supplier Payments" : "Receipts & Payments");
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));

                    // Totals are reset here so each summarised call starts from zero.
                    totalQty = 0;
                    totalExcl = 0;
                    totalTax = 0;
                    total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        var amount = BelraBex.DBUtils.SQLObjectGetDecimal(r[2]);
                        var adjustment = BelraBex.DBUtils.SQLObjectGetDecimal(r[3]);
                        var paymentType = BelraBex.DBUtils.SQLObjectGetId(r[4]);
                        var expenseType = BelraBex.DBUtils.SQLObjectGetId(r[5]);

                        // Example: receipts of 1000 with 100 reversed give an adjustment of -100
                        // and a Total of 900.
                        amountIncl = amount + adjustment; // adjustment is -ve

                        // Type 20 and type 1 totals build up first, because the ORDER BY puts
                        // those two types ahead of all others.
                        if (paymentType == 20)
                        {
                            payoutsTotal += amountIncl;
                        }
                        else if (paymentType == 1)
                        {
                            cashTotal += amountIncl;
                        }
                        else if (!printedCashbalance && payoutsTotal > 0)
                        {
                            // The Cash Balance row is inserted only once, before the first row of
                            // any other type, and only if payouts so far are above zero. By then,
                            // the type 1 and type 20 rows have all been read. Its label goes in
                            // column 3 and payouts plus cash in column 5.
                            printedCashbalance = true;
                            mRow++;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 3, "Cash Balance");
                            mExcelView.setCellValue(mRow, 5, payoutsTotal + cashTotal);
                        }
                        mRow++;
                        mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim());
                        // Columns 1 to 5 hold type name, quantity, summed amount, adjustment, and
                        // amount plus adjustment.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[1]));

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[2]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[3]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, amountIncl);

                        // Only quantity and the adjusted total build up here; totalExcl and
                        // totalTax stay 0 in this branch.
                        totalQty += BelraBex.DBUtils.SQLObjectGetId(r[1]);
                        
                        total += amountIncl;
                    }
					// Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The summarised total row is not added into the day-end fields.
                    mExcelView.setCellValue(mRow, 1, "Total Receipts");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellFormat(mRow, 5, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 5, total);
                }
                else
                {
                    string shareContacts = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
                    string shareAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

                    // Column map: 0 id, 1 created, 2 bank date, 3 payment or expense name, 4
                    // PayoutReason for type 20 and otherwise the comments, 5 reservation, 6 guest,
                    // 7 group, 8 account, 9 Tax1, 10 Amount, 11 forex amount, 12 forex symbol, 13
                    // creating user, 14 edit user, 15 change reason, 16 Cancel_TransactionID, 17
                    // PaymentTypeID, 18 Reversed_SalesReconID, 19 Amount minus Tax1, 20
                    // ExpenseTypeID.
                    var SQLstr = "SELECT  SdTransactions.TransactionID,SdTransactions.DateCreated,SdTransactions.BankDate,COALESCE(PT.Name, ET.Name) AS Payment,CASE WHEN (SdTransactions.PaymentTypeID=" + (20).ToString() + ") THEN SdTransactions.PayoutReason ELSE SdTransactions.Comments END,SdTransactions.ReservationID,ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest,Res.GroupName AS Grp,A.Name AS Account,SdTransactions.Tax1,SdTransactions.Amount,SdTransactions.ForexAmount,SdTransactions.ForexSymbol,ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName,ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser,SdTransactions.ChangeReason,SdTransactions.Cancel_TransactionID,SdTransactions.PaymentTypeID,SdTransactions.Reversed_SalesReconID,(SdTransactions.Amount - SdTransactions.Tax1),SdTransactions.ExpenseTypeID" +
                                 " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID = SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes ET WITH (NOLOCK) ON ET.ExpenseTypeID = SdTransactions.ExpenseTypeID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID LEFT JOIN " + shareContacts + " C WITH (NOLOCK) ON C.ContactID = Res.ContactID LEFT JOIN " + shareAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID";
                    // Both forms open a parenthesis after WHERE, and the type filter appended next
                    // closes it. The prefix and the suffix must be changed together.
                    if (pInclReversals)
                        SQLstr += " WHERE (((" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.PaymentTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    else
                        SQLstr += " WHERE (" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "");
                    // Receipts keep rows whose type is not 20, plus type-20 rows that have an
                    // SxInvoiceTransaction link. Supplier payouts keep only type-20 rows with no
                    // link. The extra closing parenthesis ends the group opened after WHERE.
                    SQLstr += (!pIsSupplierPayment ?
                                                    " AND  ((SdTransactions.PaymentTypeID <> " + (20).ToString() + ") OR ((SdTransactions.PaymentTypeID = " + (20).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL))))" :
                                                    " AND  ((SdTransactions.PaymentTypeID = " + (20).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL)))");
                    // Ordered by UserID first, so each user's rows are contiguous, which the
                    // user-break logic in the loop needs. Within a user, rows are ordered by
                    // expense type, payment type and reservation.
                    SQLstr += " ORDER BY SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID, SdTransactions.ReservationID";

                    // Per-type summary of the same rows. Rows whose recon column equals ReconID
                    // add their amount, and all others, such as reversal rows from earlier recons,
                    // subtract it. Example: a 200 receipt in this recon plus a 50 reversal pulled
                    // in from an earlier recon gives 150.
                    var SQLstr2 = "SELECT  COALESCE(PT2.Name, ET2.Name) AS Payment" + string.Format(",SUM(CASE WHEN (SdTransactions.{0}={1}) THEN (SdTransactions.Amount) ELSE ((-1) * SdTransactions.Amount) END)", dayendOrMonthendCol, mExport.ReconID) +
                                 " FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorPaymentTypes PT2 WITH (NOLOCK) ON PT2.PaymentTypeID = SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes ET2 WITH (NOLOCK) ON ET2.ExpenseTypeID = SdTransactions.ExpenseTypeID";
                    if (pInclReversals)
                        SQLstr2 += " WHERE (((" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ") OR (SdTransactions.PaymentTypeID IS NOT NULL AND " + mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    else
                        SQLstr2 += " WHERE (" + mExport.GetPaymentsSQLWhere().Replace("WHERE", "");
                    SQLstr2 += (!pIsSupplierPayment ?
                                                    " AND  ((SdTransactions.PaymentTypeID <> " + (20).ToString() + ") OR ((SdTransactions.PaymentTypeID = " + (20).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL))))" :
                                                    " AND  ((SdTransactions.PaymentTypeID = " + (20).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL)))") +
                              " GROUP BY SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, PT2.Name, ET2.Name " +
                              " ORDER BY " +
                              " CASE WHEN (SdTransactions.PaymentTypeID=" + (1).ToString() + " OR SdTransactions.PaymentTypeID=" + (20).ToString() + ") THEN 0 ELSE 1 END" +
                              ", SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The title goes on this row, and the post-increment puts the column header on
                    // the next row.
                    mExcelView.setCellValue(mRow++, 1, pIsSupplierPayment ? "Receipts & Supplier Payments" : "Receipts & Payments");
                    // Payment header: Bank Date in place of Effective, plus a Forex Amount column.
                    // The reversal columns are left off even when reversal rows are included.
                    createHeader(true, false);


                    // Three levels of totals: per payment or expense type, per user, and for the
                    // whole section.
                    decimal paymentTotal = 0;
                    decimal userPayTotal = 0;
                    decimal userTaxTotal = 0;
                    decimal userTaxExclTotal = 0;
                    string userName = "";
                    string editUser = "";
                    bool first = true;
                    int startRow = 0;
                    int paymentTypeID = 0;
                    int expenseTypeID = 0;
                    int paymType = 0;
                    int expType = 0;
                    decimal paymentTaxExclTotal = 0;
                    decimal paymentTaxTotal = 0;
                    decimal paymentPayTotal = 0;

                    // Widens the three money columns before the rows are written.
                    mExcelView.setColWidth(10, 12);
                    mExcelView.setColWidth(11, 12);
                    mExcelView.setColWidth(12, 12);

                    // Both queries run before any row is written. The summary rows are printed
                    // after the listing.
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));
                    var dtSummary = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr2, ""));

                    foreach (DataRow r in dt.Rows)
                    {
                        mRow++;
                        mCol = 1;
                        // editUser holds column 13, the creating user's name, and is the key for
                        // the user break.
                        editUser = BelraBex.DBUtils.SQLObjectGetString(r[13]).Trim();
                        paymType = BelraBex.DBUtils.SQLObjectGetId(r[17]);
                        expType = BelraBex.DBUtils.SQLObjectGetId(r[20]);

                        // The first row only records the keys and the start row, so no subtotal is
                        // printed before it.
                        if (first)
                        {
                            startRow = mRow; // remember start row so we can group rows & remember paymentType so we can print total
                            paymentTypeID = paymType;
                            expenseTypeID = expType;
                            userName = editUser;
                            first = false;
                        }
                        else if (userName != editUser)
                        {
                            // Total for paymentType
                            mExcelView.setRowFontBold(mRow);
                            // On a change of user, the current type subtotal is written on the row
                            // that was just reserved for this transaction. The label uses the
                            // payment type name when paymentTypeID is positive, and otherwise the
                            // expense type name.
                            mExcelView.setCellValue(mRow, (9), "Total " + (paymentTypeID > 0 ? BelraBex.GarletorPaymentType.GetPaymentTypeName(paymentTypeID) : BelraBex.GarletorExpenseType.GetExpenseTypeName(expenseTypeID)));
                            mExcelView.setCellFormat(mRow, (10), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (10), paymentTaxExclTotal);
                            mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (11), paymentTaxTotal);
                            mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                            mExcelView.setCellValue(mRow++, (12), paymentPayTotal);

                            // Total user
                            mRow++;
                            // The previous user's total row shows their name in column 14, under
                            // the Created By caption.
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, (9), "Total Payments");
                            mExcelView.setCellFormat(mRow, (10), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (10), userTaxExclTotal);
                            mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (11), userTaxTotal);
                            mExcelView.setCellFormat(mRow, (12), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (12), userPayTotal);
                            mExcelView.setCellValue(mRow, (14), userName);

                            // Receipt calls add the user's cash into mCashTotal. Supplier calls
                            // write a Payout Total row and add the user's payouts into
                            // mPayoutsTotal.
                            if (!pIsSupplierPayment)
                            {
                                mRow++;
                                mCashTotal += cashTotal;
                            }
                            else
                            {
                                mRow++;
                                mRow++;

                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 10, "Payout Total");
                                mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                                mExcelView.setCellValue(mRow++, 12, payoutsTotal);

                                mPayoutsTotal += payoutsTotal;
                            }

                            // Groups the previous user's rows in the sheet so they can be
                            // collapsed, from their first data row down to the row just written.
                            mExcelView.group(startRow, mRow - 1);
                            // The next user's rows start after the spacer that the following
                            // increment creates.
                            startRow = mRow + 1; // remember start row so we can group rows
                            mRow++;
                            userTaxExclTotal = 0;
                            userTaxTotal = 0;
                            userPayTotal = 0;
                            // User-level and type-level totals restart for the new user.
                            cashTotal = 0; payoutsTotal = 0; // reset user cash & payout totals
                            userName = editUser;
                            paymentTypeID = paymType;
                            paymentTaxExclTotal = 0;
                            paymentTaxTotal = 0;
                            paymentPayTotal = 0;
                        }

                        // A change of payment or expense type within the same user writes that
                        // type's subtotal first, then starts new type totals.
                        if (paymentTypeID != paymType || expenseTypeID != expType)
                        {
                            // Total for paymentType
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, (9), "Total " + (paymentTypeID > 0 ? BelraBex.GarletorPaymentType.GetPaymentTypeName(paymentTypeID) : BelraBex.GarletorExpenseType.GetExpenseTypeName(expenseTypeID)));
                            mExcelView.setCellFormat(mRow, (10), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (10), paymentTaxExclTotal);
                            mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                            mExcelView.setCellValue(mRow, (11), paymentTaxTotal);
                            mExcelView.setCellFormat(mRow, (12), mCurrencyFormat);
                            mExcelView.setCellValue(mRow++, (12), paymentPayTotal);
                            paymentTaxExclTotal = 0;
                            paymentTaxTotal = 0;
                            paymentPayTotal = 0;
                            paymentTypeID = paymType;
                            expenseTypeID = expType;
                        }

                        // The names are used as they stand: tax is Tax1, excl is the full Amount,
                        // and cancelTax is Amount minus Tax1.
                        decimal tax = BelraBex.DBUtils.SQLObjectGetDecimal(r[9]);
                        decimal excl = BelraBex.DBUtils.SQLObjectGetDecimal(r[10]);
                        decimal cancelTax = BelraBex.DBUtils.SQLObjectGetDecimal(r[19]);
                        int reconID = BelraBex.DBUtils.SQLObjectGetId(r[18]);

                        // Rows reversed in this recon have all three values negated before they
                        // are summed or written.
                        if (reconID == mExport.ReconID)
                        {
                            tax *= -1;
                            excl *= -1;
                            cancelTax *= -1;
                        }

                        // The same signed values build up at the user and type levels at once.
                        userPayTotal += excl;
                        userTaxTotal += tax;
                        userTaxExclTotal += cancelTax;
                        paymentTaxExclTotal += cancelTax;
                        paymentTaxTotal += tax;
                        paymentPayTotal += excl;

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[0]));
                        // Quoted separators in the cell format stay literal, so "/" and ":" appear
                        // as written.
                        mExcelView.setCellFormat(mRow, mCol, "dd\"/\"MM\"/\"yyyy HH\":\"mm\":\"ss");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                        mExcelView.setCellFormat(mRow, mCol, "dd\"/\"MM\"/\"yyyy");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[2]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[4]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[5]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]).Trim());
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        // Columns 10 to 12 get Amount minus Tax1, Tax1 and Amount, matching the
                        // Amount Excl, Tax and Amount captions.
                        mExcelView.setCellValue(mRow, mCol++, cancelTax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, tax);
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, excl);
                        currency = BelraBex.DBUtils.SQLObjectGetString(r[12]);
                        // The symbol is put in front of the numeric format. Example: symbol "USD"
                        // and 12.5 give "USD 12.50".
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[11]).ToString(currency + " 0.00"));
                        mExcelView.setCellValue(mRow, mCol++, editUser);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[14]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[16]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[16]).ToString() : "");

                        // Rows that carry a positive cancel link are coloured red.
                        if (BelraBex.DBUtils.SQLObjectGetId(r[16]) > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // The full signed Amount of type-20 rows adds to payoutsTotal, and that of
                        // type-1 rows to cashTotal.
                        if (BelraBex.DBUtils.SQLObjectGetId(r[17]) == 20)
                        {
                            payoutsTotal += excl;
                        }

                        if (BelraBex.DBUtils.SQLObjectGetId(r[17]) == 1)
                        {
                            cashTotal += excl;
                        }

                        // Section totals use the same column mapping: Amount minus Tax1, Tax1 and
                        // Amount.
                        totalExcl += cancelTax;
                        totalTax += tax;
                        total += excl;
                    }

                    // find totals
                    // Total for paymentType
                    mRow++;
                    // Closes the last type group after the loop. Its label is always looked up
                    // through GetPaymentTypeName, using the last paymentTypeID.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, (9), "Total " + BelraBex.GarletorPaymentType.GetPaymentTypeName(paymentTypeID));
                    mExcelView.setCellFormat(mRow, (10), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (10), paymentTaxExclTotal);
                    mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (11), paymentTaxTotal);
                    mExcelView.setCellFormat(mRow, (12), mCurrencyFormat);
                    mExcelView.setCellValue(mRow++, (12), paymentPayTotal);
                    paymentTaxExclTotal = 0;
                    paymentTaxTotal = 0;
                    paymentPayTotal = 0;

                    // Total user
                    mRow++;
                    // Closes the last user's total. With no rows at all, the labels use the
                    // starting values, an empty user name and type 0.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, (9), "Total Payments");
                    mExcelView.setCellFormat(mRow, (10), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (10), userTaxExclTotal);
                    mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (11), userTaxTotal);
                    mExcelView.setCellFormat(mRow, (12), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (12), userPayTotal);
                    mExcelView.setCellValue(mRow, (14), userName);
                    // The same cash or payout hand-off to the shared totals as at each user break,
                    // for the last user.
                    if (!pIsSupplierPayment)
                    {
                        mRow++;
                        mCashTotal += cashTotal;
                    }
                    else
                    {
                        mRow++;
                        mRow++;

                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, 10, "Payout Total");
                        mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                        mExcelView.setCellValue(mRow++, 12, payoutsTotal);

                        mPayoutsTotal += payoutsTotal;
                    }
                    // Groups the last user's rows. With no rows, startRow stays 0.
                    mExcelView.group(startRow, mRow - 1);

                    // Get summary
                   
                    foreach (DataRow r in dtSummary.Rows)
                    {
                        // Writes one bold row per summary type, with its name in column 9 and its
                        // net amount in column 12.
                        mRow++;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, (9), "Total " + BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim());
                        mExcelView.setCellFormat(mRow, (12), mCurrencyFormat);
                        mExcelView.setCellValue(mRow, (12), BelraBex.DBUtils.SQLObjectGetDecimal(r[1]));
                    }

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // Widens column 9 for the Total Receipts label.
                    mExcelView.setColWidth(9, 15);
                    // The section grand total goes in columns 10 to 12 and is added into the
                    // day-end totals.
                    mExcelView.setCellValue(mRow, (9), "Total Receipts");
                    mExcelView.setCellFormat(mRow, (10), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (10), totalExcl);
                    mExcelView.setCellFormat(mRow, (11), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (11), totalTax);
                    mExcelView.setCellFormat(mRow, (12), mCurrencyFormat);
                    mExcelView.setCellValue(mRow, (12), total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with this message, and the original error is kept as the
                // inner exception.
                throw new Exception("Could not get transactions", ex);
            }
        }
        #endregion

        #region "Reversals"
        /// <summary>
        /// Lists all reversal kinds together, with no type filter.
        /// </summary>
        private async Task getReversals(bool pSummarised)
        {
            await getReversals(pSummarised, Infrastructure.Common.Enums.ReversalTypes.All);
        }

        /// <summary>
        /// Lists the rows matched by the export's reversals filter, with values negated in SQL,
        /// optionally limited to charges, levies or expenses. Summarised mode groups by product,
        /// levy and expense type. Detailed mode lists each reversal with who cancelled it and why.
        /// Both add their totals into the day-end totals.
        /// </summary>
        private async Task getReversals(bool pSummarised, Infrastructure.Common.Enums.ReversalTypes pReversalTypes)
        {
            try
            {
                if (pSummarised)
                {
                    // Amounts are negated in SQL. Example: a reversed row with Amount 115 and Tax1
                    // 15 shows Excl -100, Tax -15 and Incl -115.
                    var SQLstr = "SELECT  (SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product,(SELECT GarletorLevies.Name FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy,(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense,ISNULL(SUM(SdTransactions.Quantity), 0),(SUM(SdTransactions.Amount - SdTransactions.Tax1) * -1),(SUM(SdTransactions.Tax1) * -1),(SUM(SdTransactions.Amount) * -1) FROM SdTransactions" + mExport.GetReversalsSQLWhere();
                    // Two increments leave one empty row before the title row.
                    mRow++;
                    mRow++;

                    // Each type adds an IS NOT NULL filter and a title. All adds neither, so its
                    // title cell stays empty.
                    if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Charges)
                    {
                        SQLstr += " AND SdTransactions.ProductID IS NOT NULL";
                        mExcelView.setCellValue(mRow, 1, "Reversals - Sales (Charges)");
                    }
                    else if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Levies)
                    {
                        SQLstr += " AND SdTransactions.LevyID IS NOT NULL";
                        mExcelView.setCellValue(mRow, 1, "Reversals - Levies");
                    }
                    else if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Expenses)
                    {
                        SQLstr += " AND SdTransactions.ExpenseTypeID IS NOT NULL";
                        mExcelView.setCellValue(mRow, 1, "Reversals - Cost of Sales (Expenses)");
                    }
                    // Grouping by all three ids gives one row per distinct product, levy and
                    // expense combination.
                    SQLstr += " GROUP BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID";

                    mExcelView.setRowFontBold(mRow);
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQLstr, ""));

                    // No header
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        // Write to excel
                        mRow++;
                        mCol = 1;

                        // The name column is chosen by type. With All, no name is written, so mCol
                        // stays 1 and the quantity lands in column 1.
                        if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Charges)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[0]).Trim());
                        else if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Levies)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[1]).Trim());
                        else if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Expenses)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[2]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[3]));

                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[4]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[5]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[6]));

                        // Sums the already-negated values from the query.
                        totalQty += BelraBex.DBUtils.SQLObjectGetId(r[3]);
                        totalExcl += BelraBex.DBUtils.SQLObjectGetDecimal(r[4]);
                        totalTax += BelraBex.DBUtils.SQLObjectGetDecimal(r[5]);
                        total += BelraBex.DBUtils.SQLObjectGetDecimal(r[6]);
                    }

                    // find totals
                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total row uses the summarised five-column positions.
                    mExcelView.setCellValue(mRow, 1, "Total Corrections/Reversals");
                    mExcelView.setCellValue(mRow, 2, totalQty);
                    mExcelView.setCellValue(mRow, 3, totalExcl);
                    mExcelView.setCellValue(mRow, 4, totalTax);
                    mExcelView.setCellValue(mRow, 5, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
                else
                {
                    string shareContacts = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
                    string shareAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

                    // Values in columns 12, 13 and 20 are already negated in SQL. Column map: 3
                    // product, 4 levy, 5 payment, 6 expense, 7 comments, 8 reservation, 9 guest,
                    // 10 group, 11 account, 14 user, 15 edit user, 16 reason, 17 cancel link, 18
                    // the cancelled row's SalesReconID, 19 DateChanged.
                    var SQLstr = "SELECT  SdTransactions.TransactionID,SdTransactions.DateCreated,SdTransactions.DateEffective,ISNULL(Prod.Name + ' ' + Prod.Description, '') AS Product,ISNULL(Lev.Name, '') AS Levy,ISNULL(Pay.Name, '') AS Payment,ISNULL(Exp.Name, '') AS Expense,SdTransactions.Comments,SdTransactions.ReservationID,ISNULL(C.Lastname, '') + ' ' + ISNULL(C.Firstname, '') AS Guest,ISNULL(Res.GroupName, '') AS Grp,ISNULL(A.Name, '') AS Account,(SdTransactions.Tax1 * -1),(SdTransactions.Amount * -1),ISNULL(U.Lastname, '') + ' ' + ISNULL(U.Firstname, '') AS UserName,ISNULL(EU.Lastname, '') + ' ' + ISNULL(EU.Firstname, '') AS EditUser,SdTransactions.ChangeReason,SdTransactions.Cancel_TransactionID,CancelT.SalesReconID,SdTransactions.DateChanged,((SdTransactions.Amount - SdTransactions.Tax1) * -1) FROM SdTransactions WITH (NOLOCK) LEFT JOIN GarletorProducts Prod WITH (NOLOCK) ON Prod.ProductID = SdTransactions.ProductID LEFT JOIN GarletorLevies Lev WITH (NOLOCK) ON Lev.LevyID = SdTransactions.LevyID LEFT JOIN GarletorPaymentTypes Pay WITH (NOLOCK) ON Pay.PaymentTypeID = SdTransactions.PaymentTypeID LEFT JOIN GarletorExpenseTypes Exp WITH (NOLOCK) ON Exp.ExpenseTypeID = SdTransactions.ExpenseTypeID LEFT JOIN SdReservations Res WITH (NOLOCK) ON Res.ReservationID = SdTransactions.ReservationID LEFT JOIN " + shareContacts + @" C WITH (NOLOCK) ON C.ContactID = Res.ContactID LEFT JOIN " + shareAccounts + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID = SdTransactions.UserID LEFT JOIN SdUsers EU WITH (NOLOCK) ON EU.UserID = SdTransactions.Change_UserID LEFT JOIN SdTransactions CancelT WITH (NOLOCK) ON CancelT.TransactionID = SdTransactions.Cancel_TransactionID" + mExport.GetReversalsSQLWhere();

                    // A type limits the rows to that kind. All keeps every reversal, payments
                    // included.
                    if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Charges)
                    {
                        SQLstr += " AND SdTransactions.ProductID IS NOT NULL";
                    }
                    else if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Levies)
                    {
                        SQLstr += " AND SdTransactions.LevyID IS NOT NULL";
                    }
                    else if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.Expenses)
                    {
                        SQLstr += " AND SdTransactions.ExpenseTypeID IS NOT NULL";
                    }
                    SQLstr += " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";


                    // Binds @DateChanged to the recon date. No text built in this method names it,
                    // so only the clause from GetReversalsSQLWhere can use it.
                    List<Infrastructure.Common.Structs.DBParam> parameters = new List<Infrastructure.Common.Structs.DBParam>();
                    Infrastructure.Common.Structs.DBParam p = new Infrastructure.Common.Structs.DBParam();
                    p.Name = "@DateChanged";
                    p.DBType = DbType.DateTime;
                    p.Value = mReconDate;
                    parameters.Add(p);
                    // Uses the parameterised query call, unlike the other sections.
                    var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(SQLstr, parameters));

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The All listing gets the long title. Type-limited listings are titled
                    // "Reversals". The post-increment puts the header on the next row.
                    if (pReversalTypes == Infrastructure.Common.Enums.ReversalTypes.All)
                        mExcelView.setCellValue(mRow++, 1, "Corrections/Reversals for transactions recorded on previous day-end - (will be exported to accounting system)");
                    else
                        mExcelView.setCellValue(mRow++, 1, "Reversals");
                    // The header includes the Edit/Cancel and Day-end No columns that these rows
                    // fill.
                    createHeader(false, true);

                    // totalQty is never increased here, so the quantity added to the day-end total
                    // is 0.
                    int totalQty = 0;
                    decimal totalExcl = 0;
                    decimal totalTax = 0;
                    decimal total = 0;
                    foreach (DataRow r in dt.Rows)
                    {
                        // Write to excel
                        mRow++;
                        mCol = 1;

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[0]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[1]).ToString());
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[2]).ToString("dd/MM/yyyy"));
                        // A cell is written only when the helper returns a non-null string. A
                        // skipped cell moves every later value one column to the left.
                        if (BelraBex.DBUtils.SQLObjectGetString(r[3]) != null)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]).Trim());
                        if (BelraBex.DBUtils.SQLObjectGetString(r[7]) != null)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]).Trim());
                        if (BelraBex.DBUtils.SQLObjectGetString(r[8]) != null)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]).Trim());
                        if (BelraBex.DBUtils.SQLObjectGetString(r[9]) != null)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[9]).Trim());
                        if (BelraBex.DBUtils.SQLObjectGetString(r[10]) != null)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[10]).Trim());
                        if (BelraBex.DBUtils.SQLObjectGetString(r[11]) != null)
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[11]).Trim());
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        // Money columns take Excl, Tax and Incl from query columns 20, 12 and 13.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[20]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[12]));
                        mExcelView.setCellFormat(mRow, mCol, mCurrencyFormat);
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(r[13]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[14]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[16]).Trim());
                        // Shows the cancel link, -1 is written as blank, and rows with a positive
                        // link are coloured red.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[17]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[17]).ToString() : "");
                        if (BelraBex.DBUtils.SQLObjectGetId(r[17]) > 0)
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // The Day-end No column shows the recon of the cancelled row. Date Changed
                        // is blank when it equals SqlDateTime.MinValue.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(r[18]) != -1 ? BelraBex.DBUtils.SQLObjectGetId(r[18]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(r[19]) != SqlDateTime.MinValue ? BelraBex.DBUtils.SQLObjectGetDateTime(r[19]).ToString() : "");

                        // The negated values add straight into the section totals.
                        totalExcl += BelraBex.DBUtils.SQLObjectGetDecimal(r[20]);
                        totalTax += BelraBex.DBUtils.SQLObjectGetDecimal(r[12]);
                        total += BelraBex.DBUtils.SQLObjectGetDecimal(r[13]);
                    }

                    // find totals
                    // Total
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // The total label sits in column 9, with the amounts under columns 10 to 12,
                    // as in the other detailed sections.
                    mExcelView.setCellValue(mRow, 9, "Total Corrections/Reversals");
                    mExcelView.setCellFormat(mRow, 10, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 10, totalExcl);
                    mExcelView.setCellFormat(mRow, 11, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 11, totalTax);
                    mExcelView.setCellFormat(mRow, 12, mCurrencyFormat);
                    mExcelView.setCellValue(mRow, 12, total);
                    mTotalQty += totalQty;
                    mTotalExcl += totalExcl;
                    mTotalTax += totalTax;
                    mTotal += total;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get transactions", ex);
            }
        }
        #endregion

        /// <summary>
        /// Writes the detailed column captions on the current mRow without moving mRow. Callers
        /// post-increment past the title so this lands on the next row. pIsPayments swaps Effective
        /// for Bank Date and adds Forex Amount; pIsReversals adds the five Edit/Cancel, Day-end No
        /// and Date Changed captions.
        /// </summary>
        private void createHeader(bool pIsPayments, bool pIsReversals)
        {
            mCol = 1; // Reset
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "TransactionID");
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setCellValue(mRow, mCol++, pIsPayments ? "Bank Date" : "Effective");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "Comment");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setCellValue(mRow, mCol++, "Group");
            mExcelView.setCellValue(mRow, mCol++, "Account");
            mExcelView.setCellValue(mRow, mCol++, "Amount Excl");
            // mCol has already moved past Amount Excl, so the currency format is applied to column
            // 11 (Tax) here and to column 12 (Amount) next.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

            mExcelView.setCellValue(mRow, mCol++, "Amount");

            // Only payment sections get the Forex Amount column, right-aligned and 13 wide. It is
            // column 13, which pushes Created By to column 14.
            if (pIsPayments)
            {
                mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol++, "Forex Amount");
            }
            mExcelView.setCellValue(mRow, mCol++, "Created By");

            // These captions line up with the extra cells that the detailed builders write for
            // reversal rows.
            if (pIsReversals)
            {
                mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel By");
                mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel Reason");
                mExcelView.setCellValue(mRow, mCol++, "Cancel LinkID");
                mExcelView.setCellValue(mRow, mCol++, "Day-end No");
                mExcelView.setCellValue(mRow, mCol++, "Date Changed");
            }
            // Leaves mCol at 1 so the caller's next row starts at the first column.
            mCol = 1; // Reset
        }
    }
}
