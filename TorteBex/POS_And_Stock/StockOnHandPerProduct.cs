/*
 * Builds a stock-on-hand report as a spreadsheet with one row per product that has a non-zero
 * goods-on-hand balance, then converts it into a ReportModel. The report method writes a bold
 * header row, then reads the distinct products with stock, ordered so that non-bulk products come
 * before bulk ones. For each product it turns the combined storage balance into units, smaller
 * units and portions, values it at average and last cost, and prices it from the current month's
 * rates with tax removed by getTaxPercent and removeTax. The fields col and row act as a write
 * cursor shared by the whole method, which resets them on each call. Running totals of cost,
 * selling value and gross profit go into a final bold row.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using static BelraBex.SdlCache;
using BelraBex;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Each call to the report method builds a new sheet, so an instance can be reused, but two
    /// calls must not run at the same time because they share the cursor fields.
    /// </summary>
    public class StockOnHandPerProduct
    {
        /// <summary>
        /// The sheet being built; it is replaced at the start of each report and handed to the
        /// report converter at the end.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// The 1-based column of the next cell to write; it goes back to 1 at the start of every
        /// product row.
        /// </summary>
        private int col;
        private int row;

        /// <summary>
        /// The header row has 16 columns, and each product row fills the same 16 columns in the
        /// same order, so the two sequences must change together.
        /// </summary>
        public async Task<ReportModel> StockOnHandPerProductReport()
        {
            // The venue's default rate name picks which monthly price table supplies the selling
            // prices.
            int vRateNameID = ActiveVenue.DefaultRateNameID;
            List<string> otherinfo = new List<string>();

            string vReportTitle = "Stock On Hand Per Products";

            otherinfo.Add("This report lists all products where there is stock on hand available in any storage area for the product.");

            excelView = new ClosedXML("Stock On Hand Per Products");
            col = 1;
            row = 1;

            // This stays true until the first bulk product is reached; that product clears it, so
            // the "Bulk Products" heading is written once.
            bool processNonBulkProds = true;

            // The three totals are summed over the product rows that get written and appear only
            // in the closing row.
            decimal totalCostValue = 0;
            decimal totalAmountAmount = 0;
            decimal totalGPAmount = 0;
            //Set column styles
            excelView.setRowFontBold(row);

            excelView.addRowToColumnHeadersRange(row);

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Units Available");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Smaller Units Available");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Portions Available");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Value (Excl.)");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost Price (Excl.)");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Last Cost Price (Excl.)");
            col++;

            excelView.setColWidth(col, 28);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 23);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.)");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.)");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.) / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit % / Smaller Unit");
            col++;

            excelView.setColWidth(col, 25);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Gross Profit % (Excl.)");


            // Two steps leave a blank row below the header; the section heading goes on the next
            // row, and its post-increment starts the data one row lower.
            row++; //Extra Space
            row++;

            excelView.setRowFontBold(row);
            excelView.setColFontSize(1, 8);
            excelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row++, 1, "Non-Bulk Products");


            // This holds an empty rates model until loadMonthRates swaps in the loaded one, which
            // happens only when there is at least one product row.
            BrameviaMonthRatesModel pRateVals1 = new BrameviaMonthRatesModel();
            // NOLOCK reads do not wait on other writers. Ordering by IsBulkProduct and then Name
            // makes all non-bulk products come first, which the one-time bulk heading relies on. A
            // product that has any area with a non-zero balance is listed once because of
            // DISTINCT.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT DISTINCT GarletorGoodsOnHand.ProductID,GarletorProducts.Name,GarletorProducts.IsBulkProduct FROM GarletorGoodsOnHand WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON " +
                            "GarletorGoodsOnHand.ProductID = GarletorProducts.ProductID WHERE BalanceAvail <> 0" + " ORDER BY GarletorProducts.IsBulkProduct,GarletorProducts.Name", ""));

            if (dt.Rows.Count > 0)
            {
                // The rates are loaded once for the current month and year, and each price lookup
                // below indexes that month's table by today's day.
                loadMonthRates(ref pRateVals1, vRateNameID,Methods.GetCurrentDate().Month,Methods.GetCurrentDate().Year);
                // A month without rates gives no list: each product's price is then not specified.
                pRateVals1.mRateVals ??= new List<BrameviaMonthRatesModel.kRateVals>();
            }

            foreach (DataRow r in dt.Rows)
            {
                // The rows are ordered by IsBulkProduct, so the first bulk product marks the
                // change of section.
                col = 1;

                string pStockQty = "";
                string pQty = "";
                int ProductID = DBUtils.SQLObjectGetId(r[0]);
                BrameviaProductModel product = BrameviaProduct.GetProduct(ProductID);
                BrameviaProductModel smallProd = null;

                // This is the balance summed over all storage areas. Balances that cancel out, for
                // example +5 in one area and −5 in another, give 0, and the product then writes no
                // row and leaves row unchanged.
                decimal remainQty = await BrameviaProduct.GetCurrentBalanceInAllStorageAreas(product.ProductID);
                decimal cQty = remainQty;
                decimal cQtySmall = 0;
                // The heading is written before the zero check below, so it appears even if that
                // first bulk product's total balance is 0.
                if (processNonBulkProds && product.IsBulkProduct)
                {
                    processNonBulkProds = false;
                    row++; //Extra Space
                    row++;
                    excelView.setRowFontBold(row);
                    excelView.setCellValue(row, col, "Bulk Products");
                    row++; //Extra Space
                }
                if (cQty != 0)
                {

                    // This converts the raw balance into sales units. For example, a balance of
                    // 4500 with SalesQuantity 750 gives cQty = 6. Without a measurement type or a
                    // sales quantity, the balance stays as it is.
                    if (product.MeasurementTypeID > 0 && product.SalesQuantity > 0)
                    {
                        cQty = cQty / product.SalesQuantity;
                    }


                    // The smaller-unit count is derived from cQty before the bulk scaling below.
                    // For example, cQty 6, SalesQuantity 750 and a smaller-unit SalesQuantity of
                    // 25 give 6 × 750 / 25 = 180.
                    if (product.SmallUnitsProductID > 0)
                    {
                        smallProd = BrameviaProduct.GetProduct(product.SmallUnitsProductID);
                        if (smallProd.SalesQuantity <= 0)
                            cQtySmall = 0;
                        else if (product.SalesQuantity > 0)
                            cQtySmall = (cQty * product.SalesQuantity / smallProd.SalesQuantity);
                        else
                            cQtySmall = (cQty / smallProd.SalesQuantity);
                    }
                    else
                    {
                        // With no smaller-unit product, the smaller-unit count is the same as the
                        // unit count.
                        cQtySmall = cQty;
                    }

                    // Bulk products
                    if (product.IsBulkProduct)
                    {
                        // Only bulk products are scaled here, by 1000 for litres and by 1000000
                        // for kilograms; non-bulk quantities stay in sales units.
                        if (product.MeasurementTypeID == (int)MeasurementTypes.Litres)
                            cQty = cQty / 1000M;
                        if (product.MeasurementTypeID == (int)MeasurementTypes.Kilogram)
                            cQty = cQty / 1000000;
                    }

                    excelView.setCellValue(row, col++, product.Name);
                    excelView.setCellValue(row, col++, product.Description);



                    decimal cQtySmall1 = 0;
                    // cQty, cQtySmall1 and smallProd are passed by reference, so the Units and
                    // Smaller Units columns show whatever values this call leaves in them.
                    BrameviaProduct.doStockProductFractionUnits(product, ref cQty, ref cQtySmall1, ref smallProd);

                    pQty = "";
                    // For products measured in "UNITS", the two-decimal text is cut at the point
                    // without rounding, so 6.75 shows as "6"; other measures keep "6.75".
                    pStockQty = cQty.ToString("0.00");
                    if (BrameviaProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                    {
                        if (pStockQty.Contains("."))
                        {
                            pQty = pStockQty.Substring(0, pStockQty.IndexOf("."));
                        }
                        else
                        {
                            pQty = pStockQty;
                        }
                    }
                    else
                    {
                        pQty = pStockQty;
                    }


                    excelView.setCellValue(row, col++, pQty + " x " + BrameviaProduct.GetProductMeasurementString(product));
                    // This column uses cQtySmall1 from the fraction-units call, while the portions
                    // and smaller-unit value columns use cQtySmall computed above.
                    excelView.setCellValue(row, col++, cQtySmall1.ToString("0.00") + (smallProd != null ? " x " + BrameviaProduct.GetProductMeasurementString(smallProd) : ""));
                    // With no smaller-unit product the portions label is the product's measurement
                    // type; otherwise it is the smaller-unit product's name.
                    string pSmallProdMeasure = smallProd == null ? " " + BrameviaProduct.GetProductMeasurementType(product.ProductID).ToString() : " x " + smallProd.Name;
                    // The litre and kilogram branches apply only when SmallUnitsProductID is
                    // negative; a value of 0 falls through to the generic formatting below.
                    if (product.MeasurementTypeID == (int)MeasurementTypes.Litres && product.SmallUnitsProductID < 0)
                    {
                        if (product.IsBulkProduct)
                        {
                            // For example, 2500 gives "2.5 x 1 litre".
                            excelView.setCellValue(row, col++, cQtySmall / 1000M + " x 1 litre");
                        }
                        else
                        {
                            // The pack size shows in millilitres below 1000 and in litres from
                            // 1000 on, so 750 gives "750 ml" and 2000 gives "2 litre".
                            excelView.setCellValue(row, col++, cQtySmall.ToString() + " x " + (product.SalesQuantity >= 1000 ? (product.SalesQuantity / 1000).ToString() + " litre" : product.SalesQuantity.ToString() + " ml"));

                        }
                    }
                    else if (product.MeasurementTypeID == (int)MeasurementTypes.Kilogram && product.SmallUnitsProductID < 0)
                    {
                        if (product.IsBulkProduct)
                        {
                            excelView.setCellValue(row, col++, cQtySmall / 1000000M + " x 1 kg");
                        }
                        else
                        {
                            // Sizes of 1000000 and above show in kg, sizes up to 999 in mg, and
                            // the range between in g; for example, 500000 gives "500 g".
                            excelView.setCellValue(row, col++, cQtySmall.ToString() + " x " + (product.SalesQuantity >= 1000000 ? (product.SalesQuantity / 1000000).ToString() + " kg" : product.SalesQuantity <= 999 ? product.SalesQuantity.ToString() + " mg" : (product.SalesQuantity / 1000M).ToString() + " g"));
                        }
                    }
                    else if (cQtySmall.ToString().Contains("."))
                    {
                        // A quantity with one decimal digit keeps one place, so 12.5 shows as
                        // "12.5". Longer fractions go to two places, or are cut to a whole number
                        // for "UNITS" products.
                        if (cQtySmall.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                        {
                            excelView.setCellValue(row, col++, cQtySmall.ToString("0.0") + pSmallProdMeasure);
                        }
                        else
                        {
                            pQty = "";
                            pStockQty = cQtySmall.ToString("0.00");
                            if (BrameviaProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                            {
                                if (pStockQty.Contains("."))
                                {
                                    pQty = pStockQty.Substring(0, pStockQty.IndexOf("."));
                                }
                                else
                                {
                                    pQty = pStockQty;
                                }
                            }
                            else
                            {
                                pQty = pStockQty;
                            }
                            excelView.setCellValue(row, col++, pQty + pSmallProdMeasure);
                        }
                    }
                    else
                    {
                        excelView.setCellValue(row, col++, cQtySmall + pSmallProdMeasure);
                    }
                    // costPrice holds a quantity, not a price: it is the balance expressed in the
                    // units that avgPrice is multiplied by. For example, a non-bulk litre product
                    // with balance 4500, SalesQuantity 750 and avgPrice 40 gives 6 × 40 = 240
                    // total cost. Products measured in other ways use the raw balance.
                    decimal costPrice = remainQty;
                    if ((MeasurementTypes)(BrameviaProduct.GetProductMeasurementType(product.ProductID)) == MeasurementTypes.Litres || (MeasurementTypes)(BrameviaProduct.GetProductMeasurementType(product.ProductID)) == MeasurementTypes.Kilogram)
                    {
                        if (BrameviaProduct.GetProduct(product.ProductID).IsBulkProduct)
                        {
                            costPrice = remainQty / (product.MeasurementTypeID == (int)MeasurementTypes.Litres ? 1000M : 1000000M);
                        }
                        else if (product.SalesQuantity > 0)
                        {
                            costPrice = remainQty / product.SalesQuantity;
                        }


                    }
                    decimal avgPrice = await BrameviaProduct.GetAvgPrice(product, remainQty);
                    decimal totalCost = avgPrice * costPrice;

                    decimal last = await BrameviaProduct.GetProductLastPrice(product.ProductID);

                    // Selling prices come from the rate table tax-inclusive and are turned into
                    // exclusive prices before any comparison or total.
                    decimal taxPercent = await getTaxPercent(product.ProductTypeID);
                    // A product missing from today's rates gives 0 through FirstOrDefault, which
                    // the columns below show as "Not Specified". mUnit is indexed by day of month
                    // minus one, so the 15th reads index 14.
                    decimal sPrice = removeTax(pRateVals1.mRateVals.Where(t => t.mProductID == product.ProductID)
                            .Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault()
                            ,taxPercent);

                    // Both values stay 0 when there is no smaller-unit product, and that makes the
                    // smaller-unit columns show "Not Specified" and zero gross profit.
                    decimal totalCostSmall = 0;
                    decimal smallSellPrice = 0;
                    if (smallProd != null)
                    {
                        decimal avgPriceSmall = await BrameviaProduct.GetAvgPrice(smallProd, remainQty);

                        // The smaller-unit cost is the last cost price scaled by the share of a
                        // unit that one smaller unit holds. For example, a smaller size of 25 from
                        // a 750 pack with last cost 90 gives 25 / 750 × 90 = 3.
                        decimal duQty1 = smallProd.SalesQuantity > 0 ? smallProd.SalesQuantity : 0;

                        if (product.IsBulkProduct)
                        {
                            // For bulk products only litres and kilograms set a smaller-unit cost;
                            // any other measurement type leaves it at 0.
                            switch ((MeasurementTypes)product.MeasurementTypeID)
                            {
                                case MeasurementTypes.Litres:
                                    totalCostSmall = (duQty1 / 1000M) * last;
                                    break;
                                case MeasurementTypes.Kilogram:
                                    totalCostSmall = (duQty1 / 1000000M) * last;
                                    break;
                            }

                        }


                        else
                        {
                            if (product.SalesQuantity > 0)
                                totalCostSmall = (duQty1 / product.SalesQuantity) * last;
                        }

                        // The smaller-unit product has its own product type, so its tax rate is
                        // looked up separately from the parent's.
                        decimal smallProdTaxPercent = await getTaxPercent(smallProd.ProductTypeID);

                        smallSellPrice = removeTax(
                            pRateVals1.mRateVals.Where(t => t.mProductID == smallProd.ProductID)
                                .Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault(),
                            smallProdTaxPercent);

                    }

                    excelView.setCellValue(row, col++, totalCost.ToString("0.00"));

                    excelView.setCellValue(row, col++, avgPrice.ToString("0.00"));

                    excelView.setCellValue(row, col++, last.ToString("0.00"));

                    // The smaller-unit value multiplies cQtySmall, not the cQtySmall1 shown in the
                    // Smaller Units column.
                    excelView.setCellValue(row, col++, smallSellPrice > 0 ? (cQtySmall * smallSellPrice).ToString("0.00") : "Not Specified");

                    excelView.setCellValue(row, col++, smallSellPrice > 0 ? smallSellPrice.ToString("0.00") : "Not Specified");

                    excelView.setCellValue(row, col++, sPrice > 0 ? (cQty * sPrice).ToString("0.00") : "Not Specified");

                    excelView.setCellValue(row, col++, sPrice > 0 ? sPrice.ToString("0.00") : "Not Specified");

                    // Without a smaller-unit selling price the gross profit stays at zero, so the
                    // later total uses the unit figures instead.
                    CalculationType smallGp = new CalculationType();
                    if (smallSellPrice > 0)
                    {
                        smallGp = GarletorCache.CalculateAmountsFromPriceIncl(smallSellPrice, totalCostSmall);
                    }
                    else
                    {
                        smallGp.mGpAmount = 0;
                        smallGp.mGpPercentage = 0;
                    }

                    // The total gross profit is the unit margin times the stock, counted in the
                    // same units as the total selling value below.
                    totalGPAmount += smallGp.mGpAmount * cQtySmall;

                    excelView.setCellValue(row, col++, smallGp.mGpAmount);

                    CalculationType gpValues = new CalculationType();
                    if (sPrice > 0)
                    {
                        // The unit gross profit compares the exclusive selling price with the last
                        // cost price, not the average cost.
                        gpValues = CalculateAmountsFromPriceIncl(sPrice, last);
                    }
                    else
                    {
                        gpValues.mGpAmount = 0;
                        gpValues.mGpPercentage = 0;
                    }

                    excelView.setCellValue(row, col++, gpValues.mGpAmount);

                    excelView.setCellValue(row, col++, smallGp.mGpPercentage.ToString("0.00") + "%");

                    excelView.setCellValue(row, col++, gpValues.mGpPercentage.ToString("0.00") + "%");

                    // This adds the same amount as the row's Total Cost Value cell.
                    totalCostValue += (avgPrice * costPrice);
                    // The stock is valued once: in smaller units when there is a smaller-unit
                    // product with a selling price, otherwise in units.
                    totalAmountAmount += smallSellPrice > 0 ? (cQtySmall * smallSellPrice) : (cQty * sPrice);
                    // The unit gross profit is added only when the smaller-unit branch added
                    // nothing above, which matches the rule for the selling total.
                    if (smallSellPrice <= 0) totalGPAmount += gpValues.mGpAmount * cQty;

                    row++;
                }

            }

            // A blank row separates the last product from the totals.
            row++;//Extra Space
            row++;

            excelView.setRowFontBold(row);
            // The totals go in columns 5, 7 and 9 of one bold row, each with its label and the
            // venue's currency symbol in the same cell.
            excelView.setCellValue(row, 5, "Total Cost Value: " + ActiveVenue.CurrencySymbol + totalCostValue.ToString(" 0.00"));
            excelView.setCellValue(row, 7, "Total Selling Value: " + ActiveVenue.CurrencySymbol + totalAmountAmount.ToString(" 0.00"));
            excelView.setCellValue(row, 9, "Total Gross Profit (Excl.): " + totalGPAmount.ToString(ActiveVenue.CurrencySymbol + " 0.00"));

            // The current date is passed for both date arguments, because the report is a snapshot
            // of today's stock.
            ReportModel pReportModel = TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, vReportTitle, otherinfo, Methods.GetCurrentDate(), Methods.GetCurrentDate());

            return pReportModel;
        }

        /// <summary>
        /// This replaces the caller's model through ref with the loaded one and returns its Saved
        /// flag. It blocks on the asynchronous load through Result.
        /// </summary>
        private bool loadMonthRates(ref BrameviaMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            try
            {
                pMonthRates = BrameviaMonthRates.Load(pRateNameID, pMonth, pYear, null, null).Result;
                return pMonthRates.Saved;
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// If several tax rows match, each one overwrites taxPercent, so the last row read wins. No
        /// rows, or an empty percentage, gives 0, and removeTax then returns the amount unchanged.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal taxPercent = 0;
            // Only tax links with IsMainCategory false are read for the product type.
            foreach (DataRow rr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT Percentage FROM GarletorTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON " +
                "sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false), "")).Rows)
            {
                taxPercent = rr[0].ToString().Length > 0 ? decimal.Parse(rr[0].ToString()) : 0;
            }

            return taxPercent;
        }

        /// <summary>
        /// This divides out an inclusive tax percentage; for example, 115 at 15 percent gives 115 /
        /// 1.15 = 100.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return (pAmmount / (1 + (pTaxPercentage / 100)));
        }
    }
}
