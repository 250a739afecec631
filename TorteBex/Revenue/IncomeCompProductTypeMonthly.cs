/*
 * Builds a monthly income comparison workbook through the ClosedXML wrapper and hands it to
 * Converter.ConvertFromExcel as the report result. IncomeCompProductTypeMonthlyReport normalises
 * the date range, loads the room product types and filters the selected ones.
 * getIncomeComparisonByCategoriesMonthly then writes one column per month:
 * getIncomeComparisonMonthly supplies the income, levy, expense, refund and payment sections,
 * running one grouped SQL query per section and writing a row per group, and the getTotal* methods
 * supply room and bed statistics from per-day reservation queries. All these methods share the
 * cursors mRow and mCol and the month window mSelectedStartMonth to mSelectedEndMonth, so the
 * window must be set before any of them runs for a month. Rows found empty on the last month are
 * gathered in a workbook named range whose content is cleared before conversion.
 */
using ClosedXML.Excel;
using Infrastructure.Common;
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
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
  /// <summary>
  /// Every intermediate value of a run lives in instance fields, and
  /// IncomeCompProductTypeMonthlyReport overwrites them at its start, so two overlapping runs on
  /// one instance would share cursors, windows and totals.
  /// </summary>
  [Guid("A853B7DA-A112-4D96-8CEB-6D1626C14CBE")]
  public class IncomeCompProductTypeMonthly
  {
    /// <summary>
    /// Request parameters. StartDate and EndDate are rewritten on this object at the start of a
    /// run, and the other members read the flags (InclGhostRooms, InclHourlyRooms,
    /// InclComplimentaryTypes, ShowAmountsVatIncl) from it.
    /// </summary>
    private ReportParams mReportParams;
    /// <summary>
    /// Worksheet wrapper that receives every cell write, format, inserted row and named range of
    /// the run. It is created new for each run, so each run starts on an empty sheet.
    /// </summary>
    private ClosedXML mExcelView;
    /// <summary>
    /// Column cursor. Month columns start at 2, so month index i writes to column i + 2. The column
    /// after the last month holds the row totals, and the final "Total" header is written there.
    /// </summary>
    private int mCol;
    /// <summary>
    /// Row cursor, 1-based, moved by every writer. getIncomeComparisonMonthly leaves it on the row
    /// after its last group, and the caller writes the section total on that row.
    /// </summary>
    private int mRow;
    /// <summary>
    /// Holds the requested start until getIncomeComparisonByCategoriesMonthly truncates it to the
    /// 1st of its month. getSubHeaderDates reads it before that happens.
    /// </summary>
    private DateTime mStartDate;
    /// <summary>
    /// Holds the requested end at 23:59:59 until getIncomeComparisonByCategoriesMonthly truncates
    /// it to the 1st of its month.
    /// </summary>
    private DateTime mEndDate;
    /// <summary>
    /// First day of the first month at midnight. It is the base for the first month window and for
    /// each month's column header.
    /// </summary>
    private DateTime mStartMonth;
    /// <summary>
    /// Only its Month is read, and only when start and end fall in the same year.
    /// </summary>
    private DateTime mEndMonth;
    /// <summary>
    /// Number of month columns. getIncomeComparisonMonthly reads it to find the totals column at
    /// mMonths + 2, since that method does not receive the column as a parameter.
    /// </summary>
    private int mMonths;
    /// <summary>
    /// Start of the month being written, at midnight on the 1st. The income queries use it as their
    /// lower bound, and every statistics method steps from it one day at a time.
    /// </summary>
    private DateTime mSelectedStartMonth;
    /// <summary>
    /// Set to one second past the start of the next month. daysInMonth is derived from it, and the
    /// income queries pull it back 2 seconds to get their upper bound.
    /// </summary>
    private DateTime mSelectedEndMonth;
    /// <summary>
    /// True only while the final month column is written. Only then do section total rows get their
    /// labels, currency format and SUM formulas, and only then are empty group rows marked for
    /// removal.
    /// </summary>
    private bool mIsLastCol;
    /// <summary>
    /// True when the range covers one month. No totals column exists then, so every SUM formula and
    /// the final "Total" header are skipped.
    /// </summary>
    private bool mIsOneMonth;
    /// <summary>
    /// Every room product type returned by IncomeCompProduct.GetAllRoomProductTypes. Flags are
    /// looked up here by type ID, including types the user did not select.
    /// </summary>
    private List<SdhProductTypeModel> mProductTypes;
    /// <summary>
    /// Subset chosen by getSelectedProductTypes. It drives the statistics counts and the ProductID
    /// conditions that getSelectedParametersString adds to the income queries.
    /// </summary>
    private List<SdhProductTypeModel> mSelectedProductTypes;
    /// <summary>
    /// Set once any row is added to the removal range. The entry point checks it before clearing
    /// that range.
    /// </summary>
    private bool mHasRowsToDelete;
    /// <summary>
    /// Name of the workbook-scoped named range that collects rows to clear at the end. The same
    /// name is used when marking rows and when clearing them.
    /// </summary>
    private string ROWS_TO_DELETE_RANGE
    {
      get
      {
        return "RowsToDelete";
      }
    }

    /// <summary>
    /// Entry point for the report. The order of its steps matters: dates are normalised, then
    /// product types are loaded and filtered, then the sub-header is built from the unmodified
    /// month values, then the sheet is filled, then marked rows are cleared, and only then is the
    /// workbook converted.
    /// </summary>
    public async Task<ReportModel> IncomeCompProductTypeMonthlyReport(
      ReportParams pParams)
    {
      this.mReportParams = pParams;
      // Drops any time of day, so the range starts at midnight of the start day.
      this.mReportParams.StartDate = this.mReportParams.StartDate.Date;
      // Moves EndDate to the last second of its day, so the whole end day counts. For example, 31
      // Mar 14:20 becomes 1 Apr 00:00, which minus one second is 31 Mar 23:59:59.
      this.mReportParams.EndDate = this.mReportParams.EndDate.Date.AddDays(1.0).AddSeconds(-1.0);
      // The full type list must be loaded first, because both the selection below and the
      // conference check in getIncomeComparisonByCategoriesMonthly read it.
      this.mProductTypes = await IncomeCompProduct.GetAllRoomProductTypes();
      this.mSelectedProductTypes = this.getSelectedProductTypes(this.mProductTypes);
      // Always true here, so getSelectedParametersString also lets conference room types into its
      // product conditions.
      this.mIncludeConf = true;
      // These copies are read by getSubHeaderDates while they still hold the real start and end.
      // Later they are overwritten with the first day of each month.
      this.mStartDate = this.mReportParams.StartDate;
      this.mEndDate = this.mReportParams.EndDate;
      List<string> reporthtmllines = new List<string>();
      string filename = "Income by Categories Monthly";
      reporthtmllines.Add("Income by Categories Monthly");
      reporthtmllines.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by product type.");
      reporthtmllines.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected.");
      List<string> subHeaderDates;
      // Must run before getIncomeComparisonByCategoriesMonthly, which rewrites mStartDate and
      // mEndDate to the 1st of their months.
      this.getSubHeaderDates(out subHeaderDates);
      this.mExcelView = new ClosedXML("Income by Categories Monthly");
      // The cursor is reset here, but the builder sets its own starting row and column before
      // writing.
      this.mCol = 1;
      this.mRow = 1;
      // Fills the whole sheet, month by month. Both the named-range clearing and the conversion
      // below depend on it having finished.
      await this.getIncomeComparisonByCategoriesMonthly();
      // Clears the content of rows marked empty on the last month, so product types with no amount
      // in any month do not carry into the converted output.
      if (this.mHasRowsToDelete)
        this.mExcelView.RemoveNamedRangeContent(this.ROWS_TO_DELETE_RANGE, XLScope.Workbook);
      // The converter receives the normalised request dates, not the month-truncated ones,
      // together with the sub-header and description lines.
      return Converter.ConvertFromExcel(this.mExcelView, filename, subHeaderDates, reporthtmllines, this.mReportParams.StartDate, this.mReportParams.EndDate, true);
    }

    /// <summary>
    /// Builds the single sub-header line. If start and end share both month and year, one MM/yyyy
    /// value is shown. Otherwise a range is shown: dates in Jan and Mar of one year give "Generated
    /// for 01/yyyy to 03/yyyy" with the year filled in.
    /// </summary>
    private void getSubHeaderDates(out List<string> subHeaderDates)
    {
      subHeaderDates = new List<string>();
      if (this.mStartDate.Month == this.mEndDate.Month && this.mStartDate.Year == this.mEndDate.Year)
      {
        subHeaderDates.Add("Generated for " + this.mStartDate.ToString("MM/yyyy"));
      }
      else
      {
        subHeaderDates.Add("Generated for " + this.mStartDate.ToString("MM/yyyy") + " to " + this.mEndDate.ToString("MM/yyyy"));
      }
    }

    /// <summary>
    /// Returns the types that pass the ghost and hourly flags and whose ProductTypeID appears in
    /// the request. A null request list or a null input gives an empty list. That makes every
    /// statistics count zero and makes getSelectedParametersString fall back to a ProductID IS NULL
    /// condition. A type ID listed twice in the request is added twice.
    /// </summary>
    private List<SdhProductTypeModel> getSelectedProductTypes(
      List<SdhProductTypeModel> pAllProductTypes)
    {
      List<SdhProductTypeModel> productTypeModelList = new List<SdhProductTypeModel>();
      if (this.mReportParams.ProductTypes == null || pAllProductTypes == null)
        return new List<SdhProductTypeModel>();
      for (int typeIndex = 0; typeIndex < pAllProductTypes.Count; ++typeIndex)
      {
        // Ghost types pass only when InclGhostRooms is set.
        if (this.mReportParams.InclGhostRooms || !pAllProductTypes[typeIndex].IsGhostRoom)
        {
          // Types that are not 24-hour pass only when InclHourlyRooms is set, except conference
          // types, which pass either way.
          if (this.mReportParams.InclHourlyRooms || pAllProductTypes[typeIndex].Is24Hours || (pAllProductTypes[typeIndex].IsConference || pAllProductTypes[typeIndex].IsConferenceRoom))
          {
            // Linear scan of the requested IDs. Output order follows pAllProductTypes, not the
            // request.
            for (int requestedIndex = 0; requestedIndex < this.mReportParams.ProductTypes.Count; ++requestedIndex)
            {
              if (pAllProductTypes[typeIndex].ProductTypeID == this.mReportParams.ProductTypes[requestedIndex].TypeID)
                productTypeModelList.Add(pAllProductTypes[typeIndex]);
            }
          }
        }
      }
      return productTypeModelList;
    }

    /// <summary>
    /// Divides, replacing any denominator at or below zero with 1. For example, 500 over 0 rooms
    /// gives 500, and so does 500 over -2. The statistics rows use it so an empty month shows the
    /// numerator instead of throwing DivideByZeroException.
    /// </summary>
    private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
    {
      return pNumerator / (pDenominator <= Decimal.Zero ? Decimal.One : pDenominator);
    }

    /// <summary>
    /// Moves the cursor to the next statistics row. During the first month it first inserts a blank
    /// row below the current one, which pushes the income block further down. Later months reuse
    /// the rows made then. Each month must therefore call it the same number of times, or later
    /// columns land on different rows than the first month's labels. Each row it reaches gets a
    /// regular font.
    /// </summary>
    private int getNextRow(bool pIsFirstMonth)
    {
      if (pIsFirstMonth)
        this.mExcelView.InsertRowsBelow(this.mRow, 1);
      ++this.mRow;
      this.mExcelView.setRowFontRegular(this.mRow);
      return this.mRow;
    }

    /// <summary>
    /// Lays out the whole sheet. Each pass of the month loop fills one column: first the income
    /// sections from rowIndexAfterStatistics downward, then it jumps to row 1 and walks the
    /// statistics rows with getNextRow. In the first pass those rows are inserted below row 1,
    /// pushing that pass's income block down by the same count. At the end of each pass, mRow + 1
    /// lands on the shifted start of the income block, and that value becomes the next month's
    /// rowIndexAfterStatistics.
    /// </summary>
    private async Task getIncomeComparisonByCategoriesMonthly()
    {
      // Kept false, so the product sections group by product type rather than by single product.
      bool isByProduct = false;
      int rowIndexStartStatistics = 1;
      int rowIndexAfterStatistics = 2;
      // Only these three columns get the currency column format in setFormats. The month columns
      // get currency per row as each total row is written.
      int[] currencyCols = new int[3] { 2, 3, 4 };
      decimal totRoom = new Decimal();
      decimal totConf = new Decimal();
      decimal totExtra = new Decimal();
      decimal totExpenses = new Decimal();
      decimal totIncome = new Decimal();
      // Conference rows are written only when the Conferences module may run and at least one
      // loaded product type is a conference type by type, flag or room flag.
      bool ConfFeature = await Devices.MayExecuteApp(ModuleTypes.Conferences) && this.mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.Conference || PT.IsConference || PT.IsConferenceRoom);
      // Column 1 holds labels, so it is set to the text format "@".
      this.mExcelView.setColFormat(1, "@");
      this.mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
      this.mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Center);
      this.mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Center);
      this.mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Center);
      this.mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Center);
      this.mExcelView.setColWidth(1, 65);
      this.mExcelView.setColWidth(2, 16);
      this.mExcelView.setColWidth(3, 16);
      this.mExcelView.setColWidth(4, 16);
      // Setting mRow to 2 first means the row loop in setFormats covers only row 1, the statistics
      // header row.
      this.mRow = rowIndexAfterStatistics;
      this.setFormats(currencyCols);
      // Both dates are truncated to the 1st of their month. From here on every window is a whole
      // calendar month.
      this.mStartDate = new DateTime(this.mStartDate.Year, this.mStartDate.Month, 1);
      this.mEndDate = new DateTime(this.mEndDate.Year, this.mEndDate.Month, 1);
      this.mStartMonth = this.mStartDate;
      // Adds a month to the end date and steps back (Day + 1) days. With Day = 1 that is 2 days:
      // an end of 1 Mar becomes 1 Apr and then 30 Mar, still in March.
      this.mEndMonth = this.mEndDate.AddMonths(1).AddDays(-this.mEndDate.Day - 1);
      int months;
      if (this.mStartDate.Year != this.mEndDate.Year)
      {
        // Across a year boundary the month gap comes from year and month together. For Nov 2023 to
        // Feb 2024 that is (1 * 12) + 2 - 11 = 3, and the increment below turns it into 4 columns.
        months = (this.mEndDate.Year - this.mStartDate.Year) * 12 + this.mEndDate.Month - this.mStartDate.Month;
      }
      else
      {
        // Same-year month count: Jan to Mar gives 3 - 1 = 2, and the increment below turns it into
        // 3 columns.
        months = this.mEndMonth.Month - this.mStartMonth.Month;
      }
      this.mCol = 2;
      ++months;
      this.mMonths = months;
      // The totals column sits right after the last month. For 3 months the month columns are 2 to
      // 4, the totals column is 5, and each total formula is =SUM over columns 2 to 4 of its row.
      int totalPerMonthColumn = months + 2;
      int daysInMonth = 0;
      // Remembers this month's column, because printIncomeComparisonByMonthsHeaders advances mCol.
      // The statistics rows reset mCol from it.
      int col = this.mCol;
      decimal pivotPeriod = new Decimal();
      this.mIsOneMonth = months == 1;
      for (int monthIndex = 0; monthIndex < months; ++monthIndex)
      {
        this.mExcelView.setColWidth(this.mCol, 16);
        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
        if (monthIndex > 0)
        {
          this.mSelectedStartMonth = this.mSelectedStartMonth.AddMonths(1);
          // Each month window runs from midnight on the 1st to one second past midnight on the 1st
          // of the next month. For Mar that is 1 Mar 00:00:00 to 1 Apr 00:00:01, which gives
          // daysInMonth = 31 below. The income queries subtract 2 seconds from the end,
          // ending the window at 31 Mar 23:59:59.
          this.mSelectedEndMonth = this.mSelectedStartMonth.AddMonths(1).AddSeconds(1.0);
        }
        else
        {
          // First window: 1 Jan 00:00:00 to 1 Feb 00:00:01 for a January start. Later months
          // advance the start by one month each pass.
          this.mSelectedStartMonth = this.mStartMonth.Date;
          this.mSelectedEndMonth = this.mSelectedStartMonth.AddMonths(1).AddSeconds(1.0);
        }
        // The +1 second is dropped by TimeSpan.Days, so January gives 31 days. The guard keeps the
        // multipliers in the capacity counts at 1 or more.
        daysInMonth = (this.mSelectedEndMonth - this.mSelectedStartMonth).Days;
        if (daysInMonth <= 0)
          daysInMonth = 1;
        this.mIsLastCol = monthIndex == months - 1;
        // Each month restarts at the top of the income block, so every month column writes its
        // amounts on the same rows as the first month.
        this.mRow = rowIndexAfterStatistics;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Charges (Sales) - (Selected by effective date)");
        // Room charges. onlyAccom restricts the query to Room product types grouped by product
        // type, and dates are filtered on DateEffective. pivotPeriod returns the sum of the
        // written groups.
        this.getIncomeComparisonMonthly("ProductID", "DateEffective", true, isByProduct, false, out pivotPeriod, true);
        // On months before the last, only the amount goes into the row after the last group. That
        // row gets its label, bold font and SUM formula on the last month.
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          totRoom = pivotPeriod;
        }
        else if (this.mIsLastCol)
        {
          this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          totRoom = pivotPeriod;
          this.mExcelView.setCellValue(this.mRow, 1, "Total Room income");
          this.mExcelView.setRowFontBold(this.mRow);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        // The next section starts right after the room total row.
        ++this.mRow;
        if (ConfFeature)
        {
          // Conference charges. With onlyAccom false and pExcludeConferences defaulted to false,
          // the query filters on the Conference product type.
          this.getIncomeComparisonMonthly("ProductID", "DateEffective", false, isByProduct, false, out pivotPeriod);
          if (!this.mIsLastCol)
          {
            this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
            totConf = pivotPeriod;
          }
          else if (this.mIsLastCol)
          {
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
            totConf = pivotPeriod;
            this.mExcelView.setCellValue(this.mRow, 1, "Total Conference income");
            if (!this.mIsOneMonth)
              this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          }
          ++this.mRow;
        }
        // Extra charges. pExcludeConferences makes the product conditions use the reservation
        // alias R, and onlyExstra filters on the Exstra product type.
        this.getIncomeComparisonMonthly("ProductID", "DateEffective", false, isByProduct, false, out pivotPeriod, true, true);
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          totExtra = pivotPeriod;
        }
        else if (this.mIsLastCol)
        {
          this.mExcelView.setRowFontBold(this.mRow);
          this.mExcelView.setCellValue(this.mRow, 1, "Total Extra income");
          this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          totExtra = pivotPeriod;
        }
        // Leaves one blank row before the income total.
        ++this.mRow;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Total income");
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        // Total income is computed in code from the three section totals. totConf stays zero when
        // ConfFeature is false, because it is assigned only inside that block.
        this.mExcelView.setCellValue(this.mRow, this.mCol, totRoom + totConf + totExtra);
        totIncome = totRoom + totConf + totExtra;
        ++this.mRow;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Levies - (Selected by effective date)");
        // The four-argument overload groups by the given ID column, with pIsByProduct set and
        // conference handling left at its defaults.
        this.getIncomeComparisonMonthly("LevyID", "DateEffective", out pivotPeriod, false);
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
        }
        else if (this.mIsLastCol)
        {
          this.mExcelView.setRowFontBold(this.mRow);
          this.mExcelView.setCellValue(this.mRow, 1, "Total levies");
          this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        ++this.mRow;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Expenses");
        // Expenses are grouped by ExpenseTypeID.
        this.getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out pivotPeriod, false);
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
        }
        else if (this.mIsLastCol)
        {
          this.mExcelView.setRowFontBold(this.mRow);
          this.mExcelView.setCellValue(this.mRow, 1, "Total expenses");
          this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        ++this.mRow;
        // At this point pivotPeriod holds the expenses total. The GP row below adds it to total
        // income.
        totExpenses = pivotPeriod;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "GP (Total income less total expenses)");
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        // GP is total income plus totExpenses, the expenses total. It nets out expenses only if
        // expense amounts are stored with the opposite sign to income.
        this.mExcelView.setCellValue(this.mRow, this.mCol, totIncome + totExpenses);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        ++this.mRow;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Refunds");
        // pIsRefunds selects the fixed refund, cash-over, cash-refund and cash-short payment types
        // plus any payment type with ShowRefund set.
        this.getIncomeComparisonMonthly("PaymentTypeID", "DateEffective", out pivotPeriod, true);
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
        }
        else if (this.mIsLastCol)
        {
          this.mExcelView.setRowFontBold(this.mRow);
          this.mExcelView.setCellValue(this.mRow, 1, "Total refunds");
          this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
          this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        ++this.mRow;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
        // Payments are grouped by PaymentTypeID on DateCreated, excluding the refund-like types.
        // Unlike the sections above, this one writes its total label, currency format and formula
        // on every month.
        this.getIncomeComparisonMonthly("PaymentTypeID", "DateCreated", out pivotPeriod, false);
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Total payments recorded");
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        ++this.mRow;
        ++this.mRow;
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Payments - by bank date - (Selected by bank date)");
        // The same payment grouping, filtered on BankDate instead of DateCreated. The label is
        // written on every month, as with the previous section.
        this.getIncomeComparisonMonthly("PaymentTypeID", "BankDate", out pivotPeriod, false);
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Total payments as they appear in your bank account");
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellValue(this.mRow, this.mCol, pivotPeriod);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        ++this.mRow;
        // Jumps back to row 1. The statistics are written from there downward, above the income
        // block.
        this.mRow = rowIndexStartStatistics;
        int totalRooms = 0;
        int totalRoomBeds = 0;
        int totalGRooms = 0;
        int totalGBeds = 0;
        int totalHRooms = 0;
        int totalHBeds = 0;
        // Capacity counts are multiplied by daysInMonth, so they are room-nights and bed-nights,
        // not room counts.
        this.getTotalRooms(daysInMonth, out totalRooms, out totalRoomBeds);
        this.getTotalGhostRooms(daysInMonth, out totalGRooms, out totalGBeds);
        this.getTotalHourlyRooms(daysInMonth, out totalHRooms, out totalHBeds);
        int totalBlockedRooms = 0;
        int totalBlockedBeds = 0;
        int totalSoldRooms = 0;
        int totalSoldRoomBeds = 0;
        int totalUnSoldRoomBeds = 0;
        int totalSoldCRooms = 0;
        int totalSoldCBeds = 0;
        int totalSoldGRooms = 0;
        int totalSoldGBeds = 0;
        int totalSoldHRooms = 0;
        int totalSoldHBeds = 0;
        // Each of these runs one reservation query per day of the month. A reservation is counted
        // once for each night it covers, so these are room-nights too.
        this.getTotalBlockedRooms(daysInMonth, out totalBlockedRooms, out totalBlockedBeds);
        this.getTotalSoldRooms(daysInMonth, out totalSoldRooms, out totalSoldRoomBeds, out totalUnSoldRoomBeds);
        this.getTotalSoldComplimentaryRooms(daysInMonth, out totalSoldCRooms, out totalSoldCBeds);
        this.getTotalSoldGhostRooms(daysInMonth, out totalSoldGRooms, out totalSoldGBeds);
        this.getTotalSoldHourlyRooms(daysInMonth, out totalSoldHRooms, out totalSoldHBeds);
        // Row 1 becomes the column header row. It holds "Statistics" in column 1 and the month
        // names across.
        this.mExcelView.addRowToColumnHeadersRange(this.mRow);
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setRowFormat(this.mRow, "MMM yyyy");
        this.mExcelView.setCellValue(this.mRow, 1, "Statistics");
        this.mExcelView.setRowFontBold(this.mRow);
        this.mExcelView.setRowFormat(this.mRow, "MMM yyyy");
        // Writes the month name, for example "Mar yyyy", at row 1 of this month's column and
        // advances mCol. The next line restores it.
        this.printIncomeComparisonByMonthsHeaders(this.mStartMonth.AddMonths(monthIndex).ToString("MMM yyyy"));
        this.mCol = col;
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Days");
        // Calendar days of this month, from DateTime.DaysInMonth. For whole months this matches
        // daysInMonth.
        this.mExcelView.setCellValue(this.mRow, this.mCol, DateTime.DaysInMonth(this.mStartDate.AddMonths(monthIndex).Year, this.mStartDate.AddMonths(monthIndex).Month).ToString());
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mCol = col;
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, 1, "Total Rooms");
        // getTotalRooms also counts 24-hour ghost types, so the ghost count is subtracted here to
        // leave ordinary rooms.
        this.mExcelView.setCellValue(this.mRow, this.mCol, totalRooms - totalGRooms);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        // Optional rows depend only on request flags. Those flags stay the same across months, so
        // every month makes the same number of getNextRow calls.
        if (this.mReportParams.InclGhostRooms)
        {
          this.mCol = col;
          this.mExcelView.setRowFormat(this.mRow, "");
          this.mExcelView.setCellValue(this.mRow, 1, "No. of Ghost/House Rooms");
          this.mExcelView.setCellValue(this.mRow, this.mCol, totalGRooms);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          this.mRow = this.getNextRow(monthIndex == 0);
        }
        this.mCol = col;
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Out of Service Rooms");
        this.mExcelView.setCellValue(this.mRow, this.mCol, totalBlockedRooms);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        // Sellable room-nights. For example, 310 total minus 31 ghost minus 12 out of service
        // gives 267. The RevPAR rows and room occupancy use this value as their divisor.
        int accomRoomsAvailable = totalRooms - totalGRooms - totalBlockedRooms;
        this.mCol = col;
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Accom Rooms Available to Sell");
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, this.mCol, accomRoomsAvailable);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mCol = col;
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Accom Rooms Sold");
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldRooms);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        if (this.mReportParams.InclGhostRooms)
        {
          this.mExcelView.setCellValue(this.mRow, 1, "No. of Ghost/House Rooms Sold");
          this.mExcelView.setRowFormat(this.mRow, "");
          this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldGRooms);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          this.mRow = this.getNextRow(monthIndex == 0);
        }
        if (this.mReportParams.InclComplimentaryTypes)
        {
          this.mCol = col;
          this.mExcelView.setRowFormat(this.mRow, "");
          this.mExcelView.setCellValue(this.mRow, 1, "No. of Complimentary Rooms Sold");
          this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldCRooms);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          this.mRow = this.getNextRow(monthIndex == 0);
        }
        // The extra advance leaves a blank separator row before the bed figures.
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mCol = col;
        this.mExcelView.setCellValue(this.mRow, 1, "Total Beds");
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, this.mCol, totalRoomBeds);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mCol = col;
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Guests");
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldRoomBeds);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        if (this.mReportParams.InclComplimentaryTypes)
        {
          this.mCol = col;
          this.mExcelView.setRowFormat(this.mRow, "");
          this.mExcelView.setCellValue(this.mRow, 1, "No. of Complimentary Guests");
          this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldCBeds);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          this.mRow = this.getNextRow(monthIndex == 0);
        }
        if (this.mReportParams.InclGhostRooms)
        {
          this.mCol = col;
          this.mExcelView.setRowFormat(this.mRow, "");
          this.mExcelView.setCellValue(this.mRow, 1, "No. of Ghost/House Guests");
          this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldGBeds);
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
          this.mRow = this.getNextRow(monthIndex == 0);
        }
        this.mCol = col;
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Available Beds in Existing Reservations");
        this.mExcelView.setCellValue(this.mRow, this.mCol, totalUnSoldRoomBeds);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        // Bed-nights left unused. For example, 620 bed-nights minus 400 guests, then minus 20
        // complimentary and 10 ghost guests when their flags are set, gives 190.
        int availableRoomBeds = totalRoomBeds - totalSoldRoomBeds;
        if (this.mReportParams.InclComplimentaryTypes)
          availableRoomBeds -= totalSoldCBeds;
        if (this.mReportParams.InclGhostRooms)
          availableRoomBeds -= totalSoldGBeds;
        this.mCol = col;
        this.mExcelView.setRowFormat(this.mRow, "");
        this.mExcelView.setCellValue(this.mRow, 1, "No. of Available Beds");
        this.mExcelView.setCellValue(this.mRow, this.mCol, availableRoomBeds);
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mRow = this.getNextRow(monthIndex == 0);
        Decimal dividerRooms = Decimal.One;
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "Average Room Rate");
        // Average room rate divides room income by paid plus complimentary room-nights. For
        // example, 33,000 over 290 + 10 gives 110.
        dividerRooms = totalSoldRooms + totalSoldCRooms;
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        else
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          // On the last month, the totals cell averages the monthly rates instead of adding them.
          // For example, 100, 120 and 110 give 330 / 3 = 110. The other rate rows keep a plain
          // SUM.
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")/" + months.ToString());
        }
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "RevPAR (Income per available room) – Rooms Only");
        // Room income per sellable room-night. For example, 33,000 over 267 is about 123.60.
        dividerRooms = accomRoomsAvailable;
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        else
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        this.mRow = this.getNextRow(monthIndex == 0);
        dividerRooms = accomRoomsAvailable;
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "RevPAR (Revenue per available room) – All Income");
        // Same divisor as the room-only RevPAR row, applied to total income.
        this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totIncome, dividerRooms));
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
        // Uses the same occupied room-nights divisor as the average room rate.
        dividerRooms = totalSoldRooms + totalSoldCRooms;
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        else
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        this.mRow = this.getNextRow(monthIndex == 0);
        dividerRooms = totalSoldRooms + totalSoldCRooms;
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
        this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totIncome, dividerRooms));
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "Income Per Guest – Rooms Only");
        // Guest-nights used as divisor: paid guests, plus complimentary and ghost guests when
        // their flags are set.
        dividerRooms = totalSoldRoomBeds;
        if (this.mReportParams.InclComplimentaryTypes)
          dividerRooms += totalSoldCBeds;
        if (this.mReportParams.InclGhostRooms)
          dividerRooms += totalSoldGBeds;
        if (!this.mIsLastCol)
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        else
        {
          this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totRoom, dividerRooms));
          if (!this.mIsOneMonth)
            this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        }
        this.mRow = this.getNextRow(monthIndex == 0);
        dividerRooms = totalSoldRoomBeds;
        if (this.mReportParams.InclComplimentaryTypes)
          dividerRooms += totalSoldCBeds;
        if (this.mReportParams.InclGhostRooms)
          dividerRooms += totalSoldGBeds;
        this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
        this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Center);
        this.mExcelView.setCellValue(this.mRow, 1, "Income Per Guest – All Income");
        this.mExcelView.setCellValue(this.mRow, this.mCol, this.getSafeDivisionResult(totIncome, dividerRooms));
        if (!this.mIsOneMonth)
          this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
        this.mRow = this.getNextRow(monthIndex == 0);
        // Occupancy rows are written as text strings, so they get no SUM formula in the totals
        // column.
        this.mExcelView.setRowFormatText(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Room Occupancy %");
        Decimal occupiedRooms = totalSoldRooms + totalSoldCRooms;
        dividerRooms = accomRoomsAvailable;
        // For example, 200 occupied over 267 available is 0.74906..., times 100 and rounded to 2
        // places gives the text "74.91%".
        this.mExcelView.setCellValue(this.mRow, this.mCol, string.Format("{0}%", Math.Round(this.getSafeDivisionResult(occupiedRooms, dividerRooms) * new Decimal(100), 2)));
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mExcelView.setRowFormatText(this.mRow);
        this.mExcelView.setCellValue(this.mRow, 1, "Bed Occupancy %");
        // Guest-nights over bed capacity. For example, 400 over 620 gives "64.52%". Ghost and
        // complimentary guests are not added here.
        this.mExcelView.setCellValue(this.mRow, this.mCol, string.Format("{0}%", Math.Round(this.getSafeDivisionResult(totalSoldRoomBeds, totalRoomBeds) * new Decimal(100), 2)));
        this.mRow = this.getNextRow(monthIndex == 0);
        this.mRow = this.getNextRow(monthIndex == 0);
        // Hourly rows appear only when requested and when any loaded product type, selected or
        // not, is not 24-hour.
        if (this.mReportParams.InclHourlyRooms)
        {
          if (this.mProductTypes.Any(PT => !PT.Is24Hours))
          {
            this.mExcelView.setRowFormat(this.mRow, "");
            this.mExcelView.setCellValue(this.mRow, 1, "No. of Hourly Rooms");
            this.mExcelView.setCellValue(this.mRow, this.mCol, totalHRooms);
            if (!this.mIsOneMonth)
              this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
            this.mRow = this.getNextRow(monthIndex == 0);
            this.mExcelView.setRowFormat(this.mRow, "");
            this.mExcelView.setCellValue(this.mRow, 1, "No. of Hourly Reservations");
            this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldHRooms);
            if (!this.mIsOneMonth)
              this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
            this.mRow = this.getNextRow(monthIndex == 0);
            this.mExcelView.setRowFormat(this.mRow, "");
            this.mExcelView.setCellValue(this.mRow, 1, "No. of Hourly Guests");
            this.mExcelView.setCellValue(this.mRow, this.mCol, totalSoldHBeds);
            if (!this.mIsOneMonth)
              this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
            this.mRow = this.getNextRow(monthIndex == 0);
          }
        }
        // Steps past the last statistics row to the shifted start of the income block, and moves
        // on to the next month column.
        ++this.mRow;
        ++this.mCol;
        col = this.mCol;
        rowIndexAfterStatistics = this.mRow;
      }
      // With one month there is no totals column, so no "Total" header is written.
      if (this.mIsOneMonth)
        return;
      // The loop has moved mCol to months + 2, which is the totals column. Its header goes on row
      // 1 next to the month names.
      this.mExcelView.setRowFontBold(rowIndexStartStatistics);
      this.mExcelView.setColWidth(this.mCol, 16);
      this.mExcelView.setCellValue(rowIndexStartStatistics, this.mCol, "Total");
      this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Center);
    }

    /// <summary>
    /// Gives the passed columns the currency format, then sets the number format "0" on their cells
    /// in rows above mRow. The caller sets mRow to 2, so only row 1 is affected.
    /// </summary>
    private void setFormats(int[] pCols)
    {
      foreach (int col in pCols)
        this.mExcelView.setColFormat(col, this.mExcelView.getCurrencyFormat());
      for (int row = 1; row < this.mRow; ++row)
      {
        foreach (int col in pCols)
          this.mExcelView.setCellFormat(row, col, "0");
      }
    }

    /// <summary>
    /// Writes the header at the current row and column and advances mCol by one.
    /// </summary>
    private void printIncomeComparisonByMonthsHeaders(string pSourceHeader)
    {
      this.mExcelView.setCellValue(this.mRow, this.mCol++, pSourceHeader.ToString());
    }

    /// <summary>
    /// Counts active products of selected, active, 24-hour, non-conference Room types, adding the
    /// type's MaxPax per product. Both results are then multiplied by the day count. For example,
    /// 10 rooms of MaxPax 2 over 31 days give 310 room-nights and 620 bed-nights.
    /// </summary>
    private void getTotalRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
    {
      outTotalRooms = 0;
      outTotalBeds = 0;
      // ToList works on a copy, so the loops below do not depend on later changes to
      // mSelectedProductTypes.
      List<SdhProductTypeModel> selectedProductTypes = this.mSelectedProductTypes.ToList();
      if (selectedProductTypes == null || SdlCache.Products == null)
        return;
      foreach (SdhProductTypeModel pt in selectedProductTypes)
      {
        // Ghost types are not excluded here, which is why the caller subtracts the ghost count
        // from this total.
        if (pt.IsActive && pt.Is24Hours && (!pt.IsConferenceRoom && !pt.IsConference) && pt.ProductTypeType == ProductTypeTypes.Room)
        {
          // Each product is counted once per matching type entry. The product list comes from
          // SdlCache.
          foreach (SdhProductModel product in SdlCache.Products)
          {
            if (product.IsActive && pt.ProductTypeID == product.ProductTypeID)
            {
              ++outTotalRooms;
              outTotalBeds += pt.MaxPax;
            }
          }
        }
      }
      outTotalRooms *= pDaysInMonth;
      outTotalBeds *= pDaysInMonth;
    }

    /// <summary>
    /// Same counting as getTotalRooms for ghost types. The second half of the ghost test implies
    /// the first, so any active, non-conference Room-type ghost type counts, whether it is 24-hour
    /// or not.
    /// </summary>
    private void getTotalGhostRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
    {
      outTotalRooms = 0;
      outTotalBeds = 0;
      List<SdhProductTypeModel> selectedProductTypes = this.mSelectedProductTypes.ToList();
      if (selectedProductTypes == null || SdlCache.Products == null)
        return;
      foreach (SdhProductTypeModel pt in selectedProductTypes)
      {
        if (pt.IsActive && !pt.IsConferenceRoom && !pt.IsConference && (pt.IsGhostRoom || pt.IsGhostRoom && !pt.Is24Hours) && pt.ProductTypeType == ProductTypeTypes.Room)
        {
          foreach (SdhProductModel product in SdlCache.Products)
          {
            if (product.IsActive && pt.ProductTypeID == product.ProductTypeID)
            {
              ++outTotalRooms;
              outTotalBeds += pt.MaxPax;
            }
          }
        }
      }
      outTotalRooms *= pDaysInMonth;
      outTotalBeds *= pDaysInMonth;
    }

    /// <summary>
    /// Same counting for active, non-ghost, non-conference Room types that are not 24-hour. The
    /// hourly statistics rows show these counts.
    /// </summary>
    private void getTotalHourlyRooms(
      int pDaysInMonth,
      out int outTotalHourlyRooms,
      out int outTotalHourlyBeds)
    {
      outTotalHourlyRooms = 0;
      outTotalHourlyBeds = 0;
      List<SdhProductTypeModel> selectedProductTypes = this.mSelectedProductTypes.ToList();
      if (selectedProductTypes == null || SdlCache.Products == null)
        return;
      foreach (SdhProductTypeModel pt in selectedProductTypes)
      {
        if (pt.IsActive && !pt.IsConferenceRoom && !pt.IsConference && !pt.IsGhostRoom && (!pt.Is24Hours && pt.ProductTypeType == ProductTypeTypes.Room))
        {
          foreach (SdhProductModel product in SdlCache.Products)
          {
            if (product.IsActive && pt.ProductTypeID == product.ProductTypeID)
            {
              ++outTotalHourlyRooms;
              outTotalHourlyBeds += pt.MaxPax;
            }
          }
        }
      }
      outTotalHourlyRooms *= pDaysInMonth;
      outTotalHourlyBeds *= pDaysInMonth;
    }

    /// <summary>
    /// Counts room-nights held by Block-status reservations for each day of the current window. A
    /// reservation covering three nights of the month adds 3 rooms and 3 × MaxPax beds.
    /// </summary>
    private void getTotalBlockedRooms(
      int pDaysInMonth,
      out int outTotalBlockedRooms,
      out int outTotalBlockedBeds)
    {
      outTotalBlockedRooms = 0;
      outTotalBlockedBeds = 0;
      // With nothing selected, the IN list below would be empty, so the method returns zeros
      // instead.
      if (this.mSelectedProductTypes.Count == 0)
        return;
      // Selected type IDs joined with commas, for example "3,8,12", and placed into the SQL IN
      // list.
      string productTypeIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
      // A reservation matches a day when it arrived on or before that midnight and departs after
      // it, meaning it covers that night. Inactive, conference, no-show and temp-storage
      // reservations are left out.
      string sql = "SELECT ProductID FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationStatusID=" + ((int) ReservationStatuses.Block).ToString() + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
      // One query per day, so March runs 31 queries. The day loop starts at mSelectedStartMonth,
      // which must already be set for the month.
      for (int dayIndex = 0; dayIndex < pDaysInMonth; ++dayIndex)
      {
        List<DBParam> dbParams = new List<DBParam>();
        // Days are midnights, because mSelectedStartMonth is always the 1st at 00:00.
        DateTime day = this.mSelectedStartMonth.AddDays(dayIndex);
        dbParams.Add(new DBParam()
        {
          Name = "@DateArrival",
          DBType = DbType.DateTime,
          Value = day
        });
        dbParams.Add(new DBParam()
        {
          Name = "@DateDepart",
          DBType = DbType.DateTime,
          Value = day
        });
        // .Result blocks until the query task completes.
        foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, dbParams).Result).Rows)
        {
          int prodID = DBUtils.SQLObjectGetId(row[0]);
          int productTypeId = SdhProduct.GetProductTypeID(prodID);
          SdhProductTypeModel productType = this.mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);
          // The SQL has already restricted rows by type ID, and the code re-checks the type flags.
          // Only 24-hour, non-ghost Room types that are still selected are counted.
          if (productType != null && !productType.IsConferenceRoom && (!productType.IsConference && productType.ProductTypeType == ProductTypeTypes.Room) && (!productType.IsGhostRoom && productType.Is24Hours && this.mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId)))
          {
            ++outTotalBlockedRooms;
            outTotalBlockedBeds += productType.MaxPax;
          }
        }
      }
    }

    /// <summary>
    /// Counts paid room-nights per day: reservations that are not Block status and not
    /// Complimentary type. It also sums guests per night and the spare beds left in those
    /// reservations.
    /// </summary>
    private void getTotalSoldRooms(
      int pDaysInMonth,
      out int outTotalSoldRooms,
      out int outTotalSoldBeds,
      out int outTotalUnSoldBeds)
    {
      outTotalSoldRooms = 0;
      outTotalSoldBeds = 0;
      outTotalUnSoldBeds = 0;
      if (this.mSelectedProductTypes.Count == 0)
        return;
      string productTypeIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
      // Guests are the sum of Adults and the three child columns for each matching reservation.
      string sql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationStatusID <> " + ((int) ReservationStatuses.Block).ToString() + " AND ReservationTypeID <> " + ((int) ReservationTypes.Complimentary).ToString() + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
      for (int dayIndex = 0; dayIndex < pDaysInMonth; ++dayIndex)
      {
        List<DBParam> dbParams = new List<DBParam>();
        DateTime day = this.mSelectedStartMonth.AddDays(dayIndex);
        dbParams.Add(new DBParam()
        {
          Name = "@DateArrival",
          DBType = DbType.DateTime,
          Value = day
        });
        dbParams.Add(new DBParam()
        {
          Name = "@DateDepart",
          DBType = DbType.DateTime,
          Value = day
        });
        foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, dbParams).Result).Rows)
        {
          int prodID = DBUtils.SQLObjectGetId(row[0]);
          // If the helper returns -1 for the guest column, the reservation adds 0 guests.
          // Otherwise the value is read as a 16-bit integer.
          int guests = DBUtils.SQLObjectGetId(row[1]) == -1 ? 0 : Convert.ToInt16(row[1]);
          int productTypeId = SdhProduct.GetProductTypeID(prodID);
          SdhProductTypeModel productType = this.mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);
          if (productType != null && !productType.IsConferenceRoom && (!productType.IsConference && productType.ProductTypeType == ProductTypeTypes.Room) && (!productType.IsGhostRoom && productType.Is24Hours && this.mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId)))
          {
            ++outTotalSoldRooms;
            outTotalSoldBeds += guests;
            // Spare beds per night. For example, a type with MaxPax 4 holding 3 guests adds 1.
            outTotalUnSoldBeds += productType.MaxPax - guests;
          }
        }
      }
    }

    /// <summary>
    /// Same per-day count as getTotalSoldRooms, but only for Complimentary-type reservations that
    /// are not Block status.
    /// </summary>
    private void getTotalSoldComplimentaryRooms(
      int pDaysInMonth,
      out int outTotalSoldComplRooms,
      out int outTotalSoldComplBeds)
    {
      outTotalSoldComplRooms = 0;
      outTotalSoldComplBeds = 0;
      if (this.mSelectedProductTypes.Count == 0)
        return;
      string productTypeIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
      string sql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationTypeID = " + ((int) ReservationTypes.Complimentary).ToString() + " AND ReservationStatusID <> " + ((int) ReservationStatuses.Block).ToString() + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
      for (int dayIndex = 0; dayIndex < pDaysInMonth; ++dayIndex)
      {
        List<DBParam> dbParams = new List<DBParam>();
        DateTime day = this.mSelectedStartMonth.AddDays(dayIndex);
        dbParams.Add(new DBParam()
        {
          Name = "@DateArrival",
          DBType = DbType.DateTime,
          Value = day
        });
        dbParams.Add(new DBParam()
        {
          Name = "@DateDepart",
          DBType = DbType.DateTime,
          Value = day
        });
        foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, dbParams).Result).Rows)
        {
          int prodID = DBUtils.SQLObjectGetId(row[0]);
          int guests = DBUtils.SQLObjectGetId(row[1]) == -1 ? 0 : Convert.ToInt16(row[1]);
          int productTypeId = SdhProduct.GetProductTypeID(prodID);
          SdhProductTypeModel productType = this.mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);
          if (productType != null && !productType.IsConferenceRoom && (!productType.IsConference && productType.ProductTypeType == ProductTypeTypes.Room) && (!productType.IsGhostRoom && productType.Is24Hours && this.mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId)))
          {
            ++outTotalSoldComplRooms;
            outTotalSoldComplBeds += guests;
          }
        }
      }
    }

    /// <summary>
    /// Counts ghost room-nights per day. Unlike the paid count, the SQL does not exclude
    /// Complimentary reservations here.
    /// </summary>
    private void getTotalSoldGhostRooms(
      int pDaysInMonth,
      out int outTotalSoldGhostRooms,
      out int outTotalSoldGhostBeds)
    {
      outTotalSoldGhostRooms = 0;
      outTotalSoldGhostBeds = 0;
      if (this.mSelectedProductTypes.Count == 0)
        return;
      string productTypeIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
      string sql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart AND ReservationStatusID <> " + ((int) ReservationStatuses.Block).ToString() + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
      for (int dayIndex = 0; dayIndex < pDaysInMonth; ++dayIndex)
      {
        List<DBParam> dbParams = new List<DBParam>();
        DateTime day = this.mSelectedStartMonth.AddDays(dayIndex);
        dbParams.Add(new DBParam()
        {
          Name = "@DateArrival",
          DBType = DbType.DateTime,
          Value = day
        });
        dbParams.Add(new DBParam()
        {
          Name = "@DateDepart",
          DBType = DbType.DateTime,
          Value = day
        });
        foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, dbParams).Result).Rows)
        {
          int prodID = DBUtils.SQLObjectGetId(row[0]);
          int guests = DBUtils.SQLObjectGetId(row[1]) == -1 ? 0 : Convert.ToInt16(row[1]);
          int productTypeId = SdhProduct.GetProductTypeID(prodID);
          SdhProductTypeModel productType = this.mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);
          // The ghost test reduces to IsGhostRoom, so hourly ghost types are counted as well.
          if (productType != null && !productType.IsConferenceRoom && (!productType.IsConference && productType.ProductTypeType == ProductTypeTypes.Room) && this.mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId) && (productType.IsGhostRoom || productType.IsGhostRoom && !productType.Is24Hours))
          {
            ++outTotalSoldGhostRooms;
            outTotalSoldGhostBeds += guests;
          }
        }
      }
    }

    /// <summary>
    /// Per-day count for types that are not 24-hour and not ghost. The extra OR branch also matches
    /// reservations whose arrival and departure both equal that day's midnight.
    /// </summary>
    private void getTotalSoldHourlyRooms(
      int pDaysInMonth,
      out int outTotalSoldHourlyRooms,
      out int outTotalSoldHourlyBeds)
    {
      outTotalSoldHourlyRooms = 0;
      outTotalSoldHourlyBeds = 0;
      if (this.mSelectedProductTypes.Count == 0)
        return;
      string productTypeIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
      string sql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE  IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND ((DateArrival<=@DateArrival AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart)) AND ReservationStatusID <> " + ((int) ReservationStatuses.Block).ToString() + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + productTypeIDs + "))";
      for (int dayIndex = 0; dayIndex < pDaysInMonth; ++dayIndex)
      {
        List<DBParam> dbParams = new List<DBParam>();
        DateTime day = this.mSelectedStartMonth.AddDays(dayIndex);
        dbParams.Add(new DBParam()
        {
          Name = "@DateArrival",
          DBType = DbType.DateTime,
          Value = day
        });
        dbParams.Add(new DBParam()
        {
          Name = "@DateDepart",
          DBType = DbType.DateTime,
          Value = day
        });
        foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, dbParams).Result).Rows)
        {
          int prodID = DBUtils.SQLObjectGetId(row[0]);
          int guests = DBUtils.SQLObjectGetId(row[1]) == -1 ? 0 : Convert.ToInt16(row[1]);
          int productTypeId = SdhProduct.GetProductTypeID(prodID);
          SdhProductTypeModel productType = this.mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeId);
          if (productType != null && !productType.IsConferenceRoom && (!productType.IsConference && productType.ProductTypeType == ProductTypeTypes.Room) && (!productType.IsGhostRoom && this.mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeId) && !productType.Is24Hours))
          {
            ++outTotalSoldHourlyRooms;
            outTotalSoldHourlyBeds += guests;
          }
        }
      }
    }

    /// <summary>
    /// Shortcut for the levy, expense, refund and payment sections. It passes pIsByProduct true and
    /// onlyAccom false, so results group by the given ID column.
    /// </summary>
    private void getIncomeComparisonMonthly(
      string IDFieldName,
      string DateFieldName,
      out Decimal totalPerMonth,
      bool pIsRefunds)
    {
      this.getIncomeComparisonMonthly(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPerMonth);
    }

    /// <summary>
    /// Builds one grouped query for the current month window and writes a row per group at mRow in
    /// column mCol. It leaves mRow after the last group and returns their sum in totalPerMonth. Two
    /// things decide which groups appear: the outer query with its product, reservation and payment
    /// filters, and the correlated subquery that supplies each group's in-window sum.
    /// </summary>
    private void getIncomeComparisonMonthly(
      string IDFieldName,
      string DateFieldName,
      bool onlyAccom,
      bool pIsByProduct,
      bool pIsRefunds,
      out Decimal totalPerMonth,
      bool pExcludeConferences = false,
      bool onlyExstra = false)
    {
      int PRODID = -1;
      int PRODTYPEID = -1;
      Decimal Amount = new Decimal();
      string sumSql = "";
      string selectSql = "";
      totalPerMonth = new Decimal();
      try
      {
        // With ShowAmountsVatIncl off, the summed amount is Amount minus Tax1.
        sumSql = this.mReportParams.ShowAmountsVatIncl ? "SELECT SUM(sumTrans.Amount)" : "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
        if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
        {
          // Product-type grouping. The subquery sums every non-cancelled transaction whose product
          // has the same ProductTypeID as the outer row.
          sumSql += " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
        }
        else
        {
          // ID grouping. The subquery sums non-cancelled transactions with the same value in the
          // grouped column.
          sumSql = sumSql + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
        }
        if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
          selectSql = "SELECT SdlProducts.ProductTypeID,";
        else
          selectSql = "SELECT SdTransactions_1." + IDFieldName + ",";
        // Both date bounds are inclusive. The end parameter is pulled back 2 seconds (endParam)
        // to the last second of the month.
        string selectFromSql = selectSql + "(" + sumSql + " AND sumTrans." + DateFieldName + " >= @mSelectedStartMonth AND sumTrans." + DateFieldName + " <= @mSelectedEndMonth) FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
        // Product sections join products and product types, so the type filters below can refer to
        // SdlProductTypes.
        if (IDFieldName.ToLower() == "productid")
          selectFromSql += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
        // Cancelled transactions and rows without the grouped ID are excluded. The outer query has
        // no date filter, so a group with no transactions in the month yields a NULL sum from SQL
        // SUM.
        string sql = selectFromSql + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";
        // The product conditions refer to the outer transaction (SdTransactions_1), except for the
        // extras section. There they refer to the reservation alias R inside the subquery below.
        string parametersString = this.getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
        if (!string.IsNullOrEmpty(parametersString.Trim()))
        {
          // Strips the leading " AND" so the clause can go inside the OR below. The filters below add "
          // AND" back when they append the same text as a standalone filter.
          parametersString = parametersString.Substring(4, parametersString.Length - 4);
          // Transactions without a reservation pass. Otherwise their reservation must be in the
          // SdReservations subquery, which admits a reservation when it is a conference
          // reservation, or when one of the correlated checks holds, or when parametersString
          // holds.
          sql = sql + " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " OR  (R.ReservationID = SdTransactions_1.ReservationID OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + parametersString + ")))";
        }
        if (IDFieldName.ToLower() == "productid")
        {
          if (onlyAccom)
          {
            // Room section: Room product types only, and the product conditions are also applied
            // outside the reservation clause.
            sql = sql + " AND (SdlProductTypes.ProductTypeType = " + ((int) ProductTypeTypes.Room).ToString() + ")";
            if (!string.IsNullOrEmpty(parametersString.Trim()))
              sql = sql + " AND" + parametersString;
          }
          else if (onlyExstra)
          {
            sql = sql + " AND (SdlProductTypes.ProductTypeType = " + ((int) ProductTypeTypes.Exstra).ToString() + ")";
          }
          else if (!pExcludeConferences)
          {
            // Conference section: Conference product types, with the same product conditions
            // appended.
            sql = sql + " AND (SdlProductTypes.ProductTypeType = " + ((int) ProductTypeTypes.Conference).ToString() + ")";
            if (!string.IsNullOrEmpty(parametersString.Trim()))
              sql = sql + " AND" + parametersString;
          }
        }
        if (IDFieldName.ToLower() == "paymenttypeid")
        {
          if (pIsRefunds)
          {
            // Refund rows: the four fixed refund-like payment types or any type flagged
            // ShowRefund.
            sql = sql + " AND ((SdTransactions_1.PaymentTypeID = " + ((int) FixPaymentType.Refund).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + ((int) FixPaymentType.CashOver).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + ((int) FixPaymentType.CashRefund).ToString() + ") OR (SdTransactions_1.PaymentTypeID = " + ((int) FixPaymentType.CashShort).ToString() + ") OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
          }
          else
          {
            // The exact complement for the payment sections, so refunds are not counted in either
            // payment total.
            sql = sql + " AND ((SdTransactions_1.PaymentTypeID <> " + ((int) FixPaymentType.Refund).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + ((int) FixPaymentType.CashOver).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + ((int) FixPaymentType.CashRefund).ToString() + ") AND (SdTransactions_1.PaymentTypeID <> " + ((int) FixPaymentType.CashShort).ToString() + ") AND (SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
          }
        }
        if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
        {
          // Product sections produce one row per product type, ordered by type ID. Other sections
          // produce one row per grouped ID, in ID order.
          sql += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
        }
        else
        {
          sql = sql + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
        }
        DBParam startParam = new DBParam();
        startParam.Name = "@mSelectedStartMonth";
        startParam.DBType = DbType.DateTime;
        startParam.Value = this.mSelectedStartMonth;
        DBParam endParam = new DBParam();
        endParam.Name = "@mSelectedEndMonth";
        endParam.DBType = DbType.DateTime;
        // The month window ends at 23:59:59 of the last day. It undoes the +1 second of
        // mSelectedEndMonth.
        endParam.Value = this.mSelectedEndMonth.AddSeconds(-2.0);
        List<DBParam> dbParams = new List<DBParam>()
        {
          startParam,
          endParam
        };
        // Row numbers written in the by-product path. They are used only when scanning for empty
        // rows.
        List<int> productRows = new List<int>();
        IncomeCompProductTypeMonthly.HasProductAmounts productAmount = new IncomeCompProductTypeMonthly.HasProductAmounts();
        List<IncomeCompProductTypeMonthly.HasProductAmounts> productAmountsList = new List<IncomeCompProductTypeMonthly.HasProductAmounts>();
        IncomeCompProductTypeMonthly.HasProductTypeAmounts productTypeAmount = new IncomeCompProductTypeMonthly.HasProductTypeAmounts();
        List<IncomeCompProductTypeMonthly.HasProductTypeAmounts> productTypeAmountsList = new List<IncomeCompProductTypeMonthly.HasProductTypeAmounts>();
        IncomeCompProductTypeMonthly.HasTypeAmounts typeAmount = new IncomeCompProductTypeMonthly.HasTypeAmounts();
        List<IncomeCompProductTypeMonthly.HasTypeAmounts> hasTypeAmountsList = new List<IncomeCompProductTypeMonthly.HasTypeAmounts>();
        // .Result blocks until the query completes. Column 0 is the group ID and column 1 its
        // summed amount.
        DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, dbParams).Result);
        // The same column as totalPerMonthColumn of getIncomeComparisonByCategoriesMonthly.
        int totalPerMonthColumn = this.mMonths + 2;
        int rowCount = 0;
        productAmountsList.Clear();
        productTypeAmountsList.Clear();
        hasTypeAmountsList.Clear();
        if (dataSetTable.Rows.Count > 0)
        {
          foreach (DataRow row in dataSetTable.Rows)
          {
            ++rowCount;
            // This is an exact, case-sensitive comparison, unlike the ToLower checks used while
            // building the SQL. Callers pass "ProductID" in that exact form.
            if (IDFieldName == "ProductID")
            {
              if (pIsByProduct)
              {
                PRODID = DBUtils.SQLObjectGetId(row[0]);
                Amount = DBUtils.SQLObjectGetDecimal(row[1]);
                // The list element type is a struct, so Add stores a copy. Reusing one variable
                // for every row therefore leaves earlier entries unchanged.
                productAmount.ProdID = PRODID;
                productAmount.Amount = Amount;
                productAmountsList.Add(productAmount);
              }
              else
              {
                PRODTYPEID = DBUtils.SQLObjectGetId(row[0]);
                Amount = DBUtils.SQLObjectGetDecimal(row[1]);
                productTypeAmount.ProdTypeID = PRODTYPEID;
                productTypeAmount.Amount = Amount;
                productTypeAmountsList.Add(productTypeAmount);
              }
            }
            else
            {
              PRODID = DBUtils.SQLObjectGetId(row[0]);
              Amount = DBUtils.SQLObjectGetDecimal(row[1]);
              typeAmount.TypesID = PRODID;
              typeAmount.Amount = Amount;
              hasTypeAmountsList.Add(typeAmount);
            }
          }
        }
        if (IDFieldName == "ProductID")
        {
          if (pIsByProduct)
          {
            if (productAmountsList != null)
            {
              // Groups start one row below the current row, which is the section's header row in
              // the caller.
              ++this.mRow;
              foreach (IncomeCompProductTypeMonthly.HasProductAmounts current in productAmountsList)
              {
                // Groups with a zero or negative amount get the text "0.00" instead of their
                // value.
                if (current.Amount > Decimal.Zero)
                {
                  this.mExcelView.setCellValue(this.mRow, 1, SdhProduct.GetProductName(current.ProdID) + " - " + SdhProduct.GetProductDescription(current.ProdID));
                  this.mExcelView.setCellValue(this.mRow, this.mCol, current.Amount);
                  if (!this.mIsOneMonth)
                    this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
                  this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
                  this.mExcelView.setCellWrapText(this.mRow, totalPerMonthColumn);
                }
                else
                {
                  this.mExcelView.setCellValue(this.mRow, 1, SdhProduct.GetProductName(current.ProdID) + " - " + SdhProduct.GetProductDescription(current.ProdID));
                  this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
                  this.mExcelView.setCellValue(this.mRow, this.mCol, "0.00");
                  if (!this.mIsOneMonth)
                    this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
                }
                productRows.Add(this.mRow);
                ++this.mRow;
                totalPerMonth += current.Amount;
              }
              // On the last month, walks the product rows from the highest row number down to, but
              // not including, the lowest. Each row whose totals-column text is empty, "0.00" or
              // "0" is added to the removal range.
              if (this.mIsLastCol && productRows.Count > 0)
              {
                int sheetRow = productRows.Max();
                try
                {
                  for (int firstRow = productRows.Min(); sheetRow > firstRow; --sheetRow)
                  {
                    this.mExcelView.getCellText(sheetRow, 1);
                    string cellText = this.mExcelView.getCellText(sheetRow, totalPerMonthColumn);
                    if (string.IsNullOrEmpty(cellText) || cellText == "0.00" || cellText == "0")
                    {
                      this.mHasRowsToDelete = true;
                      this.mExcelView.addRowToNamedRange(sheetRow, this.ROWS_TO_DELETE_RANGE, XLScope.Workbook);
                    }
                  }
                }
                catch (Exception)
                {
                }
              }
            }
          }
          else if (productTypeAmountsList != null)
          {
            // Groups start one row below the section header.
            ++this.mRow;
            foreach (IncomeCompProductTypeMonthly.HasProductTypeAmounts productTypeAmounts in productTypeAmountsList)
            {
              // Room groups are always written with their amount. Other groups whose amount rounds
              // to zero get "0.00" text instead.
              if (onlyAccom || !this.mayNotShowMonthly(productTypeAmounts.Amount))
              {
                this.mExcelView.setCellValue(this.mRow, 1, SdhProductType.GetName(productTypeAmounts.ProdTypeID) + " - " + SdhProductType.GetDescription(productTypeAmounts.ProdTypeID));
                this.mExcelView.setCellValue(this.mRow, this.mCol, productTypeAmounts.Amount);
                this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
                if (!this.mIsOneMonth)
                  this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
              }
              else
              {
                this.mExcelView.setCellValue(this.mRow, 1, SdhProductType.GetName(productTypeAmounts.ProdTypeID) + " - " + SdhProductType.GetDescription(productTypeAmounts.ProdTypeID));
                this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, "0.00");
                // On the last month, a row whose totals cell text is empty is added to the removal
                // range.
                if (this.mIsLastCol && this.mExcelView.getCellText(this.mRow, totalPerMonthColumn) == "")
                {
                  this.mHasRowsToDelete = true;
                  this.mExcelView.addRowToNamedRange(this.mRow, this.ROWS_TO_DELETE_RANGE, XLScope.Workbook);
                }
              }
              ++this.mRow;
              // Hidden near-zero amounts still count toward the section total. For example, 0.004
              // is added to totalPerMonth.
              totalPerMonth += productTypeAmounts.Amount;
            }
          }
        }
        else if (hasTypeAmountsList != null)
        {
          // Levy, expense and payment groups start one row below the section header.
          ++this.mRow;
          foreach (IncomeCompProductTypeMonthly.HasTypeAmounts current in hasTypeAmountsList)
          {
            if (IDFieldName == "LevyID")
            {
              // A levy ID with no cached levy is listed with an empty name and description.
              LevyInfo levyInfo = SdlCache.Levies.Where(L => L.mLevyID == current.TypesID).FirstOrDefault();
              // Name and description are joined with " - ". A null name or description becomes an
              // empty string.
              this.mExcelView.setCellValue(this.mRow, 1, (levyInfo.mName != null ? levyInfo.mName : "") + " - " + (levyInfo.mDescription != null ? levyInfo.mDescription : ""));
              this.mExcelView.setCellValue(this.mRow, this.mCol, current.Amount);
              this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
              if (!this.mIsOneMonth)
                this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
            }
            else if (IDFieldName == "ExpenseTypeID")
            {
              // Expense and payment names come from SdlCache. An ID missing from the cache is
              // written with empty name parts, as " - ".
              SdlExpenseTypeModel expenseTypeModel = SdlCache.ExpenseTypes.Where(ET => ET.ExpenseTypeID == current.TypesID).FirstOrDefault();
              this.mExcelView.setCellValue(this.mRow, 1, (expenseTypeModel != null ? expenseTypeModel.Name : "") + " - " + (expenseTypeModel != null ? expenseTypeModel.Description : ""));
              this.mExcelView.setCellValue(this.mRow, this.mCol, current.Amount);
              this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
              if (!this.mIsOneMonth)
                this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
            }
            else if (IDFieldName == "PaymentTypeID")
            {
              SdlPaymentTypeModel paymentTypeModel = SdlCache.PaymentTypes.Where(PT => PT.PaymentTypeID == current.TypesID).FirstOrDefault();
              this.mExcelView.setCellValue(this.mRow, 1, (paymentTypeModel != null ? paymentTypeModel.Name : "") + " - " + (paymentTypeModel != null ? paymentTypeModel.Description : ""));
              this.mExcelView.setCellValue(this.mRow, this.mCol, current.Amount);
              this.mExcelView.setRowFormat(this.mRow, this.mExcelView.getCurrencyFormat());
              if (!this.mIsOneMonth)
                this.mExcelView.setCellSumFormula1(this.mRow, totalPerMonthColumn, "=SUM(" + this.mExcelView.getCellName(this.mRow, 2) + ":" + this.mExcelView.getCellName(this.mRow, totalPerMonthColumn - 1) + ")");
            }
            else
              this.mExcelView.setCellValue(this.mRow, 1, "");
            // Every group advances the cursor and adds to the total, including groups with an
            // unrecognised ID field.
            ++this.mRow;
            totalPerMonth += current.Amount;
          }
        }
      }
      catch (Exception ex)
      {
        // Re-throws with the same message and the original exception as InnerException.
        throw new Exception(ex.Message, ex);
      }
    }

    /// <summary>
    /// True when the amount rounds to 0.00. Decimal.Round sends halves to the even digit, so 0.004
    /// and 0.005 both count as zero while 0.006 does not.
    /// </summary>
    private bool mayNotShowMonthly(Decimal pPeriod)
    {
      return Decimal.Round(pPeriod, 2) == Decimal.Zero;
    }

    /// <summary>
    /// Builds the product filter as " AND (alias.ProductID = 5 OR alias.ProductID = 7)" from every
    /// active cached product whose type is Room or Conference and is selected. With none it gives "
    /// AND alias.ProductID IS NULL". Callers strip the leading " AND" and append it again where
    /// needed.
    /// </summary>
    private string getSelectedParametersString(string pTableAlias)
    {
      List<SdhProductTypeModel> selectedProductTypes = this.mSelectedProductTypes;
      bool inclComplimentaryTypes = this.mReportParams.InclComplimentaryTypes;
      string productConditions = "";
      // A non-empty alias gets a trailing dot, so "R" produces "R.ProductID".
      if (!string.IsNullOrEmpty(pTableAlias.Trim()))
        pTableAlias += ".";
      if (selectedProductTypes.Count > 0)
      {
        foreach (SdhProductModel product in SdlCache.Products)
        {
          if (product.IsActive)
          {
            SdhProductTypeModel productTypeModel = this.mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == product.ProductTypeID);
            // Conference room types pass only while mIncludeConf is true. Types missing from
            // mProductTypes are skipped.
            if (productTypeModel != null && (productTypeModel.ProductTypeType == ProductTypeTypes.Room || productTypeModel.ProductTypeType == ProductTypeTypes.Conference) && (this.mIncludeConf || !productTypeModel.IsConferenceRoom) && selectedProductTypes.Any(pt => pt.ProductTypeID == product.ProductTypeID))
              productConditions = productConditions + pTableAlias + "ProductID = " + product.ProductID.ToString() + " OR ";
          }
        }
      }
      // Removes the trailing " OR ", the last 4 characters, before wrapping the conditions in
      // parentheses.
      string parametersString = !string.IsNullOrEmpty(productConditions.Trim()) ? " AND (" + productConditions.Substring(0, productConditions.Length - 4) + ")" : " AND " + pTableAlias + "ProductID IS NULL";
      // The complimentary exclusion is added only for aliases that do not contain
      // "SdTransactions", which in practice means the reservation alias R.
      if (!inclComplimentaryTypes && !pTableAlias.Contains("SdTransactions"))
        parametersString = parametersString + " AND " + pTableAlias + "ReservationTypeID <>" + ((int) ReservationTypes.Complimentary).ToString();
      return parametersString;
    }

    /// <summary>
    /// Set true here and again at the start of each run. getSelectedParametersString reads it.
    /// </summary>
    private bool mIncludeConf = true;

    /// <summary>
    /// Row for the by-product path: product ID and its summed amount for the month.
    /// </summary>
    public struct HasProductAmounts
    {
      public int ProdID;
      public Decimal Amount;
    }

    /// <summary>
    /// Row for the product-type path: product type ID and its summed amount.
    /// </summary>
    public struct HasProductTypeAmounts
    {
      public int ProdTypeID;
      public Decimal Amount;
    }

    /// <summary>
    /// Row for the levy, expense and payment sections: the grouped ID and its summed amount.
    /// </summary>
    public struct HasTypeAmounts
    {
      public int TypesID;
      public Decimal Amount;
    }
  }
}
