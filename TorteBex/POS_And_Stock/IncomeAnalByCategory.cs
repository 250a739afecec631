/*
 * Builds the "Income Analysis by Category" spreadsheet for a date range and passes it to the
 * report converter. The public method first writes a fixed 14-column header. It then runs one SQL
 * batch that returns one row per product and category, carrying sale and cost averages, a tax
 * percentage and four period-wide discount and void totals. It walks those rows in category order,
 * giving each category a bold name row, its product rows and a totals row of Excel formulas. Each
 * totals row also adds a term to two running formula strings, which become the gross and net
 * profit lines at the bottom. The sheet and the row and column cursor live in fields that the
 * method resets on each call.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// One instance holds the state of one report build; the fields below are shared by header
    /// writing, the row loop and the summary block of IncomeAnalByCategoryReport.
    /// </summary>
    public class IncomeAnalByCategory
    {
        /// <summary>
        /// Sheet wrapper plus the current row and column cursor. All three are reassigned at the
        /// start of each report call, so overlapping calls on one instance would write into each
        /// other's sheet and positions.
        /// </summary>
        private ClosedXML excelView;
        private int row;
        private int col;

        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Runs three phases that must stay in this order: header on row 1, data rows driven by the
        /// query, then the summary block. The summary formulas reference totals rows whose
        /// positions are only known once the loop ends. Both date bounds are inclusive in every SQL
        /// filter.
        /// </summary>
        public async Task<ReportModel> IncomeAnalByCategoryReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            // mContents1 carries the report description and mContents2 the generated-for line; the
            // converter receives them in the opposite order, period line first.
            var mContents1 = new List<string>();
            var mContents2 = new List<string>();

            var mReportName = "Income Analysis by Category";

            mContents1.Add("This report produces an analysis by product per category for a selected period.");
            mContents1.Add("Income and expenses occurred for each product is analysed and displayed.");
            mContents1.Add("The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent.");

            // Dates print as day/month/year with 24-hour time, so the time of day chosen for the
            // period is visible in the report.
            mContents2.Add($"Generated for {pStartDate:dd/MM/yyyy HH:mm} to {pEndDate:dd/MM/yyyy HH:mm}");

            // A fresh sheet per call; row and col restart at 1 so the header always lands on row
            // 1.
            excelView = new ClosedXML("Income Analysis by Category");
            row = 1;
            col = 1;

            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);

            // Each column block sets width, 8-point font, alignment and, for money columns, the
            // currency format, then writes the header text and advances col.
            excelView.setColWidth(col, 24);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Sales");

            // Column 3 has an empty header and no alignment or currency format because it receives
            // text: the stock-unit quantity produced by doStockProductFractionUnits.
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col++, "");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Cost / Unit (Excl.)");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Cost / Unit (Incl.)");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Cost (All Units) (Excl.)");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Cost (All Units) (Incl.)");

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Sales Price / Unit (Excl.)");

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Sales Price / Unit (Incl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Sales (Excl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Sales (Incl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Gross Profit (Excl.)");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Gross Profit (Incl.)");

            // Column 14 gets no currency format here. Product rows write a ready-made percentage
            // string, and the percent number format is applied to the column only after the loop.
            // col is not incremented, so it ends at 14.
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit%");

            // Data starts on row 2; the first category block leaves this row blank and writes its
            // name on row 3.
            row++;

            // One batch returns everything. It sums discounts (transactions of @DiscountTypeID
            // linked to a POS tab) and voids (transactions with a stock-loss record, filtered by
            // the stock-loss creation date); ISNULL makes each 0 when nothing matches. The Sales
            // CTE then groups by product and category. A category id with no matching sales
            // product type becomes NULL, so such rows group together and sort first. NULLIF turns
            // a zero quantity sum into NULL averages instead of a divide-by-zero error. Weighted
            // cost example: 2 units at 10 and 3 at 20 give (20+60)/5 = 16.
            string
                mStatementGrD1 = @"
				DECLARE @TotalDiscountsIncl MONEY, @TotalDiscountsExcl MONEY;
				SELECT @TotalDiscountsIncl = ISNULL(SUM(Amount),        0),
				       @TotalDiscountsExcl = ISNULL(SUM(Amount - Tax1), 0)
				FROM   SdTransactions WITH (NOLOCK)
				WHERE  ExpenseTypeID = @DiscountTypeID
				  AND  DateEffective >= @StartDate AND DateEffective <= @EndDate
				  AND  PosTabID IS NOT NULL;

				DECLARE @TotalVoidedIncl MONEY, @TotalVoidedExcl MONEY;
				SELECT @TotalVoidedIncl = ISNULL(SUM(t.Amount),          0),
				       @TotalVoidedExcl = ISNULL(SUM(t.Amount - t.Tax1), 0)
				FROM   SdTransactions t WITH (NOLOCK)
				INNER JOIN SdlStockLoss sl WITH (NOLOCK) ON t.TransactionID = sl.TransactionID
				WHERE  sl.DateCreated >= @StartDate AND sl.DateCreated <= @EndDate;

				WITH Sales AS (
				    SELECT t.ProductID,
				           CASE WHEN spt.SalesProductTypeID IS NOT NULL THEN t.CategoryID ELSE NULL END AS CategoryID,
				           SUM(t.Quantity)                                              AS QtySold,
				           SUM(t.Amount)        / NULLIF(SUM(t.Quantity), 0)            AS AvgSellIncl,
				           (SUM(t.Amount) - SUM(t.Tax1)) / NULLIF(SUM(t.Quantity), 0)   AS AvgSellExcl,
				           SUM(t.CostPrice * t.Quantity) / NULLIF(SUM(t.Quantity), 0)   AS CostPriceWeighted
				    FROM   SdTransactions t WITH (NOLOCK)
				    LEFT JOIN SdlSalesProductTypes spt WITH (NOLOCK) ON spt.SalesProductTypeID = t.CategoryID
				    WHERE  t.DateEffective >= @StartDate AND t.DateEffective <= @EndDate
				      AND  t.Cancel_TransactionID IS NULL
				      AND  t.ProductTypeType = @NonAccomType
				    GROUP BY t.ProductID,
				             CASE WHEN spt.SalesProductTypeID IS NOT NULL THEN t.CategoryID ELSE NULL END
				),
				TaxPct AS (
				    SELECT sxt.ProductTypeID, MAX(tax.Percentage) AS Percentage
				    FROM   SxProductTypeTax sxt WITH (NOLOCK)
				    INNER JOIN SdlTaxes tax WITH (NOLOCK) ON tax.TaxID = sxt.TaxID
				    WHERE  sxt.IsMainCategory = 0
				    GROUP BY sxt.ProductTypeID
				)
				SELECT
				    s.ProductID                AS ProductID,           -- 0
				    spt.[Name]                 AS CategoryName,        -- 1
				    s.QtySold                  AS QtySold,             -- 2
				    s.AvgSellIncl              AS AvgSellIncl,         -- 3
				    s.AvgSellExcl              AS AvgSellExcl,         -- 4
				    s.CostPriceWeighted        AS CostPriceWeighted,   -- 5
				    ISNULL(tax.Percentage, 0)  AS TaxPct,              -- 6
				    @TotalDiscountsIncl        AS TotalDiscountsIncl,  -- 7
				    @TotalDiscountsExcl        AS TotalDiscountsExcl,  -- 8
				    @TotalVoidedIncl           AS TotalVoidedIncl,     -- 9
				    @TotalVoidedExcl           AS TotalVoidedExcl      -- 10
				FROM Sales s
				LEFT JOIN SdlProducts          p   WITH (NOLOCK) ON p.ProductID            = s.ProductID
				LEFT JOIN SdlSalesProductTypes spt WITH (NOLOCK) ON spt.SalesProductTypeID = s.CategoryID
				LEFT JOIN TaxPct               tax               ON tax.ProductTypeID     = p.ProductTypeID
				ORDER BY CASE WHEN spt.[Name] IS NULL THEN 0 ELSE 1 END,
				         spt.[Name],
				         p.[Name]
				OPTION (RECOMPILE);";

            // Dates are bound as DbType.DateTime, so the time of day in pStartDate and pEndDate
            // takes part in the inclusive filters.
            var mParams = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate },
                new DBParam { Name = "@DiscountTypeID", DBType = DbType.Int32, Value = 5 },
                new DBParam { Name = "@NonAccomType", DBType = DbType.Int32, Value = 1 },
            };

            // Result columns are read by ordinal below, so the SELECT list order (indices 0 to 10
            // noted in the SQL) must stay in step with the indexes used here.
            DataTable dt1 = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mStatementGrD1, mParams));

            // Lookup from ProductID to the cached product; if the cache holds a ProductID twice,
            // the later entry overwrites the earlier one.
            var mProductMap = new Dictionary<int, SdhProductModel>();
            foreach (var p in SdlCache.Products)
                mProductMap[p.ProductID] = p;

            // The four period totals are identical on every result row, so they are read from row
            // 0 and stay 0 when the query returns no rows. ISNULL in the SQL keeps
            // Convert.ToDecimal away from DBNull.
            decimal mTotalDiscExcl = 0, mTotalDiscIncl = 0, mTotalVoidedIncl = 0, mTotalVoidedExcl = 0;
            if (dt1.Rows.Count > 0)
            {
                var r = dt1.Rows[0];
                mTotalDiscIncl = Convert.ToDecimal(r[7]);
                mTotalDiscExcl = Convert.ToDecimal(r[8]);
                mTotalVoidedIncl = Convert.ToDecimal(r[9]);
                mTotalVoidedExcl = Convert.ToDecimal(r[10]);
            }

            // mCategory is the category of the last written product. It starts null so the first
            // written row opens a block without a totals row. mCurrCategory is compared raw, while
            // the visible label falls back to Unspecified. The two formula strings collect one
            // "+(sales - cost)" term per totals row.
            string mCategory = null;
            string mCurrCategory = "";
            string mProfileTotalFormula = "";
            string mProfileTotalFormulaIncl = "";
            // mRgStart is the first product row of the current category block and the top of every
            // SUM range.
            int mRgStart = row;

            foreach (DataRow mCurrentRow in dt1.Rows)
            {
                int productID = DBUtils.SQLObjectGetId(mCurrentRow[0]);
                // Rows whose product is missing from the cache are dropped before any sheet write
                // and do not update mCategory, so they affect neither layout nor totals.
                if (!mProductMap.TryGetValue(productID, out var mProduct) || mProduct == null) continue;

                mCurrCategory = DBUtils.SQLObjectGetString(mCurrentRow[1]);
                string mCategoryNameToUse = string.IsNullOrEmpty(mCurrCategory) ? "Unspecified" : mCurrCategory;
                // Holds QtySold from result column 2; it is passed by ref below and may be changed
                // there.
                decimal mQtyRemaining = DBUtils.SQLObjectGetDecimal(mCurrentRow[2]);

                // Per-unit cost excluding tax, weighted by quantity in the SQL. mTaxPct is the
                // highest non-main-category tax for the product's type, or 0 when there is none.
                decimal mAvgCostWeighted = DBUtils.SQLObjectGetDecimal(mCurrentRow[5]);  // CostPriceWeighted
                decimal mTaxPct = DBUtils.SQLObjectGetDecimal(mCurrentRow[6]);

                // First written product: skip one row, write the bold category name, and start the
                // block on the next row. Trace: row 2 becomes 3 for the name, 4 for the first
                // product, and mRgStart is 4.
                if (mCategory == null)
                {
                    row++;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, 1, mCategoryNameToUse);
                    row++;
                    mRgStart = row;
                }
                else if (mCurrCategory != mCategory)
                {
                    // Category changed, so this row becomes the totals row of the finished block,
                    // summing mRgStart to row - 1. Columns 8 and 9 add up per-unit averages, 12
                    // and 13 subtract cost from sales, and 14 divides gross profit by sales, with
                    // IFERROR giving 0 when sales total 0. Then come one blank row, the new bold
                    // name and the new block start. Trace: products on rows 4 and 5 give totals on
                    // 6, the name on 8 and mRgStart 9.
                    row++;
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, 5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, 5, "Totals :");
                    excelView.setCellSumFormula1(row, 6, "=Sum(" + excelView.getCellName(mRgStart, 6) + ":" + excelView.getCellName(row - 1, 6) + ")");
                    excelView.setCellSumFormula1(row, 7, "=Sum(" + excelView.getCellName(mRgStart, 7) + ":" + excelView.getCellName(row - 1, 7) + ")");
                    excelView.setCellSumFormula1(row, 8, "=Sum(" + excelView.getCellName(mRgStart, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
                    excelView.setCellSumFormula1(row, 9, "=Sum(" + excelView.getCellName(mRgStart, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
                    excelView.setCellSumFormula(row, 10, mRgStart, 10, (row - 1), 10, 0);
                    excelView.setCellSumFormula(row, 11, mRgStart, 11, (row - 1), 11, 0);
                    // Records this block's gross profit as the totals row's sales cell minus its
                    // cost cell, so the bottom summary adds per-category differences rather than
                    // product rows.
                    mProfileTotalFormula += "+(" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6) + ")";
                    mProfileTotalFormulaIncl += "+(" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7) + ")";
                    excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
                    excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
                    excelView.setCellSumFormula1(row, 14, "=IFERROR(" + excelView.getCellName(row, 12) + "/" + excelView.getCellName(row, 10) + ",0)");
                    row += 2;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, 1, mCategoryNameToUse);
                    row++;
                    mRgStart = row;
                }
                else
                {
                    // Same category: the product goes on the next row.
                    row++;
                }

                // True for recipes and for products that are neither stock items nor small
                // products. Recipes are tested first in the cost columns, so the zero-cost branch
                // only applies to the non-recipe part of this condition.
                bool mIsStockProduct = mProduct.IsRecipe || (!mProduct.IsStockItem && !mProduct.IsSmallProduct);
                decimal mStockQty = 0;
                SdhProductModel mStockProduct = null;

                // Recipes get an (R) suffix and small products a --- prefix; a product flagged as
                // both shows the recipe form.
                excelView.setCellValue(row, 1, mProduct.IsRecipe ? mProduct.Name + "(R)" :
                    mProduct.IsSmallProduct ? "---" + mProduct.Name :
                    mProduct.Name);

                // Runs before anything else reads mQtyRemaining, so column 2 and every
                // quantity-based amount use the value this call leaves. It may also set a stock
                // quantity and a stock product for column 3.
                SdhProduct.doStockProductFractionUnits(mProduct, ref mQtyRemaining, ref mStockQty, ref mStockProduct);

                excelView.setCellValue(row, 2, mQtyRemaining + " x " + SdhProduct.GetProductMeasurementString(mProduct));
                // Column 3 stays empty unless a positive stock quantity came back; the measurement
                // suffix is added only when a stock product was returned.
                excelView.setCellValue(row, 3, (mStockQty > 0) ? mStockQty + (mStockProduct != null ?
                    " x " + SdhProduct.GetProductMeasurementString(mStockProduct) : "") : "");

                excelView.setCellValue(row, 4, mAvgCostWeighted);
                // The incl. cost is the weighted cost grossed up by the type's tax, e.g. 16 at 15%
                // gives 18.40. This cell gets its own currency format and alignment.
                decimal mCostAmountIncl = addTax(mAvgCostWeighted, mTaxPct);
                excelView.setCellFormat(row, 5, excelView.getCurrencyFormat());
                excelView.setCellAlignment(row, 5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, 5, mCostAmountIncl);

                // Snapshot of the quantity after the conversion call, used for the total cost and
                // total sales columns.
                decimal mQtyForAvgCalc = mQtyRemaining;

                // Total cost excl. is quantity times weighted cost. Non-recipe products matching
                // mIsStockProduct instead get the text 0.00, which Excel's SUM ignores, so they
                // add nothing to the block total. The two numeric branches compute the same
                // product.
                if (mProduct.IsRecipe)
                    excelView.setCellValue(row, 6, mQtyForAvgCalc * mAvgCostWeighted);
                else if (mIsStockProduct)
                    excelView.setCellValue(row, 6, "0.00");
                else
                    excelView.setCellValue(row, 6, mQtyRemaining * mAvgCostWeighted);

                // The same three cases for total cost incl., using the tax-inclusive unit cost.
                if (mProduct.IsRecipe)
                    excelView.setCellValue(row, 7, mQtyForAvgCalc * mCostAmountIncl);
                else if (mIsStockProduct)
                    excelView.setCellValue(row, 7, "0.00");
                else
                    excelView.setCellValue(row, 7, mQtyRemaining * mCostAmountIncl);

                // Per-unit average sale prices over the whole period, from the SQL: excl. is
                // (Amount - Tax1) / Quantity, incl. is Amount / Quantity.
                decimal mAverageOrSellingPriceExcl = DBUtils.SQLObjectGetDecimal(mCurrentRow[4]);  // AvgSellExcl
                decimal mAverageOrSellingPriceIncl = DBUtils.SQLObjectGetDecimal(mCurrentRow[3]);  // AvgSellIncl

                excelView.setCellValue(row, 8, mAverageOrSellingPriceExcl);
                excelView.setCellValue(row, 9, mAverageOrSellingPriceIncl);

                // Only mGpPercentage of the result is used, for column 14; it is computed from the
                // excl. average price and the weighted cost.
                SdlCache.CalculationType mCAfPInclReturn = SdlCache.CalculateAmountsFromPriceIncl(mAverageOrSellingPriceExcl, mAvgCostWeighted, 0, false);

                // Total sales are quantity times average price, e.g. 5 units at an average 20.00
                // excl. give 100.00. Columns 12 and 13 stay live formulas of sales minus cost on
                // the same row.
                excelView.setCellValue(row, 10, mQtyForAvgCalc * mAverageOrSellingPriceExcl);
                excelView.setCellValue(row, 11, mQtyForAvgCalc * mAverageOrSellingPriceIncl);
                excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
                excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
                // Written as text with two decimals and a percent sign, so the column's later
                // percent format leaves product rows as they are.
                excelView.setCellValue(row, 14, mCAfPInclReturn.mGpPercentage.ToString("0.00") + "%");

                // Set only after the row is written, which lets the next kept row detect a
                // category change.
                mCategory = mCurrCategory;
            }

            // Closes the last block with the same totals layout as a category change. This always
            // runs, even with no result rows (the ranges then cover only row 2), so each formula
            // string ends up with at least one term.
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellAlignment(row, 5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 5, "Totals :");
            excelView.setCellSumFormula1(row, 6, "=Sum(" + excelView.getCellName(mRgStart, 6) + ":" + excelView.getCellName(row - 1, 6) + ")");
            excelView.setCellSumFormula1(row, 7, "=Sum(" + excelView.getCellName(mRgStart, 7) + ":" + excelView.getCellName(row - 1, 7) + ")");
            excelView.setCellSumFormula1(row, 8, "=Sum(" + excelView.getCellName(mRgStart, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
            excelView.setCellSumFormula1(row, 9, "=Sum(" + excelView.getCellName(mRgStart, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
            excelView.setCellSumFormula(row, 10, mRgStart, 10, (row - 1), 10, 0);
            excelView.setCellSumFormula(row, 11, mRgStart, 11, (row - 1), 11, 0);
            mProfileTotalFormula += "+(" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6) + ")";
            mProfileTotalFormulaIncl += "+(" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7) + ")";
            excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
            excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
            // Percent format for column 14, so a totals-row ratio such as 0.25 shows as 25.00%.
            excelView.setColFormat(14, "0.00%");
            excelView.setCellSumFormula1(row, 14, "=IFERROR(" + excelView.getCellName(row, 12) + "/" + excelView.getCellName(row, 10) + ",0)");

            // One blank row, then the summary: two gross profit formulas, discount and void
            // figures as plain values, a further blank row, and two net profit formulas.
            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Gross Profit (Excl.):");
            // Remove(0,1) drops the leading + of the first term. With two categories,
            // "+(s1-c1)+(s2-c2)" becomes "=(s1-c1)+(s2-c2)", where s and c are the sales and cost
            // cells of each totals row.
            mProfileTotalFormula = "=" + mProfileTotalFormula.Remove(0, 1);
            excelView.setCellSumFormula1(row, 2, mProfileTotalFormula);
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Gross Profit (Incl.):");
            mProfileTotalFormulaIncl = "=" + mProfileTotalFormulaIncl.Remove(0, 1);
            excelView.setCellSumFormula1(row, 2, mProfileTotalFormulaIncl);
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Discounts and voids are written as the numbers computed by the SQL, not as formulas.
            excelView.setCellValue(row, 1, "Total Discounts (Excl.):");
            excelView.setCellValue(row, 2, mTotalDiscExcl);
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Discounts (Incl.):");
            excelView.setCellValue(row, 2, mTotalDiscIncl);
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Voided totals are only displayed; neither net profit formula refers to them.
            excelView.setCellValue(row, 1, "Total Voided (Excl.):");
            excelView.setCellValue(row, 2, mTotalVoidedExcl);
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Voided (Incl.):");
            excelView.setCellValue(row, 2, mTotalVoidedIncl);
            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Net Profit (Excl.):");
            // Net profit is the gross profit formula with the discount total appended as a
            // literal. Invariant culture keeps a dot as the decimal separator whatever the
            // machine's locale, and "0.00" gives two places with no grouping, e.g. 1234.5 becomes
            // +1234.50.
            excelView.setCellSumFormula1(row, 2, mProfileTotalFormula + "+" + mTotalDiscExcl.ToString("0.00", CultureInfo.InvariantCulture));
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Net Profit (Incl.):");
            excelView.setCellSumFormula1(row, 2, mProfileTotalFormulaIncl + "+" + mTotalDiscIncl.ToString("0.00", CultureInfo.InvariantCulture));

            // Hands the finished sheet to the converter with the period-line list before the
            // description list, plus the original start and end dates.
            return Converter.ConvertFromExcel(excelView, mReportName, mContents2, mContents1, pStartDate, pEndDate, true);
        }

        /// <summary>
        /// Reads the tax percentages linked to a product type outside the main category and returns
        /// the last one read. It returns 0 when no row comes back or the value is empty. This
        /// differs from the query's TaxPct, which takes the maximum. The type id is concatenated
        /// into the SQL text as an integer.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal taxPercent = 0;
            foreach (DataRow mRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false), "")).Rows)
            {
                // ToString and decimal.Parse both use the current culture, so the value
                // round-trips; each row overwrites the previous result.
                taxPercent = mRow[0].ToString().Length > 0 ? decimal.Parse(mRow[0].ToString()) : 0;
            }
            return taxPercent;
        }

        /// <summary>
        /// Grosses an amount up by a percentage: 100 at 15 gives 100 × 1.15 = 115. A percentage of
        /// 0 returns the amount unchanged.
        /// </summary>
        private decimal addTax(decimal pAmmount, decimal pTaxPercentage)
        {
            decimal mAmmountIncl;

            decimal mMultiplier = (decimal)1 + (pTaxPercentage / 100);
            mAmmountIncl = pAmmount * mMultiplier;

            return mAmmountIncl;
        }

        /// <summary>
        /// Inverse of addTax: 115 at 15 gives 115 / 1.15 = 100. The divisor becomes zero only at
        /// -100 percent, where decimal division throws DivideByZeroException.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            decimal mAmmountIncl;

            decimal mMultiplier = (decimal)1 + (pTaxPercentage / 100);
            mAmmountIncl = pAmmount / mMultiplier;

            return mAmmountIncl;
        }
    }
}
