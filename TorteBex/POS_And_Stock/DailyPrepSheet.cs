/*
 * Builds the Daily Prep Sheet spreadsheet. After a header row, each active storage area from
 * GarletorCache gets a title row and one query listing the stock, small and recipe products sold
 * there in the date range. Each product becomes a row through insertValues, which reads the area's
 * stock on hand, converts it with calculateBalance and flags products at or below their re-order
 * level. Recipe products are followed by addRecipeRows, which writes one indented row per
 * ingredient, recurses into nested recipes and groups those rows. mRow is the write cursor; the
 * helpers take it by ref and advance it one row per product.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// The fields hold the sheet and write cursor used by DailyPrepSheetReport and its helpers.
    /// Each report call replaces the sheet and restarts at row 1.
    /// </summary>
    public class DailyPrepSheet
    {
        private ClosedXML mExcelView = null;
        private int mRow;
        private int mCol;

        /// <summary>
        /// The dates bind exactly as given, so a transaction counts only if DateEffective lies
        /// between pStartDate and pEndDate inclusive, time parts included.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> DailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "Daily Prep Sheet";

            description.Add("This report displays a list of all stock products sold either via the POS system or mini bar in each storage area to determine which products need to be replaced and where.");
            description.Add("Products that have reached their re-order levels will be indicated on the report.");
            description.Add("The following is displayed: Quantities sold and the remaining stock on hand in the specific storage area.");

            mExcelView = new ClosedXML("Daily Prep Sheet");
            mRow = 1;
            mCol = 1;

            #region Header
            // There are eight header columns. Columns 4 and 6 have blank headers and hold the
            // measurement text for the quantity and stock columns before them.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");

            mCol++;
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Transactions Amount");

            mCol++;
            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Qty Sold");

            mCol++;
            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");

            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Stock on Hand");

            mCol++;
            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");

            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Re-Order Level");

            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Comment");

            // The two steps leave a blank row between the header and the first storage area.
            mRow++;
            mRow++;
            mCol = 1;
            #endregion

            // Inactive areas are skipped entirely, with no title row and no query.
            foreach (StorageAreaModel SA in BelraBex.GarletorCache.StorageAreas)
            {
                if (SA.IsActive)
                {
                    // Area title row: bold, with only its first cell shaded grey. Column 1 is
                    // widened to 17 here, replacing the header's 12.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.LightGray);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol, SA.Name);

                    mRow++;
                    mCol = 1;

                    #region Query

                    Infrastructure.Common.Structs.DBParam param;
                    List<Infrastructure.Common.Structs.DBParam> @params = new List<Infrastructure.Common.Structs.DBParam>();

                    // Returns one row per product sold in this area: 0 ProductID, 1 total amount,
                    // 2 total quantity, 3 quantity not yet stock-updated. A line counts if it is
                    // not cancelled, falls in the range, and belongs to a POS tab or has a mini
                    // bar category. Column 3 counts only POS tab lines with StockUpdated false.
                    // The area ID is formatted into the SQL text through SQLSetIdStr, while the
                    // dates bind as parameters.
                    string query = "SELECT SdTransactions.ProductID,SUM(Amount) AS TotalAmount,SUM(Quantity) AS QuantitySold,"
                                 + "(SELECT SUM(Quantity) FROM SdTransactions T WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON T.ProductID=GarletorProducts.ProductID "
                                 + $"WHERE PosTabId IS NOT NULL AND T.StorageAreaID={BelraBex.DBUtils.SQLSetIdStr(SA.AreaID)} AND (StockItem = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} OR IsSmallProduct = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} OR IsRecipe={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}) AND T.Cancel_TransactionID IS NULL "
                                 + "AND T.DateEffective>=@StartDate AND T.DateEffective<=@EndDate "
                                 + $" AND T.ProductID=SdTransactions.ProductID AND T.StockUpdated={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}) AS UnProcessesQuantity "
                                 + "FROM SdTransactions WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID=GarletorProducts.ProductID "
                                 + $"WHERE StorageAreaID={BelraBex.DBUtils.SQLSetIdStr(SA.AreaID)} AND (StockItem = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} OR IsSmallProduct = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)} OR IsRecipe = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}) AND (PosTabID IS NOT NULL OR "
                                 + $"(SELECT IsMiniBar FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeID=SdTransactions.CategoryID) = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)})"
                                 + $" AND Cancel_TransactionID IS NULL "
                                 + "AND SdTransactions.DateEffective>=@StartDate AND SdTransactions.DateEffective<=@EndDate "
                                 + "GROUP BY SdTransactions.ProductID";

                    @params = new List<Infrastructure.Common.Structs.DBParam>();

                    param = new Infrastructure.Common.Structs.DBParam();
                    param.Name = "@StartDate";
                    param.DBType = DbType.DateTime;
                    param.Value = pStartDate;
                    @params.Add(param);
                    param = new Infrastructure.Common.Structs.DBParam();
                    param.Name = "@EndDate";
                    param.DBType = DbType.DateTime;
                    param.Value = pEndDate;
                    @params.Add(param);

                    // This runs once per active area, so the number of queries grows with the
                    // number of areas.
                    DataSet dataSet = await HelperClass.GetDataSet2(query, @params);

                    #endregion Query

                    DataTable dt = HelperClass.GetDataSetTable(dataSet);

                    foreach (DataRow row in dt.Rows)
                    {
                        // The product is used without a null check, so every ProductID in the
                        // result must resolve to a product.
                        var product = BelraBex.SdhProduct.GetProduct(BelraBex.DBUtils.SQLObjectGetId(row[0]));
                        var masterProduct = default(SdhProductModel);

                        var id = product.ProductID;
                        // The summed quantity passes through Convert.ToInt32, so it is whole
                        // before * 1m makes it a decimal.
                        var qtySold = Convert.ToInt32(row[2]) * 1m;
                        var unprocessedSty = BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
                        // For a small product with a master, stock is looked up under the master's
                        // ID. Name, measurement and conversions still come from the small product
                        // itself.
                        if (product.IsSmallProduct && product.MasterProductID > 0)
                        {
                            masterProduct = BelraBex.SdhProduct.GetProduct(product.MasterProductID);
                            if (masterProduct != null)
                            {
                                id = masterProduct.ProductID;
                            }
                        }

                        // A recipe prints its own row first, then its ingredient rows beneath it.
                        if (product.IsRecipe)
                        {
                            insertValues(ref mRow, row, product, qtySold, unprocessedSty, id, SA.AreaID);
                            addRecipeRows(ref mRow, pStartDate, product.ProductID, qtySold, unprocessedSty, id, SA.AreaID);
                        }
                        else
                        {
                            insertValues(ref mRow, row, product, qtySold, unprocessedSty, id, SA.AreaID);
                        }
                    }

                    // Leaves a blank row after each area's products.
                    mRow++;
                }
            }

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(pExcelView: mExcelView, pHeader: header, pDescription: description, pStartDate: pStartDate, pEndDate: pEndDate);
        }

        /// <summary>
        /// Writes one indented row per ingredient of pMainProductID as of pStartDate, scaling each
        /// ingredient's per-recipe quantity by the recipe's sold and unprocessed quantities. Nested
        /// recipes recurse with the scaled figures, so quantities multiply through each level. Rows
        /// are written at mRow, the field the caller passed as pRow. The async recipe lookups are
        /// waited on with .Result.
        /// </summary>
        private void addRecipeRows(ref int pRow, DateTime pStartDate, int pMainProductID, decimal pQtySold, decimal pUnprocessedSty, int pID, int SAID)
        {
            var productIDs = BelraBex.Recipes.GetRecipeProductIDs(pMainProductID, pStartDate).Result;

            // The first ingredient row is kept so the rows written below, nested ones included,
            // can be grouped at the end.
            int rowCount = mRow;
            foreach (int productID in productIDs)
            {
                var product = BelraBex.SdhProduct.GetProduct(productID);
                var masterProduct = default(SdhProductModel);

                var id = product.ProductID;

                // Quantity of this ingredient in one unit of the recipe, as of pStartDate.
                var qtyToSell = BelraBex.Recipes.GetRecipeProductQty(pMainProductID, product.ProductID, pStartDate).Result;

                // Converts the recipe quantity to sale units. Bulk type 1 divides by 1000 and type
                // 2 by 1000000; other bulk types stay unchanged, and non-bulk products divide by a
                // positive SalesQuantity. For example, 250 of a bulk type 1 ingredient gives 0.25,
                // and with 4 recipes sold qtySold becomes 1.
                if (product.IsBulkProduct)
                {
                    if (product.MeasurementTypeID == 1)
                    {
                        qtyToSell = qtyToSell / 1000;
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        qtyToSell = qtyToSell / 1000000;
                    }
                }
                else if (product.SalesQuantity > 0)
                {
                    qtyToSell = qtyToSell / product.SalesQuantity;
                }

                var qtySold = qtyToSell * pQtySold;

                var unprocessedSty = qtyToSell * pUnprocessedSty;


                if (product.IsSmallProduct && product.MasterProductID > 0)
                {
                    masterProduct = BelraBex.SdhProduct.GetProduct(product.MasterProductID);
                    if (masterProduct != null)
                    {
                        id = masterProduct.ProductID;
                    }
                }

                // A null DataRow marks an ingredient row, so insertValues indents its name and
                // leaves the amount column empty.
                insertValues(ref mRow, null, product, qtySold, unprocessedSty, id, SAID);

                if (product.IsRecipe)
                {
                    // For a nested recipe, its ingredient rows follow directly and form a group
                    // inside this recipe's group.
                    addRecipeRows(ref mRow, pStartDate, product.ProductID, qtySold, unprocessedSty, pMainProductID, SAID);
                }
            }
            // Groups rows from rowCount through the last one written. With no ingredients, the
            // range passed is rowCount to rowCount - 1.
            mExcelView.group(rowCount, mRow - 1);
        }

        /// <summary>
        /// Writes one product row at pRow and advances pRow by one. pD is the query row for a sold
        /// product, or null for a recipe ingredient. pID is the product whose stock balance is read
        /// in storage area SAID, which may be a master product.
        /// </summary>
        private void insertValues(ref int pRow, DataRow pD, SdhProductModel pProduct, decimal pQtySold, decimal pUnprocessedSty, int pID, int SAID)
        {
            // The balance is read for pID but converted with pProduct's measurement type and sales
            // quantity.
            var remaining = BelraBex.SdhProduct.GetCurrentBalanceInStorageArea(pID, SAID).Result;
            remaining = this.calculateBalance(pProduct, remaining);

            decimal balance = remaining + pQtySold;
            decimal calcHundreds = 0;

            string value = "";
            string col6Value = "";

            // Make sure sold Qty, Stock Remaining and Re-Order Level are centred.
            mExcelView.setCellAlignment(pRow, 3, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellAlignment(pRow, 5, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellAlignment(pRow, 7, XLDrawingHorizontalAlignment.Center);

            // Recipe rows are bold, at top level or nested.
            if (pProduct.IsRecipe)
            {
                mExcelView.setRowFontBold(pRow);
            }

            // Ingredient rows are indented with three spaces.
            mExcelView.setCellValue(pRow, 1, (pD != null ? pProduct.Name : ("   " + pProduct.Name)));
            if (pD != null)
            {
                // Only query rows get an amount. The whole of column 2 gets the currency format
                // each time.
                mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(pRow, 2, Convert.ToDecimal(pD[1]));
            }
            var mProd = default(SdhProductModel);
            // Measurement
            string measurement = BelraBex.SdhProduct.GetProductMeasurementString(pProduct);
            // Qty ...
            BelraBex.SdhProduct.doStockProductFractionUnits(pProduct, ref pQtySold, ref calcHundreds, ref mProd);
            // pQtySold is written after doStockProductFractionUnits, which receives it by ref and
            // may have rewritten it.
            mExcelView.setCellValue(pRow, 3, pQtySold);
            mExcelView.setCellValue(pRow, 4, measurement);

            //Remaining Balance.
            BelraBex.SdhProduct.doStockProductFractionUnits(pProduct, ref balance, ref calcHundreds, ref mProd);
            // After these calls, calcHundreds and mProd hold whatever the last call, the one on
            // remaining, left in them. The re-order check below uses those values.
            BelraBex.SdhProduct.doStockProductFractionUnits(pProduct, ref remaining, ref calcHundreds, ref mProd);

            value = "";
            col6Value = remaining.ToString();
            // For measurement "UNITS" (any case, surrounding spaces ignored), stock on hand drops
            // its fractional part by cutting at the point: 12.75 shows as 12 and -0.5 as -0. Other
            // measurements show the full value.
            if (measurement.Trim().ToUpper() == "UNITS")
            {
                if (col6Value.Contains("."))
                {
                    value = col6Value.Substring(0, col6Value.IndexOf("."));
                }
                else
                {
                    value = col6Value;
                }
            }
            else
            {
                value = col6Value;
            }
            // Recipes show n/a for stock on hand and its measurement.
            mExcelView.setCellValue(pRow, 5, pProduct.IsRecipe ? "n/a" : value);
            mExcelView.setCellValue(pRow, 6, pProduct.IsRecipe ? "n/a" : measurement);

            // Re-Order Level
            mExcelView.setCellValue(pRow, 7, !pProduct.IsRecipe && !pProduct.IsSmallProduct ? pProduct.ReOrderLevel.ToString() : "n/a");

            // Check if under Re-Order Level ...
            if (!pProduct.IsRecipe && !pProduct.IsSmallProduct)
            {
                // Only plain stock products get here. The fractional part is scaled back as
                // calcHundreds times mProd.SalesQuantity over the product's SalesQuantity, or over
                // 1000, 1000000 or 1 by measurement type when SalesQuantity is 0. For example,
                // calcHundreds 2, mProd.SalesQuantity 500, SalesQuantity 0 and type 1 give 2 * 500
                // / 1000 = 1.
                var totalRemaining = 0m;
                if (mProd != null)
                {
                    totalRemaining += Convert.ToDecimal(calcHundreds) * mProd.SalesQuantity / (pProduct.SalesQuantity > 0 ? pProduct.SalesQuantity : (pProduct.MeasurementTypeID == 1 ? 1000 : (pProduct.MeasurementTypeID == 2 ? 1000000 : 1)));
                }
                // A product exactly at its level is flagged; for example, remaining 3 with
                // re-order level 3 shows the flag. The flag is a red "Re-Order" in column 8, and
                // rows above the level leave that cell empty.
                if ((remaining + totalRemaining) <= pProduct.ReOrderLevel)
                {
                    mExcelView.setCellFontColor(pRow, 8, System.Drawing.Color.Red);
                    mExcelView.setCellValue(pRow, 8, "Re-Order");
                }
            }

            // Advances the shared cursor, because pRow is mRow passed by ref.
            pRow++;
        }

        /// <summary>
        /// Converts a storage-area balance to the product's sale units. Type 1 bulk divides by 1000
        /// and type 2 bulk by 1000000; otherwise a positive SalesQuantity is the divisor. For
        /// example, 5000 of a bulk type 1 product gives 5, and 6 of a non-bulk type 1 product with
        /// SalesQuantity 2 gives 3. Any other measurement type returns the balance unchanged, even
        /// with a SalesQuantity.
        /// </summary>
        private decimal calculateBalance(SdhProductModel pProduct, decimal pRemainBalance)
        {
            switch (pProduct.MeasurementTypeID)
            {
                case 1:
                    if (pProduct.IsBulkProduct)
                    {
                        pRemainBalance = pRemainBalance / 1000;
                    }
                    else if (pProduct.SalesQuantity > 0)
                    {
                        pRemainBalance = pRemainBalance / pProduct.SalesQuantity;
                    }
                    break;
                case 2:
                    if (pProduct.IsBulkProduct)
                    {
                        pRemainBalance = pRemainBalance / 1000000;
                    }
                    else if (pProduct.SalesQuantity > 0)
                    {
                        pRemainBalance = pRemainBalance / pProduct.SalesQuantity;
                    }
                    break;
            }

            return pRemainBalance;
        }
    }
}
