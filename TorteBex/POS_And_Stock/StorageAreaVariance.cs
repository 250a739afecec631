/*
 * Builds a per-storage-area stock report as an Excel sheet and converts it to a ReportModel.
 * StorageAreaVarianceReport copies the selected storage areas and product types into fields,
 * resets the row cursor, creates the workbook and awaits generateReport. generateReport pairs each
 * area with each type linked to a terminal and calls getProductInfo, first for non-recipe stock
 * items and then for recipes. getProductInfo writes one row per matching cached product, plus one
 * row per ingredient under each recipe, and calls setExcelRowHeaders when it first needs a header
 * row. All methods share the workbook, the row cursor and the header flags, so one instance can
 * build only one report at a time.
 */
using ClosedXML.Excel;
using Infrastructure.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using BelraBex;
using System.Data;
using System.Drawing;
using DatabaseHandlers;
using TorteBex.ReportConverter;
namespace TorteBex.POS_And_Stock {
    public class StorageAreaVariance {
        /// <summary>
        /// Workbook that every method writes into; a new one is created on each report call.
        /// </summary>
        ClosedXML mExcel;
        /// <summary>
        /// row is the 1-based cursor of the next sheet row and is advanced by every method that
        /// writes. setExcelRowHeaders and the ingredient loop each declare a local col that hides
        /// this field.
        /// </summary>
        int col, row;
        /// <summary>
        /// Storage area IDs taken from the selection and walked by generateReport.
        /// </summary>
        List<int> mStorageAreas;
        /// <summary>
        /// Product type IDs from the selection that match a cached product type.
        /// </summary>
        List<int> mProductTypes;
        /// <summary>
        /// Set once the column header row has been written for the current storage area, and
        /// cleared by generateReport after each area so the next area gets its own headers.
        /// </summary>
        bool mHasHeaders;
        /// <summary>
        /// Set once the "Recipes" label has been written for the current area; cleared together
        /// with mHasHeaders.
        /// </summary>
        bool mHasRecipeHeaders;
        public async Task<ReportModel> StorageAreaVarianceReport (StorageAreaVarianceStruct pSelected) {
            // Both lists are recreated on every call so a reused instance does not keep IDs from
            // an earlier selection.
            mStorageAreas = new List<int> ();
            mProductTypes = new List<int> ();
            // A selected category ID is kept only if a cached product type has that ID. Each
            // matching cache entry adds one copy, and an ID with no match is dropped without
            // notice.
            foreach ( int item in pSelected.SelectedCategoryIDs ) {
                foreach ( BrameviaProductTypeModel x in GarletorCache.ProductTypes ) {
                    if ( x.ProductTypeID == item ) {
                        mProductTypes.Add(x.ProductTypeID);
                    }
                }
            }
            // Storage area IDs are copied as given, without checking them against any cache.
            foreach ( int item in pSelected.SelectedStorageIDs ) {
                mStorageAreas.Add(item);
            }

            List<string> description = new List<string>();
            string header = "Storage Area Variance Report";
            description.Add("The objective of this report is to establish if stock is available in each storage area to enable sales to take place. E.g. if a terminal is enabled to sell products from a specific storage");
            description.Add("area then the system will check if stock has been transferred to that storage area. The stock levels in each area is reported on as well as, the price set, the latest cost price");
            description.Add("recorded, the profit margin, the reorder level and a flag if additional products need to be transferred to the storage area.");
            // The cursor has to be reset here because it is a field, and an earlier call on this
            // instance would have left it at that report's last row.
            row = 1; col = 1;

            mExcel = new ClosedXML(@"Area Variance");
           
            // generateReport fills mExcel through the shared row cursor and must finish before the
            // conversion reads the sheet.
            await generateReport();

            // The current date is passed as both date arguments.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcel, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// For each storage area, a non-recipe pass over the types runs first and a recipe pass
        /// second, so recipe rows follow the plain stock rows of that area.
        /// </summary>
        async Task generateReport () {
            List<int> SAs = new List<int>();
            List<int> PTs = new List<int>();
            foreach ( int SA in mStorageAreas ) {
                foreach ( int PT in mProductTypes ) {
                    // SA is fixed within one pass, so after the first linked type SAs holds SA and
                    // the test comes down to whether PTs already holds the type. A type ID listed
                    // twice is then written only once in this pass.
                    if ( !SAs.Contains(SA) || !PTs.Contains(PT) ) {
                        // Only type and area pairs that pass the terminal check are reported; any
                        // other pair produces no rows.
                        if ( BrameviaTerminal.IsCategoryAndStorageLinkedToTerminal(PT, SA) ) {
                            await getProductInfo( SA, PT, false );//false means get all products that are not recipes
                            SAs.Add(SA);
                            PTs.Add(PT);
                        }
                    }
                }
                // The lists are cleared so the recipe pass does not skip types that the non-recipe
                // pass has already handled.
                SAs = new List<int>();
                PTs = new List<int>();
                foreach ( int PT in mProductTypes ) {
                    if ( !SAs.Contains(SA) || !PTs.Contains(PT) ) {
                        if ( BrameviaTerminal.IsCategoryAndStorageLinkedToTerminal(PT, SA) ) {
                            await getProductInfo( SA, PT, true );//true is products that are recipes
                            SAs.Add(SA);
                            PTs.Add(PT);
                        }
                    }
                }
                // The two increments leave a blank row between area blocks, and the header flags
                // are cleared so the next area starts with a fresh header row.
                row++;
                row++;
                mHasHeaders = false;
                mHasRecipeHeaders = false;
            }
        }
        async Task getProductInfo (int pStorageArea, int pProductType, bool pIsRecipe) {
            //get the product info and insert into excel
            foreach ( BrameviaProductModel product in GarletorCache.Products ) {
                List<int> recipeProductIDs = null;
                // A product qualifies if it is active, has the given type, is not a small product,
                // is a stock item, and its IsRecipe value equals pIsRecipe.
                if ( product.IsActive && product.ProductTypeID == pProductType && !product.IsSmallProduct && product.IsStockItem && ((product.IsRecipe && pIsRecipe) || (!product.IsRecipe && !pIsRecipe)) ) {
                    // Headers are written only when the first qualifying product is found, so an
                    // area with no qualifying product gets no header row.
                    if ( !mHasHeaders ) {
                        setExcelRowHeaders(row);
                        row++;
                        mHasHeaders = true;
                    }

                    // The "Recipes" label is placed after one blank row and is written at most
                    // once per area.
                    if ( product.IsRecipe && pIsRecipe && !mHasRecipeHeaders ) {
                        row++;
                        mExcel.setRowFontBold(row);
                        mExcel.setCellValue(row, 1, @"Recipes");
                        row++;
                        mHasRecipeHeaders = true;
                    }

                    if ( pIsRecipe ) {
                        mExcel.setRowFontBold(row);
                    }

                    //get product balance
                    decimal oStockBalance = await BrameviaProduct.GetCurrentBalanceInStorageArea(product.ProductID, pStorageArea);
                    // A SalesQuantity of zero or less is treated as 1 so the division cannot fail.
                    // For example, a balance of 24 with SalesQuantity 6 gives 4 on hand.
                    decimal oSaleQty = product.SalesQuantity > 0 ? product.SalesQuantity : 1; //divide by sale qty if its difference from 1
                    decimal quantityOnHand = oStockBalance / oSaleQty;

                    // Bulk products measured in grams or milliliters are scaled down by the
                    // factors shown; other measurement types keep the value.
                    if ( product.IsBulkProduct ) {
                        if(product.MeasurementTypeID == (int)enMeasurementType.Grams){
                            quantityOnHand = quantityOnHand / 1000;
                        }else if(product.MeasurementTypeID == (int)enMeasurementType.Milliliters) {
                            quantityOnHand = quantityOnHand / 1000000;
                        }
                    }

                    mExcel.setCellValue(row, 1, StorageArea.GetStorageAreaName(pStorageArea));
                    mExcel.setCellValue(row, 2, BrameviaProduct.GetProductName(product.ProductID));
                    mExcel.setCellValue(row, 3, BrameviaProduct.GetProductDescription(product.ProductID));

                    // The reorder quantity is worked out before doStockProductFractionUnits, which
                    // takes quantityOnHand by ref. For example, a level of 10 with 4 on hand gives
                    // 6, while 12 on hand gives 0.
                    decimal mReorderQty = quantityOnHand < product.ReOrderLevel ? product.ReOrderLevel - quantityOnHand : 0;
                    decimal oFractionQty = 0;
                    BrameviaProductModel oProductModel2 = null;
                    BrameviaProduct.doStockProductFractionUnits(product, ref quantityOnHand, ref oFractionQty, ref oProductModel2);
                    // Column 4 shows the quantity with its unit, and column 5 shows the fraction
                    // part with its unit. Column 5 stays empty unless the fraction is positive.
                    mExcel.setCellValue(row, 4, quantityOnHand.ToString("0.####") + @" x " + BrameviaProduct.GetProductMeasurementString(product));
                    mExcel.setCellValue(row, 5, (oFractionQty > 0 ? oFractionQty.ToString("0.####") + (oProductModel2 != null ? @" x " + BrameviaProduct.GetProductMeasurementString(oProductModel2) : "") : ""));
                    // The ingredient IDs are fetched here but written only after this product's
                    // own row.
                    if ( product.IsRecipe ) { //recipe product
                        //check if product exists in a recipe
                        recipeProductIDs = await Recipes.GetRecipeProductIDs(product.ProductID, Methods.GetCurrentDate());
                    }

                    mExcel.setCellValue(row, 6, product.ReOrderLevel);
                    // The same fraction variables are passed again, so columns 7 and 8 show
                    // whatever this second call leaves in them for the reorder quantity.
                    BrameviaProduct.doStockProductFractionUnits(product, ref mReorderQty, ref oFractionQty, ref oProductModel2);
                    mExcel.setCellValue(row, 7, mReorderQty + @" x " + BrameviaProduct.GetProductMeasurementString(product));
                    mExcel.setCellValue(row, 8, (oFractionQty > 0 ? oFractionQty.ToString("0.####") + (oProductModel2 != null ? @" x " + BrameviaProduct.GetProductMeasurementString(oProductModel2) : "") : ""));
                    mExcel.setCellValue(row, 9, product.ProfitMargin + @"%");

                    // The selling price comes from the month-rate row for this product, the
                    // current month and year, and the venue's default rate name.
                    DataSet ds = await HelperClass.GetDataSet1(@"SELECT TOP 1 Unit FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=" + product.ProductID + @" AND MonthVal=" + Methods.GetCurrentDate().Month + " AND YearVal=" + Methods.GetCurrentDate().Year + " AND RateNameID=" + GarletorCache.ActiveVenue.DefaultRateNameID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true), "");
                    DataTable dtResult = HelperClass.GetDataSetTable(ds);

                    decimal dUnitPrice = 0;
                    foreach ( DataRow dtRow in dtResult.Rows ) {
                        // Unit holds comma-separated values indexed by day of month minus one, so
                        // on day 15 element 14 is used. If there is no row, the price stays 0.
                        string[] aryUnits = DBUtils.SQLObjectGetString(dtRow[0]).Split(Convert.ToChar(@","));
                        dUnitPrice = Convert.ToDecimal(aryUnits[(Methods.GetCurrentDate().Day - 1)]);

                    }
                    mExcel.setCellValue(row, 10, dUnitPrice);

                    // Column 11 takes the cost price from GetProductLastPrice.
                    mExcel.setCellValue(row, 11, await BrameviaProduct.GetProductLastPrice(product.ProductID));

                    StringBuilder oComment = new StringBuilder();
                    // Stock warnings apply only to non-recipe products. They test quantityOnHand
                    // as it stands after the fraction call.
                    if ( !product.IsRecipe ) {
                        if ( quantityOnHand <= 0 ) {
                            oComment.Append(@"No product found in storage area, ");
                        } else if ( quantityOnHand < product.ReOrderLevel ) {
                            oComment.Append(@"Product requires re-order, ");
                        }
                    }
                    // "Recipe Product" is appended whenever the product appears in the
                    // recipe-products quantity table, whether or not it is a recipe itself.
                    if ( await DBUtils.Exists(@"GarletorRecipeProductsQty", @"WHERE ProductID=" + DBUtils.SQLSetIdStr(product.ProductID)) ) {
                        oComment.Append(@"Recipe Product");
                    }
                    // The trailing ", " is dropped only when nothing followed it. "Product
                    // requires re-order, " becomes "Product requires re-order", while "No product
                    // found in storage area, Recipe Product" is kept whole.
                    if ( !oComment.ToString().Contains(@"Recipe Product") && oComment.Length > 0 ) {
                        oComment.Remove(oComment.Length - 2, 2);
                    }

                    // Column 12 is set to red even when the comment is empty.
                    mExcel.setCellFontColor(row, 12, Color.Red);
                    mExcel.setCellValue(row, 12, oComment);

                    // The cursor moves past the product row so that ingredient rows are written
                    // beneath it.
                    row++;

                    if ( product.IsRecipe && recipeProductIDs != null ) {
                        foreach ( int item in recipeProductIDs ) {
                            // This local col shadows the field and restarts at 2 for each
                            // ingredient, so ingredient rows leave the storage-area column empty.
                            // They have no fraction values, so the fraction columns are left
                            // empty.
                            int col = 2;
                            BrameviaProductModel recipeProduct = BrameviaProduct.GetProduct(item);
                            // The ingredient balance is read from the recipe's first storage area,
                            // or from area 1 if it has none, not from pStorageArea. quantityOnHand
                            // is reused to hold the ingredient's value.
                            decimal recipeProductOnHand = await BrameviaProduct.GetCurrentBalanceInStorageArea(item, product.StorageAreas.Count > 0 ? product.StorageAreas[0] : 1);
                            decimal recipeOSaleQty = recipeProduct.SalesQuantity > 0 ? recipeProduct.SalesQuantity : 1;
                            quantityOnHand = recipeProductOnHand / recipeOSaleQty;
                            if ( recipeProduct.IsBulkProduct ) {
                                if ( recipeProduct.MeasurementTypeID == (int)enMeasurementType.Grams ) {
                                    quantityOnHand = quantityOnHand / 1000;
                                } else if ( recipeProduct.MeasurementTypeID == (int)enMeasurementType.Milliliters ) {
                                    quantityOnHand = quantityOnHand / 1000000;
                                }
                            }
                            mExcel.setCellValue(row, col++, recipeProduct.Name);
                            mExcel.setCellValue(row, col++, recipeProduct.Description);
                            mExcel.setCellValue(row, col++, quantityOnHand + @" x " + BrameviaProduct.GetProductMeasurementString(recipeProduct));
                            col++;
                            mExcel.setCellValue(row, col++, recipeProduct.ReOrderLevel);
                            // The ingredient's reorder text is "0" when stock is at or above its
                            // level; for example, a level of 5 with 2 on hand gives "3 x" and the
                            // unit.
                            mExcel.setCellValue(row, col++, (quantityOnHand < recipeProduct.ReOrderLevel ? (recipeProduct.ReOrderLevel - quantityOnHand) + " x " + BrameviaProduct.GetProductMeasurementString(recipeProduct) : 0.ToString()));
                            col++;
                            mExcel.setCellValue(row, col++, recipeProduct.ProfitMargin + @"%");

                            DataSet dsRecipe = await HelperClass.GetDataSet1(@"SELECT TOP 1 Unit FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=" + recipeProduct.ProductID + @" AND MonthVal=" + Methods.GetCurrentDate().Month + " AND YearVal=" + Methods.GetCurrentDate().Year + " AND RateNameID=" + GarletorCache.ActiveVenue.DefaultRateNameID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true), "");
                            DataTable dtRecipeResult = HelperClass.GetDataSetTable(dsRecipe);
                            decimal dRecipeUnitPrice = 0;
                            foreach ( DataRow dtRow in dtRecipeResult.Rows ) {
                                string[] aryUnits = DBUtils.SQLObjectGetString(dtRow[0]).Split(Convert.ToChar(@","));
                                dRecipeUnitPrice = Convert.ToDecimal(aryUnits[(Methods.GetCurrentDate().Day - 1)]);

                            }
                            mExcel.setCellValue(row, col++, dRecipeUnitPrice);

                            decimal lastBuyPrice = 0;

                            // The cost is the unit price of the goods-received line with the
                            // lowest GoodsID that still has goods on hand. When there is no such
                            // line or its price is 0, GetProductLastPrice is used.
                            DataSet ds1 = await HelperClass.GetDataSet1(@"SELECT TOP 1 UnitPrice FROM GarletorGoodsReceivedDetail WITH (NOLOCK) WHERE ProductID= " + item + @" AND GoodsOnHand>0 ORDER BY GoodsID", "");
                            DataTable tblData = HelperClass.GetDataSetTable(ds1);
                            foreach ( DataRow dt in tblData.Rows )
                                lastBuyPrice = DBUtils.SQLObjectGetDecimal(dt[0]);

                            mExcel.setCellValue(row, col++,
                                 lastBuyPrice > 0 ? lastBuyPrice : await BrameviaProduct.GetProductLastPrice(item));

                            oComment = new StringBuilder();
                            if ( (quantityOnHand <= 0) ) {
                                oComment.Append(@"No product found in storage area, ");
                            } else if ( (quantityOnHand < recipeProduct.ReOrderLevel) ) {
                                oComment.Append(@"Product requires re-order, ");
                            }

                            // Ingredient comments always end with "Recipe Product", so the
                            // trailing separator never needs trimming here.
                            oComment.Append(@"Recipe Product");
                            // After the increments above, col is 12, the comment column used for
                            // main products.
                            mExcel.setCellFontColor(row, col, Color.Red);
                            mExcel.setCellValue(row, col, oComment);

                            row++;

                            recipeProduct = null;
                        }
                    }
                    recipeProductIDs = null;
                    oProductModel2 = null;
                    oComment = null;
                }
            }
        }
        /// <summary>
        /// Writes the 12 headings in bold on pRow and adds that row to the workbook's column header
        /// range. Width, font size and alignment are set on whole columns, so they are applied
        /// again each time a new area block starts.
        /// </summary>
        void setExcelRowHeaders (int pRow) {
            int col = 1;

            mExcel.setRowFontBold(pRow);
            mExcel.addRowToColumnHeadersRange(pRow);

            mExcel.setColWidth(col, 11);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"Storage Area");

