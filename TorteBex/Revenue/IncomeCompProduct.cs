/*
 * Builds a four-column income comparison sheet for a chosen date range and compares it with the
 * same range one month earlier and one year earlier, then converts the sheet into a report model.
 * The entry method normalises the dates, loads active room and conference-room product types and
 * narrows them to the selection in the parameters, then runs the sheet builder. The builder writes
 * income, levy, expense, refund and payment sections from row 2 down. Each section is filled by
 * one SQL query that sums transactions over three date windows. Last, it inserts the statistics
 * block under row 1, which pushes those sections down. All writers share the mRow cursor and the
 * date fields, so the fields must be set before any section runs, and each writer continues from
 * where the one before left mRow.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ClosedXML.Excel;

namespace TorteBex.Revenue
{
	/// <summary>
	/// Holds the state of one report run in fields, so an instance produces one report at a time.
	/// IncomeCompProductReport sets all nine fields at the start of a run.
	/// </summary>
	public class IncomeCompProduct
	{
		private ReportParams mReportParams;
		/// <summary>
		/// Sheet wrapper that every section writes into. Column 1 holds labels, and columns 2 to 4
		/// hold the current, last-month and last-year values.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// Row cursor shared by every writer. Writers usually step it forward before writing a row,
		/// and later code continues from wherever the previous writer left it.
		/// </summary>
		private int mRow;
		/// <summary>
		/// Midnight of the first day of the current period.
		/// </summary>
		private DateTime mStartDate;
		/// <summary>
		/// Last second of the last day of the current period, so inclusive comparisons cover that
		/// whole day.
		/// </summary>
		private DateTime mEndDate;
		/// <summary>
		/// Upper bound of the last-month window, which is not always the end date shifted back one
		/// month (see the entry method).
		/// </summary>
		private DateTime mLastMonthEnd;
		/// <summary>
		/// Always set true by the entry method, so getSelectedParametersString keeps
		/// conference-room product types in its product list.
		/// </summary>
		private bool mIncludeConf;
		/// <summary>
		/// All active Room and ConferenceRoom types. Used to look up a type by ID whether or not it
		/// is selected.
		/// </summary>
		private List<SdhProductTypeModel> mProductTypes;
		/// <summary>
		/// Types chosen in the parameters after the ghost and hourly filters. When empty, every
		/// reservation-count method returns zeros without querying.
		/// </summary>
		private List<SdhProductTypeModel> mSelectedProductTypes;

		/// <summary>
		/// Runs one report. The order of steps matters because getSelectedProductTypes reads
		/// mReportParams, and incomeComparisonByProduct reads every field set here.
		/// </summary>
		public async Task<ReportModel> IncomeCompProductReport(ReportParams pParams)
		{
			mReportParams = pParams;
			// Start is snapped to midnight and end to 23:59:59 of its day. For example, an end on
			// the 10th at 14:00 becomes the 10th at 23:59:59, so the inclusive SQL bounds cover
			// the whole last day.
			mReportParams.StartDate = pParams.StartDate.Date;
			mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);

			mProductTypes = await GetAllRoomProductTypes();
			mSelectedProductTypes = getSelectedProductTypes(mProductTypes);
			mIncludeConf = true;

			mStartDate = mReportParams.StartDate;
			mEndDate = mReportParams.EndDate;
			// AddMonths keeps the day number when the earlier month has it and otherwise clamps to
			// that month's last day. So an end on the 30th of a 30-day month lands on the 30th of
			// a 31-day month, one day short of its end. The branch below replaces the value with
			// ToEndOfMonth of its date whenever the end date is a month end.
			mLastMonthEnd = mEndDate.AddMonths(-1);
			if (HelperClass.IsLastDayOfMonth(mEndDate))
				mLastMonthEnd = mLastMonthEnd.Date.ToEndOfMonth();

			var notes = new List<string>();
			var reportName = "Income Comparison by Product";
			notes.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products.");
			notes.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for now, last month and last year so that figures can be compared.");

			// mRow starts at 1, but the builder moves straight to row 2 and keeps row 1 for the
			// statistics header.
			mExcelView = new ClosedXML("Income by Product");
			mRow = 1;
			await incomeComparisonByProduct();

			// The filled sheet, the report name, the notes and the normalised range are handed to
			// ReportConverter to produce the returned model.
			return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, notes, mStartDate, mEndDate);
		}

		/// <summary>
		/// Static, so the type list can be loaded without a report instance. Keeps only active
		/// types whose kind is Room or ConferenceRoom.
		/// </summary>
		public static async Task<List<SdhProductTypeModel>> GetAllRoomProductTypes()
		{
			return (await SdhProductType.LoadAll())
				.Where(PT => PT.IsActive && (PT.ProductTypeType == ProductTypeTypes.Room || PT.ProductTypeType == ProductTypeTypes.ConferenceRoom))
				.ToList();
		}

		/// <summary>
		/// Writes every section in a fixed order. The total rows recorded here feed the Total
		/// income and GP formulas and the statistics, so the sections must stay in this order.
		/// </summary>
		private async Task incomeComparisonByProduct()
		{
			#region totals

			// Row 1 is left empty for the statistics header, and statistics rows are later
			// inserted directly under it.
			int rowIndexStartStatistics = 1;
			int rowIndexAfterStatistics = 2;
			// Value columns for the current period, last month and last year.
			int[] currencyCols = { 2, 3, 4 };
			// total room and confs incomes
			int totRoomIncomeRow = 0, totConfIncomeRow = 0, totExtraIncomeRow = 0;
			// total income
			int totalIncomeRow = 0;
			// total expenses
			int totalExpRow = 0;

			#endregion

			// pt switches on the conference section and the three-term Total income formula. It
			// needs MayExecuteApp to allow ExcelReports and at least one loaded type that is a
			// conference room or has a conference flag.
			bool pt;
			if (await BelraBex.Devices.MayExecuteApp(AppEnum.ExcelReports))
				pt = mProductTypes.Any(PT => PT.ProductTypeType == ProductTypeTypes.ConferenceRoom || PT.IsConference || PT.IsConferenceRoom);
			else
				pt = false;

			// Column 1 gets the "@" (text) format so labels are kept as typed. Columns 2 to 4 are
			// right-aligned value columns.
			mExcelView.setColFormat(1, "@");
			mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
			mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);

			mExcelView.setColWidth(1, 65);
			mExcelView.setColWidth(2, 16);
			mExcelView.setColWidth(3, 25);
			mExcelView.setColWidth(4, 25);

			// With mRow at 2, setFormats gives columns 2 to 4 the currency format and sets format
			// "0" only on row 1's cells, because its row loop stops before mRow.
			mRow = rowIndexAfterStatistics;
			setFormats(currencyCols);
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");
			decimal totalIncomePeriod, totalIncomeLastMonth, totalIncomeLastYear;
			#region get room income

			// Room income. onlyAccom limits rows to Room-kind product types and to the selected
			// products, and every product row is written even when all three amounts are zero.
			getIncomeComparison("ProductID", "DateEffective", true, true, false, out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, true, false);

			// The total row goes directly under the product rows, and its row number is kept for
			// the Total income formula and the statistics.
			if (totalIncomePeriod != -1)
			{
				mRow = mRow + 1;
				mExcelView.setRowFontBold(mRow);
				mExcelView.setCellValue(mRow, 1, "Total Room income");
				mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
				mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
				mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
				totRoomIncomeRow = mRow;
				mRow++;
			}
			else
				totRoomIncomeRow = mRow;
            #endregion
            #region get conferences income
            if (pt)
            {
                // Conference income. onlyAccom, pExcludeConferences and onlyExstra are all false,
                // so the query keeps only ConferenceRoom product types.
                getIncomeComparison("ProductID", "DateEffective", false, true, false, out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, false, false);

                if (totalIncomePeriod != -1)
                {
                    mRow = mRow + 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Conference income");
                    mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
                    mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
                    mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
                    totConfIncomeRow = mRow;
                    mRow++;
                }
                else
                {
                    // Net effect: mRow moves one row further down, and totConfIncomeRow points at
                    // that empty row, so the formula's conference term reads a blank cell.
                    mRow = mRow + 1;
                    totConfIncomeRow = mRow++;
                    mRow--;
                }
            }
			#endregion
			#region extra rooms income

			// Extra income. onlyExstra keeps only Exstra product types and adds no
			// product-selection clause of its own.
			getIncomeComparison("ProductID", "DateEffective", false, true, false, out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, true, true);

			if (totalIncomePeriod != -1)
			{
				mRow = mRow + 1;
				mExcelView.setRowFontBold(mRow);
				mExcelView.setCellValue(mRow, 1, "Total Extra income");
				mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
				mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
				mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
				totExtraIncomeRow = mRow;
				mRow++;
			}
			else
			{
				// Without a total row, the empty row below is recorded instead, so the Total
				// income formula still has a row to point at.
				mRow = mRow + 1;
				totExtraIncomeRow = mRow;
			}
            #endregion
            #region total income
            // Total income is written as a formula over the recorded total rows. It includes the
            // conference row only when pt is true, matching whether that section ran.
            mRow = mRow + 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total income");
			if (pt)
			{
				// Each call combines the same column of the recorded rows with the given "+"
				// operators.
				mExcelView.setCellFormula(mRow, 2, totRoomIncomeRow, 2, "+", totConfIncomeRow, 2, "+", totExtraIncomeRow, 2);
				mExcelView.setCellFormula(mRow, 3, totRoomIncomeRow, 3, "+", totConfIncomeRow, 3, "+", totExtraIncomeRow, 3);
				mExcelView.setCellFormula(mRow, 4, totRoomIncomeRow, 4, "+", totConfIncomeRow, 4, "+", totExtraIncomeRow, 4);
			} else
			{
				mExcelView.setCellFormula(mRow, 2, totRoomIncomeRow, 2, "+", totExtraIncomeRow, 2);
				mExcelView.setCellFormula(mRow, 3, totRoomIncomeRow, 3, "+", totExtraIncomeRow, 3);
				mExcelView.setCellFormula(mRow, 4, totRoomIncomeRow, 4, "+", totExtraIncomeRow, 4);
			}

			// The row is kept for the GP formula and the statistics. The two steps leave one blank
			// row before the levies heading.
			totalIncomeRow = mRow;
			mRow = mRow + 1;
			mRow = mRow + 1;
            #endregion

            #region levy
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");
			// The short overload groups by levy. Levy rows whose three amounts all round to zero
			// are left out.
			getIncomeComparison("LevyID", "DateEffective", out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, false);
			mRow = mRow + 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total levies");
			mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
			mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
			mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
			mRow = mRow + 1;
			mRow = mRow + 1;
            #endregion
            #region expenses
            mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Expenses");
			// Same pattern grouped by expense type, summed by effective date.
			getIncomeComparison("ExpenseTypeID", "DateEffective", out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, false);
			mRow = mRow + 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total expenses");
			mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
			mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
			mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
			// Kept for the GP formula below.
			totalExpRow = mRow;
			mRow = mRow + 1;

			//GP(Total income less total expenses)
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
			// GP is plain formula text built from the cell names of totalIncomeRow and
			// totalExpRow, adding the two cells in each of columns 2 to 4.
			mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(totalIncomeRow, 2) + "+" + mExcelView.getCellName(totalExpRow, 2) + ")");
			mExcelView.setCellFormula1(mRow, 3, "=(" + mExcelView.getCellName(totalIncomeRow, 3) + "+" + mExcelView.getCellName(totalExpRow, 3) + ")");
			mExcelView.setCellFormula1(mRow, 4, "=(" + mExcelView.getCellName(totalIncomeRow, 4) + "+" + mExcelView.getCellName(totalExpRow, 4) + ")");
			mRow = mRow + 1;
			mRow = mRow + 1;
            #endregion

            #region Refunds
            mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Refunds");
			// pIsRefunds keeps only refund-like payment types: Refund, CashRefund, CashShort,
			// CashOver and any type flagged ShowRefund.
			getIncomeComparison("PaymentTypeID", "DateEffective", out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, true);
			mRow = mRow + 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total refunds");
			mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
			mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
			mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
			mRow = mRow + 1;
			mRow = mRow + 1;
            #endregion
            #region Payments - by capture date
            mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
			// The same refund-like types are excluded here, so refunds and recorded payments never
			// share a payment type. DateCreated selects transactions by capture date.
			getIncomeComparison("PaymentTypeID", "DateCreated", out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, false);
			mRow++;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total payments recorded");
			mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
			mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
			mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);
			mRow = mRow + 1;
			mRow = mRow + 1;
            #endregion

			#region Payments - by bank date
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");
			// Same payment types as above, but the windows apply to BankDate. mRow is not advanced
			// after this total because the statistics code resets it.
			getIncomeComparison("PaymentTypeID", "BankDate", out totalIncomePeriod, out totalIncomeLastMonth, out totalIncomeLastYear, false);
			mRow = mRow + 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
			mExcelView.setCellValue(mRow, 2, totalIncomePeriod);
			mExcelView.setCellValue(mRow, 3, totalIncomeLastMonth);
			mExcelView.setCellValue(mRow, 4, totalIncomeLastYear);

			#endregion
			#region statistics
			int colIdxVal;
			decimal pTotalRoomIncomeCurr, pTotalIncomeCurr, pTotalRoomIncomeLastMonth, pTotalIncomeLastMonth, pTotalRoomIncomeLastYear, pTotalIncomeLastYear;
			// The totals are read back from the sheet before any statistics row is inserted,
			// because each insertion moves totRoomIncomeRow and totalIncomeRow down, and the
			// recorded numbers would then point at other rows. When a cell's text does not parse,
			// TryParse leaves 0, and the statistics use 0.
			colIdxVal = getColIdxForPeriod(PeriodEnum.Current);
			decimal.TryParse(mExcelView.getCellText(totRoomIncomeRow, colIdxVal), out pTotalRoomIncomeCurr);
			decimal.TryParse(mExcelView.getCellText(totalIncomeRow, colIdxVal), out pTotalIncomeCurr);
			colIdxVal = getColIdxForPeriod(PeriodEnum.LastMonth);
			decimal.TryParse(mExcelView.getCellText(totRoomIncomeRow, colIdxVal), out pTotalRoomIncomeLastMonth);
			decimal.TryParse(mExcelView.getCellText(totalIncomeRow, colIdxVal), out pTotalIncomeLastMonth);
			colIdxVal = getColIdxForPeriod(PeriodEnum.LastYear);
			decimal.TryParse(mExcelView.getCellText(totRoomIncomeRow, colIdxVal), out pTotalRoomIncomeLastYear);
			decimal.TryParse(mExcelView.getCellText(totalIncomeRow, colIdxVal), out pTotalIncomeLastYear);

			// Back to row 1, the header row kept free at the start.
			mRow = rowIndexStartStatistics;
			mExcelView.setCellFormatText(mRow, 3);
			mExcelView.setCellFormatText(mRow, 4);

			var lastMonth = "";
			var lastYear = "";
			// A one-day range (the end equals the start's end of day) labels each comparison
			// column with a single date. Otherwise each label is a from-to range using
			// mLastMonthEnd, or the end date one year back.
			if (mStartDate.ToEndOfDay().Equals(mEndDate))
			{
				lastMonth = mStartDate.AddMonths(-1).ToString("dd/MM/yyyy");
				lastYear = mStartDate.AddYears(-1).ToString("dd/MM/yyyy");
			}
			else
			{
				lastMonth = mStartDate.AddMonths(-1).ToString("dd/MM/yyyy") + " to " + mLastMonthEnd.ToString("dd/MM/yyyy");
				lastYear = mStartDate.AddYears(-1).ToString("dd/MM/yyyy") + " to " + mEndDate.AddYears(-1).ToString("dd/MM/yyyy");
			}

			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, 1, "Statistics");
			mExcelView.setCellValue(mRow, 2, "Period");
			mExcelView.setCellValue(mRow, 3, lastMonth);
			mExcelView.setCellValue(mRow, 4, lastYear);

			// getNextRow with Current inserts a new row under the header, so the first statistics
			// row is row 2, and every income section moves down one row per inserted row.
			mRow = getNextRow(PeriodEnum.Current);
			int rowToStartFrom = mRow;
			// The Current pass inserts each row it writes. The two later passes start at the same
			// row and only walk those rows, each writing its own column. They line up because
			// every conditional row depends on report flags only, never on the period.
			printStatistics(PeriodEnum.Current, pTotalRoomIncomeCurr, pTotalIncomeCurr, rowToStartFrom);
			printStatistics(PeriodEnum.LastMonth, pTotalRoomIncomeLastMonth, pTotalIncomeLastMonth, rowToStartFrom);
			printStatistics(PeriodEnum.LastYear, pTotalRoomIncomeLastYear, pTotalIncomeLastYear, rowToStartFrom);

			#endregion
		}

		#region private methods

		/// <summary>
		/// Applies the currency format to the given columns, then sets format "0" on those columns
		/// for every row above mRow.
		/// </summary>
		private void setFormats(int[] pCols)
		{
			for (int i = 0; i < pCols.Length; i++)
				mExcelView.setColFormat(pCols[i], mExcelView.getCurrencyFormat());
			for (int i = 1; i < mRow; i++)
				foreach (int c in pCols)
					mExcelView.setCellFormat(i, c, "0");
		}

		/// <summary>
		/// A zero or negative denominator is replaced by 1, so the result is then the numerator
		/// itself. For example, income 500 with no rooms sold shows 500.
		/// </summary>
		private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
		{
			return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
		}

		/// <summary>
		/// Keeps the loaded types that appear in the parameters' ProductTypes. Ghost types are
		/// dropped unless InclGhostRooms is set, and types that are neither Is24Hours nor
		/// conference-related are dropped unless InclHourlyRooms is set. A null selection or a null
		/// type list gives an empty list.
		/// </summary>
		private List<SdhProductTypeModel> getSelectedProductTypes(List<SdhProductTypeModel> pAllProductTypes)
		{
			List<SdhProductTypeModel> vRetList = new List<SdhProductTypeModel>();
			if (mReportParams.ProductTypes == null || pAllProductTypes == null)
				return new List<SdhProductTypeModel>();

			for (int i = 0; i < pAllProductTypes.Count; i++)
			{
				// A type listed twice in ProductTypes is added twice, because each matching
				// selection entry adds it.
				if (mReportParams.InclGhostRooms == true || !pAllProductTypes[i].IsGhostRoom)
					if (mReportParams.InclHourlyRooms == true || pAllProductTypes[i].Is24Hours || pAllProductTypes[i].IsConference || pAllProductTypes[i].IsConferenceRoom)
						for (int j = 0; j < mReportParams.ProductTypes.Count; j++)
							if (pAllProductTypes[i].ProductTypeID == mReportParams.ProductTypes[j].TypeID)
								vRetList.Add(pAllProductTypes[i]);
			}
			return vRetList;
		}

		/// <summary>
		/// In the Current pass, a row is inserted below the cursor before moving onto it, which
		/// pushes all later rows down. In the other passes, the cursor moves onto rows already
		/// inserted. The row's font is then set to regular.
		/// </summary>
		private int getNextRow(PeriodEnum pPeriodEnum = PeriodEnum.Current)
		{
			if (pPeriodEnum == PeriodEnum.Current)
				mExcelView.InsertRowsBelow(mRow, 1);
			mRow = mRow + 1;
			mExcelView.setRowFontRegular(mRow);
			return mRow;
		}

		/// <summary>
		/// Maps each period to its value column: Current 2, LastMonth 3, LastYear 4. Any other
		/// value falls back to 2.
		/// </summary>
		private int getColIdxForPeriod(PeriodEnum pPeriodEnum)
		{
			switch (pPeriodEnum)
			{
				case PeriodEnum.Current: return 2;
				case PeriodEnum.LastMonth: return 3;
				case PeriodEnum.LastYear: return 4;
			}
			return 2;
		}

		private int getDaysInPeriod(PeriodEnum pPeriodEnum)
		{
			// Counts whole days inclusively. Because mEndDate is 23:59:59, a range from the 1st to
			// the 10th spans 9 days 23:59:59, Days gives 9, and the result is 10. A one-day range
			// gives 1. Results below 1 become 1, so the multipliers and day loops always cover at
			// least one day.
			int days = (mEndDate - mStartDate).Days + 1;
			if (days <= 0)
				days = 1;
			switch (pPeriodEnum)
			{
				case PeriodEnum.LastMonth:
					// The last-month window runs from the start one month back to mLastMonthEnd,
					// so its length can differ from the current period's.
					days = (mLastMonthEnd - mStartDate.AddMonths(-1)).Days + 1;
					if (days <= 0)
						days = 1;
					break;
				case PeriodEnum.LastYear:
					// The same range one year back. Its length can differ by one day when a leap
					// day falls inside only one of the two ranges.
					days = (mEndDate.AddYears(-1) - mStartDate.AddYears(-1)).Days + 1;
					if (days <= 0)
						days = 1;
					break;
				case PeriodEnum.Current:
				default:
					break;
			}
			return days;
		}

		/// <summary>
		/// Returns midnight of a given day in the period's window, since mStartDate is already
		/// midnight. For example, LastMonth with pDaysToAdd 2 gives the third day of the window one
		/// month earlier.
		/// </summary>
		private DateTime getPeriodDateVal(PeriodEnum pPeriodEnum, int pDaysToAdd)
		{
			DateTime vDateVal;
			switch (pPeriodEnum)
			{
				case PeriodEnum.LastMonth:
					vDateVal = mStartDate.AddMonths(-1).AddDays(pDaysToAdd);
					break;
				case PeriodEnum.LastYear:
					vDateVal = mStartDate.AddYears(-1).AddDays(pDaysToAdd);
					break;
				case PeriodEnum.Current:
				default:
					vDateVal = mStartDate.AddDays(pDaysToAdd);
					break;
			}
			return vDateVal;
		}

		/// <summary>
		/// Writes one value column of the statistics block for a period. All counts are gathered
		/// first, and then rows are written top to bottom through getNextRow, so row positions
		/// depend only on the ghost, complimentary and hourly flags.
		/// </summary>
		private void printStatistics(PeriodEnum pPeriodEnum, decimal pTotalRoomIncome, decimal pTotalIncome, int pStartRow)
		{
			mRow = pStartRow;
			int colIdxVal = getColIdxForPeriod(pPeriodEnum);
			int totalRooms, totalBeds;
			// These counts are room-nights and bed-nights: each room or guest counts once per day
			// of the window.
			getTotalRooms(pPeriodEnum, out totalRooms, out totalBeds);
			int totalGhostRooms, totalGhostBeds;
			getTotalGhostRooms(pPeriodEnum, out totalGhostRooms, out totalGhostBeds);
			int totalHourlyRooms, totalHourlyBeds;
			getTotalHourlyRooms(pPeriodEnum, out totalHourlyRooms, out totalHourlyBeds);
			int totalBlockedRooms, totalBlockedBeds;
			getTotalBlockedRooms(pPeriodEnum, out totalBlockedRooms, out totalBlockedBeds);
			int totalSoldRooms, totalSoldBeds, totalUnSoldBeds;
			getTotalSoldRooms(pPeriodEnum, out totalSoldRooms, out totalSoldBeds, out totalUnSoldBeds);
			int totalSoldComplRooms, totalSoldComplBeds;
			getTotalSoldComplimentaryRooms(pPeriodEnum, out totalSoldComplRooms, out totalSoldComplBeds);
			int totalSoldGhostRooms, totalSoldGhostBeds;
			getTotalSoldGhostRooms(pPeriodEnum, out totalSoldGhostRooms, out totalSoldGhostBeds);
			int totalSoldHourlyRooms, totalSoldHourlyBeds;
			getTotalSoldHourlyRooms(pPeriodEnum, out totalSoldHourlyRooms, out totalSoldHourlyBeds);

			//-- No. Days
			mExcelView.setCellValue(mRow, 1, "No. of Days");
			mExcelView.setCellValue(mRow, colIdxVal, getDaysInPeriod(pPeriodEnum));
			//-- Total Rooms
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setCellValue(mRow, 1, "Total Rooms");
			mExcelView.setCellValue(mRow, colIdxVal, totalRooms);

			mRow = getNextRow(pPeriodEnum);
			if (mReportParams.InclGhostRooms)
			{
				mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
				mExcelView.setCellValue(mRow, colIdxVal, totalGhostRooms);
				mRow = getNextRow(pPeriodEnum);
			}

			mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
			mExcelView.setCellValue(mRow, colIdxVal, totalBlockedRooms);
			mRow = getNextRow(pPeriodEnum);

			// Ghost types are not excluded by getTotalRooms, so ghost rooms are subtracted here
			// along with out-of-service rooms. For example, 300 - 30 - 10 gives 260 rooms
			// available to sell.
			int totalAccomRooms = totalRooms - totalGhostRooms - totalBlockedRooms;
			mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
			mExcelView.setCellValue(mRow, colIdxVal, totalAccomRooms);
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
			mExcelView.setCellValue(mRow, colIdxVal, totalSoldRooms);
			mRow = getNextRow(pPeriodEnum);

			if (mReportParams.InclGhostRooms)
			{
				mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
				mExcelView.setCellValue(mRow, colIdxVal, totalSoldGhostRooms);
				mRow = getNextRow(pPeriodEnum);
			}
			if (mReportParams.InclComplimentaryTypes)
			{
				mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
				mExcelView.setCellValue(mRow, colIdxVal, totalSoldComplRooms);
				mRow = getNextRow(pPeriodEnum);
			}

			//-- Total Beds
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setCellValue(mRow, 1, "Total Beds");
			mExcelView.setCellValue(mRow, colIdxVal, totalBeds);
			//-- No. Guests
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setCellValue(mRow, 1, "No. of Guests");
			mExcelView.setCellValue(mRow, colIdxVal, totalSoldBeds);
			mRow = getNextRow(pPeriodEnum);

			if (mReportParams.InclComplimentaryTypes)
			{
				mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
				mExcelView.setCellValue(mRow, colIdxVal, totalSoldComplBeds);
				mRow = getNextRow(pPeriodEnum);
			}

			if (mReportParams.InclGhostRooms)
			{
				mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
				mExcelView.setCellValue(mRow, colIdxVal, totalSoldGhostBeds);
				mRow = getNextRow(pPeriodEnum);
			}

			//-- Available Beds	
			mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
			mExcelView.setCellValue(mRow, colIdxVal, totalUnSoldBeds);
			mRow = getNextRow(pPeriodEnum);
			// Bed-nights minus paid guests, and minus complimentary and ghost guests when their
			// flags are set. For example, 600 beds, 400 guests and 20 complimentary guests give
			// 180.
			int totalAvailBeds = totalBeds - totalSoldBeds;
			if (mReportParams.InclComplimentaryTypes)
				totalAvailBeds = totalAvailBeds - totalSoldComplBeds;
			if (mReportParams.InclGhostRooms)
				totalAvailBeds = totalAvailBeds - totalSoldGhostBeds;
			mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
			mExcelView.setCellValue(mRow, colIdxVal, totalAvailBeds);

			//-- Avg. Room Rate
			mRow = getNextRow(pPeriodEnum);
			mRow = getNextRow(pPeriodEnum);
			decimal total = 1;
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "Average Room Rate");
			// Average rate divides room income by paid plus complimentary room-nights. With none
			// sold, getSafeDivisionResult divides by 1 instead.
			total = totalSoldRooms + totalSoldComplRooms;
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalRoomIncome, total));

			//-- RevPAR
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
			// RevPAR divides by the room-nights available to sell computed above.
			total = totalAccomRooms;
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalRoomIncome, total));
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
			total = totalAccomRooms;
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalIncome, total));

			//-- RevPOR
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
			total = totalSoldRooms + totalSoldComplRooms;
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalRoomIncome, total));
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
			total = totalSoldRooms + totalSoldComplRooms;
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalIncome, total));

			//-- Income per guest
			mRow = getNextRow(pPeriodEnum);
			// The guest divisor is paid guests, plus complimentary and ghost guests when their
			// flags are set. For example, 400 + 20 gives 420.
			total = totalSoldBeds;
			if (mReportParams.InclComplimentaryTypes)
				total += totalSoldComplBeds;
			if (mReportParams.InclGhostRooms)
				total += totalSoldGhostBeds;
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalRoomIncome, total));
			mRow = getNextRow(pPeriodEnum);
			total = totalSoldBeds;
			if (mReportParams.InclComplimentaryTypes)
				total += totalSoldComplBeds;
			if (mReportParams.InclGhostRooms)
				total += totalSoldGhostBeds;
			mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
			mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
			mExcelView.setCellValue(mRow, colIdxVal, getSafeDivisionResult(pTotalIncome, total));

			//-- Room Occupancy%
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setRowFormatText(mRow);
			mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
			// Stored as text with a % sign in a text-formatted row. For example, 130 sold out of
			// 260 available gives a value of 50.
			decimal num = totalSoldRooms + totalSoldComplRooms, den = totalAccomRooms;
			mExcelView.setCellValue(mRow, colIdxVal, string.Format("{0}%", Math.Round(getSafeDivisionResult(num, den) * 100, 2)));

			//-- Bed Occupancy%
			mRow = getNextRow(pPeriodEnum);
			mExcelView.setRowFormatText(mRow);
			mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
			num = totalSoldBeds;
			den = totalBeds;
			// Bed occupancy uses paid guests only, divided by total bed-nights.
			mExcelView.setCellValue(mRow, colIdxVal, string.Format("{0}%", Math.Round(getSafeDivisionResult(num, den) * 100, 2)));
			mRow = getNextRow(pPeriodEnum);
			mRow = getNextRow(pPeriodEnum);

			//-- Total: Hourly Rooms etc.
			if (mReportParams.InclHourlyRooms && mProductTypes.Any(PT => PT.Is24Hours == false))
			{
				mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
				mExcelView.setCellValue(mRow, colIdxVal, totalHourlyRooms);
				mRow = getNextRow(pPeriodEnum);

				mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
				mExcelView.setCellValue(mRow, colIdxVal, totalSoldHourlyRooms);
				mRow = getNextRow(pPeriodEnum);

				mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
				mExcelView.setCellValue(mRow, colIdxVal, totalSoldHourlyBeds);
				mRow = getNextRow(pPeriodEnum);
			}
		}

		/// <summary>
		/// Counts active cached products of the selected active 24-hour Room types that are not
		/// conference-related, ghost types included, as one room and MaxPax beds each, then
		/// multiplies by the days in the window. For example, 3 rooms of MaxPax 2 over 10 days give
		/// 30 rooms and 60 beds.
		/// </summary>
		private void getTotalRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
		{
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			outTotalRooms = 0;
			outTotalBeds = 0;
			var PTs = mSelectedProductTypes.ToList();

			if (PTs == null || SdlCache.Products == null)
				return;
			foreach (SdhProductTypeModel pt in PTs)
			{
				if (pt.IsActive && pt.Is24Hours && !pt.IsConferenceRoom && !pt.IsConference && pt.ProductTypeType == ProductTypeTypes.Room)
				{
					foreach (SdhProductModel p in SdlCache.Products)
					{
						if (p.IsActive && pt.ProductTypeID == p.ProductTypeID)
						{
							outTotalRooms++;
							outTotalBeds += pt.MaxPax;
						}
					}
				}
			}
			outTotalRooms = outTotalRooms * daysInPeriod;
			outTotalBeds = outTotalBeds * daysInPeriod;
		}

		/// <summary>
		/// Same count as getTotalRooms, limited to ghost types.
		/// </summary>
		private void getTotalGhostRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
		{
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			outTotalRooms = 0;
			outTotalBeds = 0;
			var PTs = mSelectedProductTypes.ToList();

			if (PTs == null || SdlCache.Products == null)
				return;

			foreach (SdhProductTypeModel pt in PTs)
			{
				if (pt.IsActive && !pt.IsConferenceRoom && !pt.IsConference && pt.IsGhostRoom && pt.Is24Hours && pt.ProductTypeType == ProductTypeTypes.Room)
				{
					foreach (SdhProductModel p in SdlCache.Products)
					{
						if (p.IsActive && pt.ProductTypeID == p.ProductTypeID)
						{
							outTotalRooms++;
							outTotalBeds += pt.MaxPax;
						}
					}
				}
			}
			outTotalRooms = outTotalRooms * daysInPeriod;
			outTotalBeds = outTotalBeds * daysInPeriod;
		}

		/// <summary>
		/// Same count for Room types that are not Is24Hours, also scaled by the number of days.
		/// </summary>
		private void getTotalHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
		{
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			outTotalHourlyRooms = 0;
			outTotalHourlyBeds = 0;
			var PTs = mSelectedProductTypes.ToList();

			if (PTs == null || SdlCache.Products == null)
				return;

			foreach (SdhProductTypeModel pt in PTs)
			{
				if (pt.IsActive && !pt.IsConferenceRoom && !pt.IsConference && !pt.Is24Hours && pt.ProductTypeType == ProductTypeTypes.Room)
				{
					foreach (SdhProductModel p in SdlCache.Products)
						if (p.IsActive && pt.ProductTypeID == p.ProductTypeID)
						{
							outTotalHourlyRooms++;
							outTotalHourlyBeds += pt.MaxPax;
						}
				}
			}

			outTotalHourlyRooms = outTotalHourlyRooms * daysInPeriod;
			outTotalHourlyBeds = outTotalHourlyBeds * daysInPeriod;
		}

		/// <summary>
		/// Runs one query per day of the window and counts Block-status reservations that cover
		/// that day. A reservation is counted only if its product's type is a selected, non-ghost,
		/// 24-hour Room type that is not conference-related, and each counted reservation adds its
		/// type's MaxPax in beds.
		/// </summary>
		private void getTotalBlockedRooms(PeriodEnum pPeriodEnum, out int outTotalBlockedRooms, out int outTotalBlockedBeds)
		{
			outTotalBlockedRooms = 0;
			outTotalBlockedBeds = 0;
			// The selected type IDs are joined into the IN list. If nothing is selected, nothing
			// is counted and no query is run.
			if (mSelectedProductTypes.Count == 0)
				return;
			var PT_Ids = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
			string strSQL = "SELECT ProductID FROM SdReservations " +
											" WITH (NOLOCK) WHERE " +
											" IsActive=" + DatabaseHandler.SQLBoolean(true) +
											" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
											" AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
											" AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
											" AND DateArrival<=@DateArrival" +
											" AND DateDepart>@DateDepart" +
											" AND ReservationStatusID=" + ((int)ReservationStatuses.Block).ToString() +
											" AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + PT_Ids + "))";

			// A reservation covers a day when it arrives at or before that day's midnight and
			// departs after it. So a block spanning 3 days of the window adds 3 room-nights.
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			for (int i = 0; i < daysInPeriod; i++)
			{
				List<DBParam> paramList = new List<DBParam>();
				DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, i);
				paramList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = periodDateVal });
				paramList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = periodDateVal });
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, paramList).Result).Rows)
				{
					int productID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
					int productTypeIdFromProdId = BelraBex.SdhProduct.GetProductTypeID(productID);
					SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeIdFromProdId);
					if (sdhProductTypeModel != null && !sdhProductTypeModel.IsConferenceRoom && !sdhProductTypeModel.IsConference && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Room && !sdhProductTypeModel.IsGhostRoom && sdhProductTypeModel.Is24Hours && mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeIdFromProdId))
					{
						outTotalBlockedRooms++;
						outTotalBlockedBeds += sdhProductTypeModel.MaxPax;
					}
				}
			}
		}

		/// <summary>
		/// Same per-day loop for paid stays: status is not Block and reservation type is not
		/// Complimentary. Guests are Adults plus the three child counts. Unsold beds add MaxPax
		/// minus guests for each room-night, so a MaxPax 4 room with 3 guests adds 1.
		/// </summary>
		private void getTotalSoldRooms(PeriodEnum pPeriodEnum, out int outTotalSoldRooms, out int outTotalSoldBeds, out int outTotalUnSoldBeds)
		{
			outTotalSoldRooms = 0;
			outTotalSoldBeds = 0;
			outTotalUnSoldBeds = 0;
			if (mSelectedProductTypes.Count == 0)
				return;
			var PT_Ids = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
			string query = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
				" FROM SdReservations " +
				" WITH (NOLOCK) WHERE " +
				" IsActive=" + DatabaseHandler.SQLBoolean(true) +
				" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
				" AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
				" AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
				" AND DateArrival<=@DateArrival" +
				" AND DateDepart>@DateDepart" +
				" AND ReservationStatusID <> " + ((int)ReservationStatuses.Block).ToString() +
				" AND ReservationTypeID <> " + ((int)ReservationTypes.Complimentary).ToString() +
				" AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + PT_Ids + "))";

			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			for (int i = 0; i < daysInPeriod; i++)
			{
				List<DBParam> paramList = new List<DBParam>();
				DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, i);
				paramList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = periodDateVal });
				paramList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = periodDateVal });
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, paramList).Result).Rows)
				{
					int productID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
					// A guest sum that SQLObjectGetId maps to -1 counts as 0. Any other value is
					// converted with Convert.ToInt16.
					int occupancy = (BelraBex.DBUtils.SQLObjectGetId(row[1]) == -1) ? 0 : Convert.ToInt16(row[1]);
					int productTypeIdFromProdId = BelraBex.SdhProduct.GetProductTypeID(productID);
					SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeIdFromProdId);
					if (sdhProductTypeModel != null && !sdhProductTypeModel.IsConferenceRoom && !sdhProductTypeModel.IsConference && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Room && !sdhProductTypeModel.IsGhostRoom && sdhProductTypeModel.Is24Hours && mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeIdFromProdId))
					{
						outTotalSoldRooms++;
						outTotalSoldBeds += occupancy;
						outTotalUnSoldBeds += (sdhProductTypeModel.MaxPax - occupancy);
					}
				}
			}
		}

		/// <summary>
		/// Complimentary counterpart of getTotalSoldRooms: same day loop and type test, but only
		/// for reservations of Complimentary type.
		/// </summary>
		private void getTotalSoldComplimentaryRooms(PeriodEnum pPeriodEnum, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds)
		{
			outTotalSoldComplRooms = 0;
			outTotalSoldComplBeds = 0;
			if (mSelectedProductTypes.Count == 0)
				return;
			var PT_Ids = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
			string strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
											" FROM SdReservations " +
											" WITH (NOLOCK) WHERE " +
											" IsActive=" + DatabaseHandler.SQLBoolean(true) +
											" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
											" AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
											" AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
										" AND DateArrival<=@DateArrival" +
										" AND DateDepart>@DateDepart" +
										" AND ReservationTypeID = " + ((int)ReservationTypes.Complimentary).ToString() +
										" AND ReservationStatusID <> " + ((int)ReservationStatuses.Block).ToString() +
										" AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + PT_Ids + "))";
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			for (int i = 0; i < daysInPeriod; i++)
			{
				List<DBParam> paramList = new List<DBParam>();
				DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, i);
				paramList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = periodDateVal });
				paramList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = periodDateVal });
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, paramList).Result).Rows)
				{
					int productID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
					int occupancy = (BelraBex.DBUtils.SQLObjectGetId(row[1]) == -1) ? 0 : Convert.ToInt16(row[1]);
					int productTypeIdFromProdId = BelraBex.SdhProduct.GetProductTypeID(productID);
					SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeIdFromProdId);
					if (sdhProductTypeModel != null && !sdhProductTypeModel.IsConferenceRoom && !sdhProductTypeModel.IsConference && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Room && !sdhProductTypeModel.IsGhostRoom && sdhProductTypeModel.Is24Hours && mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeIdFromProdId))
					{
						outTotalSoldComplRooms++;
						outTotalSoldComplBeds += occupancy;
					}
				}
			}
		}

		/// <summary>
		/// The query excludes only Block status, so complimentary ghost reservations are counted
		/// here too.
		/// </summary>
		private void getTotalSoldGhostRooms(PeriodEnum pPeriodEnum, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds)
		{
			outTotalSoldGhostRooms = 0;
			outTotalSoldGhostBeds = 0;
			if (mSelectedProductTypes.Count == 0)
				return;
			var PT_Ids = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
			string strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
											" FROM SdReservations " +
											" WITH (NOLOCK) WHERE " +
											" IsActive=" + DatabaseHandler.SQLBoolean(true) +
											" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
											" AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
											" AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
											" AND DateArrival<=@DateArrival" +
											" AND DateDepart>@DateDepart" +
											" AND ReservationStatusID <> " + ((int)ReservationStatuses.Block).ToString() +
											" AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + PT_Ids + "))";
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			for (int i = 0; i < daysInPeriod; i++)
			{
				List<DBParam> paramList = new List<DBParam>();
				DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, i);
				paramList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = periodDateVal });
				paramList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = periodDateVal });
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, paramList).Result).Rows)
				{
					int productID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
					int occupancy = (BelraBex.DBUtils.SQLObjectGetId(row[1]) == -1) ? 0 : Convert.ToInt16(row[1]);
					int productTypeIdFromProdId = BelraBex.SdhProduct.GetProductTypeID(productID);
					SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeIdFromProdId);
					// The last clause holds for every ghost type, whatever its Is24Hours value.
					if (sdhProductTypeModel != null && !sdhProductTypeModel.IsConferenceRoom && !sdhProductTypeModel.IsConference && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Room && mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeIdFromProdId) && (sdhProductTypeModel.IsGhostRoom || (sdhProductTypeModel.IsGhostRoom && !sdhProductTypeModel.Is24Hours)))
					{
						outTotalSoldGhostRooms++;
						outTotalSoldGhostBeds += occupancy;
					}
				}
			}
		}

		/// <summary>
		/// Besides stays covering the day, the query also matches reservations whose arrival and
		/// departure both equal the day's midnight. Rows are then kept only for non-ghost types
		/// that are not Is24Hours.
		/// </summary>
		private void getTotalSoldHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds)
		{
			outTotalSoldHourlyRooms = 0;
			outTotalSoldHourlyBeds = 0;
			if (mSelectedProductTypes.Count == 0)
				return;
			var PT_Ids = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
			string strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
											" FROM SdReservations " +
											" WITH (NOLOCK) WHERE " +
											" IsActive=" + DatabaseHandler.SQLBoolean(true) +
											" AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
											" AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
											" AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
											" AND ((DateArrival<=@DateArrival AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart)) AND ReservationStatusID <> " + ((int)ReservationStatuses.Block).ToString() +
											" AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + PT_Ids + "))";
			int daysInPeriod = getDaysInPeriod(pPeriodEnum);
			for (int i = 0; i < daysInPeriod; i++)
			{
				List<DBParam> paramList = new List<DBParam>();
				DateTime periodDateVal = getPeriodDateVal(pPeriodEnum, i);
				paramList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = periodDateVal });
				paramList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = periodDateVal });
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, paramList).Result).Rows)
				{
					int productID = BelraBex.DBUtils.SQLObjectGetId(row[0]);
					int occupancy = BelraBex.DBUtils.SQLObjectGetId(row[1]) == -1 ? 0 : Convert.ToInt16(row[1]);
					int productTypeIdFromProdId = BelraBex.SdhProduct.GetProductTypeID(productID);
					SdhProductTypeModel sdhProductTypeModel = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == productTypeIdFromProdId);
					if (sdhProductTypeModel != null && !sdhProductTypeModel.IsConferenceRoom && !sdhProductTypeModel.IsConference && sdhProductTypeModel.ProductTypeType == ProductTypeTypes.Room && !sdhProductTypeModel.IsGhostRoom && mSelectedProductTypes.Any(pt => pt.ProductTypeID == productTypeIdFromProdId) && !sdhProductTypeModel.Is24Hours)
					{
						outTotalSoldHourlyRooms++;
						outTotalSoldHourlyBeds += occupancy;
					}
				}
			}
		}

		#endregion

		#region privates

		/// <summary>
		/// Short form for the levy, expense and payment sections. It fixes onlyAccom false and
		/// pIsByProduct true, and leaves both trailing flags false.
		/// </summary>
		private void getIncomeComparison(string IDFieldName, string DateFieldName, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pIsRefunds)
		{
			getIncomeComparison(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPeriod, out totalLastMonth, out totalLastYear);
		}

		/// <summary>
		/// Builds one query that returns, for each ID, three correlated SUM subqueries over
		/// uncancelled transactions with that ID, one for each date window. Amounts include or
		/// exclude Tax1 according to ShowAmountsVatIncl. Each returned row that is shown is written
		/// on the next sheet row, and its values are added to the out totals. Totals start at 0, so
		/// a section with no rows reports 0.
		/// </summary>
		private void getIncomeComparison(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pExcludeConferences = false, bool onlyExstra = false)
		{
			int intObjectVal;
			decimal valPeriod, valLastMonth, valLastYear;
			string strSumSQL = "";
			string strSQL = "";
			totalPeriod = totalLastMonth = totalLastYear = 0;

			try
			{
				if (mReportParams.ShowAmountsVatIncl)
					strSumSQL = "SELECT SUM(sumTrans.Amount)";
				else
					strSumSQL = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";

				// When product IDs are grouped by type (pIsByProduct false), the subquery matches
				// on product type. Otherwise it matches on the same ID column.
				if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
					strSumSQL = strSumSQL + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL" + " AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
				else
					strSumSQL = strSumSQL + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL" + " AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
				if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
					strSQL = "SELECT SdlProducts.ProductTypeID,";
				else
					strSQL = "SELECT SdTransactions_1." + IDFieldName + ",";

				// Both ends of each window are inclusive, which is why the end dates carry
				// 23:59:59.
				strSQL = strSQL + "(" + strSumSQL + " AND sumTrans." + DateFieldName + " >= @PeriodStart AND sumTrans." + DateFieldName + " <= @PeriodEnd)," + "(" + strSumSQL + " AND sumTrans." + DateFieldName + " >= @LastMonthStart AND sumTrans." + DateFieldName + " <= @LastMonthEnd)," + "(" + strSumSQL + " AND sumTrans." + DateFieldName + " >= @LastYearStart AND sumTrans." + DateFieldName + " <= @LastYearEnd)" + " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
				// Product sections join products and product types so the kind filters below can
				// test SdlProductTypes.
				if (IDFieldName.ToLower() == "productid")
					strSQL = strSQL + " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID" + " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
				strSQL = strSQL + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";
				// The alias is SdTransactions_1 for the room and conference sections and R for the
				// extra section. Only the R form gets the complimentary clause from
				// getSelectedParametersString.
				string strParams = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
				if (!string.IsNullOrEmpty(strParams.Trim()))
				{
					// Substring(4) removes the leading " AND" so the clause can follow OR inside
					// the reservation subquery. For example, " AND (R.ProductID = 7)" becomes "
					// (R.ProductID = 7)".
					strParams = strParams.Substring(4, strParams.Length - 4);
					// Transactions without a reservation always pass. All others need their
					// reservation to satisfy the subquery's conditions.
					strSQL = strSQL + " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR  (" + (onlyAccom || !pExcludeConferences ? "R.ReservationID = SdTransactions_1.ReservationID OR " : "") + "SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + strParams + ")))";
				}
				if (IDFieldName.ToLower() == "productid")
				{
					// The branches are checked in order: onlyAccom first, then onlyExstra, then
					// conferences. The room and conference branches also restrict rows to the
					// selected products by putting " AND" back in front of strParams.
					if (onlyAccom)
					{
						strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Room).ToString() + ")";
						if (!string.IsNullOrEmpty(strParams.Trim()))
							strSQL = strSQL + " AND" + strParams.ToString();
					}
					else if (onlyExstra)
					{
						strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Exstra).ToString() + ")";
					}
					else if (!pExcludeConferences)
					{
						strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.ConferenceRoom).ToString() + ")";
						if (!string.IsNullOrEmpty(strParams.Trim()))
							strSQL = strSQL + " AND" + strParams.ToString();
					}
				}

				if (IDFieldName.ToLower() == "paymenttypeid")
				{
					// The refund set and the non-refund set are exact complements over non-null
					// payment types.
					if (pIsRefunds)
						strSQL = strSQL + " AND ((SdTransactions_1.PaymentTypeID = " + ((int)FixPaymentType.Refund).ToString() + ")" +
													" OR (SdTransactions_1.PaymentTypeID = " + ((int)FixPaymentType.CashRefund).ToString() + ")" +
													" OR (SdTransactions_1.PaymentTypeID = " + ((int)FixPaymentType.CashShort).ToString() + ")" +
													" OR (SdTransactions_1.PaymentTypeID = " + ((int)FixPaymentType.CashOver).ToString() + ")" +
													" OR (SdTransactions_1.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
					else
						strSQL = strSQL + " AND ((SdTransactions_1.PaymentTypeID <> " + ((int)FixPaymentType.Refund).ToString() + ")" +
													" AND (SdTransactions_1.PaymentTypeID <> " + ((int)FixPaymentType.CashRefund).ToString() + ")" +
													" AND (SdTransactions_1.PaymentTypeID <> " + ((int)FixPaymentType.CashShort).ToString() + ")" +
													" AND (SdTransactions_1.PaymentTypeID <> " + ((int)FixPaymentType.CashOver).ToString() + ")" +
													" AND (SdTransactions_1.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
				}

				if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
					strSQL = strSQL + " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
				else
					strSQL = strSQL + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;

				// Window bounds: the current start and end; the start one month back to
				// mLastMonthEnd; and both ends one year back.
				List<DBParam> paramList = new List<DBParam>();
				DBParam param = new DBParam() { Name = "@PeriodStart", DBType = DbType.DateTime, Value = mStartDate };
				paramList.Add(param);
				param = new DBParam() { Name = "@PeriodEnd", DBType = DbType.DateTime, Value = mEndDate };
				paramList.Add(param);
				param = new DBParam() { Name = "@LastMonthStart", DBType = DbType.DateTime, Value = mStartDate.AddMonths(-1) };
				paramList.Add(param);
				param = new DBParam() { Name = "@LastMonthEnd", DBType = DbType.DateTime, Value = mLastMonthEnd };
				paramList.Add(param);
				param = new DBParam() { Name = "@LastYearStart", DBType = DbType.DateTime, Value = mStartDate.AddYears(-1) };
				paramList.Add(param);
				param = new DBParam() { Name = "@LastYearEnd", DBType = DbType.DateTime, Value = mEndDate.AddYears(-1) };
				paramList.Add(param);
				foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, paramList).Result).Rows)
				{
					// These comparisons are case-sensitive, unlike the ToLower checks used to
					// build the query. Every call in this class passes the exact names.
					if (IDFieldName == "ProductID")
					{
						intObjectVal = BelraBex.DBUtils.SQLObjectGetId(row[0]);
						valPeriod = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
						valLastMonth = BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
						valLastYear = BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
						// Room rows (onlyAccom) are written even when all three amounts round to
						// zero. Other product rows are left out in that case.
						if (!mayNotShow(valPeriod, valLastMonth, valLastYear) || onlyAccom)
						{
							mRow++;
							mExcelView.setCellValue(mRow, 1, SdhProduct.GetProductName(intObjectVal) + " - " + SdhProduct.GetProductDescription(intObjectVal));
							mExcelView.setCellValue(mRow, 2, valPeriod);
							mExcelView.setCellValue(mRow, 3, valLastMonth);
							mExcelView.setCellValue(mRow, 4, valLastYear);
							totalPeriod = totalPeriod + valPeriod;
							totalLastMonth = totalLastMonth + valLastMonth;
							totalLastYear = totalLastYear + valLastYear;
						}
					}
					else
					{
						intObjectVal = BelraBex.DBUtils.SQLObjectGetId(row[0]);
						valPeriod = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
						valLastMonth = BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
						valLastYear = BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
						if (!mayNotShow(valPeriod, valLastMonth, valLastYear))
						{
							mRow++;
							if (IDFieldName == "LevyID")
							{
								mExcelView.setCellValue(mRow, 1, SdhLevies.GetLevyName(intObjectVal) + " - " + SdhLevies.GetLevyDescription(intObjectVal));
							}
							else if (IDFieldName == "ExpenseTypeID")
							{
								mExcelView.setCellValue(mRow, 1, SdlExpenseType.GetExpenseTypeName(intObjectVal) + " - " + SdlExpenseType.GetExpenseTypeDescription(intObjectVal));
							}
							else if (IDFieldName == "PaymentTypeID")
							{
								mExcelView.setCellValue(mRow, 1, SdlPaymentType.GetPaymentTypeName(intObjectVal) + " - " + SdlPaymentType.GetPaymentTypeDescription(intObjectVal));
							}
							else
							{
								mExcelView.setCellValue(mRow, 1, "");
							}

							mExcelView.setCellValue(mRow, 2, valPeriod);
							mExcelView.setCellValue(mRow, 3, valLastMonth);
							mExcelView.setCellValue(mRow, 4, valLastYear);
							totalPeriod = totalPeriod + valPeriod;
							totalLastMonth = totalLastMonth + valLastMonth;
							totalLastYear = totalLastYear + valLastYear;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Rethrows with the same message and the original exception as inner exception, so
				// the whole report call fails.
				throw new Exception(ex.Message, ex);
			}
		}

		/// <summary>
		/// Builds a clause of the form " AND (alias.ProductID = a OR alias.ProductID = b ...)". It
		/// lists active cached products whose loaded type is of Room or ConferenceRoom kind and is
		/// selected. When complimentary types are excluded and the alias is not a transactions
		/// alias, it appends a ReservationTypeID clause.
		/// </summary>
		private string getSelectedParametersString(string pTableAlias)
		{
			var arrPT = mSelectedProductTypes;
			var blnIncludeComp = mReportParams.InclComplimentaryTypes;

			string retVal = "";
			// A non-empty alias gets a trailing dot, so "R" becomes "R.".
			pTableAlias = pTableAlias.Trim();
			if (!string.IsNullOrEmpty(pTableAlias))
				pTableAlias += ".";

			if (arrPT.Count > 0)
				foreach (SdhProductModel P in SdlCache.Products)
					if (P.IsActive)
					{
						// Products whose type is not among the loaded types are skipped.
						SdhProductTypeModel PT = mProductTypes.FirstOrDefault(_PT => _PT.ProductTypeID == P.ProductTypeID);
						if (PT != null)
							if (PT.ProductTypeType == ProductTypeTypes.Room ||
								PT.ProductTypeType == ProductTypeTypes.ConferenceRoom)
								if (mIncludeConf || !PT.IsConferenceRoom)
								{
									if (arrPT.Any(pt => pt.ProductTypeID == P.ProductTypeID))
										retVal = retVal + pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
								}
					}

			if (!string.IsNullOrEmpty(retVal.Trim()))
			{
				// Removes the trailing " OR " (four characters) before wrapping the list in
				// parentheses.
				retVal = retVal.Substring(0, retVal.Length - 4);
				retVal = " AND (" + retVal + ")";
			}
			else
			{
				// An empty selection gives a clause that matches only rows without a product.
				retVal = " AND " + pTableAlias + "ProductID IS NULL";
			}

			// The test looks at the alias after its dot was added, so "SdTransactions_1." skips
			// the clause and "R." gets it.
			if (!blnIncludeComp && !pTableAlias.Contains("SdTransactions"))
			{
				retVal = retVal + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
			}

			return retVal;
		}

		/// <summary>
		/// True only when all three amounts round to zero at two decimals. For example, 0.004, 0, 0
		/// is hidden, and 0.01, 0, 0 is shown.
		/// </summary>
		private bool mayNotShow(decimal pPeriod, decimal pLastMonth, decimal pLastYear)
		{
			return Math.Round(pPeriod, 2) == 0 &&
				Math.Round(pLastMonth, 2) == 0 &&
				Math.Round(pLastYear, 2) == 0;
		}
		#endregion

		/// <summary>
		/// The values equal the value column numbers 2 to 4, though getColIdxForPeriod maps them
		/// explicitly.
		/// </summary>
		private enum PeriodEnum
		{
			Current = 2,
			LastMonth = 3,
			LastYear = 4,
		}
	}

}
