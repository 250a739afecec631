/*
 * Builds a "Stock Margins" spreadsheet with one header row of sixteen columns, then one row per
 * active product showing stock on hand, a smaller-unit breakdown, storage areas, last cost price,
 * selling price with and without tax, and gross profit. A single query returns distinct product
 * and storage-area pairs sorted by name. When consecutive rows share a product ID, only the
 * storage area column of the row already written is extended. Selling prices come from the current
 * month's rates for the active venue's default rate name, looked up by today's day. Tax is found
 * per product type and divided out by removeTax. The excelView, row and col fields are a shared
 * cursor that every report call resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Infrastructure.Common.Models;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using System.Data.SqlClient;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Report builder whose fields carry the sheet and write position from the header block into
    /// the product loop of the same call.
    /// </summary>
    public class StockMargins
    {
        /// <summary>
        /// Sheet being filled; it is recreated at the start of each StockMarginsReport call and
        /// handed to ReportConverter at the end.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// Current sheet row: 1 holds the headers, and it is incremented once for each new product.
        /// </summary>
        int row;
        /// <summary>
        /// Current column: it is reset to 1 for each product and advanced by the col++ in each
        /// setCellValue call, so the order of the writes decides which column a value lands in.
        /// </summary>
        int col;

        #region Reports
        
        /// <summary>
        /// pStorageAreaID filters the query for any value above -1 but limits the stock balance to
        /// one area only when above 0. pCategoryID filters only when above 0. pIsAllProducts false
        /// narrows the product kinds.
        /// </summary>
        public async Task<ReportModel> StockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
        {
            
            List<string> printReportsStringsList = new List<string>();
            string reportTitle = "Stock Margins";
            // The description lines are passed to ReportConverter together with the sheet.
            printReportsStringsList.Add("This report displays a list of all the stock products.");
            
            this.excelView = new ClosedXML(reportTitle);

            this.row = 1;
            this.col = 1;

            // The header row is bold and registered as the column-header range before any header
            // text is written.
            this.excelView.setRowFontBold(this.row);
            this.excelView.addRowToColumnHeadersRange(this.row);

            // Each header block sets the whole column's width, font size and alignment, writes the
            // caption, then moves right. This order must match the order in which the product loop
            // writes its values.
            this.excelView.setColWidth(this.col, 20);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Product Name");
            this.col++;

            this.excelView.setColWidth(this.col, 20);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Product Description");
            this.col++;

            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Category");
            this.col++;

            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Sub Category");
            this.col++;

            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, this.col, "Units Available");
            this.col++;

            this.excelView.setColWidth(this.col, 12);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Measurement");
            this.col++;

            this.excelView.setColWidth(this.col, 16);
            this.excelView.setColFontSize(this.col, 8);
            // Unlike the other columns, no alignment is set for this one, so it keeps the sheet
            // default.
            this.excelView.setCellValue(this.row, this.col, "Smaller Units Available");
            this.col++;

            this.excelView.setColWidth(this.col, 12);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Measurement");
            this.col++;

            this.excelView.setColWidth(this.col, 20);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, this.col, "Portions Available");
            this.col++;

            this.excelView.setColWidth(this.col, 18);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Smaller Unit Measurement");
            this.col++;

            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            this.excelView.setCellValue(this.row, this.col, "Storage Area");
            this.col++;

            this.excelView.setColWidth(this.col, 16);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Column 12, right after Storage Area in column 11. The loop later writes the cost
            // price here in currency format.
            this.excelView.setCellValue(this.row, this.col, "Last Cost Price (Excl.)");
            this.col++;

            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, this.col, "Selling Price(Excl.)");

            this.col++;
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, this.col, "Selling Price(Incl.)");

            this.col++;
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, this.col, "Gross Profit (Excl.)");

            this.col++;
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Column 16, the last one. col ends at 17 here, but each product resets it to 1.
            this.excelView.setCellValue(this.row, this.col, "Gross Profit % (Excl.)");
            this.col++;
           

            string queryString;
            // The FULL JOINs link goods on hand, products, product types and storage areas. Only
            // active products whose type has ProductTypeType 1 are kept. The loop reads the
            // columns by position: 0 is the product ID, 1 is the goods-on-hand storage area, and 3
            // is the area taken from the product type.
            queryString = "SELECT DISTINCT SdlProducts.ProductID ,StorageAreaID ,SdlProducts.Name ,SdlStorageAreas.AreaID FROM SdlGoodsOnHand WITH (NOLOCK) " +
                          "FULL JOIN SdlProducts WITH (NOLOCK) ON SdlGoodsOnHand.ProductID = SdlProducts.ProductID " +
                          "FULL JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                          "FULL JOIN SdlStorageAreas WITH (NOLOCK) ON SdlProductTypes.StorageAreas = SdlStorageAreas.AreaID " +
                          "WHERE  SdlProducts.IsActive=" + DatabaseHandler.SQLBoolean(true) + 
                          " AND SdlProductTypes.ProductTypeType=" + 1;
            
            
            if (pIsAllProducts == false)
            {
                // Unless every product is requested, a product stays only if it is a stock item, a
                // small product, or not a recipe.
                queryString += " AND (SdlProducts.StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsRecipe=" + DatabaseHandler.SQLBoolean(false) + ")";
            }
            

            // This matches goods on hand in the area, or a product with no goods-on-hand area
            // whose type points at the area, or a product whose master product has goods in that
            // area.
            if (pStorageAreaID > -1)
            {
                queryString += " AND (SdlGoodsOnHand.StorageAreaID=" + pStorageAreaID
                            + " OR (SdlGoodsOnHand.StorageAreaID IS NULL AND SdlStorageAreas.AreaID =" + pStorageAreaID + ")OR "
                            + pStorageAreaID + " IN (SELECT GOH.StorageAreaID FROM SdlGoodsOnHand GOH WITH (NOLOCK) WHERE GOH.ProductID=SdlProducts.MasterProductID))";
            }
            
            // The category can match the main product type or any of the four extra category
            // columns.
            if (pCategoryID > 0)
            {
                int categoryID = pCategoryID;
                queryString += " AND (SdlProducts.ProductTypeID=" + categoryID + " OR SdlProducts.CategoryID2=" + categoryID + " OR SdlProducts.CategoryID3=" + categoryID + " OR SdlProducts.CategoryID4=" + categoryID + " OR SdlProducts.CategoryID5=" + categoryID + ")";
            }
           
            // Sorting by name keeps one product's rows next to each other as long as no other
            // product has the same name. The currentProductID grouping below relies on this.
            queryString += " ORDER BY SdlProducts.Name";

            DataTable productsDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(queryString));
            
            SdhMonthRatesModel monthRates = new SdhMonthRatesModel();

            string categoryStr = "";
            string subCategoryStr = "";

            if (productsDT.Rows.Count > 0)
            {               
                // Rates are loaded only when there is at least one row to price, for the current
                // month and year of the venue's default rate name.
                loadMonthRates(ref monthRates, SdlCache.ActiveVenue.DefaultRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);
                // A month without rates gives no list: each product's price is then not specified.
                monthRates.mRateVals ??= new List<SdhMonthRatesModel.kRateVals>();
            }

            string storageAreaNameStr = "";

            // -1 makes sure the first row always starts a new sheet row.
            int currentProductID = -1;

            foreach (DataRow dr in productsDT.Rows)
            {
                // The full product record is loaded from the ID in column 0 of the query row.
                SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dr[0]));

                int storageAreaId = 0;
                
                storageAreaId = DBUtils.SQLObjectGetId(dr[1]);
                    
               // The goods-on-hand area is used when it is positive. Otherwise the area linked
               // through the product type, column 3, is used.
               int dbStorageAreaId =  storageAreaId > 0 ? storageAreaId : DBUtils.SQLObjectGetId(dr[3]);


               string storageAreaName = StorageArea.GetStorageAreaName(dbStorageAreaId);
                SdhProductModel finalProduct = null;
                // A repeat of the previous product only appends its area name to column 11, with a
                // comma and no space. For example, "Bar" then "Kitchen" gives "Bar,Kitchen".
                if (product.ProductID == currentProductID)
                {
                    storageAreaNameStr = storageAreaNameStr + "," + storageAreaName;
                    this.excelView.setCellValue(this.row, 11, storageAreaNameStr);
                }
                else
                {
                    // A new product restarts the area list and moves the cursor to column 1 of the
                    // next row.
                    storageAreaNameStr = storageAreaName;

                    this.col = 1;
                    this.row++;
                    decimal goh = 0;
                    decimal ohInCurrentStorageArea = 0;
                    
                    // get goh
                    if (pStorageAreaID > 0)
                    {
                        // A small product with a master product and a positive SalesQuantity takes
                        // its balance from the master product. A stock balance for a single area
                        // is read only when pStorageAreaID is above 0. Both 0 and -1 use all
                        // areas.
                        goh = await SdhProduct.GetCurrentBalanceInStorageArea(product.IsSmallProduct && product.MasterProductID > 0 && product.SalesQuantity > 0 ? product.MasterProductID : product.ProductID, pStorageAreaID);
                    }
                    else
                    {
                        goh = await SdhProduct.GetCurrentBalanceInAllStorageAreas(product.IsSmallProduct && product.MasterProductID > 0 && product.SalesQuantity > 0 ? product.MasterProductID : product.ProductID);
                    }

                    // The balance is turned into sales units and rounded to two places. For
                    // example, a balance of 3000 with SalesQuantity 750 gives 4.00.
                    if (product.MeasurementTypeID > 0 && product.SalesQuantity > 0)
                        goh = Math.Round(goh / product.SalesQuantity, 2);

                    // Portions are expressed in the smaller-unit product's quantity. For example,
                    // goh 4 with SalesQuantity 750 and a smaller product of 25 gives 4 * 750 / 25
                    // = 120. If the smaller product cannot be loaded, the unit balance is kept.
                    if (product.SmallUnitsProductID > 0)
                    {
                        finalProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                        if (finalProduct != null)
                        {
                            if (product.SalesQuantity > 0)
                                ohInCurrentStorageArea = (goh * product.SalesQuantity) / finalProduct.SalesQuantity;
                            else
                                ohInCurrentStorageArea = goh / finalProduct.SalesQuantity;

                        }
                        else
                        {
                            ohInCurrentStorageArea = goh;
                        }
                    }
                    else
                    {
                        ohInCurrentStorageArea = goh;
                    }

                    // This happens after the portions are computed, so the portions figure uses
                    // the balance before the bulk division. Type 1 is divided by 1,000 and type 2
                    // by 1,000,000.
                    if (product.IsBulkProduct == true)
                    {
                        if (product.MeasurementTypeID == 1)
                        {
                            goh = goh / 1000;
                        }
                        else if (product.MeasurementTypeID == 2)
                        {
                            goh = goh / 1000000;
                        }
                    }


                    this.excelView.setCellValue(this.row, this.col++, product.Name);
                    this.excelView.setCellValue(this.row, this.col++, product.Description);

                    // Main category name first, then the names of CategoryID2 to CategoryID5,
                    // joined with ", ", only for IDs above 0.
                    categoryStr = SdhProductType.GetProductTypeNameFromProductID(product.ProductID);


                    if (product.CategoryID2 > 0)
                    {
                        categoryStr += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(product.CategoryID2);
                    }

                    if (product.CategoryID3 > 0)
                    {
                        categoryStr += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(product.CategoryID3);
                    }
                    if (product.CategoryID4 > 0)
                    {
                        categoryStr += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(product.CategoryID4);
                    }
                    if (product.CategoryID5 > 0)
                    {
                        categoryStr += ", " + SdhProductType.GetProductTypeNameFromProductTypeID(product.CategoryID5);
                    }

                    this.excelView.setCellValue(this.row, this.col++, categoryStr);

                    // This must be cleared for each product because the variable lives outside the
                    // loop. If only SubCategoryID2 or a later one is set, the text starts with ",
                    // ".
                    subCategoryStr = "";

                    if (product.SubCategoryID > 0)
                    {
                        subCategoryStr = SubCategory.GetSubCategory(product.SubCategoryID).Name;
                    }
                    if (product.SubCategoryID2 > 0)
                    {
                        subCategoryStr += ", " + SubCategory.GetSubCategory(product.SubCategoryID2).Name;
                    }
                    if (product.SubCategoryID3 > 0)
                    {
                        subCategoryStr += ", " + SubCategory.GetSubCategory(product.SubCategoryID3).Name;
                    }
                    if (product.SubCategoryID4 > 0)
                    {
                        subCategoryStr += ", " + SubCategory.GetSubCategory(product.SubCategoryID4).Name;
                    }
                    if (product.SubCategoryID5 > 0)
                    {
                        subCategoryStr += ", " + SubCategory.GetSubCategory(product.SubCategoryID5).Name;
                    }

                    this.excelView.setCellValue(this.row, this.col++, subCategoryStr);

                    decimal unit = 0;
                    // The call receives goh, unit and finalProduct by reference and can change all
                    // three. The columns below are written from their values after the call.
                    SdhProduct.doStockProductFractionUnits(product, ref goh, ref unit, ref finalProduct);

                    var GOH = "";
                    // Two-decimal text of the balance. For a UNITS measurement, everything from
                    // the '.' on is dropped, so "12.75" becomes "12". If the culture writes no
                    // '.', the full text is kept.
                    string formatted = goh.ToString("0.00");

                    if (SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                    {
                        if (formatted.Contains("."))
                        {
                            GOH = formatted.Substring(0, formatted.IndexOf("."));
                        }
                        else
                        {
                            GOH = formatted;
                        }
                    }
                    else
                    {
                        GOH = formatted;
                    }


                    // Non-stock items get six blank cells so that the storage area still lands in
                    // column 11.
                    if (product.IsStockItem == false)
                    {
                        this.excelView.setCellValue(this.row, this.col++, "");
                        this.excelView.setCellValue(this.row, this.col++, "");
                        this.excelView.setCellValue(this.row, this.col++, "");
                        this.excelView.setCellValue(this.row, this.col++, "");
                        this.excelView.setCellValue(this.row, this.col++, "");
                        this.excelView.setCellValue(this.row, this.col++, "");
                    }
                    else
                    {
                        this.excelView.setCellValue(this.row, this.col++, GOH);
                        this.excelView.setCellValue(this.row, this.col++, " x " + SdhProduct.GetProductMeasurementString(product));
                        // The smaller-unit count and its measurement appear only when unit is not
                        // zero. The measurement also needs a smaller-unit product.
                        this.excelView.setCellValue(this.row, this.col++, unit != 0 ? unit.ToString("0.00") : "");
                        this.excelView.setCellValue(this.row, this.col++, unit != 0 && finalProduct != null ? " x " + SdhProduct.GetProductMeasurementString(finalProduct) : "");

                        // Label for the portions column. It is a single space when there is no
                        // smaller-unit product.
                        string smallerUnitName = finalProduct != null ? " x " + finalProduct.Name + SdhProduct.GetProductMeasurementTypeString(product.ProductID) : " ";

                        // Measurement type 1 with a negative SmallUnitsProductID is labelled in ml
                        // or litres. Bulk stock is shown as a decimal count of litres. Otherwise
                        // the label is built from SalesQuantity: 750 gives " x 750 ml" and 2000
                        // gives " x 2 litre".
                        if (product.MeasurementTypeID == 1 && product.SmallUnitsProductID < 0)
                        {
                            if (product.IsBulkProduct == true)
                            {
                                // Written as a number rather than text, unlike the other portion
                                // values.
                                this.excelView.setCellValue(this.row, this.col++, (ohInCurrentStorageArea / 1000M));
                                this.excelView.setCellValue(this.row, this.col++, " x 1 litre");
                            }
                            else
                            {
                                this.excelView.setCellValue(this.row, this.col++, ohInCurrentStorageArea.ToString());
                                this.excelView.setCellValue(this.row, this.col++, " x " + (product.SalesQuantity < 1000 ? product.SalesQuantity + " ml" : (product.SalesQuantity / 1000) + " litre"));
                            }
                        }
                        else if (product.MeasurementTypeID == 2 && product.SmallUnitsProductID < 0)
                        {
                            // Measurement type 2 bulk stock is shown per kilogram, with two
                            // decimals.
                            if (product.IsBulkProduct == true)
                            {
                                this.excelView.setCellValue(this.row, this.col++, (ohInCurrentStorageArea / 1000000).ToString("0.00"));
                                this.excelView.setCellValue(this.row, this.col++, " x 1 kg");
                            }
                            else
                            {
                                this.excelView.setCellValue(this.row, this.col++, ohInCurrentStorageArea.ToString());
                                // Labels by size: 1,000,000 or more is shown as kg with two
                                // decimals, 999 or less as mg, and anything between as g. For
                                // example, 500000 gives " x 500 g" and 250 gives " x 250 mg".
                                this.excelView.setCellValue(this.row, this.col++, " x " + (product.SalesQuantity >= 1000000 ? (product.SalesQuantity / 1000000).ToString("0.00") + " kg" : (product.SalesQuantity <= 999 ? product.SalesQuantity + " mg" : (product.SalesQuantity / 1000) + " g")));
                            }
                        }
                        else if (ohInCurrentStorageArea.ToString().Contains("."))
                        {
                            // A value with exactly one decimal digit keeps one place, such as
                            // 12.5. Longer fractions are rounded to two places, so 3.456 becomes
                            // "3.46".
                            if (ohInCurrentStorageArea.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                            {
                                this.excelView.setCellValue(this.row, this.col++, ohInCurrentStorageArea.ToString("0.0"));
                                this.excelView.setCellValue(this.row, this.col++, smallerUnitName);
                            }
                            else
                            {
                                var goh1 = "";
                                formatted = ohInCurrentStorageArea.ToString("0.00");

                                if (smallerUnitName.Trim().ToUpper() == "UNITS")
                                {
                                    if (formatted.Contains("."))
                                    {
                                        goh1 = formatted.Substring(0, formatted.IndexOf("."));
                                    }
                                    else
                                    {
                                        goh1 = formatted;
                                    }
                                }
                                else
                                {
                                    goh1 = formatted;
                                }
                                this.excelView.setCellValue(this.row, this.col++, goh1);
                                this.excelView.setCellValue(this.row, this.col++, smallerUnitName);
                            }

                        }
                        else
                        {
                            // Values whose text has no '.' are written as they are.
                            this.excelView.setCellValue(this.row, this.col++, ohInCurrentStorageArea.ToString());
                            this.excelView.setCellValue(this.row, this.col++, smallerUnitName);
                        }
                        
                    }
                    
                    // get last cost price (ex vat)
                    decimal amt;
                    // The last purchase price is taken from the same product the balance came
                    // from: the master product for qualifying small products.
                    amt = await SdhProduct.GetProductLastPrice(product.IsSmallProduct && product.MasterProductID > 0 && product.SalesQuantity > 0 ? product.MasterProductID : product.ProductID);
                    decimal costPrice;
                    costPrice = amt;


                    
                    // The master product's price is scaled down to one small product. For a bulk
                    // type 1 master at 60 with a small SalesQuantity of 250, the result is 60 /
                    // (1000 / 250) = 15. For a non-bulk master of 750 and a small product of 25,
                    // the price is divided by 30.
                    if (product.IsSmallProduct && product.MasterProductID > 0 && product.SalesQuantity > 0)
                    {
                        SdhProductModel masterProduct = SdhProduct.GetProduct(product.MasterProductID);

                        if (masterProduct.IsBulkProduct)
                        {
                            switch (masterProduct.MeasurementTypeID)
                            {
                                case 1:
                                    costPrice = costPrice / ((decimal)1000 / product.SalesQuantity);
                                    break;
                                case 2:
                                    costPrice = costPrice / ((decimal)1000000 / product.SalesQuantity);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (masterProduct.SalesQuantity > 0)
                        {
                            costPrice = costPrice / (masterProduct.SalesQuantity / product.SalesQuantity);
                        }
                        
                    }


                    // This is the first area found for the product. Later rows for the same
                    // product append to this cell.
                    this.excelView.setCellValue(this.row, this.col++, storageAreaName);
                    // The currency format is applied to each money column just before its value is
                    // written.
                    this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                    this.excelView.setCellValue(this.row, this.col++, costPrice);

                    // get selling price and vat
                    decimal sellingPrice = 0;
                    decimal taxPercent = 0;

                    // The rate row for the product is indexed by the day of the month, so day 1
                    // reads mUnit[0]. With no rate row, FirstOrDefault gives 0, which shows as
                    // "Not Specified".
                    var monthTableVals = monthRates.mRateVals.Where(t => t.mProductID == product.ProductID);
                    sellingPrice = monthTableVals.Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                    this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                    // The excluding-tax price is the stored price divided by 1 + tax / 100. For
                    // example, 115 at 15% gives 100.
                    this.excelView.setCellValue(this.row, this.col++, sellingPrice > 0 ? removeTax(sellingPrice, await getTaxPercent(product.ProductTypeID)).ToString() : "Not Specified");

                    this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());
                    this.excelView.setCellValue(this.row, this.col++, sellingPrice > 0 ? sellingPrice.ToString() : "Not Specified");
                    
                    this.excelView.setColFormat(this.col, this.excelView.getCurrencyFormat());

                    // Gross profit needs both prices above 0. For example, 100 excluding tax minus
                    // a cost of 60 gives 40.
                    this.excelView.setCellValue(this.row, this.col++, sellingPrice > 0 && costPrice > 0 ? (removeTax(sellingPrice, await getTaxPercent(product.ProductTypeID)) - costPrice).ToString() : "Not Specified");

                    
                    // gross profit percentage
                    if (sellingPrice > 0 && costPrice > 0)
                    {
                        taxPercent = await getTaxPercent(product.ProductTypeID);
                        decimal grossProfit = removeTax(sellingPrice, taxPercent) - costPrice;
                        // The margin is measured against the excluding-tax price. For example, 40
                        // / 100 * 100 is written as "40.00%".
                        this.excelView.setCellValue(this.row, this.col++, (grossProfit / removeTax(sellingPrice, await getTaxPercent(product.ProductTypeID)) * 100).ToString("0.00") + "%");
                    }
                    else
                        this.excelView.setCellValue(this.row, this.col++, "Not Specified");

                   // Remembered so that the next query row for the same product only adds its
                   // storage area.
                   currentProductID = product.ProductID;
                }
            }

            // The finished sheet, title and description lines become the returned report, with
            // today's date passed as both date arguments.
            ReportModel reportModel = ReportConverter.Converter.ConvertFromExcel(excelView, reportTitle, printReportsStringsList, Methods.GetCurrentDate(), Methods.GetCurrentDate());
            return reportModel;
        }
        
        #endregion Reports

        #region Util Methods

        /// <summary>
        /// Replaces the caller's model with the rates stored for the given rate name, month and
        /// year, and returns that model's Saved flag.
        /// </summary>
        private bool loadMonthRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            pMonthRates = SdhMonthRates.Load(pRateNameID, pMonth, pYear).Result;
            return pMonthRates.Saved;
        }

        /// <summary>
        /// Reads the tax percentages linked to the product type where IsMainCategory is false. When
        /// several rows match, the last one read wins. With no rows, the result is 0.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal taxPercent = default(decimal);

            foreach (DataRow nRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT Percentage FROM SdlTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID " +
                                                                        "WHERE sxt.ProductTypeID = " + productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false))).Rows)
            {
                // Empty text counts as 0. Any other value is parsed with decimal.Parse under the
                // current culture.
                taxPercent = nRow[0].ToString().Length > 0 ? decimal.Parse(nRow[0].ToString()) : 0;
            }

            return taxPercent;
        }

        /// <summary>
        /// Divides out a percentage tax. With 0% the amount is returned unchanged, and 230 at 15%
        /// gives 200.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return pAmmount / (1 + (pTaxPercentage / 100));
        }

        #endregion Util Methods
    }
}
