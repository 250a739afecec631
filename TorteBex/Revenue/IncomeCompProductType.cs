/*
 * Builds a four-column spreadsheet that compares charges, levies, expenses, refunds and payments
 * for a date range against the same range one month earlier and one year earlier, then adds room,
 * bed and revenue statistics for each of the three periods. The entry point normalises the dates,
 * filters the product types and creates the sheet. getIncomeComparisonByCategory writes each money
 * section through getIncomeComparison, which runs one grouped SQL query and appends a row per ID
 * at the shared cursor mRow. Totals are read back from the sheet before the statistics block goes
 * in at the top. There the current-period pass inserts rows and the other two passes fill those
 * same rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds per-run state in fields that IncomeCompProductTypeReport sets at the start of each
    /// call, so a second call on the same instance starts from a fresh sheet and fresh product
    /// lists.
    /// </summary>
    public class IncomeCompProductType
    {
        /// <summary>
        /// Read by getSelectedParametersString: while true, conference-room products are kept in
        /// the SQL product filter alongside accommodation products. The entry point sets it to true
        /// again on every run.
        /// </summary>
        private bool mIncludeConf = true;

        /// <summary>
        /// Report options. The entry point rewrites StartDate and EndDate on this object, and the
        /// date fields below are taken from those normalised values.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// Sheet that every writer method fills; it is handed to Converter.ConvertFromExcel at the
        /// end of the entry point.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// Current sheet row, 1-based. Writers usually increment it before writing, so after a call
        /// it points at the last row written. printStatistics and getNextRow also use it as the
        /// insertion point.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Start of the range at midnight; each comparison window and each daily statistics query
        /// is derived from it.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Inclusive end at 23:59:59 of the last day. SQL windows compare against it with &lt;=,
        /// and last-year windows use it moved back one year.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// End of the last-month window, derived in the entry point; it is used both for the SQL
        /// window and for the last-month day count.
        /// </summary>
        private DateTime mLastMonthEnd;
        /// <summary>
        /// Every room product type from IncomeCompProduct.GetAllRoomProductTypes. It serves lookups
        /// by ProductTypeID and whole-property checks, such as whether any conference or hourly
        /// type exists.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// Subset of mProductTypes chosen in the report parameters after the ghost and hourly
        /// filters; it limits every count and every SQL product filter.
        /// </summary>
        private List<SdhProductTypeModel> mSelectedProductTypes;

        /// <summary>
        /// Entry point: prepares the dates and product types, fills a new sheet and converts it
        /// into the returned ReportModel together with the title and the description lines.
        /// </summary>
        public async Task<ReportModel> IncomeCompProductTypeReport(ReportParams pParams)
        {
            mReportParams = pParams;
            mReportParams.StartDate = pParams.StartDate.Date;
            // Moves the end to the last second of its day, e.g. 10:30 on the final day becomes
            // 23:59:59. This lets <= comparisons and the inclusive day counts cover that whole
            // day.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1.0);
            mProductTypes = await IncomeCompProduct.GetAllRoomProductTypes();
            // Must run after mReportParams is set, because the filter reads its ProductTypes list
            // and its inclusion flags.
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);
            mIncludeConf = true;
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;
            // AddMonths clamps to the last valid day, so an end on the 31st becomes the 30th when
            // the previous month has only 30 days.
            mLastMonthEnd = mEndDate.AddMonths(-1);
            // When HelperClass.IsLastDayOfMonth says the range ends on a month's last day, the
            // shifted end is replaced by ToEndOfMonth of its date. The comparison then follows the
            // previous month's end instead of the clamped day.
            if (HelperClass.IsLastDayOfMonth(mEndDate))
                mLastMonthEnd = mLastMonthEnd.Date.ToEndOfMonth();
            List<string> descriptionLines = new List<string>();
            string title = "Income Comparison by Categories";
            descriptionLines.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by categories.");
            descriptionLines.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for now, last month and last year so that figures can be compared.");
            // Row 1 stays empty for the statistics header, which getIncomeComparisonByCategory
            // writes last.
            mExcelView = new ClosedXML("Income by Categories");
            mCol = 1; mRow = 1;
            await getIncomeComparisonByCategory();
            // The converter receives the normalised start and end dates, not the raw ones passed
            // in.
            return Converter.ConvertFromExcel(mExcelView, title, descriptionLines, mStartDate, mEndDate);
        }

        /// <summary>
        /// Writes, in order: room, conference and extra charges with their totals, a Total income
        /// formula, levies, expenses, a GP formula, refunds, payments by capture date and payments
        /// by bank date. A blank row separates each section. Last of all it writes the statistics
        /// header and three statistics columns at the top.
        /// </summary>
        private async Task getIncomeComparisonByCategory()
        {
            // False makes product charges group by product type instead of by single product.
            var isByProduct = false;
            // The statistics header goes in row 1 and the money sections start in row 2.
            // Statistics rows inserted later end up between the two.
            var rowIndexStartStatistics = 1;
            var rowIndexAfterStatistics = 2;
            // Columns 2, 3 and 4 hold the current period, last month and last year, matching
            // getColIdxForPeriod.
            var currencyCols = new[] { 2, 3, 4 };
            // Rows of the section totals. They are remembered so that formulas can reference them
            // after more rows have been written.
            var totIncomeRow = 0;
            var totLevyRow = 0;
            var totExpenseRow = 0;
            var totConfIncomeRow = 0;
            var gpRow = 0;
            // Conference income is reported only when Devices.MayExecuteApp(128) returns true and
            // at least one loaded product type, selected or not, is a conference type by any of
            // its three markers.
            var reportHasConfs = !await Devices.MayExecuteApp(128) ? false : mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.ConferenceRoom || PT.IsConference || PT.IsConferenceRoom);
            // Column 1 holds labels stored as text; the three value columns are right-aligned.
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 25);
            mExcelView.setColWidth(4, 25);
            // setFormats runs while mRow is 2, so its loop applies the "0" format only to row 1.
            mRow = rowIndexAfterStatistics;
            setFormats(currencyCols);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");
            // Room charges use onlyAccom true and pExcludeConferences true; rows are grouped by
            // product type and filtered to the selected products. Every grouped row is written,
            // even an all-zero one, because onlyAccom bypasses mayNotShow.
            getIncomeComparison("ProductID", "DateEffective", true, isByProduct, false, out decimal totPeriod1, out decimal totMonth1, out decimal totYear1,
            true, false);
            // getIncomeComparison starts its totals at 0 and only adds row sums, so this branch is
            // skipped only when the period total is exactly -1. Otherwise a bold total row is
            // written and its index is saved for the Total income formula. In the else branch the
            // last written row is used instead.
            if (totPeriod1 != new decimal(-1))
            {
                ++mRow;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total Room income");
                mExcelView.setCellValue(mRow, 2, totPeriod1);
                mExcelView.setCellValue(mRow, 3, totMonth1);
                mExcelView.setCellValue(mRow, 4, totYear1);
                totIncomeRow = mRow;
                ++mRow;
            }
            else
                totIncomeRow = mRow;
            // The conference section, and its term in Total income, appear only when
            // reportHasConfs is true.
            if (reportHasConfs)
            {
                // With onlyAccom, onlyExstra and pExcludeConferences all false,
                // getIncomeComparison keeps only ConferenceRoom-type products that match the
                // selected product filter.
                getIncomeComparison("ProductID", "DateEffective", false, isByProduct, false, out totPeriod1, out totMonth1, out totYear1,
                false, false);
                if (totPeriod1 != new decimal(-1))
                {
                    ++mRow;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Conference income");
                    mExcelView.setCellValue(mRow, 2, totPeriod1);
                    mExcelView.setCellValue(mRow, 3, totMonth1);
                    mExcelView.setCellValue(mRow, 4, totYear1);
                    totConfIncomeRow = mRow;
                    ++mRow;
                }
                else
                {
                    // The net effect of these three steps is that the cursor moves down one row
                    // and totConfIncomeRow is that row. For example, starting from 10 the cursor
                    // ends at 11 and totConfIncomeRow is 11.
                    ++mRow;
                    totConfIncomeRow = mRow++;
                    --mRow;
                }
            }
            // Extra charges: onlyExstra true keeps only Exstra-type products. pExcludeConferences
            // true makes getSelectedParametersString use the R alias, so complimentary
            // reservations are dropped from the reservation subquery unless they are included.
            getIncomeComparison("ProductID", "DateEffective", false, isByProduct, false, out totPeriod1, out totMonth1, out totYear1,
            true, true);
            if (totPeriod1 != new decimal(-1))
            {
                ++mRow;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total Extra income");
                mExcelView.setCellValue(mRow, 2, totPeriod1);
                mExcelView.setCellValue(mRow, 3, totMonth1);
                mExcelView.setCellValue(mRow, 4, totYear1);
                // totExpenseRow holds the Total Extra income row until the expenses section
                // reassigns it.
                totExpenseRow = mRow;
                ++mRow;
            }
            else
            {
                // Without a total row, the formula refers to the next row down, which nothing has
                // written to at this point.
                ++mRow;
                totExpenseRow = mRow;
            }
            // Leaves one blank row, then writes the Total income formulas across the three value
            // columns.
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total income");
            if (reportHasConfs)
            {
                // Each formula adds the same column of the room, conference and extra total rows,
                // so the cell stays a live sum in the sheet rather than a copied number.
                mExcelView.setCellFormula(mRow, 2, totIncomeRow, 2, "+", totConfIncomeRow, 2, "+", totExpenseRow, 2);
                mExcelView.setCellFormula(mRow, 3, totIncomeRow, 3, "+", totConfIncomeRow, 3, "+", totExpenseRow, 3);
                mExcelView.setCellFormula(mRow, 4, totIncomeRow, 4, "+", totConfIncomeRow, 4, "+", totExpenseRow, 4);
            }
            else
            {
                // Without conferences, only the room and extra totals are added.
                mExcelView.setCellFormula(mRow, 2, totIncomeRow, 2, "+", totExpenseRow, 2);
                mExcelView.setCellFormula(mRow, 3, totIncomeRow, 3, "+", totExpenseRow, 3);
                mExcelView.setCellFormula(mRow, 4, totIncomeRow, 4, "+", totExpenseRow, 4);
            }
            // gpRow remembers the Total income row; the GP formula and the All Income statistics
            // both read it.
            gpRow = mRow;
            // Stepping two rows leaves one blank row between sections; each later section repeats
            // this pattern.
            mRow = mRow + 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");
            // The six-argument overload passes onlyAccom false and pIsByProduct true. Levies are
            // therefore grouped per LevyID, and rows whose three amounts all round to zero are
            // skipped.
            getIncomeComparison("LevyID", "DateEffective", out decimal totPeriod2, out decimal totMonth2, out decimal totYear2, false);
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total levies");
            mExcelView.setCellValue(mRow, 2, totPeriod2);
            mExcelView.setCellValue(mRow, 3, totMonth2);
            mExcelView.setCellValue(mRow, 4, totYear2);
            totLevyRow = mRow;
            mRow = mRow + 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Expenses");
            // Expenses are grouped per ExpenseTypeID and filtered by DateEffective, like charges
            // and levies.
            getIncomeComparison("ExpenseTypeID", "DateEffective", out totPeriod2, out totMonth2, out totYear2, false);
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total expenses");
            mExcelView.setCellValue(mRow, 2, totPeriod2);
            mExcelView.setCellValue(mRow, 3, totMonth2);
            mExcelView.setCellValue(mRow, 4, totYear2);
            // totExpenseRow now points at Total expenses, which the GP formula reads.
            totExpenseRow = mRow;
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
            // Each GP cell gets formula text built from the names getCellName returns for the
            // Total income cell and the Total expenses cell of the same column, joined with + as
            // written.
            mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(gpRow, 2) + "+" + mExcelView.getCellName(totExpenseRow, 2) + ")");
            mExcelView.setCellFormula1(mRow, 3, "=(" + mExcelView.getCellName(gpRow, 3) + "+" + mExcelView.getCellName(totExpenseRow, 3) + ")");
            mExcelView.setCellFormula1(mRow, 4, "=(" + mExcelView.getCellName(gpRow, 4) + "+" + mExcelView.getCellName(totExpenseRow, 4) + ")");
            mRow = mRow + 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Refunds");
            // pIsRefunds true restricts payment types to the fixed refund IDs listed in
            // getIncomeComparison plus any type flagged ShowRefund.
            getIncomeComparison("PaymentTypeID", "DateEffective", out totPeriod2, out totMonth2, out totYear2, true);
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total expenses");
            mExcelView.setCellValue(mRow, 2, totPeriod2);
            mExcelView.setCellValue(mRow, 3, totMonth2);
            mExcelView.setCellValue(mRow, 4, totYear2);
            mRow = mRow + 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
            // Non-refund payments are filtered by DateCreated, so each payment falls in the period
            // in which it was captured.
            getIncomeComparison("PaymentTypeID", "DateCreated", out totPeriod2, out totMonth2, out totYear2, false);
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total payments recorded");
            mExcelView.setCellValue(mRow, 2, totPeriod2);
            mExcelView.setCellValue(mRow, 3, totMonth2);
            mExcelView.setCellValue(mRow, 4, totYear2);
            mRow = mRow + 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");
            // The same non-refund payments are filtered by BankDate instead.
            getIncomeComparison("PaymentTypeID", "BankDate", out totPeriod2, out totMonth2, out totYear2, false);
            ++mRow;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
            mExcelView.setCellValue(mRow, 2, totPeriod2);
            mExcelView.setCellValue(mRow, 3, totMonth2);
            mExcelView.setCellValue(mRow, 4, totYear2);
            // Reads each period's room income and Total income back from the sheet as text before
            // any statistics row is inserted, since reading after the insertion would hit shifted
            // rows. decimal.TryParse leaves 0 when the text does not parse.
            int colIdxForPeriod1 = getColIdxForPeriod(PeriodEnum.Current);
            decimal.TryParse(mExcelView.getCellText(totIncomeRow, colIdxForPeriod1), out totPeriod1);
            decimal.TryParse(mExcelView.getCellText(gpRow, colIdxForPeriod1), out decimal totAllIncomePeriod);
            int colIdxForPeriod2 = getColIdxForPeriod(PeriodEnum.LastMonth);
            decimal.TryParse(mExcelView.getCellText(totIncomeRow, colIdxForPeriod2), out totMonth1);
            decimal.TryParse(mExcelView.getCellText(gpRow, colIdxForPeriod2), out decimal totAllIncomeMonth);
            int colIdxForPeriod3 = getColIdxForPeriod(PeriodEnum.LastYear);
            decimal.TryParse(mExcelView.getCellText(totIncomeRow, colIdxForPeriod3), out totYear1);
            decimal.TryParse(mExcelView.getCellText(gpRow, colIdxForPeriod3), out decimal totAllIncomeYear);
            // Returns to row 1, which was left empty for the statistics header. The date-range
            // headers in columns 3 and 4 are stored as text.
            mRow = rowIndexStartStatistics;
            mExcelView.setCellFormatText(mRow, 3);
            mExcelView.setCellFormatText(mRow, 4);
            string lastMonthHeader = "";
            string lastYearHeader = "";
            // In a single-day report the end is exactly the end of the start day, so each header
            // shows one date. Otherwise each header shows a from-to range.
            if (mStartDate.ToEndOfDay().Equals(mEndDate))
            {
                // The format dd/MM/yyyy writes the day, month and year with two, two and four
                // digits.
                lastMonthHeader = mStartDate.AddMonths(-1).ToString("dd/MM/yyyy");
                lastYearHeader = mStartDate.AddYears(-1).ToString("dd/MM/yyyy");
            }
            else
            {
                // The last-month range ends at mLastMonthEnd. That can differ from the start moved
                // back one month plus the length of the current range.
                lastMonthHeader = mStartDate.AddMonths(-1).ToString("dd/MM/yyyy") + " to " + mLastMonthEnd.ToString("dd/MM/yyyy");
                lastYearHeader = mStartDate.AddYears(-1).ToString("dd/MM/yyyy") + " to " + mEndDate.AddYears(-1).ToString("dd/MM/yyyy");
            }
            // Registers row 1 with the sheet's column-headers range before it is filled with bold
            // labels.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Statistics");
            mExcelView.setCellValue(mRow, 2, "Period");
            mExcelView.setCellValue(mRow, 3, lastMonthHeader);
            mExcelView.setCellValue(mRow, 4, lastYearHeader);
            // getNextRow with Current inserts a row below the header and moves into it. The first
            // statistics row is therefore 2, and every money row shifts down.
            mRow = getNextRow(PeriodEnum.Current);
            // Each period restarts at this row. The Current pass inserts rows as it writes; the
            // LastMonth and LastYear passes step through those same rows and write only their own
            // column. The rows line up because which rows get written depends on the report
            // options and product types, not on the period.
            int statisticsStartRow = mRow;
            // Current must run first so that the rows exist for the other two passes.
            printStatistics(PeriodEnum.Current, totPeriod1, totAllIncomePeriod, statisticsStartRow);
            printStatistics(PeriodEnum.LastMonth, totMonth1, totAllIncomeMonth, statisticsStartRow);
            printStatistics(PeriodEnum.LastYear, totYear1, totAllIncomeYear, statisticsStartRow);
        }

        /// <summary>
        /// Gives the listed columns the sheet's currency format, then overrides every cell above
        /// mRow in those columns with "0". With mRow at 2 that covers only row 1, whose columns 3
        /// and 4 are later set to text.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (int col in pCols)
                mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            for (int pRow = 1; pRow < mRow; ++pRow)
            {
                foreach (int pCol in pCols)
                    mExcelView.setCellFormat(pRow, pCol, "0");
            }
        }

        /// <summary>
        /// Returns the numerator unchanged when the denominator is zero or negative, so statistics
        /// never throw DivideByZeroException. For example, 5000 / 0 gives 5000 and 5000 / 4 gives
        /// 1250.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator) => pNumerator / (pDenominator <= Decimal.Zero ? Decimal.One : pDenominator);

        /// <summary>
        /// Keeps each loaded product type whose ProductTypeID appears in the report's ProductTypes
        /// list, after two filters. Ghost types pass only with InclGhostRooms, and non-24-hour
        /// types pass only with InclHourlyRooms unless they are conference types. A TypeID listed
        /// twice adds the type twice. A null list on either side gives an empty selection, which
        /// leaves every room count at zero.
        /// </summary>
        private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
        {
            List<SdhProductTypeModel> selectedProductTypes = new List<SdhProductTypeModel>();
            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
                return new List<SdhProductTypeModel>();
            for (var typeIndex = 0; typeIndex < pAllProductTypes.Count; ++typeIndex)
            {
                if (mReportParams.InclGhostRooms || !pAllProductTypes[typeIndex].IsGhostRoom)
                {
                    if (mReportParams.InclHourlyRooms || pAllProductTypes[typeIndex].Is24Hours || (pAllProductTypes[typeIndex].IsConference || pAllProductTypes[typeIndex].IsConferenceRoom))
                    {
                        for (var selectedIndex = 0; selectedIndex < mReportParams.ProductTypes.Count; ++selectedIndex)
                        {
                            if (pAllProductTypes[typeIndex].ProductTypeID == mReportParams.ProductTypes[selectedIndex].TypeID)
                                selectedProductTypes.Add(pAllProductTypes[typeIndex]);
                        }
                    }
                }
            }
            return selectedProductTypes;
        }

        /// <summary>
        /// Moves the cursor down one row and returns it. Only the Current pass first inserts a new
        /// sheet row below the cursor, which grows the statistics block; the other passes reuse
        /// rows already inserted. The row is set to a regular font so statistics rows are not bold
        /// like the header.
        /// </summary>
        private int getNextRow(PeriodEnum pPeriodEnum = PeriodEnum.Current)
        {
            if (pPeriodEnum == PeriodEnum.Current)
                mExcelView.InsertRowsBelow(mRow, 1);
            ++mRow;
            mExcelView.setRowFontRegular(mRow);
            return mRow;
        }

        /// <summary>
        /// Maps the periods to value columns 2, 3 and 4; any value other than Current and LastMonth
        /// falls to column 4.
        /// </summary>
        private int getColIdxForPeriod(PeriodEnum pPeriodEnum)
        {
            if (pPeriodEnum == PeriodEnum.Current)
                return 2;
            return pPeriodEnum == PeriodEnum.LastMonth ? 3 : 4;
        }

        /// <summary>
        /// Counts whole days inclusively. With the start at midnight and the end at 23:59:59, a
        /// range from the 1st to the 7th differs by 6 days plus hours, so .Days is 6 and the result
        /// is 7. Non-positive results become 1, so each daily loop runs at least once.
        /// </summary>
        private int getDaysInPeriod(PeriodEnum pPeriodEnum)
        {
            int days = (mEndDate - mStartDate).Days + 1;
            if (days <= 0)
                days = 1;
            switch (pPeriodEnum)
            {
                case PeriodEnum.LastMonth:
                    // The last-month window runs from the start moved back one month to
                    // mLastMonthEnd, so its length can differ from the current period when the
                    // months differ in length.
                    days = (mLastMonthEnd - mStartDate.AddMonths(-1)).Days + 1;
                    if (days <= 0)
                    {
                        days = 1;
                        break;
                    }
                    break;
                case PeriodEnum.LastYear:
                    // Moving both ends back a year keeps the length the same, except around 29
                    // February, which AddYears moves to 28 February.
                    days = (mEndDate.AddYears(-1) - mStartDate.AddYears(-1)).Days + 1;
                    if (days <= 0)
                    {
                        days = 1;
                        break;
                    }
                    break;
            }
            return days;
        }

        /// <summary>
        /// Returns the day pDaysToAdd after the start of the chosen period, at midnight because
        /// mStartDate has no time part. For example, LastMonth with 3 gives the start date one
        /// month back plus 3 days.
        /// </summary>
        private DateTime getPeriodDateVal(PeriodEnum pPeriodEnum, int pDaysToAdd) => pPeriodEnum != PeriodEnum.Current ? (pPeriodEnum != PeriodEnum.LastMonth ? mStartDate.AddYears(-1).AddDays(pDaysToAdd) : mStartDate.AddMonths(-1).AddDays(pDaysToAdd)) : mStartDate.AddDays(pDaysToAdd);

        /// <summary>
        /// Writes one column of statistics for a period, from pStartRow down. All counts are
        /// gathered first. Room and bed capacities are room-nights and bed-nights, and sold counts
        /// add up the reservations found on each day, so both scale with the period length.
        /// </summary>
        private void printStatistics(PeriodEnum pPeriodEnum, decimal pTotalRoomIncome, decimal pTotalIncome, int pStartRow)
        {
            mRow = pStartRow;
            int colIdxForPeriod = getColIdxForPeriod(pPeriodEnum);
            getTotalRooms(pPeriodEnum, out int outTotalRooms, out int outTotalBeds);
            getTotalGhostRooms(pPeriodEnum, out int outTotalGhostRooms, out int outTotalGhostBeds);
            getTotalHourlyRooms(pPeriodEnum, out int outTotalHourlyRooms, out int outTotalHourlyBeds);
            getTotalBlockedRooms(pPeriodEnum, out int outTotalBlockedRooms, out int outTotalBlockedBeds);
            getTotalSoldRooms(pPeriodEnum, out int outTotalSoldRooms, out int outTotalSoldBeds, out int outTotalUnSoldBeds);
            getTotalSoldComplimentaryRooms(pPeriodEnum, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds);
            getTotalSoldGhostRooms(pPeriodEnum, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds);
            getTotalSoldHourlyRooms(pPeriodEnum, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds);
            mExcelView.setCellValue(mRow, 1, "No. of Days");
            mExcelView.setCellValue(mRow, colIdxForPeriod, getDaysInPeriod(pPeriodEnum));
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Rooms");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalRooms);
            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalGhostRooms);
                mRow = getNextRow(pPeriodEnum);
            }
            mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalBlockedRooms);
            mRow = getNextRow(pPeriodEnum);
            // getTotalRooms counts ghost types too, so they are taken out here along with blocked
            // rooms. For example, 10 rooms over 7 days is 70; less 7 ghost and 3 blocked
            // room-nights leaves 60.
            int roomsAvailable = outTotalRooms - outTotalGhostRooms - outTotalBlockedRooms;
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
            mExcelView.setCellValue(mRow, colIdxForPeriod, roomsAvailable);
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldRooms);
            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldGhostRooms);
                mRow = getNextRow(pPeriodEnum);
            }
            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldComplRooms);
                mRow = getNextRow(pPeriodEnum);
            }
            // A second step leaves a blank row before the bed figures.
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Beds");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalBeds);
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Guests");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldBeds);
            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldComplBeds);
                mRow = getNextRow(pPeriodEnum);
            }
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldGhostBeds);
                mRow = getNextRow(pPeriodEnum);
            }
            mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalUnSoldBeds);
            mRow = getNextRow(pPeriodEnum);
            // Available beds are total bed-nights less guest-nights, less complimentary guests and
            // ghost guests when those options are shown.
            int availableBeds = outTotalBeds - outTotalSoldBeds;
            if (mReportParams.InclComplimentaryTypes)
                availableBeds -= outTotalSoldComplBeds;
            if (mReportParams.InclGhostRooms)
                availableBeds -= outTotalSoldGhostBeds;
            mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
            mExcelView.setCellValue(mRow, colIdxForPeriod, availableBeds);
            // A second step leaves a blank row before the currency rows.
            mRow = getNextRow(pPeriodEnum);
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Average Room Rate");
            // The Average Room Rate divides room income by paid plus complimentary room-nights
            // sold. With none sold, getSafeDivisionResult returns the income unchanged.
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalRoomIncome, outTotalSoldRooms + outTotalSoldComplRooms));
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
            // Both RevPAR rows divide by the rooms available to sell: one divides room income, the
            // other Total income.
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalRoomIncome, roomsAvailable));
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalIncome, roomsAvailable));
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
            // The RevPOR rows divide by paid plus complimentary room-nights sold, the same
            // denominator as the average rate.
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalRoomIncome, outTotalSoldRooms + outTotalSoldComplRooms));
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalIncome, outTotalSoldRooms + outTotalSoldComplRooms));
            mRow = getNextRow(pPeriodEnum);
            // The guest count for per-guest income adds complimentary and ghost guests only when
            // the matching option is set.
            Decimal guests = outTotalSoldBeds;
            if (mReportParams.InclComplimentaryTypes)
                guests += outTotalSoldComplBeds;
            if (mReportParams.InclGhostRooms)
                guests += outTotalSoldGhostBeds;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalRoomIncome, guests));
            mRow = getNextRow(pPeriodEnum);
            // Recomputed with the same rule for the All Income row.
            guests = outTotalSoldBeds;
            if (mReportParams.InclComplimentaryTypes)
                guests += outTotalSoldComplBeds;
            if (mReportParams.InclGhostRooms)
                guests += outTotalSoldGhostBeds;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
            mExcelView.setCellValue(mRow, colIdxForPeriod, getSafeDivisionResult(pTotalIncome, guests));
            mRow = getNextRow(pPeriodEnum);
            // Occupancy cells are text: the ratio times 100, rounded to two places, with a %
            // appended. For example, 45 sold plus 3 complimentary over 60 available gives 80
            // percent.
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
            mExcelView.setCellValue(mRow, colIdxForPeriod, string.Format("{0}%", (Math.Round(getSafeDivisionResult(outTotalSoldRooms + outTotalSoldComplRooms, roomsAvailable) * new decimal(100), 2))));
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
            // Bed occupancy compares paid guests only against total bed-nights.
            mExcelView.setCellValue(mRow, colIdxForPeriod, string.Format("{0}%", (Math.Round(getSafeDivisionResult(outTotalSoldBeds, outTotalBeds) * new decimal(100), 2))));
            // Two steps leave a blank row, and the cursor sits where the hourly rows start if they
            // are written.
            mRow = getNextRow(pPeriodEnum);
            mRow = getNextRow(pPeriodEnum);
            // The hourly rows appear only when hourly rooms are included and at least one loaded
            // product type is not 24-hour; otherwise the column ends after the spacer rows.
            if (!mReportParams.InclHourlyRooms || !mProductTypes.Any(PT => !PT.Is24Hours))
                return;
            mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalHourlyRooms);
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldHourlyRooms);
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
            mExcelView.setCellValue(mRow, colIdxForPeriod, outTotalSoldHourlyBeds);
            mRow = getNextRow(pPeriodEnum);
        }

        /// <summary>
        /// Counts capacity. Each active product of a selected, active, 24-hour accommodation type
        /// that is not a conference type adds one room and the type's MaxPax beds, then both sums
        /// are multiplied by the period's days. For example, two products of a type with MaxPax 3
        /// over 7 days give 14 rooms and 42 beds. Ghost types are included. A null product cache
        /// leaves both at zero.
        /// </summary>
        private void getTotalRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalRooms,
          out int outTotalBeds)
        {
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            outTotalRooms = 0;
            outTotalBeds = 0;
            List<SdhProductTypeModel> list = mSelectedProductTypes.ToList();
            if (list == null || BelraBex.SdlCache.Products == null)
                return;
            foreach (SdhProductTypeModel sdhProductTypeModel in list)
            {
                if (sdhProductTypeModel.IsActive && sdhProductTypeModel.Is24Hours && !sdhProductTypeModel.IsConferenceRoom && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation && !sdhProductTypeModel.IsConference)
                {
                    foreach (SdhProductModel sdhProductModel in BelraBex.SdlCache.Products)
                    {
                        if (sdhProductModel.IsActive && sdhProductTypeModel.ProductTypeID == sdhProductModel.ProductTypeID)
                        {
                            ++outTotalRooms;
                            outTotalBeds += sdhProductTypeModel.MaxPax;
                        }
                    }
                }
            }
            outTotalRooms *= daysInPeriod;
            outTotalBeds *= daysInPeriod;
        }

        /// <summary>
        /// The same capacity count restricted to ghost types, so its result is part of
        /// getTotalRooms' result.
        /// </summary>
        private void getTotalGhostRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalRooms,
          out int outTotalBeds)
        {
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            outTotalRooms = 0;
            outTotalBeds = 0;
            List<SdhProductTypeModel> list = mSelectedProductTypes.ToList();
            if (list == null || BelraBex.SdlCache.Products == null)
                return;
            foreach (SdhProductTypeModel sdhProductTypeModel in list)
            {
                if (sdhProductTypeModel.IsActive && !sdhProductTypeModel.IsConferenceRoom && (!sdhProductTypeModel.IsConference && sdhProductTypeModel.IsGhostRoom) && (sdhProductTypeModel.Is24Hours && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation))
                {
                    foreach (SdhProductModel sdhProductModel in BelraBex.SdlCache.Products)
                    {
                        if (sdhProductModel.IsActive && sdhProductTypeModel.ProductTypeID == sdhProductModel.ProductTypeID)
                        {
                            ++outTotalRooms;
                            outTotalBeds += sdhProductTypeModel.MaxPax;
                        }
                    }
                }
            }
            outTotalRooms *= daysInPeriod;
            outTotalBeds *= daysInPeriod;
        }

        /// <summary>
        /// The same capacity count for accommodation types that are neither 24-hour nor conference
        /// types.
        /// </summary>
        private void getTotalHourlyRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalHourlyRooms,
          out int outTotalHourlyBeds)
        {
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;
            List<SdhProductTypeModel> list = mSelectedProductTypes.ToList();
            if (list == null || BelraBex.SdlCache.Products == null)
                return;
            foreach (SdhProductTypeModel sdhProductTypeModel in list)
            {
                if (sdhProductTypeModel.IsActive && !sdhProductTypeModel.IsConferenceRoom && (!sdhProductTypeModel.IsConference && !sdhProductTypeModel.Is24Hours) && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation)
                {
                    foreach (SdhProductModel sdhProductModel in BelraBex.SdlCache.Products)
                    {
                        if (sdhProductModel.IsActive && sdhProductTypeModel.ProductTypeID == sdhProductModel.ProductTypeID)
                        {
                            ++outTotalHourlyRooms;
                            outTotalHourlyBeds += sdhProductTypeModel.MaxPax;
                        }
                    }
                }
            }
            outTotalHourlyRooms *= daysInPeriod;
            outTotalHourlyBeds *= daysInPeriod;
        }

        /// <summary>
        /// Counts blocked room-nights. For each day of the period, one query finds active
        /// reservations with Block status that cover that day and are not conference, no-show or
        /// temporary. Each found reservation whose product type is a selected 24-hour, non-ghost
        /// accommodation type adds one room and the type's MaxPax beds.
        /// </summary>
        private void getTotalBlockedRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalBlockedRooms,
          out int outTotalBlockedBeds)
        {
            outTotalBlockedRooms = 0;
            outTotalBlockedBeds = 0;
            // An empty selection uses "IN (NULL)", which matches no rows.
            string productTypeIDs = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";
            // A reservation covers a day when it arrives on or before that day's midnight and
            // departs after it. One arriving on day 1 and departing on day 3 therefore counts on
            // days 1 and 2.
            string pSQLString = "SELECT ProductID FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationStatusID=" + (int)ReservationStatuses.Block + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            // One database query per day; each query's Result is waited on before the next day
            // starts.
            for (int pDaysToAdd = 0; pDaysToAdd < daysInPeriod; ++pDaysToAdd)
            {
                List<DBParam> pParams = new List<DBParam>();
                // Both parameters get the same midnight value of the day being counted.
                DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, pDaysToAdd);
                pParams.Add(new DBParam
                {
                    Name = "@DateArrival",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                pParams.Add(new DBParam
                {
                    Name = "@DateDepart",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                DataSet dataSet = HelperClass.GetDataSet2(pSQLString, pParams).Result;
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet).Rows)
                {
                    // The product's type is looked up again in C#, so the row counts only if that
                    // type passes the same filters as the capacity counts. A type missing from
                    // mProductTypes is ignored.
                    int productID = DBUtils.SQLObjectGetId(dataRow[0]);
                    int productTypeId = SdhProduct.GetProductTypeID(productID);
                    SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);

                    if (sdhProductTypeModel != null && 
                        (!sdhProductTypeModel.IsConferenceRoom && !sdhProductTypeModel.IsConference) &&
                        sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation && !sdhProductTypeModel.IsGhostRoom &&
                        sdhProductTypeModel.Is24Hours && mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId))
                    {
                        ++outTotalBlockedRooms;
                        outTotalBlockedBeds += sdhProductTypeModel.MaxPax;
                    }
                }
            }
        }

        /// <summary>
        /// Counts paid occupancy. Per day it finds active, non-conference reservations that are
        /// neither blocked nor complimentary, cover the day and use products of the selected types.
        /// Each kept reservation adds one room-night, its adult and child total as guests, and
        /// MaxPax less that total as unsold beds.
        /// </summary>
        private void getTotalSoldRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalSoldRooms,
          out int outTotalSoldBeds,
          out int outTotalUnSoldBeds)
        {
            outTotalSoldRooms = 0;
            outTotalSoldBeds = 0;
            outTotalUnSoldBeds = 0;
            string productTypeIDs = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";
            string pSQLString = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationStatusID <> " + (int)ReservationStatuses.Block + " AND ReservationTypeID <> " + (int)ReservationTypes.Complimentary + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            for (int pDaysToAdd = 0; pDaysToAdd < daysInPeriod; ++pDaysToAdd)
            {
                List<DBParam> pParams = new List<DBParam>();
                DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, pDaysToAdd);
                pParams.Add(new DBParam
                {
                    Name = "@DateArrival",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                pParams.Add(new DBParam
                {
                    Name = "@DateDepart",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                DataSet dataSet = HelperClass.GetDataSet2(pSQLString, pParams).Result;
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet).Rows)
                {
                    int productID = DBUtils.SQLObjectGetId(dataRow[0]);
                    // When DBUtils.SQLObjectGetId returns -1 for the summed guest column, the
                    // guest count is 0; otherwise the value is converted with Convert.ToInt16.
                    int pax = DBUtils.SQLObjectGetId(dataRow[1]) != -1 ? Convert.ToInt16(dataRow[1]) : 0;
                    int productTypeId = SdhProduct.GetProductTypeID(productID);
                    SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);

                    if (sdhProductTypeModel != null && 
                        !sdhProductTypeModel.IsConferenceRoom &&
                        !sdhProductTypeModel.IsConference && 
                        sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation &&
                        !sdhProductTypeModel.IsGhostRoom && 
                        sdhProductTypeModel.Is24Hours && 
                        mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId))
                    {
                        ++outTotalSoldRooms;
                        outTotalSoldBeds += pax;
                        // A reservation with more guests than MaxPax lowers this total.
                        outTotalUnSoldBeds += sdhProductTypeModel.MaxPax - pax;
                    }
                }
            }
        }

        /// <summary>
        /// The same daily count as getTotalSoldRooms, but only for complimentary reservations and
        /// without unsold beds.
        /// </summary>
        private void getTotalSoldComplimentaryRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalSoldComplRooms,
          out int outTotalSoldComplBeds)
        {
            outTotalSoldComplRooms = 0;
            outTotalSoldComplBeds = 0;
            string productTypeIDs = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";
            string pSQLString = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationTypeID = " + (int)ReservationTypes.Complimentary + " AND ReservationStatusID <> " + (int)ReservationStatuses.Block + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            for (int pDaysToAdd = 0; pDaysToAdd < daysInPeriod; ++pDaysToAdd)
            {
                List<DBParam> pParams = new List<DBParam>();
                DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, pDaysToAdd);
                pParams.Add(new DBParam
                {
                    Name = "@DateArrival",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                pParams.Add(new DBParam
                {
                    Name = "@DateDepart",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                DataSet dataSet = HelperClass.GetDataSet2(pSQLString, pParams).Result;
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet).Rows)
                {
                    int productID = DBUtils.SQLObjectGetId(dataRow[0]);
                    int pax = DBUtils.SQLObjectGetId(dataRow[1]) != -1 ? Convert.ToInt16(dataRow[1]) : 0;
                    int productTypeId = SdhProduct.GetProductTypeID(productID);
                    SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);

                    if (sdhProductTypeModel != null &&
                        !sdhProductTypeModel.IsConferenceRoom &&
                        !sdhProductTypeModel.IsConference &&
                        sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation &&
                        !sdhProductTypeModel.IsGhostRoom &&
                        sdhProductTypeModel.Is24Hours &&
                        mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId))
                    {
                        ++outTotalSoldComplRooms;
                        outTotalSoldComplBeds += pax;
                    }
                }
            }
        }

        /// <summary>
        /// Daily count of non-blocked reservations on ghost types. Unlike the other sold counts, it
        /// keeps complimentary reservations and any ghost type, whether 24-hour or not.
        /// </summary>
        private void getTotalSoldGhostRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalSoldGhostRooms,
          out int outTotalSoldGhostBeds)
        {
            outTotalSoldGhostRooms = 0;
            outTotalSoldGhostBeds = 0;
            string productTypeIDs = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";
            string pSQLString = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationStatusID <> " + (int)ReservationStatuses.Block + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            for (int pDaysToAdd = 0; pDaysToAdd < daysInPeriod; ++pDaysToAdd)
            {
                List<DBParam> pParams = new List<DBParam>();
                DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, pDaysToAdd);
                pParams.Add(new DBParam
                {
                    Name = "@DateArrival",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                pParams.Add(new DBParam
                {
                    Name = "@DateDepart",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                DataSet dataSet = HelperClass.GetDataSet2(pSQLString, pParams).Result;
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet).Rows)
                {
                    int productID = DBUtils.SQLObjectGetId(dataRow[0]);
                    int pax = DBUtils.SQLObjectGetId(dataRow[1]) != -1 ? Convert.ToInt16(dataRow[1]) : 0;
                    int productTypeId = SdhProduct.GetProductTypeID(productID);
                    SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);

                    if (sdhProductTypeModel != null && 
                        !sdhProductTypeModel.IsConferenceRoom &&
                        !sdhProductTypeModel.IsConference && 
                        sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation && 
                        mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId) && 
                        (sdhProductTypeModel.IsGhostRoom || sdhProductTypeModel.IsGhostRoom && !sdhProductTypeModel.Is24Hours))
                    {
                        ++outTotalSoldGhostRooms;
                        outTotalSoldGhostBeds += pax;
                    }
                }
            }
        }

        /// <summary>
        /// Daily count of non-blocked reservations on non-ghost accommodation types that are not
        /// 24-hour.
        /// </summary>
        private void getTotalSoldHourlyRooms(
          PeriodEnum pPeriodEnum,
          out int outTotalSoldHourlyRooms,
          out int outTotalSoldHourlyBeds)
        {
            outTotalSoldHourlyRooms = 0;
            outTotalSoldHourlyBeds = 0;
            string productTypeIDs = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";
            // The extra OR branch also catches reservations that arrive and depart exactly at the
            // day's midnight value, which the covering test alone excludes.
            string pSQLString = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND ((DateArrival<=@DateArrival AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart)) AND ReservationStatusID <> " + (int)ReservationStatuses.Block + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
            int daysInPeriod = getDaysInPeriod(pPeriodEnum);
            for (int pDaysToAdd = 0; pDaysToAdd < daysInPeriod; ++pDaysToAdd)
            {
                List<DBParam> pParams = new List<DBParam>();
                DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, pDaysToAdd);
                pParams.Add(new DBParam
                {
                    Name = "@DateArrival",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                pParams.Add(new DBParam
                {
                    Name = "@DateDepart",
                    DBType = DbType.DateTime,
                    Value = periodDateVal
                });
                DataSet dataSet = HelperClass.GetDataSet2(pSQLString, pParams).Result;
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(dataSet).Rows)
                {
                    int productID = DBUtils.SQLObjectGetId(dataRow[0]);
                    int pax = DBUtils.SQLObjectGetId(dataRow[1]) != -1 ? Convert.ToInt16(dataRow[1]) : 0;
                    int productTypeId = SdhProduct.GetProductTypeID(productID);
                    SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);

                    if (sdhProductTypeModel != null && 
                        !sdhProductTypeModel.IsConferenceRoom &&
                        !sdhProductTypeModel.IsConference && 
                        sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Accommodation && 
                        !sdhProductTypeModel.IsGhostRoom &&
                        mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId) && 
                        !sdhProductTypeModel.Is24Hours)
                    {
                        ++outTotalSoldHourlyRooms;
                        outTotalSoldHourlyBeds += pax;
                    }
                }
            }
        }

        /// <summary>
        /// Shortcut for the non-product sections. It forwards with onlyAccom false and pIsByProduct
        /// true, and leaves pExcludeConferences and onlyExstra false.
        /// </summary>
        private void getIncomeComparison(
          string IDFieldName,
          string DateFieldName,
          out decimal totalPeriod,
          out decimal totalLastMonth,
          out decimal totalLastYear,
          bool pIsRefunds)
        {
            getIncomeComparison(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPeriod, out totalLastMonth, out totalLastYear);
        }

        /// <summary>
        /// Builds and runs one SQL query that groups non-cancelled transactions by IDFieldName, or
        /// by product type for product charges. Correlated subqueries return three sums per group,
        /// one per period window on DateFieldName. Each group with a non-zero amount, or every
        /// group when onlyAccom is set, becomes a sheet row below mRow labelled from the cache. Its
        /// amounts are added to the three out totals.
        /// </summary>
        private void getIncomeComparison(
          string IDFieldName,
          string DateFieldName,
          bool onlyAccom,
          bool pIsByProduct,
          bool pIsRefunds,
          out decimal totalPeriod,
          out decimal totalLastMonth,
          out decimal totalLastYear,
          bool pExcludeConferences = false,
          bool onlyExstra = false)
        {
            var fieldID = -1;
            var prodTypeID = -1;
            decimal thisPeriod, lastMonth, lastYear;
            var sumSQL = "";
            var selectSQL = "";
            // Totals start at zero, so a section with no rows reports zeros.
            totalLastYear = totalLastMonth = totalPeriod = 0.0M;
            try
            {
                // ShowAmountsVatIncl selects the gross Amount; otherwise Tax1 is subtracted from
                // each transaction.
                if (mReportParams.ShowAmountsVatIncl)
                    sumSQL = "SELECT SUM(sumTrans.Amount)";
                else
                    sumSQL = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                // For product-type grouping, the subquery matches transactions whose product has
                // the outer row's ProductTypeID. Otherwise it matches the same ID value as the
                // outer transaction.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                    sumSQL += " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                else
                    sumSQL = sumSQL + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                    selectSQL = "SELECT SdlProducts.ProductTypeID,";
                else
                    selectSQL = "SELECT SdTransactions_1." + IDFieldName + ",";
                // The three subqueries differ only in the date window: @PeriodStart to @PeriodEnd,
                // @LastMonthStart to @LastMonthEnd, and @LastYearStart to @LastYearEnd, with both
                // ends inclusive.
                selectSQL = selectSQL + "(" + sumSQL + " AND sumTrans." + DateFieldName + " >= @PeriodStart AND sumTrans." + DateFieldName + " <= @PeriodEnd)," + "(" + sumSQL + " AND sumTrans." + DateFieldName + " >= @LastMonthStart AND sumTrans." + DateFieldName + " <= @LastMonthEnd)," + "(" + sumSQL + " AND sumTrans." + DateFieldName + " >= @LastYearStart AND sumTrans." + DateFieldName + " <= @LastYearEnd) FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
                // Product sections join products and product types so the type filters below can
                // read ProductTypeType.
                if (IDFieldName.ToLower() == "productid")
                    selectSQL += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                var strSQL = selectSQL + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";
                // The alias decides where the product filter points: SdTransactions_1 for room and
                // conference charges, and R, the reservation subquery, for extra charges. The
                // complimentary exclusion is added only with R.
                var selectedParametersString = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                if (!string.IsNullOrEmpty(selectedParametersString.Trim()))
                {
                    // Removes the leading " AND" so the filter can sit inside the subquery as an
                    // OR alternative. For example, " AND (R.ProductID = 5)" becomes " (R.ProductID
                    // = 5)".
                    selectedParametersString = selectedParametersString.Substring(4, selectedParametersString.Length - 4);
                    // Transactions without a reservation always pass. Those with one pass when the
                    // subquery finds their reservation; its alternatives include conference
                    // reservations and the product filter.
                    strSQL = strSQL + " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR  (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + selectedParametersString + ")))";
                }
                if (IDFieldName.ToLower() == "productid")
                {
                    // Room charges keep Room-type products and must also match the selected
                    // product filter. Extra charges keep Exstra types, and conference charges keep
                    // ConferenceRoom types plus the product filter. With pExcludeConferences true
                    // and neither flag set, no type filter is added.
                    if (onlyAccom)
                    {
                        strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Room + ")";
                        // Putting " AND" back in front of the trimmed filter restores " AND (…)"
                        // for use in the outer WHERE.
                        if (!string.IsNullOrEmpty(selectedParametersString.Trim()))
                            strSQL = strSQL + " AND" + selectedParametersString;
                    }
                    else if (onlyExstra)
                        strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.Exstra + ")";
                    else if (!pExcludeConferences)
                    {
                        strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + (int)ProductTypeTypes.ConferenceRoom + ")";
                        if (!string.IsNullOrEmpty(selectedParametersString.Trim()))
                            strSQL = strSQL + " AND" + selectedParametersString;
                    }
                }
                // Payment sections split on refund types. pIsRefunds keeps the fixed IDs listed
                // here plus types flagged ShowRefund; the other case keeps every remaining payment
                // type.
                if (IDFieldName.ToLower() == "paymenttypeid")
                {
                    if (pIsRefunds)
                        strSQL = strSQL + " AND ((SdTransactions_1.PaymentTypeID = " + 25 + ") OR (SdTransactions_1.PaymentTypeID = " + 29 + ") OR (SdTransactions_1.PaymentTypeID = " + 27 + ") OR (SdTransactions_1.PaymentTypeID = " + 28 + ") OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    else
                        strSQL = strSQL + " AND ((SdTransactions_1.PaymentTypeID <> " + 25 + ") AND (SdTransactions_1.PaymentTypeID <> " + 29 + ") AND (SdTransactions_1.PaymentTypeID <> " + 27 + ") AND (SdTransactions_1.PaymentTypeID <> " + 28 + ") AND (SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                }
                // Grouping matches the first selected column, so each result row is one ID with
                // its three sums, ordered by ID.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                    strSQL += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                else
                    strSQL = strSQL + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                // The six window bounds are the current range, the range moved back a month but
                // ending at mLastMonthEnd, and the range moved back a year.
                List<DBParam> pParams = new List<DBParam>();
                DBParam dbParam1 = new DBParam();
                dbParam1.Name = "@PeriodStart";
                dbParam1.DBType = DbType.DateTime;
                dbParam1.Value = mStartDate;
                pParams.Add(dbParam1);
                DBParam dbParam2 = new DBParam();
                dbParam2.Name = "@PeriodEnd";
                dbParam2.DBType = DbType.DateTime;
                dbParam2.Value = mEndDate;
                pParams.Add(dbParam2);
                DBParam dbParam3 = new DBParam();
                dbParam3.Name = "@LastMonthStart";
                dbParam3.DBType = DbType.DateTime;
                dbParam3.Value = mStartDate.AddMonths(-1);
                pParams.Add(dbParam3);
                DBParam dbParam4 = new DBParam();
                dbParam4.Name = "@LastMonthEnd";
                dbParam4.Value = mLastMonthEnd;
                pParams.Add(dbParam4);
                DBParam dbParam5 = new DBParam();
                dbParam5.Name = "@LastYearStart";
                dbParam5.DBType = DbType.DateTime;
                dbParam5.Value = mStartDate.AddYears(-1);
                pParams.Add(dbParam5);
                DBParam dbParam6 = new DBParam();
                dbParam6.Name = "@LastYearEnd";
                dbParam6.DBType = DbType.DateTime;
                dbParam6.Value = mEndDate.AddYears(-1);
                pParams.Add(dbParam6);
                // Each result row has the ID in column 0 and the three sums in columns 1 to 3; the
                // query's Result is waited on synchronously.
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, pParams).Result).Rows)
                {
                    if (IDFieldName == "ProductID")
                    {
                        if (pIsByProduct)
                        {
                            fieldID = DBUtils.SQLObjectGetId(row[0]);
                            thisPeriod = DBUtils.SQLObjectGetDecimal(row[1]);
                            lastMonth = DBUtils.SQLObjectGetDecimal(row[2]);
                            lastYear = DBUtils.SQLObjectGetDecimal(row[3]);
                            // mayNotShow hides groups whose three amounts all round to zero,
                            // unless onlyAccom forces every group to appear.
                            if (!mayNotShow(thisPeriod, lastMonth, lastYear) || onlyAccom)
                            {
                                ++mRow;
                                // The label is Name - Description from the cache. If the cache has
                                // no entry for the ID, Find returns null and reading Name throws,
                                // which the catch below rewraps.
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlCache.Products.Find(P => P.ProductID == fieldID).Name + " - " + BelraBex.SdlCache.Products.Find(P => P.ProductID == fieldID).Description);
                                mExcelView.setCellValue(mRow, 2, thisPeriod);
                                mExcelView.setCellValue(mRow, 3, lastMonth);
                                mExcelView.setCellValue(mRow, 4, lastYear);
                                totalPeriod += thisPeriod;
                                totalLastMonth += lastMonth;
                                totalLastYear += lastYear;
                            }
                        }
                        else
                        {
                            prodTypeID = DBUtils.SQLObjectGetId(row[0]);
                            thisPeriod = DBUtils.SQLObjectGetDecimal(row[1]);
                            lastMonth = DBUtils.SQLObjectGetDecimal(row[2]);
                            lastYear = DBUtils.SQLObjectGetDecimal(row[3]);
                            if (onlyAccom || !mayNotShow(thisPeriod, lastMonth, lastYear))
                            {
                                ++mRow;
                                // Product-type rows are labelled from SdlCache.ProductTypes in the
                                // same way.
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlCache.ProductTypes.Find(PT => PT.ProductTypeID == prodTypeID).Name + " - " + BelraBex.SdlCache.ProductTypes.Find(PT => PT.ProductTypeID == prodTypeID).Description);
                                mExcelView.setCellValue(mRow, 2, thisPeriod);
                                mExcelView.setCellValue(mRow, 3, lastMonth);
                                mExcelView.setCellValue(mRow, 4, lastYear);
                                totalPeriod += thisPeriod;
                                totalLastMonth += lastMonth;
                                totalLastYear += lastYear;
                            }
                        }
                    }
                    else
                    {
                        fieldID = DBUtils.SQLObjectGetId(row[0]);
                        thisPeriod = DBUtils.SQLObjectGetDecimal(row[1]);
                        lastMonth = DBUtils.SQLObjectGetDecimal(row[2]);
                        lastYear = DBUtils.SQLObjectGetDecimal(row[3]);
                        if (!mayNotShow(thisPeriod, lastMonth, lastYear))
                        {
                            ++mRow;
                            // The label source follows the ID column; an unrecognised column name
                            // gets an empty label.
                            if (IDFieldName == "LevyID")
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlCache.Levies.Find(L => L.mLevyID == fieldID).mName + " - " + BelraBex.SdlCache.Levies.Find(L => L.mLevyID == fieldID).mDescription);
                            else if (IDFieldName == "ExpenseTypeID")
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == fieldID).Name + " - " + BelraBex.SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == fieldID).Description);
                            else if (IDFieldName == "PaymentTypeID")
                                mExcelView.setCellValue(mRow, 1, BelraBex.SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == fieldID).Name + " - " + BelraBex.SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == fieldID).Description);
                            else
                                mExcelView.setCellValue(mRow, 1, "");
                            mExcelView.setCellValue(mRow, 2, thisPeriod);
                            mExcelView.setCellValue(mRow, 3, lastMonth);
                            mExcelView.setCellValue(mRow, 4, lastYear);
                            totalPeriod += thisPeriod;
                            totalLastMonth += lastMonth;
                            totalLastYear += lastYear;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original exception as InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds an SQL fragment starting with " AND" that limits ProductID to active products of
        /// selected Accommodation or ConferenceRoom types. For alias R that gives, e.g., " AND
        /// (R.ProductID = 5 OR R.ProductID = 9)". With no matching products it becomes " AND
        /// R.ProductID IS NULL". When complimentary types are excluded and the alias is not the
        /// transactions table, a clause excluding complimentary reservations is appended.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias)
        {
            var inclComplimentaryTypes = mReportParams.InclComplimentaryTypes;
            string retVal = "";
            // A non-blank alias gets its dot here, so an empty alias yields bare column names.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
                pTableAlias += ".";
            if (mSelectedProductTypes.Count > 0)
            {
                foreach (var P in BelraBex.SdlCache.Products)
                {
                    if (P.IsActive)
                    {
                        var thisPT = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == P.ProductTypeID);
                        if (thisPT != null)
                        {
                            if (thisPT.ProductTypeType == ProductTypeTypes.Accommodation || thisPT.ProductTypeType == ProductTypeTypes.ConferenceRoom)
                            {
                                // With mIncludeConf true, as the entry point sets it,
                                // conference-room products are kept as well.
                                if (mIncludeConf || !thisPT.IsConferenceRoom)
                                {
                                    // Only products whose type is in the selection are listed;
                                    // each one adds an equality followed by " OR ".
                                    if (mSelectedProductTypes.Any(pt => pt.ProductTypeID == P.ProductTypeID))
                                        retVal += pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
                                }
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(retVal.Trim()))
            {
                // Drops the trailing " OR " (four characters) and wraps the list in parentheses
                // behind " AND".
                retVal = retVal.Substring(0, retVal.Length - 4);
                retVal = " AND (" + retVal + ")";
            }
            else
                retVal = " AND " + pTableAlias + "ProductID IS NULL";
            // The complimentary exclusion refers to a reservation column, so it is added only for
            // an alias other than the transactions table.
            if (!inclComplimentaryTypes && !pTableAlias.Contains("SdTransactions"))
                retVal = retVal + " AND " + pTableAlias + "ReservationTypeID <>" + (int)ReservationTypes.Complimentary;
            return retVal;
        }

        /// <summary>
        /// True when all three amounts round to 0.00. Decimal.Round rounds halves to even, so 0.005
        /// rounds to 0.00 and is hidden, while 0.015 becomes 0.02 and is shown.
        /// </summary>
        private bool mayNotShow(decimal pPeriod, decimal pLastMonth, decimal pLastYear) => Decimal.Round(pPeriod, 2) == Decimal.Zero && Decimal.Round(pLastMonth, 2) == Decimal.Zero && Decimal.Round(pLastYear, 2) == Decimal.Zero;

        /// <summary>
        /// Each value equals its period's value column, 2 to 4, though getColIdxForPeriod maps them
        /// explicitly rather than casting.
        /// </summary>
        private enum PeriodEnum
        {
            Current = 2,
            LastMonth = 3,
            LastYear = 4
        }
    }
}
