/*
 * Builds the Stock On Hand spreadsheet report and converts it into a ReportModel.
 * StockOnHandReport writes an 18-column heading row and selects each distinct product and
 * storage-area pair with a non-zero available balance, filtered by optional category, sub-category
 * and storage area and always by the bulk flag. For each pair whose product is active and whose
 * balance there is not zero, it writes a row with quantities in full and smaller units, cost
 * prices, tax-exclusive selling prices from the venue's default monthly rate, and gross profit.
 * The private helpers supply the month's rates, a product type's tax percentage, tax removal and a
 * smaller product's stock cost value. Running totals of cost, selling value and profit go on a
 * bold line below the last product.
 */
using Infrastructure.Common.Models;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Holds the spreadsheet and its write cursor as instance state, so one call of
    /// StockOnHandReport at a time owns the sheet and the row and column positions.
    /// </summary>
    public class StockOnHand
    {
        /// <summary>
        /// Replaced with a new sheet at the start of every report call and handed to the report
        /// converter at the end.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// One-based write cursor: row advances once per written product or label line, col is
        /// reset to 1 for each product and incremented after every cell.
        /// </summary>
        int row, col;

        /// <summary>
        /// Pairs a product with the product that represents its smaller unit, so later steps can
        /// tell by a null check whether smaller-unit columns and prices apply.
        /// </summary>
        private class StockProduct
        {
            /// <summary>
            /// Null until the product's SmallUnitsProductID is positive, and it may be reassigned
            /// by doStockProductFractionUnits, which receives it by ref.
            /// </summary>
            public SdhProductModel smallProd;
            public SdhProductModel product;
        }

        /// <summary>
        /// A filter ID of -1 or less means no filter on that field, while pShowBulkProducts always
        /// restricts the report to either bulk or non-bulk products, never both.
        /// </summary>
        public async Task<ReportModel> StockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
        {
            string reportHeaderName = "Stock On Hand";
            List<string> reportHeaderDescription = new List<string>();

            reportHeaderDescription.Add(""
                 + "This report lists all products where there is stock on hand available for the product. Included in the report are the products ordered by category, "
                 + "the storage areas, units available, portions available (smaller unit products),  measurements, total "
                 + "cost value of the available stock, average cost price of the available stock, latest cost price (taken from the latest goods received entry), "
                 + "total selling value and the selling price ( from the default rate)."
                 );

            // Collects the optional SQL filter fragments, each starting with " AND", appended
            // after the fixed WHERE clause of the stock query.
            string          subQuery            = "";
            excelView=  new ClosedXML("Stock On Hand");
            //fill headings
            col = 1; row = 1;

            if (pCategoryID > -1)
            {
                // The category filter is matched against ProductTypeID, which is the same ID later
                // used to look up the product's tax.
                subQuery += (" AND GarletorProducts.ProductTypeID=" + DBUtils.SQLSetIdStr(pCategoryID));
            }
            if (pSubCategoryID > -1)
            {
                subQuery += (" AND GarletorProducts.SubCategoryID=" + DBUtils.SQLSetIdStr(pSubCategoryID));
            }
            if (pStorageAreaID > -1)
            {
                subQuery += (" AND GarletorGoodsOnHand.StorageAreaID=" + DBUtils.SQLSetIdStr(pStorageAreaID));
            }
            // Added unconditionally, so the result set holds only one kind of product and only one
            // of the two section labels can ever be written.
            subQuery += (" AND GarletorProducts.IsBulkProduct=" + DatabaseHandler.SQLBoolean(pShowBulkProducts));

            //make the header rows bold (headings for the columns, categories and sub categories)
            bool        doBulkNonBulkLabels = true;
            // Running totals for the closing line; totalProfit is fed from two places per product,
            // once for smaller-unit margins and once for full-unit margins.
            decimal     totalCost =0, totalSelling = 0, totalProfit= 0      ;
            // The heading row is row 1; every column's width, font size, alignment and currency
            // format are set while writing its heading, so the formats apply to the data below.
            excelView.setRowFontBold(row);
            //put the fields headings in
            excelView.addRowToColumnHeadersRange(row);
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Full Master Units");
            col++;


            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Smaller Units (Excludes Full Units)");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Measurement");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Total Smaller Units (Smaller + Full)");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Columns from here to Gross Profit (Excl.) get the currency format, though the data
            // code writes several of them as preformatted text.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Value (Excl.)");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost Price (Excl.)");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Last Cost Price (Excl.)");
            col++;
            
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.)");
            col++;


            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.)");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col++;


            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit % / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            // The last heading does not advance col; col is reset to 1 for every data row anyway.
            excelView.setCellValue(row, col, "Gross Profit % (Excl.)");

            // Two increments leave row 2 blank, so product data starts on row 3.
            row++;
            ////make an empty line between the headings and rows
            row++;
            // Stays as an empty model, with mRateVals null, when no stock rows are found; the
            // price lookups then fall back to zero.
            SdhMonthRatesModel  monthRates          = new SdhMonthRatesModel();
            List<DBParam>       parameters          = new List<DBParam>();
            // Returns one row per product and storage area with stock available, ordered non-bulk
            // before bulk and then by name; columns 0 and 1 are read later as ProductID and
            // StorageAreaID.
            DataTable dtGOH = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT DISTINCT GarletorGoodsOnHand.ProductID ,StorageAreaID ,GarletorProducts.Name ,GarletorProducts.IsBulkProduct FROM GarletorGoodsOnHand WITH (NOLOCK)"
                + "INNER JOIN GarletorProducts WITH (NOLOCK)ON GarletorGoodsOnHand.ProductID = GarletorProducts.ProductID WHERE BalanceAvail <> 0 " + subQuery
                + "ORDER BY GarletorProducts.IsBulkProduct,GarletorProducts.Name", ""));

            // Rates are only loaded when there is something to price, saving a database round trip
            // for an empty report.
            if (dtGOH.Rows.Count > 0)
            {
                 // Loads the active venue's default rate for the current month and year; the day
                 // of the month later selects the price for today.
                 loadMonthRates(ref monthRates, GarletorCache.ActiveVenue.DefaultRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);
            }

            foreach (DataRow drGOH in dtGOH.Rows)
            {
                // Each data row starts back at the first column.
                col = 1;
                // TOP 1 and the IsActive condition mean this query yields at most one row, and
                // none for an inactive product.
                string                      qrrtyReceivedQry        = "SELECT TOP 1 goods.DateTimeReceived FROM GarletorProducts AS prod WITH (NOLOCK) INNER JOIN GarletorGoodsOnHand AS goods WITH (NOLOCK) ON prod.ProductID=goods.ProductID WHERE goods.ProductID=" + DBUtils.SQLObjectGetId(drGOH[0]).ToString()
                                                            + " AND StorageAreaID=" + DBUtils.SQLObjectGetId(drGOH[1])+ " AND prod.IsActive=" + DatabaseHandler.SQLBoolean(true);
               DataTable                    qrrtyReceived           = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(qrrtyReceivedQry, ""));

                // Acts as a filter: the body runs once for an active product with goods on hand in
                // this area and is skipped otherwise; the received date itself is never read.
                foreach (DataRow drReceived in qrrtyReceived.Rows)
                {
                    var                         product                 = new StockProduct
                                                                        {
                                                                            smallProd = null,
                                                                            product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(drGOH[0]))
                                                                        };

                    // balanceInMasterUnits is the stock in this storage area only, while
                    // totalUnitBalance covers all areas and is passed to getValue.
                    decimal     balanceInMasterUnits    = await SdhProduct.GetCurrentBalanceInStorageArea(product.product.ProductID, DBUtils.SQLObjectGetId(drGOH[1])),
                                totalUnitBalance        = await SdhProduct.GetCurrentBalanceInAllStorageAreas(product.product.ProductID),

                                dt                      = 0;

                    // Writes the section label only before the first product reached; because the
                    // query filters on one bulk flag, at most one label appears, and it is written
                    // even if that first product is then skipped for a zero balance.
                    if (doBulkNonBulkLabels && !product.product.IsBulkProduct)
                    {
                        doBulkNonBulkLabels = false;
                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, col, "Non-Bulk Products");
                        row += 1;
                    }
                    else if (doBulkNonBulkLabels && product.product.IsBulkProduct)
                    {
                        doBulkNonBulkLabels = false;

                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, col, "Bulk Products");
                        row += 1;
                    }

                    // A zero balance in this area leaves no product row; only the section label
                    // above may already have been written.
                    if (balanceInMasterUnits == decimal.Zero)
                    {
                        continue;

                    }

                    decimal smallProdbalanceCost = 0;
                    // Converts the raw balance into full master units by dividing by the quantity
                    // in one unit; for example 5000 with a SalesQuantity of 750 gives 6.6667.
                    if (product.product.MeasurementTypeID > 0 && product.product.SalesQuantity > decimal.Zero)
                    {
                        balanceInMasterUnits /= product.product.SalesQuantity;
                    }
                    // Works out how many smaller units the stock makes up, held in
                    // smallProdbalanceCost despite its name.
                    if (product.product.SmallUnitsProductID > 0)
                    {
                        product.smallProd = SdhProduct.GetProduct(product.product.SmallUnitsProductID);

                        // With both sales quantities positive, the master-unit figure is scaled
                        // back to the base measure and divided by the smaller unit's size: 6.6667
                        // × 750 / 25 = 200 smaller units. A smaller product with no positive size
                        // yields zero.
                        if (product.smallProd.SalesQuantity <= decimal.Zero)
                            smallProdbalanceCost = decimal.Zero;
                        else if (product.product.SalesQuantity > decimal.Zero)
                            smallProdbalanceCost = balanceInMasterUnits * product.product.SalesQuantity / product.smallProd.SalesQuantity;
                        else
                            smallProdbalanceCost = balanceInMasterUnits / product.smallProd.SalesQuantity;
                    }
                    else
                    {
                        // Without a smaller-unit product the smaller-unit quantity equals the
                        // master-unit quantity.
                        smallProdbalanceCost = balanceInMasterUnits;
                    }

                    // Bulk stock is scaled further by the same factors the sheet labels as
                    // kilograms and litres below: 1,000,000 for weight and 1000 for volume,
                    // applied after any SalesQuantity division above.
                    if (product.product.IsBulkProduct)
                    {
                        if (product.product.MeasurementTypeID == (int)(MeasurementTypes.Weight))
                        {
                            balanceInMasterUnits        /= 1000000;
                        }
                        else if (product.product.MeasurementTypeID == (int)(MeasurementTypes.Volume))
                        {
                            balanceInMasterUnits        /= 1000;
                        }
                    }
                    
                    // geValue and reValue are scratch strings for formatting quantities; wt is the
                    // storage area's name for column 3.
                    string                      geValue                 = "",
                                                reValue = "",
                                                wt                      = StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(drGOH[1]));
                    excelView.setCellValue(row, col++, product.product.Name);
                    excelView.setCellValue(row, col++, product.product.Description);
                    excelView.setCellValue(row, col++, wt);

                    // May change the full-unit balance, the smaller-unit figure dt and even the
                    // smaller product, since all three are passed by ref; everything written
                    // afterwards uses the values it leaves.
                    SdhProduct.doStockProductFractionUnits(product.product, ref balanceInMasterUnits, ref dt, ref product.smallProd);

                    geValue                 = "";
                    // "0.####" keeps up to four decimals and drops trailing zeros, e.g. 6.66666
                    // becomes "6.6667" and 3.5000 becomes "3.5".
                    reValue                 = balanceInMasterUnits.ToString("0.####");
                    // For products measured in "UNITS" (trimmed, any case) the decimals are cut
                    // off rather than rounded, so "3.75" shows as "3".
                    if (SdhProduct.GetProductMeasurementString(product.product).Trim().ToUpper() == "UNITS")
                    {
                        geValue = reValue.Contains(".")
                            ? reValue.Substring(0, reValue.IndexOf("."))
                            : reValue;
                    }
                    else
                    {
                        geValue             = reValue;
                    }
                    excelView.setCellValue(row, col++, geValue);
                    excelView.setCellValue(row, col++, SdhProduct.GetProductMeasurementString(product.product));
                    // Columns 6 and 7 stay blank when there is no smaller-unit product.
                    excelView.setCellValue(row, col++, product.smallProd != null ? dt.ToString("0.####") : "");
                    excelView.setCellValue(row, col++, product.smallProd != null ? SdhProduct.GetProductMeasurementString(product.smallProd) : "");

                    // shortform is the smaller unit's size followed by the product's measurement
                    // type text, used as the label for the total smaller-unit quantity; it starts
                    // with a single space when there is no smaller product.
                    string stockRegDt = product.smallProd != null ? product.smallProd.SalesQuantity.ToString("0.####") : " ", shortform = stockRegDt + SdhProduct.GetProductMeasurementTypeString(product.product.ProductID);


                    // Weight and volume products qualify here only with a SmallUnitsProductID
                    // below zero; an ID of exactly zero falls through to the later branches.
                    if (product.product.MeasurementTypeID == (int)(MeasurementTypes.Weight) && product.product.SmallUnitsProductID < 0)
                    {
                        if (product.product.IsBulkProduct)
                        {
                            excelView.setCellValue(row, col++, ((smallProdbalanceCost / 1000000)).ToString("0.####"));
                            excelView.setCellValue(row, col++, "1 kg");
                        }
                        else
                        {
                            excelView.setCellValue(row, col++, smallProdbalanceCost.ToString("0.####"));
                            // The non-bulk label is picked from the SalesQuantity size: 2,000,000
                            // gives "2 kg", 2500 gives "2.5 g", and 500 gives "500 mg".
                            excelView.setCellValue(row, col++, product.product.SalesQuantity >= 1000000 ? (product.product.SalesQuantity / 1000000).ToString() + " kg" :
                                product.product.SalesQuantity > 999 ? (product.product.SalesQuantity / 1000).ToString() + " g" : product.product.SalesQuantity.ToString() + " mg");
                        }
                    }
                    else if (product.product.MeasurementTypeID == (int)(MeasurementTypes.Volume) && product.product.SmallUnitsProductID < 0)
                    {
                        if (product.product.IsBulkProduct)
                        {
                            excelView.setCellValue(row, col++, (smallProdbalanceCost / 1000).ToString("0.####"));
                            excelView.setCellValue(row, col++, "1 litre");
                        }
                        else
                        {
                            excelView.setCellValue(row, col++, smallProdbalanceCost.ToString("0.####"));
                            // A SalesQuantity of 1500 gives "1.5 litre" and 750 gives "750 ml".
                            excelView.setCellValue(row, col++, product.product.SalesQuantity >= 1000 ? (product.product.SalesQuantity / 1000).ToString() + " litre" : product.product.SalesQuantity.ToString() + " ml");
                        }
                    }
                    else if (product.product.MeasurementTypeID == (int)(MeasurementTypes.Unit)) // obviously UNITS
                    {
                        // Products measured by the unit leave both total smaller-unit columns
                        // blank.
                        excelView.setCellValue(row, col++, "");
                        excelView.setCellValue(row, col++, "");
                    }
                    else if (smallProdbalanceCost.ToString().Contains("."))
                    {
                        // The quantity's default string is split at the decimal point: one decimal
                        // digit is written as is, while longer fractions go through the same
                        // "UNITS" truncation as column 4.
                        if (smallProdbalanceCost.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                        {

                            excelView.setCellValue(row, col++, smallProdbalanceCost.ToString("0.####"));
                            excelView.setCellValue(row, col++, shortform);
                        }
                        else
                        {
                            geValue = "";
                            reValue = smallProdbalanceCost.ToString("0.####");
                            if (SdhProduct.GetProductMeasurementString(product.product).Trim().ToUpper() == "UNITS")
                            {
                                geValue = reValue.Contains(".")
                                    ? reValue.Substring(0, reValue.IndexOf("."))
                                    : reValue;
                            }
                            else
                            {
                                geValue = reValue;
                            }
                            excelView.setCellValue(row, col++, geValue);
                            excelView.setCellValue(row, col++, shortform);
                        }

                    }
                    else
                    {

                        // Whole numbers are written unchanged with the smaller-unit label.
                        excelView.setCellValue(row, col++, smallProdbalanceCost.ToString("0.####"));
                        excelView.setCellValue(row, col++, shortform);
                    }


                    // last is the latest cost price and serves as the cost basis for full-unit
                    // gross profit.
                    decimal last = await SdhProduct.GetProductLastPrice(product.product.ProductID);
                    decimal tID = await getTaxPercent(product.product.ProductTypeID);
                    // Takes the product's rate for today from the per-day array (day 1 is index
                    // 0); FirstOrDefault gives zero when the product has no rate, which later
                    // shows as "Not Specified".
                    decimal defaultSellingPrice     = monthRates.mRateVals == null ? decimal.Zero : monthRates.mRateVals.Where(t => t.mProductID == product.product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                    // Removes tax from the rate price; with 15% tax, 115.00 becomes 100.00.
                    defaultSellingPrice             = removeTax(defaultSellingPrice, tID);

                    decimal sellingValue            = decimal.Zero, smallProductSellingValue = decimal.Zero, smallProductSellprice = decimal.Zero;


                    //Large to small product
                    if (product.smallProd != null)
                    {
                        // sellingValue is the average cost of the smaller product's stock in this
                        // area, despite its name.
                        sellingValue = await getValue(product.smallProd, totalUnitBalance, DBUtils.SQLObjectGetId(drGOH[1]));

                        // pt is the smaller unit's size, floored at zero, used to derive the cost
                        // of one smaller unit from the full unit's last cost price.
                        decimal pt = product.smallProd.SalesQuantity > decimal.Zero ? product.smallProd.SalesQuantity : decimal.Zero;
                        //Totals exclusive of Tax 
                        if (product.product.IsBulkProduct)
                        {
                            // For bulk products the smaller unit's share of a kilogram or litre is
                            // priced at the last cost: 250 of a weight product at a last cost of
                            // 80 gives 250 / 1,000,000 × 80 = 0.02. Other measurement types leave
                            // the value at zero.
                            switch ((MeasurementTypes)product.product.MeasurementTypeID)
                            {
                                case MeasurementTypes.Weight:
                                    smallProductSellingValue = (pt / 1000000) * last;
                                    break;
                                case MeasurementTypes.Volume:
                                    smallProductSellingValue = (pt / 1000) * last;
                                    break;
                            }
                        }
                        else
                        {
                            // For non-bulk products the share is taken of one full unit: 25 / 750
                            // × 90 = 3.00 per smaller unit; a zero SalesQuantity leaves it at
                            // zero.
                            if (product.product.SalesQuantity > decimal.Zero) { 
                            smallProductSellingValue = (pt / product.product.SalesQuantity) * last;
                                    }
                        }
                        // The smaller product's own type supplies the tax removed from its rate
                        // price, which can differ from the full product's tax.
                        decimal t_ID = await getTaxPercent(product.smallProd.ProductTypeID);
                        smallProductSellprice = monthRates.mRateVals == null ? decimal.Zero : monthRates.mRateVals.Where(t => t.mProductID == product.smallProd.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                        smallProductSellprice = removeTax(smallProductSellprice, t_ID);
                    }

                    // Cost prices for this product in this storage area only, looked up by product
                    // ID in the returned collection.
                    var goods = GoodsOnHand.GetCostPricesForProducts(new List<int>() { product.product.ProductID }, DBUtils.SQLObjectGetId(drGOH[1]))[product.product.ProductID];

                    // Columns 10 to 12 are written as two-decimal text: total cost of stock in the
                    // area, average cost and last cost.
                    excelView.setCellValue(row, col++, goods.TotalCostPrice.ToString("0.00"));
                    excelView.setCellValue(row, col++, goods.AverageCostPrice.ToString("0.00"));
                    excelView.setCellValue(row, col++, last.ToString("0.00"));

                    //Cater for smaller products
                    if (product.smallProd != null)
                    {
                        // When a smaller-unit product exists, price and total value use the
                        // smaller unit's rate and quantity; a price of zero or less shows "Not
                        // Specified" in both columns.
                        excelView.setCellValue(row, col++, smallProductSellprice > decimal.Zero ? smallProductSellprice.ToString("0.00") : "Not Specified");
                        excelView.setCellValue(row, col++, smallProductSellprice > decimal.Zero ? (smallProdbalanceCost * smallProductSellprice).ToString("0.00") : "Not Specified");

                    }
                    else
                    {
                        // Without a smaller product, the full-unit rate price is multiplied by the
                        // balance in full units.
                        excelView.setCellValue(row, col++, defaultSellingPrice > decimal.Zero ? defaultSellingPrice.ToString("0.00") : "Not Specified");
                        excelView.setCellValue(row, col++, defaultSellingPrice > decimal.Zero ? (balanceInMasterUnits * defaultSellingPrice).ToString("0.00") : "Not Specified");
 
                    }
                    GarletorCache.CalculationType gPu  =new GarletorCache.CalculationType();
                    // Smaller-unit margin uses the smaller product's tax-exclusive price against
                    // the derived smaller-unit cost; with no such price the margin and percentage
                    // are zero.
                    if (smallProductSellprice > decimal.Zero)
                    {
                        gPu = (GarletorCache.CalculateAmountsFromPriceIncl(smallProductSellprice, smallProductSellingValue, decimal.Zero, false));
                    }
                    else
                    {
                        gPu.mGpAmount = decimal.Zero;
                        gPu.mGpPercentage = decimal.Zero;
                    }
                                   
                    // Runs for every row, but adds nothing when there is no smaller-unit price,
                    // which is always the case when there is no smaller product.
                    totalProfit += gPu.mGpAmount * smallProdbalanceCost;
                    excelView.setCellValue(row, col++, gPu.mGpAmount);
                    GarletorCache.CalculationType gP  =new GarletorCache.CalculationType();
                    // Full-unit margin compares the tax-exclusive default price with the last cost
                    // price and is zero when no default price exists.
                    if (defaultSellingPrice > decimal.Zero)
                    {
                        gP = (GarletorCache.CalculateAmountsFromPriceIncl(defaultSellingPrice, last, decimal.Zero, false));
                    }
                    else
                    {
                        gP.mGpAmount = decimal.Zero;
                        gP.mGpPercentage = decimal.Zero;
                    }
                    
                    excelView.setCellValue(row, col++, gP.mGpAmount);
                    // Percentages are written as text with two decimals and a percent sign, e.g.
                    // "33.33%".
                    excelView.setCellValue(row, col++, gPu.mGpPercentage.ToString("0.00") + "%");
                    excelView.setCellValue(row, col++, gP.mGpPercentage.ToString("0.00") + "%");

                    // totalProfit receives the unit margin times the quantity, in smaller units
                    // when there is a smaller-unit product and in full units otherwise.
                    totalCost += goods.TotalCostPrice;
                    // The stock is valued once: in smaller units when there is a smaller-unit
                    // product, otherwise in full units.
                    totalSelling += product.smallProd != null ? smallProdbalanceCost * smallProductSellprice : balanceInMasterUnits * defaultSellingPrice;
                    if (product.smallProd == null) totalProfit += gP.mGpAmount * balanceInMasterUnits;
                    // Moves to the next sheet row only after a product row has been fully written.
                    row++;
                }
            }
            // Two increments leave one blank row between the last product and the totals line.
            row++;
            row++;
            excelView.setRowFontBold(row);
            // Totals go in fixed columns by letter rather than through the col cursor.
            excelView.setCellValue(row, "F", "Total Cost Value :");
            excelView.setCellValue(row, "G", totalCost);
            excelView.setCellValue(row, "J", "Total Selling Value : ");
            excelView.setCellValue(row, "K", totalSelling);
            excelView.setCellValue(row, "L", "Total Gross Profit (Excl.) : ");
            excelView.setCellValue(row, "M", totalProfit);

            // The current date is passed as both dates of the report.
            return ReportConverter.Converter.ConvertFromExcel(excelView, reportHeaderName, reportHeaderDescription, Methods.GetCurrentDate(), Methods.GetCurrentDate());

        }

        /// <summary>
        /// Load product rates for the month
        /// </summary>
        /// <param name="pMonthRates"></param>
        /// <param name="pRateNameID"></param>
        /// <param name="pMonth"></param>
        /// <param name="pYear"></param>
        /// <returns></returns>
        bool loadMonthRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            // Blocks on the asynchronous load and replaces the caller's model through the ref
            // parameter.
            pMonthRates = (SdhMonthRates.Load(pRateNameID, pMonth, pYear)).Result;

            // Reports whether the loaded rates were saved.
            return pMonthRates.Saved;
        }

        /// <summary>
        /// Returns the tax percentage linked to a product type through a non-main-category link, or
        /// zero when there is none.
        /// </summary>
        async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal tax = 0;
            foreach(DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT Percentage FROM GarletorTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID" +
                " WHERE sxt.ProductTypeID = " +productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false), "")).Rows)
            {
                    // When several rows match, each overwrites the last, so the final row's
                    // percentage is returned; an empty value counts as zero.
                    tax = dr[0].ToString().Length > 0 ? Decimal.Parse(dr[0].ToString()) : Decimal.Zero;
            }
            return tax;
        }

        decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // Treats the amount as tax-inclusive and divides out the tax: 230 at 15% gives 230 /
            // 1.15 = 200.
            return pAmmount / (1 + pTaxPercentage / 100);
        }
        /// <summary>
        /// Returns the average cost price of a product's stock in one storage area times its
        /// balance there, converted to sales or bulk units by measurement type.
        /// </summary>
        public async Task<decimal> getValue(SdhProductModel pProduct, decimal pTotalBalance, int pStorageAreaID)
        {
            decimal unitsPerStock = decimal.Zero;

            // The measurement type is read through a separate lookup rather than from pProduct,
            // then narrowed to a byte and compared as an int.
            byte yo = Convert.ToByte(SdhProduct.GetProductMeasurementType(pProduct.ProductID));
            switch (Convert.ToInt32(yo)) {

                case (int)MeasurementTypes.Unit:
                default:
                    // Unit-measured products and any unlisted measurement type use the raw balance
                    // in the storage area.
                    unitsPerStock = await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID);
                    break;
                // Bulk products divide the balance by 1000 when their MeasurementTypeID is 1 and
                // by 1,000,000 otherwise; non-bulk products divide by their SalesQuantity.
                case (int)MeasurementTypes.Weight:
                case (int)MeasurementTypes.Volume:
                    // A non-bulk product with a SalesQuantity of zero is divided by 1.
                    unitsPerStock = !SdhProduct.GetProduct(pProduct.ProductID).IsBulkProduct
                        ? await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID) / (pProduct.SalesQuantity > 0 ? pProduct.SalesQuantity : 1)
                        : await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID) / (SdhProduct.GetProduct(pProduct.ProductID).MeasurementTypeID == 1 ? 1000 : 1000000);
                    break;
            }

            ProductCostPrices costPrices = GoodsOnHand.GetCostPricesForProducts(new List<int>() { pProduct.ProductID }, pStorageAreaID)[pProduct.ProductID];
            // Average cost per unit times units on hand, e.g. 12.50 × 8 = 100.00.
            return costPrices.AverageCostPrice * unitsPerStock;
        }

    }
}
