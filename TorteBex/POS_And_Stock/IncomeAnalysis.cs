/*
 * Builds an "Income Analysis" spreadsheet for a date range and returns it as a ReportModel.
 * IncomeAnalysisReport writes a fixed 16-column header row and runs one SQL batch that returns one
 * row per product and category-name combination, along with scalar discount and voided totals. It
 * walks those rows in order, writing one sheet row per run of consecutive rows that share a
 * product, category and sub category. It then adds a totals row and a summary block whose formulas
 * point back at that totals row by fixed row offsets. The tax helpers are plain percentage
 * arithmetic.
 */
namespace TorteBex.POS_And_Stock
{
    #region USING DIRECTIVES
    using global::ClosedXML.Excel;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Threading.Tasks;
    using Infrastructure.Common.Models;
    using static BelraBex.SdhProduct;
    using static BelraBex.DBUtils;
    using Infrastructure.Common.Structs;
    using static BelraBex.SdlCache;
    using static TorteBex.HelperClass;
    using static TorteBex.ReportConverter.Converter;
    #endregion
    /// <summary>
    /// Each call to IncomeAnalysisReport rebuilds the sheet from scratch in the instance fields
    /// below, so the report state lives only for the length of one call.
    /// </summary>
    public class IncomeAnalysis
    {
        /// <summary>
        /// Sheet wrapper that every cell write goes through. It is replaced at the start of each
        /// report run.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// Column and row cursors used while writing. row is shared by the header, data, totals and
        /// summary sections, and later sections depend on where earlier ones left it.
        /// </summary>
        int col;
        int row;
        DateTime mStartDate, mEndDate;

