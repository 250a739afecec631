/*
 * Builds a revenue spreadsheet report for the active venue. It compares one reporting day against
 * the same day last year, month to date, financial year to date and last financial year to date.
 * RevenueByProductReport sets the report date, creates the sheet and resets the write cursor.
 * Revenue then walks the cached products, levies, payment types and expense types section by
 * section, running five summing queries per item through getTaxAmount or getBankDateTaxAmount.
 * printRevenueValues writes each item row and folds its figures into running totals held in
 * fields, and printRevenueTotals writes and clears those totals, so every section must be closed
 * with it before the next header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using XLDrawingHorizontalAlignment = ClosedXML.Excel.XLDrawingHorizontalAlignment;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds the sheet, the write cursor and the running section totals as fields, so its methods
    /// share state through the instance rather than through parameters.
    /// </summary>
    public class RevenueByProduct
    {
        /// <summary>
        /// Sheet being built; created anew by each RevenueByProductReport call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column and row write cursor, 1-based; every print method advances mRow, so sections
        /// stack downwards on the sheet.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Reporting day with its time part removed; all five date windows in Revenue are derived
        /// from it.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Date column selector for the filter in getTaxAmount, checked in the order effective,
        /// capture, bank, so the first true flag wins. Effective date is the default; only
        /// getBankDateTaxAmount changes the flags, and only for the span of one call.
        /// </summary>
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate;
        private bool mIsByBankDate;

        /// <summary>
        /// Summed figures for one date window: quantity, amount excluding tax, tax, and amount
        /// including tax.
        /// </summary>
        public struct TaxAmountStruct
        {
            public int Quantity;
            public decimal ExclTax;
            public decimal InclTax;
            public decimal Tax;
        };

        /// <summary>
        /// Running totals of the current section, one per date window, filled by addToRevenueTotals
        /// and zeroed by printRevenueTotals.
        /// </summary>
        private TaxAmountStruct mCurrent;
		private TaxAmountStruct mCurrentLY;
		private TaxAmountStruct mMonthToDay;
        private TaxAmountStruct mYearToDay;
        private TaxAmountStruct mLYToDay;

        /// <summary>
        /// Entry point that returns the converted report for qStartDate. It always calls Revenue
        /// with true, so the product-type branch is not reached from here, and it passes the same
        /// date to the converter as both start and end.
        /// </summary>
        public Infrastructure.Common.Models.ReportModel RevenueByProductReport(DateTime qStartDate)
        {
            mStartDate = qStartDate.Date;

            string reportName;
            List<string> reportparams = new List<string>();
            reportName = "Revenue by Products";
            reportparams.Add("This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of todays date, last month today and last year today.");
            reportparams.Add("Items are grouped by products.");

            // The cursor is reset together with the sheet so that a reused instance starts writing
            // at the top-left again.
            mExcelView = new ClosedXML(reportName);
            mCol = 1;
            mRow = 1;

            Revenue(true);

            return Converter.ConvertFromExcel(mExcelView, reportName, reportparams, qStartDate, qStartDate);
        }

        /// <summary>
        /// pIsByProduct chooses whether the first section lists products or product types; the
        /// levy, payment and expense sections follow in either case. The five local structs are
        /// reused for every item, which works because getTaxAmount zeroes each out value before
        /// querying.
        /// </summary>
        private void Revenue(bool pIsByProduct)
		{
			TaxAmountStruct current = new TaxAmountStruct();
			TaxAmountStruct currentLY = new TaxAmountStruct();
			TaxAmountStruct monthToDay = new TaxAmountStruct();
			TaxAmountStruct yearToDay = new TaxAmountStruct();
			TaxAmountStruct LYToDay = new TaxAmountStruct();
			string sqlWhere = "";
			DateTime yearEnd;

			// YearEnd is used as a month number. The financial year ends on the last day of that
			// month: in the report year when that month is not before the report month, otherwise
			// in the next year. For YearEnd 2 and a report date of 10 May 2024, 2 is less than 5,
			// so yearEnd is 1 Mar 2025 minus a day, which is 28 Feb 2025.
			if (SdlCache.ActiveVenue.YearEnd >= mStartDate.Month)
				yearEnd = new DateTime(mStartDate.Year, SdlCache.ActiveVenue.YearEnd, 1).AddMonths(1).AddDays(-1);
			else
                yearEnd = new DateTime(mStartDate.Year + 1, SdlCache.ActiveVenue.YearEnd, 1).AddMonths(1).AddDays(-1);

			// Window 1 is the report day, from midnight to 23:59:59.
			DateTime startDate1 = mStartDate;
			DateTime endDate1 = startDate1.Date.AddDays(1).AddSeconds(-1);

			// Window 2 is the same calendar day one year earlier; AddYears maps 29 Feb to 28 Feb.
			DateTime startDate2 = mStartDate.AddYears(-1);
			DateTime endDate2 = startDate2.Date.AddDays(1).AddSeconds(-1);

			// Window 3 runs from the first of the report month to the end of the report day.
			DateTime startDate3 = new DateTime(mStartDate.Year, mStartDate.Month, 1);
			DateTime endDate3 = mStartDate.Date.AddDays(1).AddSeconds(-1);

			// Window 4 runs from the day after the previous year end up to the report day, so with
			// yearEnd 28 Feb 2025 it starts 1 Mar 2024. Window 6 moves the start one more year
			// back and ends on last year's report day, giving 1 Mar 2023 to 10 May 2023 in that
			// example.
			DateTime startDate4 = yearEnd.AddDays(1).AddYears(-1);
			DateTime endDate4 = mStartDate.Date.AddDays(1).AddSeconds(-1);

			DateTime startDate6 = yearEnd.AddDays(1).AddYears(-2);
			DateTime endDate6 = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);

            if (pIsByProduct)
			{
				printRevenueHeader("Products - By Effective Date");
				foreach (SdhProductModel product in SdlCache.Products)
				{
					if (product.IsActive)
					{
						// The fragment must begin with AND because getTaxAmount appends it after
						// its own conditions.
						sqlWhere = " AND SdTransactions.ProductID = " + product.ProductID.ToString();
						getTaxAmount(startDate1, endDate1, sqlWhere, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
						getTaxAmount(startDate2, endDate2, sqlWhere, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
						getTaxAmount(startDate3, endDate3, sqlWhere, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
						getTaxAmount(startDate4, endDate4, sqlWhere, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
						getTaxAmount(startDate6, endDate6, sqlWhere, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);
						// The values are passed in the column order that printRevenueValues
						// writes, which has to match the header written by printRevenueHeader.
						printRevenueValues(product.Name, product.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
					}
				}
				// Writes this section's totals and zeroes them before the next section starts.
				printRevenueTotals();
			}
			else
			{
				if (SdlCache.ProductTypes != null)
				{
					printRevenueHeader("Product Types - By Effective Date");
					foreach (SdhProductTypeModel pt in SdlCache.ProductTypes)
					{
						if (pt.IsActive)
						{
							// A transaction's CategoryID, when present, decides its type;
							// otherwise the type comes from the joined product's ProductTypeID.
							sqlWhere = " AND (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + pt.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID.ToString() + ")))";
							getTaxAmount(startDate1, endDate1, sqlWhere, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
							getTaxAmount(startDate2, endDate2, sqlWhere, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
							getTaxAmount(startDate3, endDate3, sqlWhere, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
							getTaxAmount(startDate4, endDate4, sqlWhere, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
							getTaxAmount(startDate6, endDate6, sqlWhere, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);
							printRevenueValues(pt.Name, pt.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
						}
					}
				}
				printRevenueTotals();
			}

			// Each later section is skipped entirely, totals row included, when its cache list is
			// null.
			if (SdlCache.Levies != null)
			{
				printRevenueHeader("Levies - By Effective Date");
				foreach (LevyInfo li in SdlCache.Levies)
				{
					if (li.mIsActive)
					{
						sqlWhere = " AND SdTransactions.LevyID = " + li.mLevyID.ToString();
						getTaxAmount(startDate1, endDate1, sqlWhere, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
						getTaxAmount(startDate2, endDate2, sqlWhere, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
						getTaxAmount(startDate3, endDate3, sqlWhere, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
						getTaxAmount(startDate4, endDate4, sqlWhere, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
						getTaxAmount(startDate6, endDate6, sqlWhere, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);
						printRevenueValues(li.mName, li.mDescription, current, currentLY, monthToDay, yearToDay, LYToDay);
					}
				}
				printRevenueTotals();
			}

			if (SdlCache.PaymentTypes != null)
			{
				printRevenueHeader("Payments - By Bank Date");
				// Every payment type is listed without an active check, and each is filtered by
				// bank date rather than effective date.
				foreach (SdlPaymentTypeModel pt in SdlCache.PaymentTypes)
				{
					sqlWhere = " AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID.ToString();
					getBankDateTaxAmount(startDate1, endDate1, sqlWhere, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
					getBankDateTaxAmount(startDate2, endDate2, sqlWhere, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
					getBankDateTaxAmount(startDate3, endDate3, sqlWhere, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
					getBankDateTaxAmount(startDate4, endDate4, sqlWhere, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
					getBankDateTaxAmount(startDate6, endDate6, sqlWhere, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);
					printRevenueValues(pt.Name, pt.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
				}
				printRevenueTotals();
			}

			if (SdlCache.ExpenseTypes != null)
			{
				printRevenueHeader("Expenses - By Effective Date");
				foreach (SdlExpenseTypeModel et in SdlCache.ExpenseTypes)
				{
					// Expense types flagged ShowAsRefund are left out of this section.
					if (!et.ShowAsRefund)
					{
						sqlWhere = " AND SdTransactions.ExpenseTypeID = " + et.ExpenseTypeID.ToString();
						getTaxAmount(startDate1, endDate1, sqlWhere, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
						getTaxAmount(startDate2, endDate2, sqlWhere, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
						getTaxAmount(startDate3, endDate3, sqlWhere, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
						getTaxAmount(startDate4, endDate4, sqlWhere, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
						getTaxAmount(startDate6, endDate6, sqlWhere, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);
						printRevenueValues(et.Name, et.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
					}
				}
				printRevenueTotals();
			}
		}

		/// <summary>
		/// Writes a bold section title merged over the first two columns, then a bold column header
		/// row registered through addRowToColumnHeadersRange. It leaves mRow on the first data row.
		/// </summary>
		private void printRevenueHeader(string pItemsDescription)
		{
			mCol = 1;
			mExcelView.setPageOrientation(true);
			mExcelView.setRowFontBold(mRow);
			mExcelView.mergeAndAlign(mRow, 1, mRow, 2);
			mExcelView.setCellValue(mRow++, mCol++, pItemsDescription);
			mCol = 1;
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);
			// The Name and Description columns get the text format "@", so their values are kept
			// as text rather than read as numbers or dates.
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColWidth(mCol, 15);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setCellValue(mRow, mCol++, "Name");
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			mExcelView.setColWidth(mCol, 20);
			mExcelView.setColFormat(mCol, "@");
			mExcelView.setCellValue(mRow, mCol++, "Description");
			mExcelView.setCellValue(mRow, mCol++, "D Excl. Tax");
			mExcelView.setCellValue(mRow, mCol++, "D Tax");
			mExcelView.setCellValue(mRow, mCol++, "D Incl.Tax");
			mExcelView.setCellValue(mRow, mCol++, "LYD Incl.Tax");
			mExcelView.setCellValue(mRow, mCol++, "MTD Excl. Tax");
			mExcelView.setCellValue(mRow, mCol++, "MTD Tax");
			mExcelView.setCellValue(mRow, mCol++, "MTD Incl.Tax");
			mExcelView.setCellValue(mRow, mCol++, "YTD Incl.Tax");
			mExcelView.setCellValue(mRow, mCol++, "LYTD Incl.Tax");
			// mCol is 12 after the eleven headers, so columns 3 to 11, the nine amount columns,
			// get currency format, right alignment and width 16.
			for (int i = 3; i < mCol; i++)
			{
				mExcelView.setColFormat(i, mExcelView.getCurrencyFormat());
				mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Right);
				mExcelView.setColWidth(i, 16);
			}
			mRow++;
		}

        /// <summary>
        /// Sums the amounts, the five tax columns and the quantities of uncancelled transactions
        /// for the active venue between the given dates, on the date column picked by the flag
        /// fields. The outputs start at zero, so a call that reads no row returns zeros.
        /// </summary>
        private void getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
		{
			string sqlStr;

			// The end is moved to 23:59:59 of its own day, so a caller passing either a bare date
			// or an end already at 23:59:59 gets the same bound.
			pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

			quantity = 0;
			amountExcl = tax = amountInc = 0M;
			try
			{
				// The left join keeps transactions that have no product while still exposing
				// SdlProducts columns to the product-type filter.
				sqlStr = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity) FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE";
				if (mIsByEffectiveDate)
					sqlStr += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
				else
					if (mIsByCaptureDate)
					sqlStr += " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";

				else
						if (mIsByBankDate)
					sqlStr += " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";

				// The dates go in as parameters, but the venue and pWhereStr are concatenated into
				// the text, so pWhereStr must be a complete fragment beginning with AND.
				sqlStr += " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " " + pWhereStr;

                List<DBParam> parms = new List<DBParam>();
                DBParam dp = new DBParam();
                dp.Name = "@StartDate";
                dp.DBType = DbType.DateTime;
                dp.Value = pStartDate.Date;
                parms.Add(dp);

                dp = new DBParam();
                dp.Name = "@EndDate";
                dp.DBType = DbType.DateTime;
                dp.Value = pEndDate;
                parms.Add(dp);

                // The aggregate query has no GROUP BY, so a single row comes back and the loop
                // only reads it.
                DataTable dataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlStr, parms).Result);
                
                foreach (DataRow row in dataTable.Rows)
				{
					// Amount is taken as tax-inclusive and the exclusive figure is derived from
					// it. An amount of 115 with taxes of 10 and 5 gives a tax of 15 and an amount
					// excluding tax of 100.
					amountInc = BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
					tax = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
					tax += BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
					tax += BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
					tax += BelraBex.DBUtils.SQLObjectGetDecimal(row[4]);
					tax += BelraBex.DBUtils.SQLObjectGetDecimal(row[5]);
					amountExcl = amountInc - tax;
					// Quantity stays 0 when SQLObjectGetId reports -1 for the summed value;
					// otherwise the sum is converted to int.
					quantity = (BelraBex.DBUtils.SQLObjectGetId(row[6]) == -1) ? 0 : Convert.ToInt32(row[6]);
				}
			}
			catch (Exception ex)
			{
				// The exception is rewrapped with the same message, and the original is kept as
				// the inner exception.
				throw new Exception(ex.Message, ex);
			}
		}

        /// <summary>
        /// Writes one item row in the eleven-column order of the header, without the quantity. It
        /// then adds the values to the section totals, so callers need not do that themselves.
        /// </summary>
        private void printRevenueValues(string pName, string pDescription, TaxAmountStruct pCurrent, TaxAmountStruct pCurrentLY, TaxAmountStruct pMonthToDay, TaxAmountStruct pYearToDay, TaxAmountStruct pLYToDay)
        {
			mCol = 1;
			mExcelView.setCellValue(mRow, mCol++, pName);
			mExcelView.setCellValue(mRow, mCol++, pDescription);
			mExcelView.setCellValue(mRow, mCol++, pCurrent.ExclTax);
			mExcelView.setCellValue(mRow, mCol++, pCurrent.Tax);
			mExcelView.setCellValue(mRow, mCol++, pCurrent.InclTax);
			mExcelView.setCellValue(mRow, mCol++, pCurrentLY.InclTax);
			mExcelView.setCellValue(mRow, mCol++, pMonthToDay.ExclTax);
			mExcelView.setCellValue(mRow, mCol++, pMonthToDay.Tax);
			mExcelView.setCellValue(mRow, mCol++, pMonthToDay.InclTax);
			mExcelView.setCellValue(mRow, mCol++, pYearToDay.InclTax);
			mExcelView.setCellValue(mRow, mCol++, pLYToDay.InclTax);
			mRow++;

			addToRevenueTotals(pCurrent, pCurrentLY, pMonthToDay, pYearToDay, pLYToDay);
		}

		/// <summary>
		/// Adds each window's figures, quantity included, to the matching section total field.
		/// </summary>
		private void addToRevenueTotals(TaxAmountStruct pCurrent, TaxAmountStruct pCurrentLY, TaxAmountStruct pMonthToDay, TaxAmountStruct pYearToDay, TaxAmountStruct pLYToDay)
		{
			mCurrent.Quantity += pCurrent.Quantity;
			mCurrent.ExclTax += pCurrent.ExclTax;
			mCurrent.Tax += pCurrent.Tax;
			mCurrent.InclTax += pCurrent.InclTax;

			mCurrentLY.Quantity += pCurrentLY.Quantity;
			mCurrentLY.ExclTax += pCurrentLY.ExclTax;
			mCurrentLY.Tax += pCurrentLY.Tax;
			mCurrentLY.InclTax += pCurrentLY.InclTax;

			mMonthToDay.Quantity += pMonthToDay.Quantity;
			mMonthToDay.ExclTax += pMonthToDay.ExclTax;
			mMonthToDay.Tax += pMonthToDay.Tax;
			mMonthToDay.InclTax += pMonthToDay.InclTax;

			mYearToDay.Quantity += pYearToDay.Quantity;
			mYearToDay.ExclTax += pYearToDay.ExclTax;
			mYearToDay.Tax += pYearToDay.Tax;
			mYearToDay.InclTax += pYearToDay.InclTax;

			mLYToDay.Quantity += pLYToDay.Quantity;
			mLYToDay.ExclTax += pLYToDay.ExclTax;
			mLYToDay.Tax += pLYToDay.Tax;
			mLYToDay.InclTax += pLYToDay.InclTax;
		}

		/// <summary>
		/// Writes a bold Totals row in the same column order and skips one blank row. It then
		/// zeroes every total so the next section begins from nothing.
		/// </summary>
		private void printRevenueTotals()
		{
			mCol = 1;
			mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, mCurrent.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, mCurrent.Tax);
            mExcelView.setCellValue(mRow, mCol++, mCurrent.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mCurrentLY.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.Tax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mYearToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mLYToDay.InclTax);
			mRow++;
			mRow++;

			mCurrent.Quantity = mCurrentLY.Quantity = mMonthToDay.Quantity = mYearToDay.Quantity = mLYToDay.Quantity = 0;
			mCurrent.ExclTax = mCurrent.Tax = mCurrent.InclTax = mCurrentLY.ExclTax = mCurrentLY.Tax = mCurrentLY.InclTax = mMonthToDay.ExclTax = mMonthToDay.Tax = mMonthToDay.InclTax = mYearToDay.ExclTax = mYearToDay.Tax = mYearToDay.InclTax = mLYToDay.ExclTax = mLYToDay.Tax = mLYToDay.InclTax = 0M;
		}

        /// <summary>
        /// Runs getTaxAmount filtered on BankDate by setting only that flag. It then restores all
        /// three flags, so later calls keep their previous date column.
        /// </summary>
        private void getBankDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
		{
			bool saveIsByEffectiveDate = mIsByEffectiveDate;
			bool saveIsByCaptureDate = mIsByCaptureDate;
			bool saveIsByBankDate = mIsByBankDate;

			mIsByEffectiveDate = false;
			mIsByCaptureDate = false;
			mIsByBankDate = true;

			getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);

			mIsByEffectiveDate = saveIsByEffectiveDate;
			mIsByCaptureDate = saveIsByCaptureDate;
			mIsByBankDate = saveIsByBankDate;
		}
	}
}