            mExcel.setColWidth(col, 17);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"Product Name");

            mExcel.setColWidth(col, 17);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"Product Description");

            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"Stock on Hand");

            // Column 5 has no heading because it holds the fraction part of stock on hand.
            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"");

            mExcel.setColWidth(col, 12);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"Re-Order Level");

            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"Re-Order Qty");

            // Column 8 has no heading because it holds the fraction part of the reorder quantity.
            mExcel.setColWidth(col, 14);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            mExcel.setCellValue(pRow, col++, @"");

            mExcel.setColWidth(col, 11);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcel.setCellValue(pRow, col++, @"Profit Margin");

            // Columns 10 and 11 get the currency format because they receive the selling and cost
            // prices as decimals.
            mExcel.setColWidth(col, 10);
            mExcel.setColFormat(col, mExcel.getCurrencyFormat());
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcel.setCellValue(pRow, col++, @"Selling Price");

            mExcel.setColWidth(col, 8);
            mExcel.setColFormat(col, mExcel.getCurrencyFormat());
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            mExcel.setCellValue(pRow, col++, @"Cost Price");

            mExcel.setColWidth(col, 12);
            mExcel.setColFontSize(col, 8);
            mExcel.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            // col is not incremented after this heading because Comments is the last column.
            mExcel.setCellValue(pRow, col, @"Comments");
        }
    }
}