        /// <summary>
        /// pCategoryID and pSubCategoryID of -1 mean no filter. A pGroupBy of 1 sorts rows by
        /// product name; any other value sorts by category then sub category, with unnamed ones
        /// last. Both ranges are inclusive at each end, apart from the issued-stock subquery.
        /// </summary>
        public async Task<ReportModel> IncomeAnalysisReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy)
        {
            var dbparam = new List<DBParam>();
            #region TEXT

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> mhdr = new List<string>();
            List<string> mftr = new List<string>();

            // The footer shows the range to the minute, in day/month/year order.
            mftr.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));

            string mReportName = "Income Analysis";
            mhdr.Add("This report produces an analysis by product for a selected period.");
            mhdr.Add("Income and expenses occurred for each product is analysed and displayed.");
            mhdr.Add("The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent.");
            #endregion
            #region CLOSEDXML START

            // Everything below writes into this sheet, which is finally passed to ConvertFromExcel
            // together with the header and footer lines.
            excelView = new ClosedXML("Income Analysis");
            #endregion
            #region CLOSEDXML REPORT STYNTAX
            // Header layout, by column: 1 product, 2 category, 3 sub category, 4 sales quantity, 5
            // an unlabelled second quantity, 6–7 average cost, 8–9 total cost, 10–11 average sales
            // price, 12–13 total sales, 14–15 gross profit, 16 gross profit %. The data and totals
            // code below writes by these fixed numbers, not through col.
            col = 1;
            row = 1;
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            excelView.setColWidth(col, 24);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");


            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Category");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Sub Category");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            // The post-increment writes "Sales" into column 4 and moves col on to 5 in the same
            // step. The blank header below does the same to reach 6, which is why the next block
            // does not increment first.
            excelView.setCellValue(row, col++, "Sales");

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col++, "");

            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // Columns 6 to 15 get the currency format for the whole column. Column 16 does not get
            // one here, because its format is set as a percentage after the data is written.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost / Unit (Excl.)");

            col++;
            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost / Unit (Incl.)");

            col++;
            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost (All Units) (Excl.)");

            col++;
            excelView.setColWidth(col, 22);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost (All Units) (Incl.)");

            col++;
            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Sales Price / Unit (Excl.)");

            col++;
            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Sales Price / Unit (Incl.)");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Sales (Excl.)");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Sales (Incl.)");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Incl.)");

            col++;
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit %");

            // Data starts on row 2, directly under the header.
            row++;

            // One batch first stores the period's discount totals (transactions of the given
            // expense type that carry a PosTabID) and voided totals (transactions linked to
            // stock-loss records) in variables, then returns them on every product row. The main
            // SELECT groups non-cancelled transactions by product and by category and sub category
            // name. The GRV, Issued and TaxPct subqueries add goods received, stock issued and the
            // highest non-main tax percentage per product type. The trailing numbered comments are
            // the column indexes the loop reads from dataRow.
            var sSql = @"
				DECLARE @TotalDiscounts MONEY, @TotalDiscountsExcl MONEY;
				SELECT @TotalDiscounts     = ISNULL(SUM(Amount),        0),
				       @TotalDiscountsExcl = ISNULL(SUM(Amount - Tax1), 0)
				FROM   SdTransactions
				WHERE  ExpenseTypeID = @DiscountTypeID
				  AND  DateEffective >= @StartDate AND DateEffective <= @EndDate
				  AND  PosTabID IS NOT NULL;

				DECLARE @TotalVoided MONEY, @TotalVoidedExcl MONEY;
				SELECT @TotalVoided     = ISNULL(SUM(t.Amount),          0),
				       @TotalVoidedExcl = ISNULL(SUM(t.Amount - t.Tax1), 0)
				FROM   SdTransactions t
				INNER JOIN SdlStockLoss sl ON t.TransactionID = sl.TransactionID
				WHERE  sl.DateCreated >= @StartDate AND sl.DateCreated <= @EndDate;
				
				WITH GRV AS (
				    SELECT d.ProductID,
				           SUM(d.NumUnitsReceived)               AS UnitsReceived,
				           SUM(d.NumUnitsReceived * d.UnitPrice) AS GRVCost,
				           SUM(d.TotUnitsReceived)               AS UnitsReceivedAll,
				           AVG(d.UnitPrice)                      AS AvgUnitPrice
				    FROM SdlGoodsReceivedDetail d
				    INNER JOIN SdlGoodsReceivedHeader h ON d.OrderNumber = h.OrderNumber
				    WHERE h.DateTimeReceived >= @StartDate AND h.DateTimeReceived <= @EndDate
				    GROUP BY d.ProductID),
				Issued AS (
				    SELECT p.ProductID, ISNULL(SUM(s.Quantity), 0) AS IssuedQty
				    FROM SdlProducts p
				    INNER JOIN SdlIssuedStock s
				        ON s.ProductID = ISNULL(p.MasterProductID, p.ProductID)
				    WHERE s.DateIssued >= @StartDate AND s.DateIssued < @EndDate
				    GROUP BY p.ProductID),
				TaxPct AS (
				    SELECT sxt.ProductTypeID, MAX(tax.Percentage) AS Percentage
				    FROM SxProductTypeTax sxt
				    INNER JOIN SdlTaxes tax ON tax.TaxID = sxt.TaxID
				    WHERE sxt.IsMainCategory = 0
				    GROUP BY sxt.ProductTypeID)
				SELECT
				    t.ProductID                                                  AS ProductID,        -- 0
				    SUM(t.Quantity)                                              AS QtySold,          -- 1
				    ISNULL(grv.AvgUnitPrice, 0)                                  AS AvgUnitPrice,     -- 2
				    ISNULL(grv.UnitsReceived, 0)                                 AS UnitsReceived,    -- 3
				    ISNULL(grv.GRVCost, 0)                                       AS GRVCost,          -- 4
				    ISNULL(SUM(t.Amount), 0)                                     AS Sales,            -- 5
				    @TotalDiscounts                                              AS Discounts,        -- 6
				    @TotalVoided                                                 AS Voided,           -- 7
				    CAST(NULL AS INT)                                            AS Reserved,         -- 8
				    AVG(t.CostPrice)                                             AS AvgCost,          -- 9
				    grvSmall.UnitsReceivedAll                                    AS SmallGRV,         -- 10
				    SUM(t.Amount) / NULLIF(SUM(t.Quantity), 0)                   AS AvgSellIncl,      -- 11
				    (SUM(t.Amount) - SUM(t.Tax1)) / NULLIF(SUM(t.Quantity), 0)   AS AvgSellExcl,      -- 12
				    ISNULL(iss.IssuedQty, 0)                                     AS IssuedQty,        -- 13
				    tax.Percentage                                               AS TaxPct,           -- 14
				    p.IsTaxable                                                  AS IsTaxable,        -- 15
				    p.IsSmallProduct                                             AS IsSmallProduct,   -- 16
				    p.MasterProductID                                            AS MasterProductID,  -- 17
				    p.Name                                                       AS ProductName,      -- 18
				    spt.[Name]                                                   AS CategoryName,     -- 19
				    ssc.[Name]                                                   AS SubCategoryName,  -- 20
				    @TotalDiscountsExcl                                          AS DiscountsExcl,    -- 21
				    @TotalVoidedExcl                                             AS VoidedExcl        -- 22
				FROM SdTransactions t
				LEFT JOIN SdlProducts            p        ON t.ProductID            = p.ProductID
				LEFT JOIN GRV                    grv      ON grv.ProductID          = t.ProductID
				LEFT JOIN GRV                    grvSmall ON grvSmall.ProductID     = p.MasterProductID
				LEFT JOIN Issued                 iss      ON iss.ProductID          = t.ProductID
				LEFT JOIN SdlSalesProductTypes   spt      ON spt.SalesProductTypeID = t.CategoryID
				LEFT JOIN SdlSalesSubCategories  ssc      ON ssc.SalesSubCategoryID = t.SubCategoryID
				LEFT JOIN TaxPct                 tax      ON tax.ProductTypeID      = p.ProductTypeID
				WHERE t.DateEffective >= @StartDate AND t.DateEffective <= @EndDate
				  AND t.Cancel_TransactionID IS NULL
				  AND (@CategoryID    = -1 OR ISNULL(t.CategoryID,    p.ProductTypeID) = @CategoryID)
				  AND (@SubCategoryID = -1 OR ISNULL(t.SubCategoryID, p.SubCategoryID) = @SubCategoryID)
				GROUP BY t.ProductID, p.Name, p.MasterProductID, p.IsTaxable, p.IsSmallProduct,
				         grv.AvgUnitPrice, grv.UnitsReceived, grv.GRVCost,
				         grvSmall.UnitsReceivedAll, iss.IssuedQty, tax.Percentage,
				         spt.[Name], ssc.[Name]
				ORDER BY CASE WHEN @GroupBy = 1 THEN p.Name END,
				         CASE WHEN @GroupBy <> 1 AND spt.[Name] IS NULL THEN 1 ELSE 0 END,
				         CASE WHEN @GroupBy <> 1 THEN spt.[Name] END,
				         CASE WHEN @GroupBy <> 1 AND ssc.[Name] IS NULL THEN 1 ELSE 0 END,
				         CASE WHEN @GroupBy <> 1 THEN ssc.[Name] END,
				         t.ProductID
				OPTION (RECOMPILE);";

            dbparam.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate });
            dbparam.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate });
            // Against the category and sub category IDs, the query compares the transaction's own
            // ID first and falls back to the product's when the transaction has none.
            dbparam.Add(new DBParam { Name = "@CategoryID", DBType = DbType.Int32, Value = pCategoryID });
            dbparam.Add(new DBParam { Name = "@SubCategoryID", DBType = DbType.Int32, Value = pSubCategoryID });
            dbparam.Add(new DBParam { Name = "@GroupBy", DBType = DbType.Int32, Value = pGroupBy });
            // Fixed expense type ID that selects which transactions count as discounts in the
            // first SELECT of the batch.
            dbparam.Add(new DBParam { Name = "@DiscountTypeID", DBType = DbType.Int32, Value = 5 });

            var currentDataTable = GetDataSetTable(await GetDataSet2(sSql, dbparam));
            decimal subTotalLineTotalIncl = 0,
                    subTotalLineTotalExcl = 0,
                    subTotalGpExcl = 0,
                    subTotalGpIncl = 0,
                    totalGpExcl = 0,
                    totalDiscounts = 0,
                    totalDiscountsExcl = 0,
                    totalLineTotalExcl = 0,
                    totalVoided = 0,
                    totalVoidedExcl = 0,
                    subTotalQty = 0,
                    taxPercent = 0;
            // -2 marks that no row has been processed yet. Both the grouping test and the
            // gross-profit test treat it like a repeat of the previous product, so the first data
            // row accumulates without advancing row.
            int mPrevProductID = -2,
                autoNumber = 0;
            decimal totalQtyOut = 0,
                    gpIncl = 0,
                    totalGpIncl = 0,
                    totalSales = 0;
            string prevCat = "", prevSubCat = "";
            string currentCat = "", currentSubCat = "", catCell = "", subCatCell = "", excelGpExclTotal = "", excelGpInclTotal = "";
            // Remembered so that the totals formulas can sum from the first data row down to the
            // last one written.
            int firstDataRow = row;
            decimal avgCostPrice = 0, avgSellIncl = 0, subTotalCost = 0;
            foreach (DataRow dataRow in currentDataTable.Rows)
            {
                avgCostPrice = 0;
                // Each result row is matched to its cached product. When none is found, nothing is
                // written for that row, but the discount totals below are still taken from it.
                var product = GetProduct(SQLObjectGetId(dataRow[0]));
                // The same discount value arrives on every row, so reading it on each row leaves
                // the batch totals in place for the summary block. If the query returns no rows,
                // the discounts stay 0.
                totalDiscounts = Convert.ToDecimal(dataRow[6]);
                totalDiscountsExcl = Convert.ToDecimal(dataRow[21]);
                if (product != null)
                {
                    taxPercent = SQLObjectGetDecimal(dataRow[14]);
                    totalVoided = Convert.ToDecimal(dataRow[7]);
                    totalVoidedExcl = Convert.ToDecimal(dataRow[22]);

                    // A null or empty category or sub category name is shown as "< None >", and
                    // that text also takes part in the grouping comparison below.
                    currentCat = string.IsNullOrEmpty(SQLObjectGetString(dataRow[19])) ? "< None >" : SQLObjectGetString(dataRow[19]);
                    currentSubCat = string.IsNullOrEmpty(SQLObjectGetString(dataRow[20])) ? "< None >" : SQLObjectGetString(dataRow[20]);

                    // Consecutive rows for the same product under the same category text are
                    // merged into one sheet row: quantity and cost add up and row stays put, so
                    // the later write overwrites the earlier cells. Example: rows with quantities
                    // 3 and 2 and average costs 10 and 12 give subTotalQty 5 and subTotalCost 54.
                    if ((currentCat == prevCat && currentSubCat == prevSubCat && product.ProductID == mPrevProductID) || mPrevProductID == -2)
                    {
                        subTotalQty += Convert.ToDecimal(dataRow[1]);
                        subTotalCost += dataRow[9] != DBNull.Value ? Convert.ToDecimal(dataRow[9]) * Convert.ToDecimal(dataRow[1]) : 0;
                        totalLineTotalExcl += dataRow[9] != DBNull.Value ? Convert.ToDecimal(dataRow[9]) * Convert.ToDecimal(dataRow[1]) : 0;
                    }
                    else
                    {
                        // A new product or category starts a fresh subtotal and moves to the next
                        // sheet row.
                        subTotalQty = Convert.ToDecimal(dataRow[1]);
                        subTotalCost = dataRow[9] != DBNull.Value ? Convert.ToDecimal(dataRow[9]) * Convert.ToDecimal(dataRow[1]) : 0;
                        totalLineTotalExcl += dataRow[9] != DBNull.Value ? Convert.ToDecimal(dataRow[9]) * Convert.ToDecimal(dataRow[1]) : 0;
                        row++;
                    }

                    decimal avgCost = 0;
                    // Stock value comes from the product's own balance or, for a small product,
                    // from its master's balance, divided by SalesQuantity. A SalesQuantity of zero
                    // or less is treated as 1 to avoid dividing by zero. A small product with no
                    // master keeps 0.
                    if (!product.IsSmallProduct)
                    {
                        avgCost = (await GetCurrentBalanceInAllStorageAreas(product.ProductID) / (product.SalesQuantity > 0 ? product.SalesQuantity : 1));
                    }
                    else if (product.IsSmallProduct && product.MasterProductID > 0)
                    {
                        avgCost = (await GetCurrentBalanceInAllStorageAreas(product.MasterProductID) / (product.SalesQuantity > 0 ? product.SalesQuantity : 1));
                    }
                    // A negative issued quantity is clamped to 0.
                    totalQtyOut = Convert.ToDecimal(dataRow[13]) > 0 ? Convert.ToDecimal(dataRow[13]) : 0;
                    if (product.IsBulkProduct)
                    {
                        // For bulk products, measurement type 1 scales cost and issued quantity
                        // down by 1,000 and type 2 scales them down by 1,000,000. Other types are
                        // left unscaled.
                        if (product.MeasurementTypeID == 1)
                        {
                            avgCost /= 1000;
                            totalQtyOut /= 1000;
                        }
                        else if (product.MeasurementTypeID == 2)
                        {
                            avgCost /= 1000000;
                            totalQtyOut /= 1000000;
                        }
                    }
                    else if (product.IsSmallProduct && product.MasterProductID > 0)
                    {
                        // A small product whose master is bulk has its issued quantity expressed
                        // in its own sales units. Example: 500 issued with SalesQuantity 250 gives
                        // 2.
                        if (product.SalesQuantity > 0 && GetProduct(product.MasterProductID).IsBulkProduct)
                        {
                            totalQtyOut /= product.SalesQuantity;
                        }
                    }
                    decimal unitsGRV = Convert.ToDecimal(dataRow[3]);
                    // Small products take received units from the master's total received (column
                    // 10) divided by their own SalesQuantity. Example: 1,000 received with
                    // SalesQuantity 250 gives 4.
                    if (product.IsSmallProduct && product.SalesQuantity > 0 && product.MasterProductID > 0)
                    {
                        unitsGRV = SQLObjectGetDecimal(dataRow[10]) / product.SalesQuantity;
                    }
                    // Captured before subTotalQty is passed by ref at the later fraction-unit
                    // call. Recipe cost and the total sales columns use this value, while other
                    // cost columns use whatever that call leaves in subTotalQty.
                    decimal subTotalWithRecipe = subTotalQty;
                    decimal totalQtyInc = avgCost - unitsGRV + subTotalQty + totalQtyOut;

                    // Recipes, and items that are neither stock items nor small products, get no
                    // computed total cost in columns 8 and 9.
                    bool skipCells = product.IsRecipe || (!product.IsStockItem && !product.IsSmallProduct);

                    #region CLOSEDXML COLUMN VALUE
                    decimal currentQty = 0;
                    SdhProductModel prodMeasure = null;

                    // currentQty and prodMeasure are outputs of this helper. The last call before
                    // column 5 decides what that column shows.
                    doStockProductFractionUnits(product, ref totalQtyInc, ref currentQty, ref prodMeasure);

                    // Recipes are marked with "(R)" and small products are prefixed with "---", so
                    // they stand out under their neighbours.
                    excelView.setCellValue(
                        row,
                        1,
                        product.IsRecipe 
                            ? product.Name + "(R)" 
                            : product.IsSmallProduct ? "---" + product.Name : product.Name
                    );
                    
                    excelView.setCellValue(row, 2, currentCat);
                    excelView.setCellValue(row, 3, currentSubCat);

                    totalSales += Convert.ToDecimal(dataRow[5]);

                    
                    // subTotalQty is passed by ref, so whatever the helper writes back is what
                    // column 4 shows, what the cost columns multiply and what a following merged
                    // row adds to.
                    doStockProductFractionUnits(product, ref subTotalQty, ref currentQty, ref prodMeasure);
                    excelView.setCellValue(row, 4, subTotalQty + " x " + GetProductMeasurementString(product));

                    // Column 5 stays empty unless the helper reported a positive second quantity.
                    // The unit text is added only when a measure product was returned.
                    excelView.setCellValue(row, 5, currentQty > 0 ? currentQty + (prodMeasure != null ? " x " + GetProductMeasurementString(prodMeasure) : "") : "");

                    // If the quantity subtotal is zero, the average cost is taken as 0.
                    avgCostPrice = subTotalQty != 0 ? subTotalCost / subTotalQty : 0;
                    avgSellIncl = avgCostPrice;

                    doStockProductFractionUnits(product, ref avgCost, ref currentQty, ref prodMeasure);
                    excelView.setCellValue(row, 6, avgCostPrice);

                    // Adds tax to the excluding-tax average cost. Example: 10.00 at 15% gives
                    // 11.50. A product type with no matching tax row gives a percentage of 0, so
                    // the two values are equal.
                    avgSellIncl = addTax(avgCostPrice, taxPercent);

                    excelView.setCellFormat(row, 7, excelView.getCurrencyFormat());
                    excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);                    
                    excelView.setCellValue(row, 7, avgSellIncl);

                    // Total cost is quantity times average unit cost. Skipped items get the text
                    // "0.00" rather than a number, so they still appear in the column's SUM as
                    // zero.
                    if (product.IsRecipe)
                    {
                        excelView.setCellValue(row, 8, subTotalWithRecipe * avgCostPrice);
                    }
                    else
                    {
                        if (skipCells)
                        {
                            excelView.setCellValue(row, 8, "0.00");
                        }
                        else
                        {
                            excelView.setCellValue(row, 8, subTotalQty * avgCostPrice);
                        }
                    }

                    if (product.IsRecipe)
                    {
                        excelView.setCellValue(row, 9, subTotalWithRecipe * avgSellIncl);
                    }
                    else
                    {
                        if (skipCells)
                        {
                            excelView.setCellValue(row, 9, "0.00");
                        }
                        else
                        {
                            excelView.setCellValue(row, 9, subTotalQty * avgSellIncl);
                        }
                    }

                    // Average selling prices come straight from the query. Both divide by the
                    // quantity sold and are null when that quantity is zero.
                    excelView.setCellValue(row, 10, SQLObjectGetDecimal(dataRow[12]));                    
                    excelView.setCellValue(row, 11, SQLObjectGetDecimal(dataRow[11]));

                    // The gross-profit percentage shown in column 16 comes from the excluding-tax
                    // average selling price and the average cost.
                    var calculatedData = CalculateAmountsFromPriceIncl(SQLObjectGetDecimal(dataRow[12]), avgCostPrice);

                    gpIncl = calculatedData.mGpAmount;
                    // The running gross profit keeps adding while the product repeats, or on the
                    // first row, and restarts at this row's value when the product changes.
                    if (product.ProductID == mPrevProductID || mPrevProductID == -2)
                    {
                        totalGpIncl += gpIncl;
                    }
                    else
                    {
                        totalGpIncl = gpIncl;
                    }

                    subTotalGpExcl += gpIncl;
                    subTotalGpIncl += gpIncl;
                    totalGpExcl += subTotalGpIncl - avgCostPrice;
                    mPrevProductID = product.ProductID;
                    autoNumber++;

                    SQLObjectGetDecimal(dataRow[1]);
                    // Sales totals use the quantity captured before the fraction-unit conversion,
                    // times the query's per-unit price for this row. Column 12 holds the
                    // excluding-tax value and column 13 the including-tax value.
                    subTotalLineTotalIncl += subTotalWithRecipe * SQLObjectGetDecimal(dataRow[12]);

                    excelView.setCellValue(row, 12, subTotalWithRecipe * SQLObjectGetDecimal(dataRow[12]));
                    subTotalLineTotalExcl += subTotalWithRecipe * SQLObjectGetDecimal(dataRow[11]);

                    excelView.setCellValue(row, 13, subTotalWithRecipe * SQLObjectGetDecimal(dataRow[11]));
                    // Gross profit is left as live formulas, sales minus cost, so edits to those
                    // cells flow through. Example: sales 120 and cost 80 give 40.
                    excelView.setCellSumFormula1(row, 14, "=" + excelView.getCellName(row, 12) + "-" + excelView.getCellName(row, 8));
                    excelView.setCellSumFormula1(row, 15, "=" + excelView.getCellName(row, 13) + "-" + excelView.getCellName(row, 9));
                    // Written as text with a "%" suffix, unlike the totals row, which holds a
                    // numeric formula.
                    excelView.setCellValue(row, 16, calculatedData.mGpPercentage.ToString("0.00") + "%");

                    // Remembered for the merge test on the next result row.
                    prevCat = currentCat;
                    prevSubCat = currentSubCat;
                    #endregion
                }
            }
            // The totals row sits directly below the last data row written. With no data rows it
            // is row 3, and the sums then cover only the empty row 2.
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 7, "Totals :");
            // Each total sums its column from firstDataRow to the row just above.
            excelView.setCellSumFormula1(row, 8, "=Sum(" + excelView.getCellName(firstDataRow, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
            excelView.setCellSumFormula1(row, 9, "=Sum(" + excelView.getCellName(firstDataRow, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
            excelView.setCellSumFormula1(row, 10, "=Sum(" + excelView.getCellName(firstDataRow, 10) + ":" + excelView.getCellName(row - 1, 10) + ")");
            excelView.setCellSumFormula1(row, 11, "=Sum(" + excelView.getCellName(firstDataRow, 11) + ":" + excelView.getCellName(row - 1, 11) + ")");
            // Columns 12 and 13 are summed through the other helper, which takes the range as row
            // and column numbers.
            excelView.setCellSumFormula(row, 12, firstDataRow, 12, row - 1, 12, 0);
            excelView.setCellSumFormula(row, 13, firstDataRow, 13, row - 1, 13, 0);
            // These strings are built up here but are not written to any cell below.
            excelGpExclTotal += "+(" + excelView.getCellName(row, 12) + "-" + excelView.getCellName(row, 8) + ")";
            excelGpInclTotal += "+(" + excelView.getCellName(row, 13) + "-" + excelView.getCellName(row, 9) + ")";
            excelView.setCellSumFormula1(row, 14, "=" + excelView.getCellName(row, 12) + "-" + excelView.getCellName(row, 8));
            excelView.setCellSumFormula1(row, 15, "=" + excelView.getCellName(row, 13) + "-" + excelView.getCellName(row, 9));
            // The whole of column 16 gets the percentage format. The totals cell below then shows
            // the ratio as a percentage, for example 0.25 as 25.00%.
            excelView.setColFormat(16, "0.00%".ToString());
            // IFERROR yields 0 instead of an error when total sales excluding tax is zero.
            excelView.setCellSumFormula1(row, 16, "=IFERROR(" + excelView.getCellName(row, 14) + "/" + excelView.getCellName(row, 12) + ",0)");
            // These subtotals are cleared after the totals row is written.
            subTotalLineTotalIncl = 0;
            subTotalLineTotalExcl = 0;
            subTotalGpIncl = 0;


            // Leaves one blank row after the totals row. The summary formulas then refer back to
            // the totals row by fixed offsets: 2 rows up here and 3 rows up on the next line.
            row++;
            row++;
            // Total gross profit excluding tax is totals-row sales (column 12) minus totals-row
            // cost (column 8).
            catCell = "=(" + excelView.getCellName(row - 2, 12) + "-" + excelView.getCellName(row - 2, 8) + ")";
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Gross Profit (Excl.):");
            excelView.setCellSumFormula1(row, 3, catCell);

            row++;
            // The including-tax version uses columns 13 and 9, now 3 rows below the totals row.
            subCatCell = "=(" + excelView.getCellName(row - 3, 13) + "-" + excelView.getCellName(row - 3, 9) + ")";
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Gross Profit (Incl.):");
            excelView.setCellSumFormula1(row, 3, subCatCell);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Discounts (Excl.):");
            // Discount and voided values are plain numbers taken from the last result row read.
            // Voided totals are read only from rows whose product was found, so they can stay 0
            // even when the query returned voids.
            excelView.setCellValue(row, 3, totalDiscountsExcl);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Discounts (Incl.):");
            excelView.setCellValue(row, 3, totalDiscounts);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Voided (Excl.):");
            excelView.setCellValue(row, 3, totalVoidedExcl);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total Voided (Incl.):");
            excelView.setCellValue(row, 3, totalVoided);

            // A blank row separates the net profit lines. These lines reach the totals row at 9
            // and 10 rows up, so adding or removing any summary row above breaks those references.
            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Net Profit(Excl.):");
            // Net profit is totals-row gross profit minus the discount total. The discount is
            // formatted with the invariant culture so the formula always uses a dot as decimal
            // separator, whatever the machine's locale. Example: 400 − 25.50 gives =(M…-H…)-25.50.
            excelView.setCellSumFormula1(row, 3, "=(" + excelView.getCellName(row - 9, 12) + "-" + excelView.getCellName(row - 9, 8) + ")-" + totalDiscountsExcl.ToString("0.00", CultureInfo.InvariantCulture));

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 3, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 2, XLDrawingHorizontalAlignment.Left);
            excelView.setCellAlignment(row, 3, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Net Profit(Incl.):");
            // Same as above, using the including-tax columns and the including-tax discount total.
            excelView.setCellSumFormula1(row, 3, "=(" + excelView.getCellName(row - 10, 13) + "-" + excelView.getCellName(row - 10, 9) + ")-" + totalDiscounts.ToString("0.00", CultureInfo.InvariantCulture));
            #endregion
            // The converter receives the sheet together with the report name, header, footer and
            // date range. Its result is what the caller gets back.
            return ConvertFromExcel(excelView, mReportName, mftr, mhdr, pStartDate, pEndDate, true);
        }

        /// <summary>
        /// Looks up the non-main tax percentage for a product type. When several rows match, the
        /// last one read wins. No rows, or an empty value, gives 0.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal taxPercent;
            taxPercent = 0;
            var dbparam = new List<DBParam>();
            dbparam.Add(new DBParam { Name = "@ProductTypeID", DBType = DbType.Int32, Value = productTypeID });
            // The product type goes in as a parameter. The boolean filter value is concatenated
            // from the database handler's own boolean literal.
            foreach (DataRow places in GetDataSetTable(await GetDataSet2("SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID AND sxt.IsMainCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + "", dbparam)).Rows)
            {
                // decimal.Parse uses the current culture, so the text form of the value must match
                // that culture's decimal separator.
                taxPercent = places[0].ToString().Length > 0 ? decimal.Parse(places[0].ToString()) : 0;
            }

            return taxPercent;
        }
        /// <summary>
        /// Turns a tax-inclusive amount into the tax-exclusive one. Example: 115 at 15% gives 115 /
        /// 1.15 = 100. A percentage of −100 would divide by zero.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            decimal subcalc1;


            subcalc1 = pAmmount / (1 + (pTaxPercentage / 100));

            return subcalc1;
        }

        /// <summary>
        /// Turns a tax-exclusive amount into the tax-inclusive one. Example: 100 at 15% gives 100 ×
        /// 1.15 = 115. A percentage of 0 returns the amount unchanged.
        /// </summary>
        private decimal addTax(decimal pAmmount, decimal pTaxPercentage)
        {
            decimal subcalc1;


            subcalc1 = pAmmount * (1 + (pTaxPercentage / 100));

            return subcalc1;
        }
    }
}
