/*
 * Builds a one-sheet summary of a venue's transactions over a date range and converts it into a
 * ReportModel. The sheet is grouped into product types, levies, payment types, expenses, deposits
 * and in-house debtors. GetSummarisedByProdTypeReport writes a header row and then calls the print
 * methods in a fixed order. Each section queries totals through getTaxAmount or
 * getInhouseDebtorDetails, appends rows at the shared mRow/mCol cursor and leaves a blank row
 * after itself. The product section must run first: it decides whether the Levies column stays or
 * is deleted and records the result in mHasLevies, which later sections read to keep their cells
 * under the right headings.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Keeps per-report state in fields, so the print methods share the write cursor, the date
    /// range, the date-column flags and mHasLevies instead of passing them as parameters.
    /// </summary>
    public class SummarisedByProdType
    {
        /// <summary>
        /// Sheet wrapper that every print method writes into; a new one is created on each report
        /// call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Date-column flags read by getTaxAmount in priority order: effective, then capture, then
        /// bank. Only getBankDateTaxAmount and getDateEffectiveTaxAmount change them, and both
        /// restore the previous values after their query.
        /// </summary>
        private bool mIsByEffectiveDate = true;
        private bool mIsByCaptureDate = false;
        private bool mIsByBankDate = false;
        /// <summary>
        /// Report period, stored so the print methods can query without taking the dates as
        /// parameters.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Set by printProductTypes when the product levy total is positive. When it is true, later
        /// sections write an empty cell in the Levies column so their inclusive totals stay under
        /// the Total (Incl.) heading.
        /// </summary>
        private bool mHasLevies = false;
        /// <summary>
        /// Shared 1-based write cursor. Sections advance mRow as they print and reset mCol to 1 at
        /// the start of each row.
        /// </summary>
        private int mCol = 1, mRow = 1;

        /// <summary>
        /// Entry point. The two dates bound every section except the in-house debtors, which are
        /// cumulative up to the end date. pMainCategory chooses between listing all product types
        /// and listing non-departmental product types followed by sales product types.
        /// </summary>
        public ReportModel GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pMainCategory)
        {
            mExcelView = new ClosedXML("Summarised by Categories");

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            // These texts are not written into the sheet; they are handed to the converter
            // together with it.
            List<string> comments = new List<string>();
            comments.Add("This report generates a list of all departmental income values  for products between and including the user specified time period.");
            comments.Add("The report is summarised by product types and includes Levies,Payments, Expenses and Deposits Applied and Received.");

            // printTaxHeader later sets the font size for columns 1 to 5 again, so column 5 is
            // covered as well.
            for (int i = 1; i <= 4; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            // The header must come first: it fills the current row with the column titles and
            // leaves the cursor at column 1 of the next row.
            printTaxHeader();

            // Must run before the other sections because it sets mHasLevies or deletes the Levies
            // column, and every later row layout depends on that. The empty string means no extra
            // filter beyond each type's own clause.
            printProductTypes("", pMainCategory);

            printLevies("");

            printPaymentTypes("");

            printExpenses("");

            // Deposits Applied is filtered on the flag-selected date column, which is the
            // effective date by default; Deposits Received uses the bank date. The same deposit
            // can therefore appear in one row and not the other.
            printDepositsApplied();

            printDepositsReceived();

            // Unlike the sections above, the in-house figures ignore the start date and sum
            // everything up to the end date.
            printInhouseDebtors();

            // Turns the finished sheet into the returned model, passing the same title, the
            // comment texts and the period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Summarised by Categories", comments, pStartDate, pEndDate);
        }

        /// <summary>
        /// Short overload for queries without the levy subquery. The levy amount is computed
        /// internally as 0 and discarded.
        /// </summary>
        private void getTaxAmount(
            DateTime pStartDate,
            DateTime pEndDate,
            string pWhereStr,
            out int quantity,
            out decimal amountExcl,
            out decimal tax,
            out decimal amountInc)
        {
            quantity = 0;
            amountExcl = tax = amountInc = 0;

            decimal maohsAmount = 0;
            // With includeLevies false, column 7 is neither selected nor read, so nothing is added
            // to amountInc.
            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc, out maohsAmount, false);
        }

        /// <summary>
        /// Runs one aggregate query over the active venue's non-cancelled transactions in the
        /// period, on the date column selected by the flags, narrowed by pWhereStr. pWhereStr must
        /// be empty or start with " AND " because it is appended after the date clause. It returns
        /// the total quantity, the amount excluding tax, the sum of Tax1 to Tax5, and the inclusive
        /// amount. With includeLevies, the levy amount attached to the matching transactions is
        /// added to the inclusive amount and also returned on its own.
        /// </summary>
        private void getTaxAmount(
            DateTime pStartDate,
            DateTime pEndDate,
            string pWhereStr,
            out int quantity,
            out decimal amountExcl,
            out decimal tax,
            out decimal amountInc,
            out decimal leviesAmount,
            bool includeLevies = true)
        {
            // Makes the end date inclusive. For example, an end of 31 Jan 14:30 becomes 31 Jan
            // 23:59:59. The start is truncated to midnight when its parameter is built, so both
            // boundary days are counted in full.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            quantity = 0;
            amountExcl = tax = amountInc = 0;
            leviesAmount = 0;

            try
            {
                string strsql;
                string strDateField = string.Empty;

                // Only the first true flag is used. If none were true the date clause would be
                // empty and the venue clause would begin with AND.
                if (mIsByEffectiveDate)
                {
                    strDateField = " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                }
                else if (mIsByCaptureDate)
                {
                    strDateField = " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                }
                else if (mIsByBankDate)
                {
                    strDateField = " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";
                }

                // Drops cancelled transactions (those with a Cancel_TransactionID) and other
                // venues. The caller's clause follows, so it only narrows this set further.
                strDateField = strDateField + (" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + BelraBex.GarletorCache.ActiveVenue.VenueID + " ");
                pWhereStr = strDateField + pWhereStr;

                // The result columns are positional: Amount at index 0, Tax1 to Tax5 at indexes 1
                // to 5, Quantity at index 6. The reading loop below depends on this order.
                strsql = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity)";

                // we need to calculate here the levy amount taken into account the correct taxes per transaction
                // the sum of those amounts will be added to the amount excl. and kept separatedly for informative purposes.
                if (includeLevies)
                {
                    // Sums levy rows L linked by LevySource_TransactionID to a source transaction.
                    // Inside this subquery, SdTransactions and GarletorProducts refer to the
                    // source row and its product. The same pWhereStr therefore applies its date,
                    // venue, cancellation and product filters to the source transaction, while
                    // only L's own cancellation is checked. The result is read back as column 7.
                    strsql += ",( "
                             + "SELECT SUM(L.Amount) FROM SdTransactions L WITH(NOLOCK) "
                             + "LEFT JOIN SdTransactions WITH(NOLOCK) ON L.LevySource_TransactionID = SdTransactions.TransactionID "
                             + "INNER JOIN GarletorProducts WITH(NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID "
                             + "INNER JOIN GarletorProductTypes PT WITH(NOLOCK) ON GarletorProducts.ProductTypeID = PT.ProductTypeID "
                             + "WHERE L.LevyID IS NOT NULL "
                             + "AND L.Cancel_TransactionID IS NULL "
                             + " AND " + pWhereStr
                             + " )";
                }

                // The outer products join is LEFT, so payment, expense and deposit rows with no
                // product still match filters that do not touch GarletorProducts.
                strsql +=
                    " FROM SdTransactions WITH (NOLOCK) "
                    + " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID "
                    + " WHERE " + pWhereStr;

                // Only the two dates are passed as parameters; the venue and type IDs are already
                // part of the SQL text.
                List<DBParam> paramList = new List<DBParam>();
                DBParam dbParam = new DBParam();
                dbParam.Name = "@StartDate";
                dbParam.DBType = DbType.DateTime;
                // Midnight of the start day, matching the 23:59:59 end built above.
                dbParam.Value = System.Convert.ToDateTime(pStartDate.Date);
                paramList.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@EndDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = System.Convert.ToDateTime(pEndDate);
                paramList.Add(dbParam);

                // The query is synchronous from here on: the result is read before the method
                // continues.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strsql, paramList).Result);

                // An aggregate query without GROUP BY returns exactly one row, so this loop runs
                // once and the out values it sets are final.
                foreach (DataRow dRow in dt.Rows)
                {
                    leviesAmount = includeLevies ? BelraBex.DBUtils.SQLObjectGetDecimal(dRow[7]) : 0;

                    // Worked example: Amount sum 1150, tax sum 150, levies 20. amountInc is 1170,
                    // and amountExcl is 1170 - 150 - 20 = 1000, which is Amount minus tax with the
                    // levy kept out of the exclusive figure.
                    amountInc = BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]) + leviesAmount;
                    tax = BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[3]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[4]);
                    tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[5]);
                    amountExcl = amountInc - tax - leviesAmount;

                    // A quantity that SQLObjectGetId reports as -1 is shown as 0. Any other value
                    // is converted directly, so quantity-based row tests treat it as a count.
                    quantity = BelraBex.DBUtils.SQLObjectGetId(dRow[6]) == -1 ? 0 : Convert.ToInt32(dRow[6]);
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception with the same message and the original
                // as InnerException. Callers that catch a specific exception type will not catch
                // it here.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes one row per product type (or sales product type) that had quantity in the period,
        /// followed by a bold total row. It also decides, from the levy total, whether the Levies
        /// column is kept for the rest of the sheet.
        /// </summary>
        private void printProductTypes(string pWhereStr, bool pMainCategory)
        {
            int totalQty = 0;
            int tempQty = 0;
            decimal tempAmountExcl = 0;
            decimal tax1 = 0;
            decimal maohs1 = 0;
            decimal tempAmountIncl = 0;
            decimal totalAmountExcl = 0;
            decimal totalAmountIncl = 0;
            decimal totalMaohs = 0;
            decimal totalTax = 0;

            // Main-category mode lists every cached product type, with the levies attached to its
            // sales in column 5.
            if (pMainCategory)
            {
                // Returns without writing anything, not even a total row, so the Levies column is
                // neither deleted nor flagged in that case.
                if ((BelraBex.GarletorCache.ProductTypes == null))
                {
                    return;
                }
                mCol = 1;
                foreach (BrameviaProductTypeModel info in BelraBex.GarletorCache.ProductTypes)
                {
                    // Overwrites the incoming pWhereStr instead of appending to it, so each query
                    // carries only this type's filter.
                    pWhereStr = " AND GarletorProducts.ProductTypeID = " + info.ProductTypeID;
                    getTaxAmount(mStartDate, mEndDate, pWhereStr, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl, out maohs1, true);

                    // Types with zero quantity produce no row. The totals only accumulate printed
                    // rows, so the total row equals the sum of the rows shown.
                    if (tempQty != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (info.Name));
                        // Each alignment call targets the cell about to be written, because mCol
                        // was already advanced by the previous write. The same pattern is used in
                        // every section.
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, (tempQty));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (tempAmountExcl));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (tax1));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (maohs1));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (tempAmountIncl));

                        totalAmountExcl = totalAmountExcl + tempAmountExcl;
                        totalTax = totalTax + tax1;
                        totalMaohs = totalMaohs + maohs1;
                        totalQty = totalQty + tempQty;
                        totalAmountIncl = totalAmountIncl + tempAmountIncl;

                        // Back to column 1 of the next row; a row is consumed only when something
                        // was printed.
                        mCol = 1;
                        mRow = mRow + 1;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, ("Total of Products"));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, (totalQty));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, (totalAmountExcl));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, (totalTax));

                // Strictly positive test. If levies total zero or less, column 5 is deleted after
                // the detail rows were written, so their levy cells go with it, mHasLevies stays
                // false, and the inclusive total below is written at column 5 instead of 6.
                if (totalMaohs > 0)
                {
                    mHasLevies = true;
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (totalMaohs));
                }
                else
                {
                    this.mExcelView.DeleteCol(mCol);
                }

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, (totalAmountIncl));

                // Two increments leave one blank row between this section and the next.
                mRow = mRow + 1;
                mRow = mRow + 1;
            }
            else
            {
                // This branch returns early, with no rows and no total, when there are no sales
                // product types.
                if (BelraBex.GarletorCache.SalesProductTypes == null)
                {
                    return;
                }
                mCol = 1;

                // add product types
                foreach (BrameviaProductTypeModel info in BelraBex.GarletorCache.ProductTypes)
                {
                    // Departmental product types are left out here; sales product types are listed
                    // after them.
                    if (info.ProductTypeType != ProductTypeTypes.Departmental)
                    {
                        // As in the main branch, the incoming filter is overwritten for each type.
                        pWhereStr = " AND GarletorProducts.ProductTypeID = " + info.ProductTypeID;
                        getTaxAmount(mStartDate, mEndDate, pWhereStr, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl, out maohs1, true);

                        if (tempQty != 0)
                        {
                            mExcelView.setCellValue(mRow, mCol++, (info.Name));
                            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                            mExcelView.setCellValue(mRow, mCol++, (tempQty));
                            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, mCol++, (tempAmountExcl));
                            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, mCol++, (tax1));
                            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, mCol++, (maohs1));
                            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, mCol++, (tempAmountIncl));

                            totalAmountExcl = totalAmountExcl + tempAmountExcl;
                            totalTax = totalTax + tax1;
                            totalMaohs = totalMaohs + maohs1;
                            totalQty = totalQty + tempQty;
                            totalAmountIncl = totalAmountIncl + tempAmountIncl;

                            mCol = 1;
                            mRow = mRow + 1;
                        }
                    }
                }

                // Print the SaleProductTypes
                foreach (SalesProductTypeModel salesProductType in BelraBex.GarletorCache.SalesProductTypes)
                {
                    // Sales product types are matched on the transaction's CategoryID, not on the
                    // product's type.
                    pWhereStr = " AND SdTransactions.CategoryID = " + salesProductType.SalesProductTypeID;
                    // Short overload: there is no levy subquery, so these rows get an empty levy
                    // cell and add nothing to totalMaohs.
                    getTaxAmount(mStartDate, mEndDate, pWhereStr, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl);
                    if (tempQty != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (salesProductType.Name));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, (tempQty));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (tempAmountExcl));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (tax1));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, (tempAmountIncl));

                        totalAmountExcl = totalAmountExcl + tempAmountExcl;
                        totalTax = totalTax + tax1;
                        totalQty = totalQty + tempQty;
                        totalAmountIncl = totalAmountIncl + tempAmountIncl;
                        mCol = 1;
                        mRow = mRow + 1;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, ("Total of Products"));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, (totalQty));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, (totalAmountExcl));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, (totalTax));

                // Same rule as in the main branch: only a positive levy total keeps column 5, and
                // deleting it shifts the layout of every later section.
                if (totalMaohs > 0)
                {
                    this.mHasLevies = true;
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (totalMaohs));
                }
                else
                {
                    this.mExcelView.DeleteCol(mCol);
                }

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, (totalAmountIncl));

                mRow = mRow + 1;
                mRow = mRow + 1;
            }
        }

        /// <summary>
        /// Lists each cached levy whose transactions had quantity in the period, followed by a
        /// total row. Levy rows are queried directly by LevyID, so the levy subquery is not needed.
        /// </summary>
        private void printLevies(string pWhereStr)
        {
            string strsql = "";
            int quantity1 = 0;
            int totalNumber = 0;
            decimal d1 = 0;
            decimal d4 = 0;
            decimal net1 = 0;
            decimal totalAmount = 0;
            decimal totalNet = 0;
            decimal totalTax = 0;

            // Returns without a total row when no levies are cached.
            if ((BelraBex.GarletorCache.Levies == null))
            {
                return;
            }

            mCol = 1;
            foreach (LevyInfo info in BelraBex.GarletorCache.Levies)
            {
                // The incoming clause is kept and extended, so a caller can narrow every levy
                // query; with the empty string only the LevyID match applies.
                strsql = pWhereStr + " AND SdTransactions.LevyID = " + info.mLevyID;
                getTaxAmount(mStartDate, mEndDate, strsql, out quantity1, out d1, out d4, out net1);

                if (quantity1 != 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, (info.mName));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, (quantity1));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (d1));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (d4));

                    // When the Levies column exists, an empty cell fills it so the inclusive
                    // amount lands under Total (Incl.). After the column was deleted, the
                    // inclusive amount goes straight into column 5.
                    if (mHasLevies)
                    {
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
                    }

                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (net1));

                    totalAmount = totalAmount + d1;
                    totalTax = totalTax + d4;
                    totalNet = totalNet + net1;
                    totalNumber = totalNumber + quantity1;

                    mCol = 1;
                    mRow = mRow + 1;
                }
            }

            // The total row is written even when no levy qualified, showing zeros.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, ("Total Levies"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, (totalNumber));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalAmount));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalTax));

            if (mHasLevies)
            {
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
            }

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalNet));

            mRow = mRow + 1;
            mRow = mRow + 1;
        }

        /// <summary>
        /// Without an explicit choice, payment types are filtered on the bank date.
        /// </summary>
        private void printPaymentTypes(string pWhereStr)
        {
            printPaymentTypes(pWhereStr, false);
        }

        /// <summary>
        /// Lists payment types with quantity in the period and a total row. useSelectedDate
        /// switches the query from the bank date to the date column chosen by the flags.
        /// </summary>
        private void printPaymentTypes(string pWhereStr, bool useSelectedDate)
        {
            string strsql = "";
            int tempQty = 0;
            int totalQty = 0;
            decimal tempAmountExcl = 0;
            decimal tax1 = 0;
            decimal tempAmountIncl = 0;
            decimal totalAmountExcl = 0;
            decimal totalAmountIncl = 0;
            decimal totalTax = 0;

            if ((BelraBex.GarletorCache.PaymentTypes == null))
            {
                return;
            }

            mCol = 1;
            foreach (GarletorPaymentTypeModel paymentType in BelraBex.GarletorCache.PaymentTypes)
            {
                strsql = pWhereStr + " AND SdTransactions.PaymentTypeID = " + paymentType.PaymentTypeID;
                if (useSelectedDate)
                {
                    getTaxAmount(mStartDate, mEndDate, strsql, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl);
                }
                else
                {
                    getBankDateTaxAmount(mStartDate, mEndDate, strsql, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl);
                }

                // Rows are kept by quantity, so a payment type with amounts but zero summed
                // quantity is hidden.
                if (tempQty != 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, (paymentType.Name));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, (tempQty));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (tempAmountExcl));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (tax1));

                    if (mHasLevies)
                    {
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
                    }

                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (tempAmountIncl));

                    totalAmountExcl = totalAmountExcl + tempAmountExcl;
                    totalTax = totalTax + tax1;
                    totalQty = totalQty + tempQty;
                    totalAmountIncl = totalAmountIncl + tempAmountIncl;

                    mCol = 1;
                    mRow = mRow + 1;
                }
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, ("Total Payments"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, (totalQty));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalAmountExcl));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalTax));

            if (mHasLevies)
            {
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
            }

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalAmountIncl));

            mRow = mRow + 1;
            mRow = mRow + 1;
        }

        /// <summary>
        /// Runs one getTaxAmount query on the bank date by switching the shared flags to bank-only,
        /// then puts back the previous flags. Later queries keep using the report's usual date
        /// column.
        /// </summary>
        private void getBankDateTaxAmount(
            DateTime pStartDate,
            DateTime pEndDate,
            string pWhereStr,
            out int quantity,
            out decimal amountExcl,
            out decimal tax,
            out decimal amountInc)
        {
            bool tempUseEffectiveDate = mIsByEffectiveDate;
            bool tempIsByCaptureDate = mIsByCaptureDate;
            bool tempUseBankDate = mIsByBankDate;

            // All three flags are set because getTaxAmount checks them in priority order. Leaving
            // mIsByEffectiveDate true would override the bank date.
            mIsByEffectiveDate = false;
            mIsByCaptureDate = false;
            mIsByBankDate = true;

            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);

            mIsByEffectiveDate = tempUseEffectiveDate;
            mIsByCaptureDate = tempIsByCaptureDate;
            mIsByBankDate = tempUseBankDate;
        }

        /// <summary>
        /// Without an explicit choice, expenses are filtered on the effective date.
        /// </summary>
        private void printExpenses(string pWhereStr)
        {
            printExpenses(pWhereStr, false);
        }

        /// <summary>
        /// Lists expense types with a non-zero inclusive amount and a total row. useSelectedDate
        /// switches the query to the date column chosen by the flags.
        /// </summary>
        private void printExpenses(string pWhereStr, bool useSelectedDate)
        {
            string strsql = "";
            int tempQty = 0;
            int totalQty = 0;
            decimal tempAmountExcl = 0;
            decimal tax1 = 0;
            decimal tempAmountIncl = 0;
            decimal totalAmountExcl = 0;
            decimal totalAmountIncl = 0;
            decimal totalTax = 0;

            if ((BelraBex.GarletorCache.ExpenseTypes == null))
            {
                return;
            }
            mCol = 1;
            foreach (GarletorExpenseTypeModel expenseType in BelraBex.GarletorCache.ExpenseTypes)
            {
                strsql = pWhereStr + " AND SdTransactions.ExpenseTypeID = " + expenseType.ExpenseTypeID;
                if (useSelectedDate)
                {
                    getTaxAmount(mStartDate, mEndDate, strsql, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl);
                }
                else
                {
                    getDateEffectiveTaxAmount(mStartDate, mEndDate, strsql, out tempQty, out tempAmountExcl, out tax1, out tempAmountIncl);
                }

                // Unlike the other sections, rows are kept by inclusive amount. An expense type
                // with quantity but zero amount is hidden, and one with an amount but zero
                // quantity is shown.
                if (tempAmountIncl != 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, (expenseType.Name));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, (tempQty));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (tempAmountExcl));
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (tax1));

                    if (mHasLevies)
                    {
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
                    }

                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, (tempAmountIncl));

                    totalAmountExcl = totalAmountExcl + tempAmountExcl;
                    totalTax = totalTax + tax1;
                    totalQty = totalQty + tempQty;
                    totalAmountIncl = totalAmountIncl + tempAmountIncl;

                    mCol = 1;
                    mRow = mRow + 1;
                }
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, ("Total Expenses "));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, (totalQty));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalAmountExcl));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalTax));

            if (mHasLevies)
            {
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
            }

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (totalAmountIncl));
            mRow = mRow + 1;
            mRow = mRow + 1;
        }

        /// <summary>
        /// Counterpart of getBankDateTaxAmount: it forces the effective date for one query and then
        /// restores the previous flags.
        /// </summary>
        private void getDateEffectiveTaxAmount(
            DateTime pStartDate,
            DateTime pEndDate,
            string pWhereStr,
            out int quantity,
            out decimal amountExcl,
            out decimal tax,
            out decimal amountInc)
        {
            bool tempUseEffectiveDate = mIsByEffectiveDate;
            bool tempIsByCaptureDate = mIsByCaptureDate;
            bool tempUseBankDate = mIsByBankDate;

            mIsByEffectiveDate = true;
            mIsByCaptureDate = false;
            mIsByBankDate = false;

            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);

            mIsByEffectiveDate = tempUseEffectiveDate;
            mIsByCaptureDate = tempIsByCaptureDate;
            mIsByBankDate = tempUseBankDate;
        }

        /// <summary>
        /// Writes a single bold Deposits Applied row, even when nothing matched, with no separate
        /// total. The date column is whatever the flags currently select.
        /// </summary>
        private void printDepositsApplied()
        {
            int quantity1 = 0;
            decimal d1 = 0;
            decimal d4 = 0;
            decimal net1 = 0;

            // The deposit condition from GetIsDepositString is prefixed with " AND " so that
            // getTaxAmount can append it after its own clause.
            string whereStr = " AND " + BelraBex.BrameviaTransaction.GetIsDepositString("SdTransactions");

            mCol = 1;

            getTaxAmount(mStartDate, mEndDate, whereStr, out quantity1, out d1, out d4, out net1);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, ("Deposits Applied"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, (quantity1));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (d1));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (d4));

            if (mHasLevies)
            {
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
            }

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (net1));

            mRow = mRow + 1;
            mRow = mRow + 1;
        }

        /// <summary>
        /// Same deposit filter and row layout as Deposits Applied, but the query runs on the bank
        /// date through getBankDateTaxAmount.
        /// </summary>
        private void printDepositsReceived()
        {
            int quantity1 = 0;
            decimal d1 = 0;
            decimal d4 = 0;
            decimal net1 = 0;

            string whereStr = " AND " + BelraBex.BrameviaTransaction.GetIsDepositString("SdTransactions");

            mCol = 1;

            getBankDateTaxAmount(mStartDate, mEndDate, whereStr, out quantity1, out d1, out d4, out net1);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, ("Deposits Received"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, (quantity1));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (d1));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (d4));

            if (mHasLevies)
            {
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, ((decimal?)null));
            }

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, (net1));

            mRow = mRow + 1;
            mRow = mRow + 1;
        }

        /// <summary>
        /// Sets up the six-column layout: name (width 25), Qty (format "0"), Total (Excl.), Tax,
        /// Levies and Total (Incl.), the last four in currency format. It then moves the cursor to
        /// column 1 of the next row.
        /// </summary>
        private void printTaxHeader()
        {
            // Columns 1 to 5 only; column 6 keeps its default font size.
            for (int i = 1; i <= 5; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            //Title Headers
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            // The first header cell gets alignment and width but no text.
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 25);
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFormat(mCol, "0");

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, ("Qty"));
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, ("Total (Excl.)"));

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, ("Tax"));
            // Column 5 holds the levies. printProductTypes may delete it, which moves Total
            // (Incl.) into column 5.
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, ("Levies"));

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // The last title is written without advancing mCol, since the cursor is reset to
            // column 1 just below.
            mExcelView.setCellValue(mRow, mCol, ("Total (Incl.)"));

            mRow = mRow + 1;
            mCol = 1;
        }

        /// <summary>
        /// Writes a block of labels in column 1 with amounts in column 2, covering transactions on
        /// checked-in accommodation reservations up to the end date, followed by a bold Variance
        /// row.
        /// </summary>
        private void printInhouseDebtors()
        {
            decimal tempChargesAmount = 0;
            decimal tempLevies1 = 0;
            decimal tempPayments = 0;
            decimal tempExpenses = 0;

            getInhouseDebtors(mEndDate, out tempChargesAmount, out tempLevies1, out tempPayments, out tempExpenses);

            mCol = 1;
            // Widens column 1 for the whole sheet, overriding the width of 25 set by the header.
            mExcelView.setColWidth(mCol, 38);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            // Post-increment: the title goes into the current row, and the labels start on the row
            // below.
            mExcelView.setCellValue(mRow++, mCol, ("Inhouse Reservations up to and including " + mEndDate.ToString("dd/MM/yyyy")));
            mExcelView.setCellValue(mRow, mCol++, ("Charges"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            // After the amount is written in column 2, mRow++ moves to the next row and mCol--
            // returns to column 1 for the next label.
            mExcelView.setCellValue(mRow++, mCol--, (tempChargesAmount));
            mExcelView.setCellValue(mRow, mCol++, ("Levies"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow++, mCol--, (tempLevies1));
            mExcelView.setCellValue(mRow, mCol++, ("Payments"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow++, mCol--, (tempPayments));
            mExcelView.setCellValue(mRow, mCol++, ("Expenses"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow++, mCol--, (tempExpenses));
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, ("Variance"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            // A plain sum of the four figures. For example, charges 500, levies 20, payments -400
            // and expenses 0 give 120, so any offsetting depends on the signs stored in Amount.
            mExcelView.setCellValue(mRow++, mCol--, (tempChargesAmount + tempLevies1 + tempPayments + tempExpenses));

            mRow = mRow + 1;
            mRow = mRow + 1;
        }

        /// <summary>
        /// Splits in-house transactions into four figures by which reference column is set
        /// (product, levy, payment type or expense type), running one query for each.
        /// </summary>
        private void getInhouseDebtors(DateTime pDate, out decimal pCharges, out decimal pLevies, out decimal pPayments, out decimal pExpenses)
        {
            pCharges = pLevies = pPayments = pExpenses = 0;
            getInhouseDebtorDetails(pDate, " SdTransactions.ProductID IS NOT NULL ", out pCharges);
            getInhouseDebtorDetails(pDate, " SdTransactions.LevyID IS NOT NULL ", out pLevies);
            getInhouseDebtorDetails(pDate, " SdTransactions.PaymentTypeID IS NOT NULL ", out pPayments);
            getInhouseDebtorDetails(pDate, " SdTransactions.ExpenseTypeID IS NOT NULL ", out pExpenses);
        }

        /// <summary>
        /// Sums Amount for the active venue's non-cancelled transactions with an effective date up
        /// to the end of pDate that belong to active, checked-in reservations. The reservation's
        /// product must belong to an Accommodation product type. There is no lower date bound, so
        /// the figure is cumulative.
        /// </summary>
        private void getInhouseDebtorDetails(DateTime pDate, string pWhereStr, out decimal pAmount)
        {
            pAmount = 0;
            try
            {
                string strsql;

                // pWhereStr comes first here, so it must be a bare condition without a leading
                // AND, unlike the clauses passed to getTaxAmount.
                strsql = "SELECT SUM(SdTransactions.Amount) "
                     + "FROM         SdTransactions WITH (NOLOCK) "
                     + "WHERE " + pWhereStr + " AND SdTransactions.DateEffective <= @DateEffective "
                     + "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = " + BelraBex.GarletorCache.ActiveVenue.VenueID + " "
                     + " AND SdTransactions.ReservationID IN "
                     + " (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE "
                         + " IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "     AND ReservationStatusID = " + (int)Infrastructure.Common.Enums.ReservationStatusTypes.CheckedIn
                         + "     AND ProductID IN (SELECT ProductID FROM GarletorProducts "
                         + "                       WITH (NOLOCK) RIGHT OUTER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID "
                         + "                       WHERE GarletorProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation
                         + "                       AND GarletorProducts.ProductID IS NOT NULL))";

                List<DBParam> paramList = new List<DBParam>();
                DBParam dbParam = new DBParam();
                dbParam.Name = "@DateEffective";
                dbParam.DBType = DbType.DateTime;
                // The date is moved to the last second of its day, as in getTaxAmount, so the
                // whole of pDate is included.
                dbParam.Value = System.Convert.ToDateTime(pDate.Date.AddDays(1).AddSeconds(-1));
                paramList.Add(dbParam);

                // The aggregate returns one row, so pAmount is taken from that single row.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strsql, paramList).Result);
                foreach (DataRow dRow in dt.Rows)
                {
                    pAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                }
            }
            catch (Exception ex)
            {
                // Failures are rewrapped the same way as in getTaxAmount, keeping the original as
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
