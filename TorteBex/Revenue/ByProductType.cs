/*
 * Builds a one-day revenue spreadsheet that compares the chosen day, the same day last year, month
 * to date, financial year to date and last financial year to date. ByProductTypeReport resets the
 * sheet cursor and calls Revenue. For each cached product type, levy, payment type and expense
 * type, Revenue runs five summing queries through getTaxAmount or getBankDateTaxAmount and writes
 * one row with printRevenueValues. mRow and mCol are a shared write cursor that every print method
 * moves. The m-prefixed TaxAmountStruct fields hold running section totals: printRevenueValues
 * adds to them, and printRevenueTotals writes them out and clears them, so each section must go
 * header, rows, then totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ClosedXML.Excel;
using BelraBex;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    public class ByProductType
    {
        /// <summary>
        /// Sheet being written; ByProductTypeReport replaces it with a new one on each run.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based column and row cursor shared by all print methods; each print method starts at
        /// column 1 and leaves mRow on the next free row.
        /// </summary>
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        /// <summary>
        /// Read once, when the object is constructed, and used only for its YearEnd month;
        /// getTaxAmount reads GarletorCache.ActiveVenue again at query time for the venue ID.
        /// </summary>
        private GarletorVenueInfoModel mActiveVenue = GarletorCache.ActiveVenue;
        /// <summary>
        /// Running totals for the section being printed; they start at zero as struct defaults and
        /// printRevenueTotals zeroes them after each section.
        /// </summary>
        private TaxAmountStruct mCurrent, mCurrentLY, mMonthToDay, mYearToDay, mLYToDay;
        /// <summary>
        /// Chooses the date column getTaxAmount filters on; effective date is tested first, then
        /// capture date, then bank date, so the first true flag wins. Only getBankDateTaxAmount
        /// changes them, and only for the length of one call.
        /// </summary>
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate = false;
        private bool mIsByBankDate = false;

        public ReportModel ByProductTypeReport(DateTime pStartDate)
        {
            string reportName;
            List<string> notes = new List<string>();

            reportName = "Revenue by Categories";
            notes.Add("Revenue by Categories");
            notes.Add("This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of todays date, last month today and last year today.");
            notes.Add("Items are grouped by product types.");

            // A new sheet and a cursor reset to 1,1 let the same instance run the report again
            // from the top-left cell.
            mExcelView = new ClosedXML("Revenue by Categories");
            mCol = 1;
            mRow = 1;

            mStartDate = pStartDate;

            Revenue();

            // The start date is passed as both range ends because the report describes a single
            // day.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, notes, pStartDate, pStartDate);
        }

        /// <summary>
        /// Works out the five date ranges once, then writes up to four sections in fixed order:
        /// product types, levies, payments and expenses. Each item gets five queries and one row.
        /// </summary>
        private void Revenue()
        {
            // Declared without initializers; every field of each struct is filled through out
            // arguments before the struct is read, which satisfies definite assignment.
            TaxAmountStruct currentTaxStruct, currentTaxLastYearStruct, monthToDayTaxStruct, yearToDayTaxStruct, yearToDayLastYearTaxStruct;
            DateTime monthEnd;
            string whereStr = "";
            // Finds the last day of the venue's year-end month that falls on or after the report
            // month. For YearEnd 12 and 10 May 2024, 12 >= 5 gives 31 Dec 2024. For YearEnd 2, 2 <
            // 5 moves to the next year: 1 Feb 2025 plus one month minus one day gives 28 Feb 2025.
            if (mActiveVenue.YearEnd >= mStartDate.Month)
            {
                monthEnd = new DateTime(mStartDate.Year, mActiveVenue.YearEnd, 1);
                monthEnd = monthEnd.AddMonths(1);
                monthEnd = monthEnd.AddDays(-1);
            }
            else
            {
                monthEnd = new DateTime(mStartDate.Year + 1, mActiveVenue.YearEnd, 1);
                monthEnd = monthEnd.AddMonths(1);
                monthEnd = monthEnd.AddDays(-1);
            }

            DateTime startDate = mStartDate;
            // Inclusive end of the day at 23:59:59; the start keeps any time of day here, but
            // getTaxAmount drops it.
            DateTime endDate = startDate.Date.AddDays(1).AddSeconds(-1);
            // AddYears clamps 29 Feb to 28 Feb when last year has no leap day.
            DateTime startDateLY = mStartDate.AddYears(-1);
            DateTime endDateLY = startDateLY.Date.AddDays(1).AddSeconds(-1);
            DateTime startDateMTD = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            DateTime endDateMTD = mStartDate.Date.AddDays(1).AddSeconds(-1);
            // The day after the year end, one year back, starts the financial year: with 28 Feb
            // 2025 this gives 1 Mar 2024 and runs to the report day.
            DateTime startDateYTD = monthEnd.AddDays(1).AddYears(-1);
            DateTime endDateYTD = mStartDate.Date.AddDays(1).AddSeconds(-1);
            // Same start pushed back a further year (1 Mar 2023 in the example), ending on the
            // report day one year earlier.
            DateTime startDateLYTD = monthEnd.AddDays(1).AddYears(-2);
            DateTime endDateLYTD = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);

            if (GarletorCache.ProductTypes != null)
            {
                printRevenueHeader("Product Types - By Effective Date");
                foreach (SdhProductTypeModel dic in GarletorCache.ProductTypes)
                {
                    if (dic.IsActive)
                    {
                        // A transaction's own CategoryID takes precedence; only when it is null
                        // does the joined product's ProductTypeID decide the type.
                        whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + dic.ProductTypeID.ToString() + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + dic.ProductTypeID.ToString() + ")))";
                        getTaxAmount(startDate, endDate, whereStr, out currentTaxStruct.Quantity, out currentTaxStruct.ExclTax, out currentTaxStruct.Tax, out currentTaxStruct.InclTax);
                        getTaxAmount(startDateLY, endDateLY, whereStr, out currentTaxLastYearStruct.Quantity, out currentTaxLastYearStruct.ExclTax, out currentTaxLastYearStruct.Tax, out currentTaxLastYearStruct.InclTax);
                        getTaxAmount(startDateMTD, endDateMTD, whereStr, out monthToDayTaxStruct.Quantity, out monthToDayTaxStruct.ExclTax, out monthToDayTaxStruct.Tax, out monthToDayTaxStruct.InclTax);
                        getTaxAmount(startDateYTD, endDateYTD, whereStr, out yearToDayTaxStruct.Quantity, out yearToDayTaxStruct.ExclTax, out yearToDayTaxStruct.Tax, out yearToDayTaxStruct.InclTax);
                        getTaxAmount(startDateLYTD, endDateLYTD, whereStr, out yearToDayLastYearTaxStruct.Quantity, out yearToDayLastYearTaxStruct.ExclTax, out yearToDayLastYearTaxStruct.Tax, out yearToDayLastYearTaxStruct.InclTax);
                        printRevenueValues(dic.Name, dic.Description, currentTaxStruct, currentTaxLastYearStruct, monthToDayTaxStruct, yearToDayTaxStruct, yearToDayLastYearTaxStruct);
                    }
                }
            }
            // Sits outside the null check, so a Totals row is written even when no product types
            // are cached.
            printRevenueTotals();

            if (GarletorCache.Levies != null)
            {
                printRevenueHeader("Levies - By Effective Date");
                foreach (LevyInfo levy in GarletorCache.Levies)
                {
                    if (levy.mIsActive)
                    {
                        whereStr = " AND SdTransactions.LevyID = " + levy.mLevyID.ToString();
                        getTaxAmount(startDate, endDate, whereStr, out currentTaxStruct.Quantity, out currentTaxStruct.ExclTax, out currentTaxStruct.Tax, out currentTaxStruct.InclTax);
                        getTaxAmount(startDateLY, endDateLY, whereStr, out currentTaxLastYearStruct.Quantity, out currentTaxLastYearStruct.ExclTax, out currentTaxLastYearStruct.Tax, out currentTaxLastYearStruct.InclTax);
                        getTaxAmount(startDateMTD, endDateMTD, whereStr, out monthToDayTaxStruct.Quantity, out monthToDayTaxStruct.ExclTax, out monthToDayTaxStruct.Tax, out monthToDayTaxStruct.InclTax);
                        getTaxAmount(startDateYTD, endDateYTD, whereStr, out yearToDayTaxStruct.Quantity, out yearToDayTaxStruct.ExclTax, out yearToDayTaxStruct.Tax, out yearToDayTaxStruct.InclTax);
                        getTaxAmount(startDateLYTD, endDateLYTD, whereStr, out yearToDayLastYearTaxStruct.Quantity, out yearToDayLastYearTaxStruct.ExclTax, out yearToDayLastYearTaxStruct.Tax, out yearToDayLastYearTaxStruct.InclTax);
                        printRevenueValues(levy.mName, levy.mDescription, currentTaxStruct, currentTaxLastYearStruct, monthToDayTaxStruct, yearToDayTaxStruct, yearToDayLastYearTaxStruct);
                    }
                }
                printRevenueTotals();
            }

            if (GarletorCache.PaymentTypes != null)
            {
                printRevenueHeader("Payments - By Bank Date");
                // Every payment type is listed, with no active filter, and each is summed on bank
                // date rather than effective date.
                foreach (GarletorPaymentTypeModel payment in GarletorCache.PaymentTypes)
                {                    
                    whereStr = " AND SdTransactions.PaymentTypeID = " + payment.PaymentTypeID.ToString();
                    getBankDateTaxAmount(startDate, endDate, whereStr, out currentTaxStruct.Quantity, out currentTaxStruct.ExclTax, out currentTaxStruct.Tax, out currentTaxStruct.InclTax);
                    getBankDateTaxAmount(startDateLY, endDateLY, whereStr, out currentTaxLastYearStruct.Quantity, out currentTaxLastYearStruct.ExclTax, out currentTaxLastYearStruct.Tax, out currentTaxLastYearStruct.InclTax);
                    getBankDateTaxAmount(startDateMTD, endDateMTD, whereStr, out monthToDayTaxStruct.Quantity, out monthToDayTaxStruct.ExclTax, out monthToDayTaxStruct.Tax, out monthToDayTaxStruct.InclTax);
                    getBankDateTaxAmount(startDateYTD, endDateYTD, whereStr, out yearToDayTaxStruct.Quantity, out yearToDayTaxStruct.ExclTax, out yearToDayTaxStruct.Tax, out yearToDayTaxStruct.InclTax);
                    getBankDateTaxAmount(startDateLYTD, endDateLYTD, whereStr, out yearToDayLastYearTaxStruct.Quantity, out yearToDayLastYearTaxStruct.ExclTax, out yearToDayLastYearTaxStruct.Tax, out yearToDayLastYearTaxStruct.InclTax);
                    printRevenueValues(payment.Name, payment.Description, currentTaxStruct, currentTaxLastYearStruct, monthToDayTaxStruct, yearToDayTaxStruct, yearToDayLastYearTaxStruct);
                }
                printRevenueTotals();
            }

            if (GarletorCache.ExpenseTypes != null)
            {
                printRevenueHeader("Expenses - By Effective Date");
                foreach (GarletorExpenseTypeModel expense in GarletorCache.ExpenseTypes)
                {
                    // Expense types flagged ShowAsRefund get no row and add nothing to the expense
                    // totals.
                    if (!expense.ShowAsRefund)
                    {
                        whereStr = " AND SdTransactions.ExpenseTypeID = " + expense.ExpenseTypeID.ToString();
                        getTaxAmount(startDate, endDate, whereStr, out currentTaxStruct.Quantity, out currentTaxStruct.ExclTax, out currentTaxStruct.Tax, out currentTaxStruct.InclTax);
                        getTaxAmount(startDateLY, endDateLY, whereStr, out currentTaxLastYearStruct.Quantity, out currentTaxLastYearStruct.ExclTax, out currentTaxLastYearStruct.Tax, out currentTaxLastYearStruct.InclTax);
                        getTaxAmount(startDateMTD, endDateMTD, whereStr, out monthToDayTaxStruct.Quantity, out monthToDayTaxStruct.ExclTax, out monthToDayTaxStruct.Tax, out monthToDayTaxStruct.InclTax);
                        getTaxAmount(startDateYTD, endDateYTD, whereStr, out yearToDayTaxStruct.Quantity, out yearToDayTaxStruct.ExclTax, out yearToDayTaxStruct.Tax, out yearToDayTaxStruct.InclTax);
                        getTaxAmount(startDateLYTD, endDateLYTD, whereStr, out yearToDayLastYearTaxStruct.Quantity, out yearToDayLastYearTaxStruct.ExclTax, out yearToDayLastYearTaxStruct.Tax, out yearToDayLastYearTaxStruct.InclTax);
                        printRevenueValues(expense.Name, expense.Description, currentTaxStruct, currentTaxLastYearStruct, monthToDayTaxStruct, yearToDayTaxStruct, yearToDayLastYearTaxStruct);
                    }
                }
                printRevenueTotals();
            }
        }

        /// <summary>
        /// Writes a bold title row merged across columns 1 and 2, then a bold column-header row,
        /// and sets column formats. Name and Description are text columns; the nine value columns
        /// are currency. Leaves mRow on the first data row.
        /// </summary>
        private void printRevenueHeader(string pItemsDescription)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol++, (object)pItemsDescription);
            mCol = 1;
            // Registered with the sheet as the column-header range.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, (object)"Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, (object)"Description");
            mExcelView.setCellValue(mRow, mCol++, (object)"D Excl. Tax");
            mExcelView.setColWidth(3, 16);
            mExcelView.setCellValue(mRow, mCol++, (object)"D Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"D Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"LYD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"MTD Excl. Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"MTD Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"MTD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"YTD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, (object)"LYTD Incl.Tax");
            // After the eleven headings mCol is 12, so this formats columns 3 to 11, which are
            // exactly the value columns printRevenueValues fills.
            for (int col = 3; col < mCol; ++col)
            {
                mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(col, 16);
            }
            ++mRow;
        }

        /// <summary>
        /// Sums non-cancelled transactions of the active venue between the two dates, narrowed
        /// further by pWhereStr. Returns zeros when no row comes back.
        /// </summary>
        private void getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            string strSQL;
            // Re-derives the end of day, so any time on pEndDate becomes 23:59:59 of that date.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            quantity = 0;
            amountExcl = tax = amountInc = decimal.Zero;
            try
            {
                // The left join keeps transactions that have no product, such as levy, payment and
                // expense lines, and the CategoryID branch of the product-type filter.
                strSQL = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity) FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID WHERE";
                if (mIsByEffectiveDate)
                {
                    strSQL += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else if (mIsByCaptureDate)
                {
                    strSQL += " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                }
                else if (mIsByBankDate)
                {
                    strSQL += " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                }
                // pWhereStr is appended as is, so callers must begin it with " AND".
                strSQL = strSQL + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=@VenueID " + pWhereStr;

                DBParam dbParam;
                List<DBParam> dbParams = new List<DBParam>();

                dbParam        = new DBParam();
                dbParam.Name   = "@StartDate";
                dbParam.DBType = DbType.DateTime;
                // Only the date part is sent, so the range always starts at midnight.
                dbParam.Value  = (object)pStartDate.Date;
                dbParams.Add(dbParam);

                dbParam        = new DBParam();
                dbParam.Name   = "@EndDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value  = (object)pEndDate;
                dbParams.Add(dbParam);

                dbParam        = new DBParam();
                dbParam.Name   = "@VenueID";
                dbParam.DBType = DbType.Int32;
                dbParam.Value  = (object)GarletorCache.ActiveVenue.VenueID;
                dbParams.Add(dbParam);

                // The aggregate query has no GROUP BY, so it yields one row and the loop body runs
                // once. Result blocks until the data set is ready.
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, dbParams).Result).Rows)
                {
                    // Amount is treated as the tax-inclusive total, and the five tax column sums
                    // are subtracted from it. For example, Amount 115 with Tax1 10 and Tax2 5
                    // gives tax 15 and exclusive 100.
                    amountInc   = BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
                    tax         = BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
                    tax         = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
                    tax         = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
                    tax         = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[4]);
                    tax         = tax + BelraBex.DBUtils.SQLObjectGetDecimal(row[5]);
                    amountExcl  = amountInc - tax;
                    // Quantity stays 0 when SQLObjectGetId reports -1 for the summed value.
                    quantity    = BelraBex.DBUtils.SQLObjectGetId(row[6]) == -1 ? 0 : Convert.ToInt32(row[6]);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes one item row in the same eleven-column order as the header. Only the current day
        /// and month to date show exclusive and tax amounts; the other periods show the inclusive
        /// amount only.
        /// </summary>
        private void printRevenueValues(string pName, string pDescription, ByProductType.TaxAmountStruct pCurrent, ByProductType.TaxAmountStruct pCurrentLY, ByProductType.TaxAmountStruct pMonthToDay, ByProductType.TaxAmountStruct pYearToDay, ByProductType.TaxAmountStruct pLYToDay)
        {
            this.mCol = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pName);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pDescription);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pCurrent.ExclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pCurrent.Tax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pCurrent.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pCurrentLY.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pMonthToDay.ExclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pMonthToDay.Tax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pMonthToDay.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pYearToDay.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)pLYToDay.InclTax);
            ++this.mRow;
            // Every printed row feeds the section totals, so row values and the Totals row stay in
            // step.
            this.addToRevenueTotals(pCurrent, pCurrentLY, pMonthToDay, pYearToDay, pLYToDay);
        }

        /// <summary>
        /// Adds one item's five period amounts into the section totals. Quantities are summed too,
        /// though no column prints them.
        /// </summary>
        private void addToRevenueTotals(ByProductType.TaxAmountStruct pCurrent, ByProductType.TaxAmountStruct pCurrentLY, ByProductType.TaxAmountStruct pMonthToDay, ByProductType.TaxAmountStruct pYearToDay, ByProductType.TaxAmountStruct pLYToDay)
        {
            this.mCurrent.Quantity += pCurrent.Quantity;
            this.mCurrent.ExclTax += pCurrent.ExclTax;
            this.mCurrent.Tax += pCurrent.Tax;
            this.mCurrent.InclTax += pCurrent.InclTax;
            this.mCurrentLY.Quantity += pCurrentLY.Quantity;
            this.mCurrentLY.ExclTax += pCurrentLY.ExclTax;
            this.mCurrentLY.Tax += pCurrentLY.Tax;
            this.mCurrentLY.InclTax += pCurrentLY.InclTax;
            this.mMonthToDay.Quantity += pMonthToDay.Quantity;
            this.mMonthToDay.ExclTax += pMonthToDay.ExclTax;
            this.mMonthToDay.Tax += pMonthToDay.Tax;
            this.mMonthToDay.InclTax += pMonthToDay.InclTax;
            this.mYearToDay.Quantity += pYearToDay.Quantity;
            this.mYearToDay.ExclTax += pYearToDay.ExclTax;
            this.mYearToDay.Tax += pYearToDay.Tax;
            this.mYearToDay.InclTax += pYearToDay.InclTax;
            this.mLYToDay.Quantity += pLYToDay.Quantity;
            this.mLYToDay.ExclTax += pLYToDay.ExclTax;
            this.mLYToDay.Tax += pLYToDay.Tax;
            this.mLYToDay.InclTax += pLYToDay.InclTax;
        }

        /// <summary>
        /// Writes the bold Totals row in the column layout of the item rows. It then leaves a blank
        /// row and zeroes every total so the next section starts from nothing.
        /// </summary>
        private void printRevenueTotals()
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"Totals");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)"");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mCurrent.ExclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mCurrent.Tax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mCurrent.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mCurrentLY.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mMonthToDay.ExclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mMonthToDay.Tax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mMonthToDay.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mYearToDay.InclTax);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)this.mLYToDay.InclTax);
            ++this.mRow;
            // Second increment leaves an empty spacer row before the next section header.
            ++this.mRow;
            this.mLYToDay.Quantity = this.mYearToDay.Quantity = this.mMonthToDay.Quantity = this.mCurrentLY.Quantity = this.mCurrent.Quantity = 0;
            this.mCurrent.ExclTax = this.mCurrent.Tax = this.mCurrent.InclTax = this.mCurrentLY.ExclTax = this.mCurrentLY.Tax = this.mCurrentLY.InclTax = this.mMonthToDay.ExclTax = this.mMonthToDay.Tax = this.mMonthToDay.InclTax = this.mYearToDay.ExclTax = this.mYearToDay.Tax = this.mYearToDay.InclTax = this.mLYToDay.ExclTax = this.mLYToDay.Tax = this.mLYToDay.InclTax = Decimal.Zero;
        }

        /// <summary>
        /// Runs getTaxAmount filtered on bank date, then puts the three flags back as they were.
        /// </summary>
        private void getBankDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            bool mIsByEffectiveDate = this.mIsByEffectiveDate;
            bool mIsByCaptureDate = this.mIsByCaptureDate;
            bool mIsByBankDate = this.mIsByBankDate;
            // Effective date has to be cleared because getTaxAmount tests it before bank date.
            this.mIsByEffectiveDate = false;
            this.mIsByCaptureDate = false;
            this.mIsByBankDate = true;
            this.getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);
            this.mIsByEffectiveDate = mIsByEffectiveDate;
            this.mIsByCaptureDate = mIsByCaptureDate;
            this.mIsByBankDate = mIsByBankDate;
        }

        /// <summary>
        /// Count and amounts for one period; the out-parameter calls fill every field.
        /// </summary>
        private struct TaxAmountStruct {
            public int Quantity;
            public decimal ExclTax;
            public decimal InclTax;
            public decimal Tax;
        }
    }
}
