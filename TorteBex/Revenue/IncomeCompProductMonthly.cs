/*
 * Builds a spreadsheet comparing income, costs, payments and room statistics by calendar month,
 * with one column per month and, when there are several months, a Total column of SUM formulas.
 * IncomeCompProductMonthlyReport sets the dates and the product selection.
 * incomeComparisonByProductMonthly then, for each month, sets the month window, writes the money
 * sections through getIncomeComparisonMonthly, and returns to row 1 for statistics drawn from the
 * product cache and from daily reservation queries. All methods share the sheet cursor mRow and
 * mCol. The first month inserts the statistics rows above the money sections, and later months
 * walk the same rows in the same order.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using Infrastructure.Common;

namespace TorteBex.Revenue
{
    /// <summary>
    /// A report run keeps its parameters, product lists, month window and sheet cursor in instance
    /// fields. Two runs on the same instance at the same time would therefore overwrite each
    /// other's state.
    /// </summary>
    public class IncomeCompProductMonthly
    {
        /// <summary>
        /// Set from the caller's parameters at entry, with StartDate and EndDate rewritten to whole
        /// days. The selection, statistics and query methods read the ghost, hourly, complimentary
        /// and VAT flags from it.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// The sheet under construction. Every value, format, row insertion and named range goes
        /// through it, and it is handed to the converter once the month loop has finished.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The current month column. It is 2 for the first month and moves one to the right at the
        /// end of each month, so after the loop it points at the Total column.
        /// printIncomeComparisonByMonthsHeaders also moves it, and the statistics code sets it back
        /// from startDaysCol.
        /// </summary>
        private int mCol;
        /// <summary>
        /// The current sheet row. The month loop, getNextRow and getIncomeComparisonMonthly all
        /// move it, and getIncomeComparisonMonthly leaves it on the row where the caller writes the
        /// section subtotal.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Holds the parameter start until the month loop replaces it with the first day of the
        /// start month. getSubHeaderDates reads it before that change.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Holds the parameter end (23:59:59 of the chosen day) until the month loop replaces it
        /// with the first day of the end month.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// The first day of the start month. The month shown in column idx is this value plus idx
        /// months.
        /// </summary>
        private DateTime mStartMonth;
        /// <summary>
        /// Only its Month is read, and only to count month columns when the start and end fall in
        /// the same year.
        /// </summary>
        private DateTime mEndMonth;
        /// <summary>
        /// Midnight on the first day of the month being written. The income queries use it as their
        /// lower bound and the daily statistics loops step from it one day at a time, so it must be
        /// set before any query for that month runs.
        /// </summary>
        private DateTime mSelectedStartMonth;
        /// <summary>
        /// The next month's first day plus one second. getIncomeComparisonMonthly takes two seconds
        /// off it for its upper bound, and the month's day count comes from its difference with
        /// mSelectedStartMonth.
        /// </summary>
        private DateTime mSelectedEndMonth;
        /// <summary>
        /// True when the range covers a single month. No Total column exists then, so no sum
        /// formulas and no Total header are written.
        /// </summary>
        private bool mIsOneMonth;
        /// <summary>
        /// The number of month columns. getIncomeComparisonMonthly uses mMonths + 2 as the Total
        /// column, which is the same column the month loop calls colCountForSum.
        /// </summary>
        private int mMonths;
        /// <summary>
        /// True while the last month column is written. Most section subtotal labels, row formats
        /// and the marks on zero item rows are written only in that pass. The Total column itself
        /// lies one column further right.
        /// </summary>
        private bool mIsLastCol;

        /// <summary>
        /// Every product type returned for the property, loaded at entry. The daily statistics look
        /// types up here by id, and getSelectedParametersString reads it to classify cached
        /// products.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// The types that pass the ghost and hourly settings and match a requested id. Every
        /// product-id list and room count is built from it, so an empty selection gives zero
        /// counts.
        /// </summary>
        private List<SdhProductTypeModel> mSelectedProductTypes;

        /// <summary>
        /// Set to true whenever a row is added to the RowsToDelete range.
        /// </summary>
        private bool mHasRowsToDelete;
        /// <summary>
        /// When true, conference-room types may enter the product filter built by
        /// getSelectedParametersString. The entry method sets it to true for each run.
        /// </summary>
        private bool mIncludeConf = true;
        /// <summary>
        /// The name of the range that collects rows marked for removal. It holds the Charges title
        /// row and the zero-amount item rows found in the last month.
        /// </summary>
        private string ROWS_TO_DELETE_RANGE
        {
            get
            {
                return "RowsToDelete";
            }
        }
        /// <summary>
        /// Returns the finished report. It turns the dates into whole days, loads and filters the
        /// product types, builds the sub-header, creates the sheet, fills it month by month and
        /// converts it. Each step reads fields set by the one before, so the order matters.
        /// </summary>
        public async Task<ReportModel> IncomeCompProductMonthlyReport(ReportParams pParams)
        {

            // Stored first, because getSelectedProductTypes and every query method read the
            // parameters through this field.
            mReportParams = pParams;
            // Dropping the time makes the range start at midnight. For example, 15 Jan 10:30
            // becomes 15 Jan 00:00.
            mReportParams.StartDate = pParams.StartDate.Date;
            // The end is pushed to 23:59:59 of the chosen day so that the whole last day is
            // included.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);
            // Awaited before the selection because getSelectedProductTypes filters this list, and
            // the statistics look types up in it later.
            mProductTypes = await IncomeCompProduct.GetAllRoomProductTypes();

            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);
            mIncludeConf = true;

            // These copies still hold the full-day range here. The month loop later moves them to
            // the first days of their months.
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;
            // A local list of description lines that is handed to the converter.
            List<string> mTitles = new List<string>();
            string mReportName;

            mReportName = "Income by Products Monthly";
            mTitles.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products.");
            mTitles.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected.");
            // Computed before the month loop moves the dates. Only month and year are shown, so
            // that move would not change the text.
            getSubHeaderDates(out List<string> subHeaderDates);
            // The string is passed to the wrapper's constructor. The cursor then starts at row 1,
            // column 1.
            mExcelView = new ClosedXML("Income by Products Monthly");
            mCol = 1;
            mRow = 1;

            // Fills the sheet, reading mReportParams, both product lists and the dates set above.
            await incomeComparisonByProductMonthly();

            // The converter gets the full-day range from the parameters, not the month-start
            // dates. For example, it gets 15 Jan 00:00 to 10 Mar 23:59:59 rather than 1 Jan to 1
            // Mar.
            return Converter.ConvertFromExcel(mExcelView, mReportName, subHeaderDates, mTitles, mReportParams.StartDate, mReportParams.EndDate, true);
        }

        /// <summary>
        /// Builds the single sub-header line from the month and year of the range ends. For
        /// example, 15/01/2024 to 10/03/2024 gives "Generated for 01/2024 to 03/2024", while two
        /// dates in March 2024 give "Generated for 03/2024".
        /// </summary>
        private void getSubHeaderDates(out List<string> subHeaderDates)
        {
            subHeaderDates = new List<string>();
            // Both month and year must match. March 2023 to March 2024 therefore uses the range
            // form.
            if (mStartDate.Month == mEndDate.Month && mStartDate.Year == mEndDate.Year)
            {
                subHeaderDates.Add("Generated for " + mStartDate.ToString("MM/yyyy"));
            }
            else
            {
                subHeaderDates.Add("Generated for " + (mStartDate).ToString("MM/yyyy") + " to " + (mEndDate).ToString("MM/yyyy"));
            }
        }
        /// <summary>
        /// Narrows all product types to those the caller asked for, keeping the order of
        /// pAllProductTypes. A type is added once for each requested id it matches, so an id
        /// repeated in the request adds the same type twice.
        /// </summary>
        private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
        {
            List<SdhProductTypeModel> result = new List<SdhProductTypeModel>();
            // If either list is null, nothing is selected. All the counts then stay 0 and the
            // product filters match no product.
            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                // The result is never null, so the callers enumerate mSelectedProductTypes without
                // a null check.
                return new List<SdhProductTypeModel>();
            }

            for (int idx = 0; idx < pAllProductTypes.Count; idx++)
            {
                // Ghost types are dropped before the id match unless the caller asked for them.
                if (!mReportParams.InclGhostRooms && pAllProductTypes[idx].IsGhostRoom)
                {
                    continue;
                }

                // Types that are not 24-hour are dropped unless they are conference types, which
                // stay regardless of the hourly setting.
                if (!mReportParams.InclHourlyRooms && !pAllProductTypes[idx].Is24Hours && !pAllProductTypes[idx].IsConference && !pAllProductTypes[idx].IsConferenceRoom)
                {
                    continue;
                }

                // Checks every requested id and does not stop at the first match.
                for (int idx2 = 0; idx2 < mReportParams.ProductTypes.Count; idx2++)
                {
                    if (pAllProductTypes[idx].ProductTypeID == mReportParams.ProductTypes[idx2].TypeID)
                    {
                        // The full type model is kept, so later filters can read IsActive, MaxPax
                        // and the type flags from it.
                        result.Add(pAllProductTypes[idx]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Every ratio row in the statistics goes through this, so an empty month shows the
        /// numerator rather than failing. For example, a month with 3 000 room income and no rooms
        /// sold shows 3 000 as its average room rate.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            // A divisor of zero or less is replaced by 1, so the result is then the numerator
            // itself. For example, 500 / 0 gives 500 and 500 / 4 gives 125.
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
        }
        /// <summary>
        /// Only the first month inserts a physical row. Later months walk the same rows, so every
        /// month must step through the statistics rows in the same order and the same number of
        /// times, or their values will not line up.
        /// </summary>
        private int getNextRow(bool pIsFirstMonth)
        {
            // In the first month, each inserted row pushes everything below it down by one,
            // including the money sections just written from row 2. After N insertions those
            // sections start at row N + 2, which is where rowIndexAfterStatistics ends up for the
            // next month.
            if (pIsFirstMonth)
            {
                // The new row goes directly below mRow, and the next step moves mRow onto it.
                mExcelView.InsertRowsBelow(mRow, 1);
            }
            // go to next row
            mRow++;
            // set regular font
            mExcelView.setRowFontRegular(mRow);
            // return row
            return mRow;
        }

        /// <summary>
        /// Lays out the whole sheet in this order: column formats, the month count, and for each
        /// month the money sections from rowIndexAfterStatistics down and the statistics block from
        /// row 1 down, then the Total header. The Total-column formulas are rewritten in every
        /// month, so the last month's write is the one that stands.
        /// </summary>
        private async Task incomeComparisonByProductMonthly()
        {
            // Row 1 holds the month headers and the Statistics title, and the statistics rows hang
            // below it.
            int rowIndexStartStatistics = 1;
            // The row where the money sections of the current month start. It is 2 for the first
            // month, then the row just past the statistics block, because the first month's
            // insertions push the sections down.
            int rowIndexAfterStatistics = 2;
            // currency format columns
            int[] currencyCols = new int[3] { 2, 3, 4 };

            // The room income subtotal of the month being written. Total income and the room-based
            // ratios reuse it.
            decimal totRoom = 0;
            // The conference subtotal. It stays 0 when the conference row is not emitted.
            decimal totConf = 0;
            // The extras subtotal of the month being written, added into total income.
            decimal totExtra = 0;
            // The expenses subtotal of the month, read by the GP row.
            decimal totExp = 0;
            // Room, conference and extras subtotals added together. GP and the all-income ratios
            // read it.
            decimal totIncome = 0;

            // Decided once for all months, so every column has the same number of money rows above
            // the statistics.
            bool isConfRoomsModuleEnabled = false;

            // The conference row is only emitted when the module may run and at least one
            // conference product type exists. Otherwise the row does not exist for any month.
            isConfRoomsModuleEnabled = await Devices.MayExecuteApp(ApplicationAreas.SD_CONFERENCES) && mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.CONFERENCE || PT.IsConference || PT.IsConferenceRoom);
            // columns to "text"
            mExcelView.setColFormat(1, "@");
            // product-column alignment
            // first column, titles
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            // remaining columns, month/year
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            // Columns 2 to 4 get the same alignment and width as the month columns, even when the
            // report has fewer than three months.
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);

            // column width
            // first column, titles
            mExcelView.setColWidth(1, 65);
            // remaining columns, month/year
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColWidth(4, 16);

            // reset row
            mRow = rowIndexAfterStatistics;
            // mRow is 2 here, so only row 1 gets the "0" cell format.
            setFormats(currencyCols);

            // From here on mStartDate and mEndDate are the first days of their months. For
            // example, 15 Jan 2024 becomes 1 Jan 2024 and 10 Mar 2024 becomes 1 Mar 2024.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            mEndDate = new DateTime(mEndDate.Year, mEndDate.Month, 1);
            // The anchor for every month column. Column idx shows mStartMonth plus idx months.
            mStartMonth = mStartDate;
            // mEndDate is already the 1st of its month, so this lands two days before the next
            // month starts. For example, 1 Mar gives 1 Apr, less 2 days, which is 30 Mar. It is
            // only read for its Month in the same-year count below.
            mEndMonth = mEndDate.AddMonths(1).AddDays(-1 * mEndDate.Day - 1);

            int i = 0;
            // Different years use the year-and-month formula, while within one year only the
            // months are compared.
            if (mStartDate.Year != mEndDate.Year)
            {
                // This counts months across a year boundary. For example, Nov 2023 to Feb 2024
                // gives 12 + 2 - 11 = 3, and the increment below makes that 4 month columns.
                i = ((mEndDate.Year - mStartDate.Year) * 12) + mEndDate.Month - mStartDate.Month;
            }
            else
            {
                // Within one year this is the month difference. For example, March to June gives
                // mEndMonth in June, so 6 - 3 = 3, and the increment below makes 4 columns.
                i = mEndMonth.Month - mStartMonth.Month;
            }

            #region Forloop Months Columns
            // reset column number for excel - this report is report begins on column 2
            mCol = 2;
            // Turns the difference into an inclusive count. For example, January to January gives
            // 0 + 1 = 1 column.
            i++;
            // Stored for getIncomeComparisonMonthly, which must place its row sums in the same
            // Total column as this loop. With 4 months that column is 6, the same value as
            // colCountForSum below.
            mMonths = i;

            // month count + category column + summary column
            int colCountForSum = i + 2;

            // The number of days in the month being written. Each statistics method either runs
            // one query per day or multiplies a daily count by it.
            int totalDaysInMonth = 0;
            // restore default column
            int startDaysCol = mCol;

            // Receives each section's subtotal from getIncomeComparisonMonthly and is overwritten
            // by every call.
            decimal rowTotal = 0;
            // With one month there is no separate Total column, so every sum formula below is
            // skipped.
            mIsOneMonth = i == 1;
            // Runs once per month column. At the end of each pass mRow moves one row past the
            // statistics block, mCol moves to the next column, startDaysCol follows it, and
            // rowIndexAfterStatistics takes the new mRow, so the next month writes its money
            // sections from there.
            for (int idx = 0; idx < i; idx++)
            {
                // column width
                mExcelView.setColWidth(mCol, 16);
                // Each month column gets width 16 and right alignment, the same as columns 2 to 4
                // above.
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                // Later months step forward from the previous window, so the windows stay back to
                // back, for example Jan, Feb, Mar.
                if (idx > 0)
                {
                    // AddMonths keeps day 1 and midnight, so the start stays on the first of each
                    // month.
                    mSelectedStartMonth = mSelectedStartMonth.AddMonths(1);
                    // The end is the next month's start plus one second. Queries read it minus two
                    // seconds, so 1 Mar 00:00 gives 1 Apr 00:00:01, and the query bound becomes 31
                    // Mar 23:59:59.
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }
                else
                {
                    // The first window starts at mStartMonth with its time removed.
                    mSelectedStartMonth = mStartMonth.Date;
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }
                // The extra second never completes a day, so this is the month's day count, for
                // example 31 for March. The daily statistics loops run exactly that many times.
                totalDaysInMonth = (mSelectedEndMonth - mSelectedStartMonth).Days;
                // minimum days number is 1
                if (totalDaysInMonth <= 0)
                {
                    totalDaysInMonth = 1;
                }

                // is last column - "Total"
                mIsLastCol = idx == i - 1;

                // reset row
                mRow = rowIndexAfterStatistics;

                #region Charges
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // The section title is written in every month, so the last write stands.
                // getIncomeComparisonMonthly writes its items starting from the row below it.
                mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");
                // This row is the same in every month pass, so the call is made once per month for
                // the same title row.
                mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);

                // selects all accommodations for current month
                getIncomeComparisonMonthly("ProductID", "DateEffective", true, true, false, out rowTotal, true);
                // The room call just above passes onlyAccom, so it sums accommodation products
                // only. Before the last month only the number is written in the month column.
                // Labels and formats follow in the last pass.
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    // This holds the current month only and is overwritten each column. Income, GP
                    // and the averages below therefore describe the column being written, not the
                    // running total.
                    totRoom = rowTotal;
                }
                else if (mIsLastCol)
                {
                    // set format to all columns
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());

                    // write values in the last column "Total"
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    totRoom = rowTotal;

                    // "Total" title
                    mExcelView.setCellValue(mRow, 1, "Total Room income");
                    // bold font
                    mExcelView.setRowFontBold(mRow);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        // Sums the month columns 2 to colCountForSum - 1 into the Total column.
                        // For example, with 4 months it sums columns 2 to 5 into column 6.
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }

                // go to next row
                mRow++;

                // confrerence income
                if (isConfRoomsModuleEnabled)
                {
                    // selects all products with type 'Conference' for current month
                    getIncomeComparisonMonthly("ProductID", "DateEffective", false, true, false, out rowTotal, false);
                    // The conference call passes false for both onlyAccom and pExcludeConferences,
                    // so the query takes the CONFERENCE branch with the product filter on
                    // SdTransactions_1. The value and label pattern matches the room subtotal.
                    if (!mIsLastCol)
                    {
                        mExcelView.setCellValue(mRow, mCol, rowTotal);
                        // store accommodation amounts to count total later
                        totConf = rowTotal;
                    }
                    else if (mIsLastCol)
                    {
                        // bold font
                        mExcelView.setRowFontBold(mRow);
                        // set format to all columns
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        // write values in the last column "Total"
                        mExcelView.setCellValue(mRow, mCol, rowTotal);
                        // store accommodation amounts to count total later
                        totConf = rowTotal;
                        // "Total" title
                        mExcelView.setCellValue(mRow, 1, "Total Conference income");
                        // sum formulas
                        if (!mIsOneMonth)
                        {
                            mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                        }

                    }

                    // Moves past the conference subtotal. The extras call then skips one more row,
                    // so one blank row separates the subtotal from the first extras item.
                    mRow++;
                }

                // selects all extra services and other products for current month
                getIncomeComparisonMonthly("ProductID", "DateEffective", false, true, false, out rowTotal, true, true);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    // store accommodation amounts to count total later
                    totExtra = rowTotal;
                }
                else if (mIsLastCol)
                {
                    // bold font
                    mExcelView.setRowFontBold(mRow);
                    // "Total" title
                    mExcelView.setCellValue(mRow, 1, "Total Extra income");
                    // set format to all columns
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    // write values in the last column "Total"
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    // store accommodation amounts to count total later
                    totExtra = rowTotal;
                }

                // free row
                mRow++;
                // free row
                mRow++;

                // sub-title
                mExcelView.setRowFontBold(mRow);
                // total
                mExcelView.setCellValue(mRow, 1, "Total income");
                // sum formulas
                if (!mIsOneMonth)
                {
                    // Unlike the subtotals above, which are labelled only in the last month, the
                    // Total income row gets its label and formula in every month.
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // set format to all columns
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // Written after the three section calls because it adds their subtotals. When the
                // conference row is absent, totConf stays 0.
                mExcelView.setCellValue(mRow, mCol, totRoom + totConf + totExtra);
                // store the value in variable
                totIncome = totRoom + totConf + totExtra;

                // free row
                mRow++;
                // free row
                mRow++;
                #endregion

                #region Levies
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // Levies, expenses and refunds go through the short overload, which groups by the
                // named id field and uses the product filter on SdTransactions_1.
                mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");
                // current month
                getIncomeComparisonMonthly("LevyID", "DateEffective", out rowTotal, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                }
                else if (mIsLastCol)
                {
                    // bold font
                    mExcelView.setRowFontBold(mRow);
                    // "Total" title
                    mExcelView.setCellValue(mRow, 1, "Total levies");
                    // set format to all columns
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    // write values in the last column "Total"
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }

                // free row
                mRow++;
                // free row
                mRow++;
                #endregion

                #region Expenses
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // Expenses are grouped by ExpenseTypeID and selected by effective date, the same
                // window as the charges.
                mExcelView.setCellValue(mRow, 1, "Expenses");
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out rowTotal, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                }
                else if (mIsLastCol)
                {
                    // bold font
                    mExcelView.setRowFontBold(mRow);
                    // "Total" title
                    mExcelView.setCellValue(mRow, 1, "Total expenses");
                    // set format to all columns
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    // write values in the last column "Total"
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }
                // Moves past the expense subtotal row, ahead of the blank row below.
                mRow++;

                // store expenses amount to count GP later
                totExp = rowTotal;

                // free row
                mRow++;
                #endregion

                #region GP
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // Labelled every month and written after the expense subtotal, since it reads
                // totIncome and totExp, both of which hold this month only.
                mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
                // set format to all columns
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // write values in the last column "Total"
                mExcelView.setCellValue(mRow, mCol, totIncome + totExp);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // free row
                mRow++;
                // free row
                mRow++;
                #endregion

                #region Refunds
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // Refunds are PaymentTypeID rows limited to the refund payment types and any
                // payment type flagged ShowRefund.
                mExcelView.setCellValue(mRow, 1, "Refunds");
                // current month
                getIncomeComparisonMonthly("PaymentTypeID", "DateEffective", out rowTotal, true);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                }
                else if (mIsLastCol)
                {
                    // bold font
                    mExcelView.setRowFontBold(mRow);
                    // "Total" title
                    mExcelView.setCellValue(mRow, 1, "Total refunds");
                    // set format to all columns
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    // write values in the last column "Total"
                    mExcelView.setCellValue(mRow, mCol, rowTotal);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }
                // free row
                mRow++;
                // free row
                mRow++;
                #endregion

                #region Payments (Income) recorded
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // The query call moves below this title, and the lines after it write the
                // subtotal's label, bold font and currency format in every month rather than only
                // in the last.
                mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
                // current month
                getIncomeComparisonMonthly("PaymentTypeID", "DateCreated", out rowTotal, false);
                // bold font
                mExcelView.setRowFontBold(mRow);
                // "Total" title
                mExcelView.setCellValue(mRow, 1, "Total payments recorded");
                // set format to all columns
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // write values in the last column "Total"
                mExcelView.setCellValue(mRow, mCol, rowTotal);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }
                mRow++;

                // free row
                mRow++;
                #endregion

                #region Payments - by bank date (as appear in bank)
                // sub-title
                mExcelView.setRowFontBold(mRow);
                // Same layout as the recorded payments, but the window is applied to BankDate
                // instead of DateCreated.
                mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");
                // current month
                getIncomeComparisonMonthly("PaymentTypeID", "BankDate", out rowTotal, false);
                // bold font
                mExcelView.setRowFontBold(mRow);
                // "Total" title
                mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
                // set format to all columns
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // write values in the last column "Total"
                mExcelView.setCellValue(mRow, mCol, rowTotal);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }
                // Leaves mRow after the bank-date subtotal. It is then reset to row 1 for the
                // statistics.
                mRow++;
                #endregion

                // reset row
                mRow = rowIndexStartStatistics;

                #region Statistics
                // These capacity counts come from the cached products and query no reservations.
                // Each one is a product count times the days in the month.
                int totalRooms = 0;
                int totalBeds = 0;
                int totalGhostRooms = 0;
                int totalGhostBeds = 0;
                int totalHourlyRooms = 0;
                int totalHourlyBeds = 0;

                getTotalRooms(totalDaysInMonth, out totalRooms, out totalBeds);
                getTotalGhostRooms(totalDaysInMonth, out totalGhostRooms, out totalGhostBeds);
                getTotalHourlyRooms(totalDaysInMonth, out totalHourlyRooms, out totalHourlyBeds);

                int totalBlockedRooms = 0;
                int totalBlockedBeds = 0;
                int totalSoldRooms = 0;
                int totalSoldBeds = 0;
                int totalUnSoldBeds = 0;
                int totalSoldCompRooms = 0;
                int totalSoldCompBeds = 0;
                int totalSoldGhostRooms = 0;
                int totalSoldGhostBeds = 0;
                int totalSoldHourlyRooms = 0;
                int totalSoldHourlyBeds = 0;

                // These five methods run one reservation query per day each, so a 31-day month
                // issues up to 155 queries for this column.
                getTotalBlockedRooms(totalDaysInMonth, out totalBlockedRooms, out totalBlockedBeds);
                getTotalSoldRooms(totalDaysInMonth, out totalSoldRooms, out totalSoldBeds, out totalUnSoldBeds);
                getTotalSoldComplimentaryRooms(totalDaysInMonth, out totalSoldCompRooms, out totalSoldCompBeds);
                getTotalSoldGhostRooms(totalDaysInMonth, out totalSoldGhostRooms, out totalSoldGhostBeds);
                getTotalSoldHourlyRooms(totalDaysInMonth, out totalSoldHourlyRooms, out totalSoldHourlyBeds);

                // Row 1 is the sheet's header row. It is registered as the column-headers range
                // and formatted as month and year.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                // statistics title
                mExcelView.setCellValue(mRow, 1, "Statistics");
                mExcelView.setRowFontBold(mRow);
                // statistics source for unique guests, regular guests, walk-ins and corporate reservations
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                // The header is written in the current month column. mCol is advanced by the call
                // and reset on the next line.
                printIncomeComparisonByMonthsHeaders(mStartMonth.AddMonths(idx).ToString("MMM yyyy"));

                // printIncomeComparisonByMonthsHeaders moved mCol one column to the right, and
                // this puts it back on the current month column.
                mCol = startDaysCol;
                // Number of days
                mRow = getNextRow(idx == 0);
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Days");
                // The day count comes from DaysInMonth, for example 29 for February 2024, and is
                // written as text.
                mExcelView.setCellValue(mRow, mCol, (DateTime.DaysInMonth(mStartDate.AddMonths(idx).Year, mStartDate.AddMonths(idx).Month)).ToString());
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of producations - non ghost rooms and non ghost beds
                mRow = getNextRow(idx == 0);
                mCol = startDaysCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "Total Rooms");
                // getTotalRooms keeps 24-hour ghost types, so their room-nights are taken off
                // here. For example, 300 room-nights of which 30 are ghost shows 270.
                mExcelView.setCellValue(mRow, mCol, totalRooms - totalGhostRooms);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of ghost/house rooms
                mRow = getNextRow(idx == 0);
                // When ghost rooms are excluded, the row from the advance above is used by the
                // out-of-service line. The row count differs by setting but is the same in every
                // month.
                if (mReportParams.InclGhostRooms)
                {
                    mCol = startDaysCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                    // Ghost room-nights from getTotalGhostRooms, which counts ghost types whether
                    // they are 24-hour or hourly.
                    mExcelView.setCellValue(mRow, mCol, totalGhostRooms);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    mRow = getNextRow(idx == 0);
                }

                // Total number of out of service rooms
                mCol = startDaysCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
                // Blocked reservations, counted once per night they cover, from
                // getTotalBlockedRooms.
                mExcelView.setCellValue(mRow, mCol, totalBlockedRooms);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of Acc Rooms to Sell
                mRow = getNextRow(idx == 0);
                // Room-nights available to sell. For example, 300 total, 30 ghost and 12 blocked
                // give 258. This value is the divisor of the RevPAR and room occupancy rows below.
                int accRoomsAvailToSell = (totalRooms - totalGhostRooms - totalBlockedRooms);
                mCol = startDaysCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, accRoomsAvailToSell);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of Accom Rooms Sold
                mRow = getNextRow(idx == 0);
                mCol = startDaysCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldRooms);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of Ghost/House Rooms Sold
                mRow = getNextRow(idx == 0);
                // Whatever the ghost and complimentary settings are, the rows below advance once
                // more before Total Beds. Exactly one blank row therefore ends up above Total
                // Beds.
                if (mReportParams.InclGhostRooms)
                {
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostRooms);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    mRow = getNextRow(idx == 0);
                }

                // Total number of Comp Rooms Sold
                if (mReportParams.InclComplimentaryTypes)
                {
                    mCol = startDaysCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                    mExcelView.setCellValue(mRow, mCol, totalSoldCompRooms);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    mRow = getNextRow(idx == 0);
                }

                // Total number of Beds
                mRow = getNextRow(idx == 0);
                mCol = startDaysCol;
                mExcelView.setCellValue(mRow, 1, "Total Beds");
                mExcelView.setRowFormat(mRow, "");
                // Bed-nights from getTotalRooms, which is each product's MaxPax times the days in
                // the month.
                mExcelView.setCellValue(mRow, mCol, totalBeds);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of Guests
                mRow = getNextRow(idx == 0);
                mCol = startDaysCol;
                mExcelView.setCellValue(mRow, 1, "No. of Guests");
                mExcelView.setRowFormat(mRow, "");
                // These are guest-nights. Each sold room-night adds its adult and child count, so
                // a couple staying three nights adds 6.
                mExcelView.setCellValue(mRow, mCol, totalSoldBeds);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of Comp Guests
                mRow = getNextRow(idx == 0);
                if (mReportParams.InclComplimentaryTypes)
                {
                    mCol = startDaysCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldCompBeds);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    mRow = getNextRow(idx == 0);
                }

                // Total number of Ghost/House Guests
                if (mReportParams.InclGhostRooms)
                {
                    mCol = startDaysCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostBeds);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    mRow = getNextRow(idx == 0);
                }

                // Total number of beds unsold
                mCol = startDaysCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
                // Spare beds in occupied rooms: MaxPax minus the guests, for each sold room-night,
                // summed over the month.
                mExcelView.setCellValue(mRow, mCol, totalUnSoldBeds);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                // Total number of beds available
                mRow = getNextRow(idx == 0);
                // calculate total number of beds
                int totalAvailableBeds = totalBeds - totalSoldBeds;
                // Available beds take off the guests of each included kind. For example, 600
                // bed-nights less 350 guests, 20 complimentary and 10 ghost guests gives 220 when
                // both flags are set.
                if (mReportParams.InclComplimentaryTypes)
                {
                    totalAvailableBeds -= totalSoldCompBeds;
                }

                if (mReportParams.InclGhostRooms)
                {
                    totalAvailableBeds -= totalSoldGhostBeds;
                }

                mCol = startDaysCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
                mExcelView.setCellValue(mRow, mCol, totalAvailableBeds);
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }


                #region blank row
                // This advance and the next leave one blank row between the beds block and the
                // ratio rows.
                mRow = getNextRow(idx == 0);
                #endregion

                // blank row
                mRow = getNextRow(idx == 0);

                #region Financial calc
                // Reused as the divisor of each ratio row below. getSafeDivisionResult turns a
                // divisor of zero or less into 1.
                decimal mSafeDivisor = 1;
                // ARR (accommodation income/totalSoldRooms)
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // Only the current month cell is right-aligned here. The label in column 1 keeps
                // the left alignment of its column.
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Average Room Rate");
                // Complimentary rooms are in this divisor whatever InclComplimentaryTypes says.
                // For example, 6 000 room income over 45 sold plus 5 complimentary rooms gives
                // 120.
                mSafeDivisor = totalSoldRooms + totalSoldCompRooms;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        // Before the last month this Total formula is a plain sum. The last month
                        // rewrites it with the division by the month count.
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        // In the Total column the average room rate is the sum of the monthly
                        // rates divided by the number of months i. It is not recomputed from total
                        // income and total rooms.
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")" + "/" + i);
                    }

                }
                // blank row
                mRow = getNextRow(idx == 0);

                // RevPAR (accommodation income/Total accommodations available)
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
                // Divides room income by the room-nights available to sell. For example, 6 000
                // over 258 gives about 23.26.
                mSafeDivisor = accRoomsAvailToSell;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }

                mRow = getNextRow(idx == 0);

                mSafeDivisor = accRoomsAvailToSell;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
                // Uses the same divisor with totIncome, the room, conference and extras subtotals
                // of this month.
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, mSafeDivisor));
                // sum formulas
                if (!mIsOneMonth)
                {
                    // In the Total column every ratio row below is a plain sum of the monthly
                    // ratios. Only the average room rate row divides by the month count.
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                mRow = getNextRow(idx == 0);

                // RevPOR (accommodation income/Total accommodations used)
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
                // Same divisor as the average room rate, and the same numerator in the rooms-only
                // row, so those two rows show the same value for each month.
                mSafeDivisor = (totalSoldRooms + totalSoldCompRooms);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }

                mRow = getNextRow(idx == 0);

                mSafeDivisor = (totalSoldRooms + totalSoldCompRooms);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, mSafeDivisor));
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                mRow = getNextRow(idx == 0);

                // Income per guest (accommodation income/Total guests)
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
                // The guest divisor adds complimentary and ghost guests only when those flags are
                // on, unlike the room divisor above.
                mSafeDivisor = totalSoldBeds;
                if (mReportParams.InclComplimentaryTypes)
                {
                    mSafeDivisor += totalSoldCompBeds;
                }

                if (mReportParams.InclGhostRooms)
                {
                    mSafeDivisor += totalSoldGhostBeds;
                }

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totRoom, mSafeDivisor));
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                }

                // The divisor is rebuilt the same way for the all-income row.
                mRow = getNextRow(idx == 0);
                mSafeDivisor = totalSoldBeds;
                if (mReportParams.InclComplimentaryTypes)
                {
                    mSafeDivisor += totalSoldCompBeds;
                }

                if (mReportParams.InclGhostRooms)
                {
                    mSafeDivisor += totalSoldGhostBeds;
                }

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(totIncome, mSafeDivisor));
                // sum formulas
                if (!mIsOneMonth)
                {
                    mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                }

                mRow = getNextRow(idx == 0);

                // Room occupancy (% no. of rooms sold/no. of total rooms)
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
                decimal mNumerator = totalSoldRooms + totalSoldCompRooms;
                mSafeDivisor = accRoomsAvailToSell;
                // Occupancy is rooms sold plus complimentary rooms over rooms available to sell.
                // For example, 45 / 60 gives 75%. The value is written as text, so it takes no sum
                // formula.
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round(getSafeDivisionResult(mNumerator, mSafeDivisor) * 100, 2)));

                mRow = getNextRow(idx == 0);

                // Bed occupancy (% no. of beds sold/no. of total beds)
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
                // For example, 120 guest-nights over 200 bed-nights gives 60%. If there are no
                // beds, the ratio falls back to the sold count times 100.
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round(getSafeDivisionResult(totalSoldBeds, totalBeds) * 100, 2)));

                // This advance and the next leave a blank row after the occupancy rows. The hourly
                // block, when it is shown, starts on the second of them.
                mRow = getNextRow(idx == 0);

                mRow = getNextRow(idx == 0);
                #endregion

                // check if there is at least one hourly room
                if (mReportParams.InclHourlyRooms && mProductTypes.Any(PT => !PT.Is24Hours))
                {
                    // Total number of hourly products
                    mExcelView.setRowFormat(mRow, "");
                    // Shown when hourly rooms are included and any property type, selected or not,
                    // is not 24-hour. That test gives the same answer in every month, so the row
                    // count stays the same.
                    mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                    // Hourly room-nights: the non-ghost hourly accommodation products times the
                    // days in the month.
                    mExcelView.setCellValue(mRow, mCol, totalHourlyRooms);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    // Total number of hourly reservations
                    mRow = getNextRow(idx == 0);
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                    // Counts one per reservation for each day it covers, from
                    // getTotalSoldHourlyRooms.
                    mExcelView.setCellValue(mRow, mCol, totalSoldHourlyRooms);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    // Total number of hourly guests
                    mRow = getNextRow(idx == 0);
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldHourlyBeds);
                    // sum formulas
                    if (!mIsOneMonth)
                    {
                        mExcelView.setCellSumFormula1(mRow, colCountForSum, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, colCountForSum - 1) + ")");
                    }

                    // In the first month this last advance inserts the blank row that separates
                    // the statistics block from the Charges title below it. Without the hourly
                    // block, the advance at the end of the ratios plays that part.
                    mRow = getNextRow(idx == 0);
                }

                #endregion

                // free row
                mRow++;

                // go to next column that is current month
                mCol++;

                // restore default starting column value
                startDaysCol = mCol;

                // reset row
                rowIndexAfterStatistics = mRow;

            } // for
              #endregion

            // The "Total" header is written only when there are several month columns. mCol has
            // already advanced past the last month to the Total column.
            if (!mIsOneMonth)
            {
                // bold font
                mExcelView.setRowFontBold(rowIndexStartStatistics);
                // column width
                mExcelView.setColWidth(mCol, 16);
                // last column, which span through all columns
                mExcelView.setCellValue(rowIndexStartStatistics, mCol, "Total");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            }
        }

        #region Utilities
        /// <summary>
        /// Gives columns 2 to 4 the currency format as whole columns, then sets the cell format "0"
        /// on those columns for rows 1 to mRow - 1.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            // set column formats
            foreach (int colIndex in pCols)
            {
                mExcelView.setColFormat(colIndex, mExcelView.getCurrencyFormat());
            }

            // loop rows to set values in cells
            for (int rowIndex = 1; rowIndex < mRow; rowIndex++)
            {
                // set cell formats so the file doesn't need to change them later
                foreach (int colIndex in pCols)
                {
                    mExcelView.setCellFormat(rowIndex, colIndex, "0");
                }
            }
        }

        /// <summary>
        /// This writes one header cell and leaves mCol one column to the right.
        /// </summary>
        private void printIncomeComparisonByMonthsHeaders(string pSourceHeader)
        {
            // store
            int startDays = mCol;

            // restore column
            mCol = startDays;
            // Writes the month header into row 1 at the current column, for example "Mar 2024"
            // under an English culture. The post-increment leaves mCol one column to the right.
            mExcelView.setCellValue(mRow, mCol++, pSourceHeader.ToString());
        }

        /// <summary>
        /// These are the active room-nights and bed-nights for the selected 24-hour accommodation
        /// types, excluding conference types.
        /// </summary>
        private void getTotalRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            // Both totals start at 0 and stay 0 when the product cache is missing.
            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdhProductTypeModel> selectedProdTypes = mSelectedProductTypes.ToList();
            if (selectedProdTypes == null || SdlCache.Products == null)
            {
                return;
            }

            // Each qualifying type is matched against every cached product. For example, a type
            // with 3 active products of MaxPax 2 gives 90 room-nights and 180 bed-nights over a
            // 30-day month.
            foreach (SdhProductTypeModel prodType in selectedProdTypes)
            {
                // Only active, 24-hour accommodation types that are not conference types are
                // counted. Ghost types that meet these tests are included.
                if (prodType.IsActive && prodType.Is24Hours && !prodType.IsConferenceRoom && !prodType.IsConference && prodType.ProductTypeType == ProductTypeTypes.ACCOMMODATION)
                {
                    foreach (SdhProductModel P in SdlCache.Products)
                    {
                        if (P.IsActive && prodType.ProductTypeID == P.ProductTypeID)
                        {
                            outTotalRooms++;
                            outTotalBeds += prodType.MaxPax;
                        }
                    }
                }
            }
            // number of days today
            outTotalRooms *= pDaysInMonth;
            outTotalBeds *= pDaysInMonth;
        }

        /// <summary>
        /// Counts room-nights and bed-nights for the selected active ghost accommodation types,
        /// whether 24-hour or hourly, from the product cache in the same way as getTotalRooms.
        /// </summary>
        private void getTotalGhostRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdhProductTypeModel> selectedProdTypes = mSelectedProductTypes.ToList();
            if (selectedProdTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (SdhProductTypeModel prodType in selectedProdTypes)
            {
                if (!prodType.IsActive || prodType.IsConferenceRoom || prodType.IsConference)
                {
                    continue;
                }

                // Only ghost types get past this check.
                if (!prodType.IsGhostRoom && (!prodType.IsGhostRoom || mReportParams.InclHourlyRooms && prodType.Is24Hours))
                {
                    continue;
                }

                // Only accommodation ghost types are counted. Other product kinds pass the earlier
                // checks but add nothing.
                if (prodType.ProductTypeType == ProductTypeTypes.ACCOMMODATION)
                {
                    foreach (SdhProductModel P in SdlCache.Products)
                    {
                        if (P.IsActive && prodType.ProductTypeID == P.ProductTypeID)
                        {
                            outTotalRooms++;
                            outTotalBeds += prodType.MaxPax;
                        }
                    }
                }
            }
            // number of days today
            outTotalRooms *= pDaysInMonth;
            outTotalBeds *= pDaysInMonth;
        }

        /// <summary>
        /// Makes the same count for the selected active accommodation types that are neither
        /// 24-hour, ghost nor conference. getSelectedProductTypes drops such types when hourly
        /// rooms are excluded, so the result is 0 in that case.
        /// </summary>
        private void getTotalHourlyRooms(int pDaysInMonth, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;
            List<SdhProductTypeModel> selectedProdTypes = mSelectedProductTypes.ToList();
            if (selectedProdTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (SdhProductTypeModel prodType in selectedProdTypes)
            {
                if (!prodType.IsActive || prodType.IsConferenceRoom || prodType.IsConference || prodType.IsGhostRoom || prodType.Is24Hours)
                {
                    continue;
                }

                if (prodType.ProductTypeType == ProductTypeTypes.ACCOMMODATION)
                {
                    foreach (SdhProductModel P in SdlCache.Products)
                    {
                        if (P.IsActive && prodType.ProductTypeID == P.ProductTypeID)
                        {
                            outTotalHourlyRooms++;
                            outTotalHourlyBeds += prodType.MaxPax;
                        }
                    }
                }
            }
            // number of days today
            outTotalHourlyRooms *= pDaysInMonth;
            outTotalHourlyBeds *= pDaysInMonth;
        }

        /// <summary>
        /// Counts blocked room-nights and bed-nights for the month. For each day it asks which
        /// blocked reservations cover that day, then checks their product types in memory.
        /// </summary>
        private void getTotalBlockedRooms(int pDaysInMonth, out int outTotalBlockedRooms, out int outTotalBlockedBeds)
        {
            outTotalBlockedRooms = 0;
            outTotalBlockedBeds = 0;

            // build a string that contains all selected room ids
            string prodTypeIds = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            // With no selected types there is no id list for the IN clause, so both counts stay 0.
            if (string.IsNullOrEmpty(prodTypeIds))
            {
                return;
            }

            // exclude conferences in any case - conf rooms module should be used to manage out of service for the conferences; fillter them by products with type different from Conference
            string query = "SELECT ProductID FROM SdReservations  WITH (NOLOCK) WHERE  "
                           + "IsActive=" + SQLBoolean(true)
                           + " AND IsConference=" + SQLBoolean(false)
                           + " AND NoShow=" + SQLBoolean(false)
                           + " AND TempStorage=" + SQLBoolean(false)
                           + " AND DateArrival<=@DateArrival"
                           + " AND DateDepart>@DateDepart"
                           + " AND ReservationStatusID=" + (int)ReservationStatuses.BLOCKED
                           + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + prodTypeIds + "))";

            // Each day is queried separately, so a reservation is counted once per night it
            // covers. Arrival on or before the day and departure after it means the departure day
            // is not counted. For example, arriving on the 3rd and leaving on the 5th counts the
            // 3rd and 4th.
            for (int idx = 0; idx < pDaysInMonth; idx++)
            {
                // A new parameter list is built for each day's query.
                List<DBParam> QParam = new List<DBParam>();
                // Each day is midnight of day idx of the month, so day 0 is the 1st and day 30 is
                // the 31st.
                DateTime currDate = mSelectedStartMonth.AddDays(idx);
                // Both parameters carry the same date. One is compared with the arrival and the
                // other with the departure.
                QParam.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = currDate });
                QParam.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = currDate });

                // The query runs synchronously by blocking on Result.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, QParam).Result);

                // rows found
                if (dt.Rows.Count > 0)
                {
                    // retrieve values
                    foreach (DataRow row in dt.Rows)
                    {
                        // Each returned row is one reservation covering the day. Its product is
                        // mapped to a product type through SdhProduct.
                        int prodID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                        int prodTypeID = SdhProduct.GetProductTypeID(prodID);
                        // The type is looked up among all types, not the selection, so the
                        // selection test at the end of the next condition is still needed.
                        SdhProductTypeModel prodType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);
                        // Rows returned by SQL are filtered again in memory against the cached
                        // types, so only active-day, non-ghost accommodation of a selected type is
                        // counted.
                        if (prodType == null || prodType.IsConferenceRoom || prodType.IsConference || prodType.ProductTypeType != ProductTypeTypes.ACCOMMODATION || prodType.IsGhostRoom || !prodType.Is24Hours || !mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            continue;
                        }
                        else if (prodType != null)
                        {
                            // Adds one blocked room-night per reservation-day. The bed-nights add
                            // the type's MaxPax, not the reservation's guest count.
                            outTotalBlockedRooms++;
                            outTotalBlockedBeds += prodType.MaxPax;
                        }
                    }
                }
            } // for each day in month
        }

        /// <summary>
        /// These are the daily sold nights for non-complimentary, non-blocked reservations. Guests
        /// are the sum of adults and the three child counts.
        /// </summary>
        private void getTotalSoldRooms(int pDaysInMonth, out int outTotalSoldRooms, out int outTotalSoldBeds, out int outTotalUnSoldBeds)
        {
            outTotalSoldRooms = 0;
            outTotalSoldBeds = 0;
            outTotalUnSoldBeds = 0;

            // build a string that contains all selected room ids
            string prodTypeIds = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            // Same early exit as getTotalBlockedRooms when nothing is selected.
            if (string.IsNullOrEmpty(prodTypeIds))
            {
                return;
            }

            // exclude conferences in any case - conf rooms module should be used to manage out of service for the conferences; fillter them by products with type different from Conference
            string query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  "
                           + "IsActive=" + SQLBoolean(true)
                           + " AND IsConference=" + SQLBoolean(false)
                           + " AND NoShow=" + SQLBoolean(false)
                           + " AND TempStorage=" + SQLBoolean(false)
                           + " AND DateArrival<=@DateArrival"
                           + " AND DateDepart>@DateDepart"
                           + " AND ReservationStatusID <> " + (int)ReservationStatuses.BLOCKED
                           + " AND ReservationTypeID <> " + (int)ReservationTypes.COMPLIMENTARY
                           + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + prodTypeIds + "))";

            // Runs one query per day and counts a reservation on each night it covers, as
            // getTotalBlockedRooms does.
            for (int idx = 0; idx < pDaysInMonth; idx++)
            {
                List<DBParam> QParam = new List<DBParam>();
                DateTime currDate = mSelectedStartMonth.AddDays(idx);
                QParam.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = currDate });
                QParam.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = currDate });

                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, QParam).Result);

                // rows found
                if (dt.Rows.Count > 0)
                {
                    // retrieve values
                    foreach (DataRow row in dt.Rows)
                    {
                        int prodID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                        // An id reading of -1 is treated as no pax value and counts as 0 guests.
                        int pax = BelraBex.DBUtils.SQLObjectGetId(row[1]) != -1 ? Convert.ToInt16(row[1]) : 0;
                        int prodTypeID = SdhProduct.GetProductTypeID(prodID);
                        SdhProductTypeModel prodType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);
                        // Keeps rows only for selected, non-ghost, 24-hour accommodation types.
                        // Ghost and hourly reservations are counted by their own methods.
                        if (prodType == null || prodType.IsConferenceRoom || prodType.IsConference || prodType.ProductTypeType != ProductTypeTypes.ACCOMMODATION || prodType.IsGhostRoom || !prodType.Is24Hours || !mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            continue;
                        }
                        else if (prodType != null)
                        {
                            outTotalSoldRooms++;
                            // Guest-nights. For example, a reservation of 2 adults and 1 child
                            // adds 3 for each day.
                            outTotalSoldBeds += pax;
                            // Unsold beds are the spare capacity of each occupied room-night. For
                            // example, a MaxPax of 4 with 3 guests adds 1.
                            outTotalUnSoldBeds += (prodType.MaxPax - pax);
                        }
                    }
                }
            } // for each day in month
        }

        /// <summary>
        /// Makes the same daily count as getTotalSoldRooms, but only for reservations of the
        /// complimentary type, so the two counts never include the same reservation.
        /// </summary>
        private void getTotalSoldComplimentaryRooms(int pDaysInMonth, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds)
        {
            outTotalSoldComplRooms = 0;
            outTotalSoldComplBeds = 0;

            // build a string that contains all selected room ids
            string prodTypeIds = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(prodTypeIds))
            {
                return;
            }

            // Differs from the sold-rooms query only in requiring the complimentary reservation
            // type.
            string query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  "
                           + "IsActive=" + SQLBoolean(true)
                           + " AND IsConference=" + SQLBoolean(false)
                           + " AND NoShow=" + SQLBoolean(false)
                           + " AND TempStorage=" + SQLBoolean(false)
                           + " AND DateArrival<=@DateArrival"
                           + " AND DateDepart>@DateDepart"
                           + " AND ReservationTypeID = " + (int)ReservationTypes.COMPLIMENTARY
                           + " AND ReservationStatusID <> " + (int)ReservationStatuses.BLOCKED
                           + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + prodTypeIds + "))";

            for (int idx = 0; idx < pDaysInMonth; idx++)
            {
                List<DBParam> QParam = new List<DBParam>();
                DateTime currDate = mSelectedStartMonth.AddDays(idx);
                QParam.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = currDate });
                QParam.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = currDate });

                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, QParam).Result);

                // rows found
                if (dt.Rows.Count > 0)
                {
                    // retrieve values
                    foreach (DataRow row in dt.Rows)
                    {
                        int prodID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                        int pax = BelraBex.DBUtils.SQLObjectGetId(row[1]) != -1 ? Convert.ToInt16(row[1]) : 0;
                        int prodTypeID = SdhProduct.GetProductTypeID(prodID);
                        SdhProductTypeModel prodType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);
                        if (prodType == null || prodType.IsConferenceRoom || prodType.IsConference || prodType.ProductTypeType != ProductTypeTypes.ACCOMMODATION || prodType.IsGhostRoom || !prodType.Is24Hours || !mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            continue;
                        }
                        else if (prodType != null)
                        {
                            outTotalSoldComplRooms++;
                            outTotalSoldComplBeds += pax;
                        }
                    }
                }
            } // for each day in month
        }

        /// <summary>
        /// Counts daily sold nights and guest-nights on the selected ghost accommodation types. The
        /// query does not filter by reservation type, so complimentary reservations on ghost rooms
        /// are counted here too.
        /// </summary>
        private void getTotalSoldGhostRooms(int pDaysInMonth, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds)
        {
            outTotalSoldGhostRooms = 0;
            outTotalSoldGhostBeds = 0;

            // build a string that contains all selected room ids
            string prodTypeIds = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(prodTypeIds))
            {
                return;
            }

            // exclude conferences in any case - conf rooms module should be used to manage out of service for the conferences; fillter them by products with type different from Conference
            string query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  "
                           + "IsActive=" + SQLBoolean(true)
                           + " AND IsConference=" + SQLBoolean(false)
                           + " AND NoShow=" + SQLBoolean(false)
                           + " AND TempStorage=" + SQLBoolean(false)
                           + " AND DateArrival<=@DateArrival"
                           + " AND DateDepart>@DateDepart"
                           + " AND ReservationStatusID <> " + (int)ReservationStatuses.BLOCKED
                           + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + prodTypeIds + "))";

            for (int idx = 0; idx < pDaysInMonth; idx++)
            {
                List<DBParam> QParam = new List<DBParam>();
                DateTime currDate = mSelectedStartMonth.AddDays(idx);
                QParam.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = currDate });
                QParam.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = currDate });

                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, QParam).Result);

                // rows found
                if (dt.Rows.Count > 0)
                {
                    // retrieve values
                    foreach (DataRow row in dt.Rows)
                    {
                        int prodID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                        int pax = BelraBex.DBUtils.SQLObjectGetId(row[1]) != -1 ? Convert.ToInt16(row[1]) : 0;
                        int prodTypeID = SdhProduct.GetProductTypeID(prodID);
                        SdhProductTypeModel prodType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);
                        // Unlike the sold-rooms filter, this one keeps ghost and hourly types, and
                        // the ghost test below picks the rows.
                        if (prodType == null || prodType.IsConferenceRoom || prodType.IsConference || prodType.ProductTypeType != ProductTypeTypes.ACCOMMODATION || !mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            continue;
                        }
                        else if (prodType != null)
                        {
                            // Only ghost types are counted here. The hourly flag has no further
                            // effect.
                            if (prodType.IsGhostRoom || (prodType.IsGhostRoom && !prodType.Is24Hours))
                            {
                                outTotalSoldGhostRooms++;
                                outTotalSoldGhostBeds += pax;
                            }
                        }
                    }
                }
            } // for each day in month
        }

        /// <summary>
        /// Counts daily sold nights and guest-nights on the selected non-ghost hourly accommodation
        /// types.
        /// </summary>
        private void getTotalSoldHourlyRooms(int pDaysInMonth, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds)
        {
            outTotalSoldHourlyRooms = 0;
            outTotalSoldHourlyBeds = 0;

            // build a string that contains all selected room ids
            string prodTypeIds = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(prodTypeIds))
            {
                return;
            }

            // exclude conferences in any case - conf rooms module should be used to manage out of service for the conferences; fillter them by products with type different from Conference
            string query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  "
                           + "IsActive=" + SQLBoolean(true)
                           + " AND IsConference=" + SQLBoolean(false)
                           + " AND NoShow=" + SQLBoolean(false)
                           + " AND TempStorage=" + SQLBoolean(false)
                           + " AND ((DateArrival<=@DateArrival"
                           + " AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival"
                           + " AND DateDepart=@DateDepart))"
                           + " AND ReservationStatusID <> " + (int)ReservationStatuses.BLOCKED
                           + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + prodTypeIds + "))";

            // The query also matches a reservation whose arrival and departure both equal the
            // day's midnight. The overnight test alone misses it because the departure is not
            // after the day, so such a same-day booking counts once, on that day.
            for (int idx = 0; idx < pDaysInMonth; idx++)
            {
                List<DBParam> QParam = new List<DBParam>();
                DateTime currDate = mSelectedStartMonth.AddDays(idx);
                QParam.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = currDate });
                QParam.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = currDate });

                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, QParam).Result);

                // rows found
                if (dt.Rows.Count > 0)
                {
                    // retrieve values
                    foreach (DataRow row in dt.Rows)
                    {
                        int prodID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                        int pax = BelraBex.DBUtils.SQLObjectGetId(row[1]) != -1 ? Convert.ToInt16(row[1]) : 0;
                        int prodTypeID = SdhProduct.GetProductTypeID(prodID);
                        SdhProductTypeModel prodType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);
                        if (prodType == null || prodType.IsConferenceRoom || prodType.IsConference || prodType.ProductTypeType != ProductTypeTypes.ACCOMMODATION || prodType.IsGhostRoom || !mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID) || prodType.Is24Hours)
                        {
                            continue;
                        }
                        else if (prodType != null)
                        {
                            outTotalSoldHourlyRooms++;
                            outTotalSoldHourlyBeds += pax;
                        }
                    }
                }
            } // for each day in month
        }

        // income comparison
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, out decimal totalPerMonth, bool pIsRefunds)
        {
            // The short form used for levies, expenses, refunds and payments. It is not limited to
            // accommodation, groups by the id field, does not exclude conferences and is not
            // limited to extras.
            getIncomeComparisonMonthly(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPerMonth, false);
        }

        // income comparison
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPerMonth, bool pExcludeConferences = false, bool onlyExstra = false)
        {
            int idInt = -1;
            int prodTypeID = -1;
            decimal curAmount = 0;
            // Built up as the inner SUM subquery.
            string sqlSumFieldsQueryHeader = "";
            string rankeddata = "";
            totalPerMonth = 0;

            try
            {
                // With VAT included the raw Amount is summed. Otherwise Tax1 is taken off each
                // row, so an amount of 115 with 15 tax sums as 100.
                if (mReportParams.ShowAmountsVatIncl)
                {
                    sqlSumFieldsQueryHeader = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    sqlSumFieldsQueryHeader = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }

                // if by type
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    // For type grouping, the inner sum matches transactions whose product has the
                    // same type as the outer row's product.
                    sqlSumFieldsQueryHeader += " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                // by any other field - from transaction with sum function
                else
                {
                    // Matches inner transactions to the outer row by the same id field, for
                    // example LevyID to LevyID, and leaves out cancelled ones.
                    sqlSumFieldsQueryHeader += " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                // The first output column is the product type id when grouping by type, and the
                // grouped id field otherwise.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    rankeddata = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    rankeddata = "SELECT SdTransactions_1." + IDFieldName + ",";
                }


                // The date window applies only inside this subquery. The outer query keeps every
                // uncancelled transaction with a non-null id, so an id with no transaction in the
                // month still forms a group, and SQL returns NULL for its SUM.
                rankeddata += "(" + sqlSumFieldsQueryHeader + " AND sumTrans." + DateFieldName + " >= @mSelectedStartMonth AND sumTrans." + DateFieldName + " <= @mSelectedEndMonth) FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";


                // Only product groupings join the product and product type tables, which the
                // ProductTypeType filters below need. Transactions without a matching product and
                // type row drop out.
                if (IDFieldName.ToLower() == "productid")
                {
                    rankeddata += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }

                // Limits the rows to transactions that carry the grouped id, so the levy query
                // only sees transactions with a LevyID.
                rankeddata += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // The alias decides which table the product and complimentary filters refer to.
                // With "SdTransactions_1" the complimentary clause is left out by
                // getSelectedParametersString.
                string selectedParameters = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                // getSelectedParametersString never returns an empty string. Substring(4) drops
                // its leading " AND", so " AND (R.ProductID = 7)" becomes " (R.ProductID = 7)".
                if (!string.IsNullOrEmpty(selectedParameters.Trim()))
                {
                    // remove AND
                    selectedParameters = selectedParameters.Substring(4, selectedParameters.Length - 4);
                    // A transaction without a reservation passes. One with a reservation must find
                    // it in SdReservations under these conditions, which include the product list
                    // without its leading AND.
                    rankeddata += " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + SQLBoolean(true) + " OR  (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + selectedParameters + ")))";
                }

                // additional conditions when the name is productid
                if (IDFieldName.ToLower() == "productid")
                {
                    // Room income: accommodation product types, with the product list added again
                    // against SdTransactions_1.
                    if (onlyAccom)
                    {
                        rankeddata += " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.ACCOMMODATION).ToString() + ")";
                        if (!string.IsNullOrEmpty(selectedParameters.Trim()))
                        {
                            // Puts " AND" back in front of the shortened list, giving the form
                            // getSelectedParametersString returned.
                            rankeddata += " AND" + selectedParameters;
                        }
                    }
                    else if (onlyExstra)
                    {
                        // Extras take every product of the EXTRAS type, and no product list is
                        // added here.
                        rankeddata += " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.EXTRAS).ToString() + ")";
                    }
                    else if (!pExcludeConferences)
                    {
                        // Conference income: CONFERENCE product types, again filtered by the
                        // product list.
                        rankeddata += " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.CONFERENCE).ToString() + ")";
                        if (!string.IsNullOrEmpty(selectedParameters.Trim()))
                        {
                            rankeddata += " AND" + selectedParameters;
                        }
                    }
                }

                // Only payment groupings use the refund split. pIsRefunds has no effect for other
                // id fields.
                if (IDFieldName.ToLower() == "paymenttypeid")
                {
                    if (pIsRefunds)
                    {
                        // Refunds are the four fixed refund payment types plus any payment type
                        // whose ShowRefund flag is set.
                        rankeddata += " AND ((SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.REFUND).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.REFUND_CASH).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.REFUND_CC).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + ((int)PaymentTypes.REFUND_EFT).ToString() + ") OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        // The complement of the refund filter, so payments listed under refunds
                        // are kept out of the recorded and bank-date sections.
                        rankeddata += " AND ((SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.REFUND).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.REFUND_CASH).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.REFUND_CC).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + ((int)PaymentTypes.REFUND_EFT).ToString() + ") AND (SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + SQLBoolean(true) + ")))";
                    }
                }

                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    rankeddata += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    // Gives one output row per product, levy, expense type or payment type, in id
                    // order, and each month lists its rows in that order.
                    rankeddata += " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }

                List<DBParam> QParam = new List<DBParam>();
                // The window's lower bound is midnight on the first of the month, and it is
                // inclusive.
                QParam.Add(new DBParam() { Name = "@mSelectedStartMonth", DBType = DbType.DateTime, Value = mSelectedStartMonth });
                // Two seconds are taken off the stored end so that the upper bound falls on the
                // last second of the month.
                QParam.Add(new DBParam() { Name = "@mSelectedEndMonth", DBType = DbType.DateTime, Value = mSelectedEndMonth.AddSeconds(-2) });

                // The rows written by this call, used only for the last-month marking.
                List<int> rowIndexes = new List<int>();
                HasProductAmounts hasProducts = new HasProductAmounts();
                List<HasProductAmounts> hasProductList = new List<HasProductAmounts>();

                HasProductTypeAmounts hasProductTypes = new HasProductTypeAmounts();
                List<HasProductTypeAmounts> hasProductTypeList = new List<HasProductTypeAmounts>();

                HasTypeAmounts hasTypes = new HasTypeAmounts();
                List<HasTypeAmounts> hasTypesList = new List<HasTypeAmounts>();

                // Each result row holds an id and that id's sum for the month.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(rankeddata, QParam).Result);
                // This is the Total column index, the same as colCountForSum in the caller.
                int currentCol = mMonths + 2;
                // retrieve data
                int rowsCount = 0;
                hasProductList.Clear();
                hasProductTypeList.Clear();
                hasTypesList.Clear();


                if (dt.Rows.Count > 0)
                {
                    // retrieve values
                    foreach (DataRow row in dt.Rows)
                    {
                        rowsCount += 1;
                        // Each row is parsed into the list that matches the grouping. The sheet is
                        // written only after this loop.
                        if (IDFieldName == "ProductID")
                        {
                            if (pIsByProduct)
                            {
                                idInt = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                                curAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
                                hasProducts.ProdID = idInt;
                                hasProducts.Amount = curAmount;
                                // The structs are value types, so each Add stores a copy and
                                // reusing the single variable does not alter earlier entries.
                                hasProductList.Add(hasProducts);
                            }
                            else
                            {
                                prodTypeID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                                curAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
                                hasProductTypes.ProdTypeID = prodTypeID;
                                hasProductTypes.Amount = curAmount;
                                hasProductTypeList.Add(hasProductTypes);
                            }
                        }
                        else
                        {
                            idInt = BelraBex.DBUtils.SQLObjectGetId(row[0]);
                            curAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
                            hasTypes.TypesID = idInt;
                            hasTypes.Amount = curAmount;
                            hasTypesList.Add(hasTypes);
                        }
                    }
                }

                if (IDFieldName == "ProductID")
                {
                    if (pIsByProduct)
                    {
                        // With no result rows nothing is written, but mRow still moves past the
                        // title, so the caller's subtotal lands on the row below it.
                        if (hasProductList != null)
                        {
                            // The section title row is skipped, so items start on the row below
                            // it. The caller writes the subtotal on the row this method leaves
                            // mRow at.
                            mRow++;
                            // Each product gets a row with its name and description in column 1
                            // and its month amount in the current column, plus a Total sum formula
                            // when there are several months.
                            foreach (HasProductAmounts r in hasProductList)
                            {
                                // A zero amount is written as the text 0.00 instead of as a
                                // number.
                                if (r.Amount != 0)
                                {
                                    mExcelView.setCellValue(mRow, 1, BelraBex.SdhProduct.GetProductName(r.ProdID) + " - " + BelraBex.SdhProduct.GetProductDescription(r.ProdID));
                                    // set alignment for each cell
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, r.Amount);
                                    // sum formulas
                                    if (!mIsOneMonth)
                                    {
                                        // Same Total formula layout as the caller's subtotal rows:
                                        // columns 2 to currentCol - 1.
                                        mExcelView.setCellSumFormula1(mRow, currentCol, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, currentCol - 1) + ")").ToString());
                                    }

                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellWrapText(mRow, currentCol);
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, BelraBex.SdhProduct.GetProductName(r.ProdID) + " - " + BelraBex.SdhProduct.GetProductDescription(r.ProdID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    // sum formulas
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, currentCol, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, currentCol - 1) + ")").ToString());
                                    }
                                }

                                // Every written row is remembered so that the last month can check
                                // its Total cell.
                                rowIndexes.Add(mRow);
                                mRow++;
                                // The subtotal returned to the caller is the sum of all item
                                // amounts, zeros included.
                                totalPerMonth = totalPerMonth + r.Amount;
                            }

                            // Empty-total rows are only marked in the last month, once the Total
                            // formula exists in every row.
                            if (mIsLastCol && rowIndexes.Count > 0)
                            {
                                // The first and last item rows. The loop below scans from the
                                // bottom up.
                                int min = rowIndexes.Min();
                                int max = rowIndexes.Max();
                                // iterate the new rows, in order to mark them for later deletion, if needed
                                try
                                {
                                    // The loop stops above min, so the first item row is never
                                    // marked.
                                    for (int i = max; i > min; i--)
                                    {
                                        // The text of the Total cell decides: empty, 0.00 or 0
                                        // marks the row.
                                        string totalOnThisRow = mExcelView.getCellText(i, currentCol);
                                        if (string.IsNullOrEmpty(totalOnThisRow) || totalOnThisRow == "0.00" || totalOnThisRow == "0")
                                        {
                                            mHasRowsToDelete = true;
                                            mExcelView.addRowToNamedRange(i, ROWS_TO_DELETE_RANGE);
                                        }
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        if (hasProductTypeList != null)
                        {
                            // Skips the title row, as the product branch does.
                            mRow++;
                            foreach (HasProductTypeAmounts t in hasProductTypeList)
                            {
                                // With onlyAccom set, every type is shown with its amount.
                                // Otherwise a type is shown only when its amount is not zero at
                                // two decimals.
                                if (onlyAccom || !mayNotShowMonthly(t.Amount))
                                {
                                    mExcelView.setCellValue(mRow, 1, BelraBex.SdhProductType.GetName(t.ProdTypeID) + " - " + BelraBex.SdhProductType.GetDescription(t.ProdTypeID));
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, t.Amount);
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    // sum formulas
                                    if (!mIsOneMonth)
                                    {
                                        mExcelView.setCellSumFormula1(mRow, currentCol, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, currentCol - 1) + ")");
                                    }
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, BelraBex.SdhProductType.GetName(t.ProdTypeID) + " - " + BelraBex.SdhProductType.GetDescription(t.ProdTypeID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    // A zero row is marked only in the last month, and only if its
                                    // Total cell is still empty.
                                    if (mIsLastCol && mExcelView.getCellText(mRow, currentCol) == "")
                                    {
                                        mHasRowsToDelete = true;
                                        mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);
                                    }
                                }

                                mRow++;
                                // Shown or not, every amount counts toward the subtotal.
                                totalPerMonth = totalPerMonth + t.Amount;
                            }
                        }
                    }
                }
                else
                {
                    if (hasTypesList != null)
                    {
                        // Skips the title row, so levy, expense and payment items start below it.
                        mRow++;
                        foreach (HasTypeAmounts ty in hasTypesList)
                        {
                            // The label comes from the lookup that matches the id kind: levy,
                            // expense type or payment type.
                            if (IDFieldName == "LevyID")
                            {
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdhLevies.GetLevyName(ty.TypesID) + " - " + BelraBex.SdhLevies.GetLevyDescription(ty.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, ty.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                // sum formulas
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, currentCol, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, currentCol - 1) + ")");
                                }
                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlExpenseType.GetExpenseTypeName(ty.TypesID) + " - " + BelraBex.SdlExpenseType.GetExpenseTypeDescription(ty.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, ty.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                // sum formulas
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, currentCol, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, currentCol - 1) + ")");
                                }
                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlPaymentType.GetPaymentTypeName(ty.TypesID) + " - " + BelraBex.SdlPaymentType.GetPaymentTypeDescription(ty.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, ty.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                // sum formulas
                                if (!mIsOneMonth)
                                {
                                    mExcelView.setCellSumFormula1(mRow, currentCol, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, currentCol - 1) + ")");
                                }
                            }
                            else
                            {
                                // Any other id field gets an empty label and no amount cell, but
                                // its amount still adds to the subtotal.
                                mExcelView.setCellValue(mRow, 1, "");
                            }


                            mRow++;
                            totalPerMonth = totalPerMonth + ty.Amount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the same message and the
                // original exception as InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        private bool mayNotShowMonthly(decimal pPeriod)
        {
            // Amounts that round to zero at two decimals count as zero. For example, 0.004 is
            // hidden, while 0.005 rounds to 0.01 and is shown.
            if (decimal.Round(pPeriod, 2) == 0)
            {
                // decimal.Round with two places uses the default to-even midpoint rule. So 0.005
                // becomes 0.00 and returns true here, while 0.015 becomes 0.02 and is shown.
                return true;
            }

            return false;
        }

        //selected room parameters for queries
        private string getSelectedParametersString(string pTableAlias)
        {
            // Reads the current selection and the complimentary flag from the run's fields.
            List<SdhProductTypeModel> selectedRoomTypes = mSelectedProductTypes;
            bool pInclComplim = mReportParams.InclComplimentaryTypes;

            string result = "";

            // A non-empty alias gets a dot, so "R" becomes "R." and each condition reads
            // R.ProductID.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }

            // With no selected types the loop is skipped and the IS NULL clause below is used.
            if (selectedRoomTypes.Count > 0)
            {
                foreach (SdhProductModel P in SdlCache.Products)
                {
                    // Inactive cached products never enter the list.
                    if (P.IsActive)
                    {
                        SdhProductTypeModel ativeProdType = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == P.ProductTypeID);
                        if (ativeProdType != null)
                        {
                            // only accommodation or conference products
                            if (ativeProdType.ProductTypeType == ProductTypeTypes.ACCOMMODATION || ativeProdType.ProductTypeType == ProductTypeTypes.CONFERENCE)
                            {
                                // mayShow is true whenever mIncludeConf is true. Otherwise
                                // conference-room types are left out.
                                bool mayShow = mIncludeConf || !ativeProdType.IsConferenceRoom;

                                if (mayShow)
                                {
                                    if (selectedRoomTypes.Any(pt => pt.ProductTypeID == P.ProductTypeID))
                                    {
                                        // Conditions are joined with OR. For example, products 4
                                        // and 9 under alias R give "R.ProductID = 4 OR R.ProductID
                                        // = 9 OR ".
                                        result += pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(result.Trim()))
            {
                // This removes the trailing " OR " (4 characters).
                result = result.Substring(0, result.Length - 4);
                // Wrapped in parentheses so the ORs do not bind to the surrounding ANDs, giving "
                // AND (R.ProductID = 4 OR R.ProductID = 9)".
                result = " AND (" + result + ")";
            }
            else
            {
                // With no matching products the filter still needs a clause, so it matches only
                // rows that have no product.
                result = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // exclude complimenatries
            if (!pInclComplim && !pTableAlias.Contains("SdTransactions"))
            {
                // With alias R the result ends in " AND R.ReservationTypeID <>" followed by the
                // complimentary type's number. The SdTransactions_1 alias never gets this clause.
                result += " AND " + pTableAlias + "ReservationTypeID <>" + (int)ReservationTypes.COMPLIMENTARY;
            }

            // Always starts with " AND", which getIncomeComparisonMonthly relies on when it cuts
            // off the first four characters.
            return result;
        }
        #endregion

        /// <summary>
        /// One product's month total, collected before any sheet writes.
        /// </summary>
        public struct HasProductAmounts
        {
            public int ProdID;
            public decimal Amount;
        }

        /// <summary>
        /// One product type's month total.
        /// </summary>
        public struct HasProductTypeAmounts
        {
            public int ProdTypeID;
            public decimal Amount;
        }

        /// <summary>
        /// One levy, expense type or payment type id with its month total.
        /// </summary>
        public struct HasTypeAmounts
        {
            public int TypesID;
            public decimal Amount;
        }
    }
}
