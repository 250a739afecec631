/*
 * Builds a price report for one rate as a spreadsheet and converts it into a ReportModel.
 * PricelistReport picks one of two layouts. The first is a price list of filtered active products
 * with cost, selling prices and gross profit. The second is a stock-on-hand listing driven by a
 * SQL query of products with a non-zero balance, grouped into non-bulk then bulk, with running
 * totals written under the last row. Both layouts read the current day's price from month rates
 * loaded through loadMonthRates, and remove tax with removeTax using the rate from getTaxPercent.
 * The sheet stays in the excelView field, so GetBytes returns the sheet of the latest
 * PricelistReport call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
	/// <summary>
	/// Holds the sheet and write cursor between calls; every PricelistReport call replaces
	/// excelView and resets row and col to 1.
	/// </summary>
	public class Pricelist
	{
		/// <summary>
		/// Null until PricelistReport runs, so calling GetBytes first dereferences null.
		/// </summary>
		ClosedXML excelView;
		/// <summary>
		/// The stock-on-hand layout writes through row and col; the price list layout uses the
		/// locals ro and ci instead.
		/// </summary>
		int row;
		int col;

		/// <summary>
		/// generates a report for the pricelist for the price without VAT and with VAT
		/// </summary>
		public async Task<ReportModel> PricelistReport(int pRateID, bool pStockOnHandOnly, int pActiveUserID, bool pPrintHeader = false, bool pRecalculate = false)
		{
			string reportTitle;
			var reportNotes = new List<String>();
			var rateNameID = GarletorCache.ActiveVenue.DefaultRateNameID;
			SdhRateNameModel rateName = null;
			rateNameID = pRateID;
			// rateName is null when no cached rate name matches pRateID; only the stock-on-hand
			// query reads it, to limit products to the rate's IDs.
			rateName = GarletorCache.RateNames.FirstOrDefault(R => R.RateNameID == rateNameID);

			col = 1;
			row = 1;

			// False selects the price list layout; true selects the stock-on-hand layout below the
			// else.
			if(pStockOnHandOnly == false)
			{
				reportTitle = "Pricelist for all products";

				reportNotes.Add("Rate Selected: " + SdhRateName.GetRateDescription(pRateID));
                reportNotes.Add("This report displays a list of all products in a selected rate with the Cost Price, Selling Price, GP% and GP Amount");

				excelView = new ClosedXML(reportTitle);

                SdhMonthRatesModel monthRates = new SdhMonthRatesModel();
                // Loads the current month's rates; each product's price is later read from mUnit
                // at index day minus one, so on the 15th it reads mUnit[14].
                loadMonthRates(ref monthRates, pRateID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);


                // ro and ci are 1-based. Without a header, ro moves from 1 to 2 at the ro++ below,
                // so the column headings land on row 2.
                int ro = 1, ci = 1;
                if (pPrintHeader)
                {
                    ro = excelView.setHeader("Price List");
                    // With a header, if setHeader returns h, the note goes on row h-1, ro then
                    // ends at h+1, and the following ro++ puts the headings on h+2.
                    ro--; ci = 1;
                    excelView.setCellValue(ro++, ci, "Rate Selected: " + SdhRateName.GetRateDescription(pRateID) + "\nThis report displays a list of all products in a selected rate with the Cost Price, Selling Price, GP% and GP Amount");
                    ro++;
                }
                ro++;
                // Registers the heading row with excelView before the seven heading cells are
                // written into it.
                excelView.addRowToColumnHeadersRange(ro);
				excelView.setRowFontBold(ro);

				// Each column gets its width, alignment and heading in turn; money columns also
				// get the currency format, and ci ends one past the last column.
				excelView.setColWidth(ci, 20);
				excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Left);
				excelView.setCellValue(ro, ci, "Name");
				ci++;
                

				excelView.setColWidth(ci, 20);
				excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Left);
				excelView.setCellValue(ro, ci, "Description");
				ci++;

				excelView.setColWidth(ci, 20);
				excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(ro, ci, "Last Cost Price (Excl.)");
				excelView.setColFormat(ci, excelView.getCurrencyFormat());
                ci++;

				excelView.setColWidth(ci, 20);
				excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Right);
				excelView.setCellValue(ro, ci, "Selling Price (Excl.)");
				excelView.setColFormat(ci, excelView.getCurrencyFormat());
                ci++;

                excelView.setColWidth(ci, 20);
                excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(ro, ci, "Selling Price (Incl.)");
                excelView.setColFormat(ci, excelView.getCurrencyFormat());
                ci++;

				excelView.setColWidth(ci, 20);
				// Only the two gross profit columns use the smaller font size.
				excelView.setColFontSize(ci, 8);
				excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Right);
				excelView.setCellValue(ro, ci, "Gross Profit (Excl.)");
				excelView.setColFormat(ci, excelView.getCurrencyFormat());
				ci++;

				excelView.setColWidth(ci, 20);
				excelView.setColFontSize(ci, 8);
				excelView.setColAlignment(ci, XLDrawingHorizontalAlignment.Right);
				excelView.setCellValue(ro, ci, "Gross Profit % (Excl.)");
				// A percent format multiplies the stored value by 100 for display, which is why
				// the value written later is divided by 100, e.g. 35 becomes 0.35 and shows as
				// 35.00%.
				excelView.setColFormat(ci, "0.00%");
				ci++;

				// Data rows start directly below the headings.
				ro++;

                // When the month has no rate list, the sheet keeps only its headings.
                if (monthRates.mRateVals != null)
                {
                    var recipes = new List<RecipeStruct>();
                    // pRecalculate chooses between recomputing recipe cost prices for the active
                    // user, whose tuple carries the recipes in Item2, and loading every recipe for
                    // today's date.
                    if (pRecalculate)
                    {
                        var tpl = await BelraBex.Recipes.UpdateRecipesCostPrices(pActiveUserID);
                        recipes = tpl.Item2;
                    }
                    else recipes = await BelraBex.Recipes.LoadAll(true, Methods.GetCurrentDate());

                    // Sorting by name makes the rows appear alphabetically.
                    var Products = BelraBex.GarletorCache.Products.OrderBy(p => p.Name).ToList();
                    // loop through the products collection and retrieve the needed properties 
                    foreach (SdhProductModel product in Products)
                    {
                        // ci returns to column 1 for each product. Besides the rules in the
                        // comment below, the filter drops product type 1 and product ID 2,
                        // requires IsNonAccommodation, and keeps a small product only when its
                        // MasterProductID is above zero.
                        ci = 1;
                        // Only add those products that has a month rate and are marked as active 
                        // Also do not add any Product that is Never sold also do not add any orders
                        if (monthRates.mRateVals.Any(R => R.mProductID == product.ProductID) && product.IsActive && product.NeverSold == false && product.ProductTypeID != 1 && SdhProduct.IsNonAccommodation(product.ProductID) && (product.IsSmallProduct == false || (product.IsSmallProduct == true && product.MasterProductID > 0)) && product.ProductID != 2)
                        {
                            // A recipe's cost is the sum of CostPrice over every loaded recipe
                            // entry whose RecipeID equals the product ID, so two matching entries
                            // of 4.00 and 6.00 give 10.00; with no recipes loaded it stays 0.
                            var lastPric = 0.00M;

                            if (product.IsRecipe)
                            {
                                if (GarletorCache.ListIsNullOrEmpty(recipes) == false)
                                {
                                    for (int i = 0; i < recipes.Count; i++)
                                    {
                                        var v = recipes[i];
                                        if (v.RecipeID == product.ProductID)
                                        { lastPric += v.CostPrice; }
                                    }
                                }
                            }
                            else lastPric = await getLastCostPrice(product);

                            // The tax rate is looked up by product type, so all products of one
                            // type share it.
                            var taxPercent = await getTaxPercent(product.ProductTypeID);

                            // The rate value is tax-inclusive; the filter above already required a
                            // matching rate entry for this product.
                            var sellingPriceIncl = monthRates.mRateVals.Where(R => R.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                            //var sellingPriceIncl is including tax. we remove that tax so we get SellingPriceExcl Tax
                            var sellingPriceExcl = removeTax(sellingPriceIncl, taxPercent);

                            // This repeats the lookup above; the tax-inclusive value fills the
                            // Selling Price (Incl.) column and is the price passed to the gross
                            // profit calculation.
                            var sellingPriceExclPS = monthRates.mRateVals.Where(R => R.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();

                            var lastCostPrice = lastPric;
                            var sellingPrice = sellingPriceExclPS;
                            // The gross profit comes from the inclusive price and last cost, with
                            // the product's tax rate and IsTaxable passed so the calculation can
                            // work out the tax share itself.
                            var gp = GarletorCache.CalculateAmountsFromPriceIncl(sellingPrice, lastCostPrice, await getTaxPercent(product.ProductTypeID), product.IsTaxable);

                            excelView.setCellValue(ro, ci++, product.Name);
                            excelView.setCellValue(ro, ci++, product.Description);
                            // Cells follow the heading order; a negative amount is shown as "Not
                            // Specified" instead of a number.
                            excelView.setCellValue(ro, ci++, lastCostPrice >= 0 ? lastCostPrice.ToString() : "Not Specified");
                            excelView.setCellValue(ro, ci++, sellingPriceExcl >= 0 ? sellingPriceExcl.ToString("0.00") : "Not Specified");
                            excelView.setCellValue(ro, ci++, sellingPriceExclPS >= 0 ? sellingPriceExclPS.ToString() : "Not Specified");
                            excelView.setCellValue(ro, ci++, gp.mGpAmount);
                            excelView.setCellValue(ro, ci++, gp.mGpPercentage / 100);
                            ro++;
                        }

                    }

                    // Drops the recipe list once every product has been written.
                    recipes = null;
                }
            }
            else
            {
                reportTitle = "Stock On Hand Per Products";

                reportNotes.Add("Rate Selected: " + SdhRateName.GetRateDescription(pRateID));

                excelView = new ClosedXML(reportTitle);
                // loop through the products collection and retrieve the needed properties 
               
                bool BulkBool = true;
                // Running totals for cost, selling value and gross profit, written together under
                // the last data row.
                var unitsAvailableValue = 0.00M;
                var sellingPriceValue = 0.00M;
                var GpValue = 0.00M;
                // Headings go on row 1 through the row and col fields, seventeen columns in all,
                // each with its own width and font size 8.
                excelView.setRowFontBold(row);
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
                excelView.setColWidth(col, 18);
                excelView.setColFontSize(col, 8);
                excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
                excelView.setColFormat(col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, col, "Selling Price (Including)");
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
                // This is the final column, so col is not advanced after it.
                excelView.setCellValue(row, col, "Gross Profit % (Excl.)");


                // Leaves row 2 blank, labels row 3 as non-bulk, and data starts on row 4.
                row++;
                row++;
                excelView.setRowFontBold(row);
                excelView.setColFontSize(1, 8);
                excelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(row++, 1, "Non-Bulk Products");
				SdhMonthRatesModel monthRates = new SdhMonthRatesModel();
                // Selects each product with a non-zero BalanceAvail once; ordering by
                // IsBulkProduct first puts non-bulk products ahead of bulk ones, which the single
                // "Bulk Products" heading below relies on.
                string productSQL = "SELECT DISTINCT GarletorGoodsOnHand.ProductID,GarletorProducts.Name,GarletorProducts.IsBulkProduct FROM GarletorGoodsOnHand WITH (NOLOCK) INNER JOIN GarletorProducts WITH (NOLOCK) ON GarletorGoodsOnHand.ProductID = GarletorProducts.ProductID WHERE BalanceAvail <> 0";
                // When the selected rate names product IDs, the query is limited to them by
                // joining the integer IDs into an IN list.
                if (rateName != null && rateName.ProductIDs.Count > 0)
                {
                    productSQL += " AND GarletorProducts.ProductID IN (" + string.Join(",", rateName.ProductIDs.Select(x => x.ToString()).ToArray()) + ")";
                }
                productSQL += " ORDER BY GarletorProducts.IsBulkProduct,GarletorProducts.Name";
				var products = await HelperClass.GetDataSet1(productSQL, "");
                var productTable = HelperClass.GetDataSetTable(products);
                // Rates are loaded only when the query returns rows; the ??= below makes later
                // lookups return 0 instead of failing when the month has no rates.
                if (productTable.Rows.Count > 0)
                {
                    loadMonthRates(ref monthRates, rateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);
                    // A month without rates gives no list: each product's price is then not specified.
                    monthRates.mRateVals ??= new List<SdhMonthRatesModel.kRateVals>();
                }
                foreach (DataRow productData in productTable.Rows)
                {
                    col = 1;
                    SdhProductModel SmallProd = null;
                    // The first query column is the product ID, used to fetch the full product.
                    SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(productData[0]));
                    var units = await SdhProduct.GetCurrentBalanceInAllStorageAreas(product.ProductID);
                    var unitsAvailable = units;
                    var UnitsAvailableFractional = unitsAvailable;
                    var SmallUnits = 0.00M;

                    // BulkBool stays true until the first bulk product arrives; that product
                    // triggers one "Bulk Products" heading two rows down, and the flag stops it
                    // repeating.
                    if (BulkBool == true)
                    {
                        if (product.IsBulkProduct == true)
                        {
                            BulkBool = false;
                            row++;
                            row++;
                            excelView.setRowFontBold(row);
                            excelView.setCellValue(row, col, "Bulk Products");
                            row++;
                        }
                    }

                    // lets not add those products which has no onhand 
                    if (unitsAvailable != 0)
                    {
                        // For a measured product, the balance is turned into sale units by
                        // dividing by SalesQuantity, e.g. 5000 ml with SalesQuantity 750 gives
                        // 6.67 units.
                        if (product.MeasurementTypeID > 0 && product.SalesQuantity > 0)
                        { UnitsAvailableFractional = UnitsAvailableFractional / product.SalesQuantity; }


                        //***********************************
                        //Get the Smaller unit available

                        if (product.SmallUnitsProductID > 0)
                        {
                            // Smaller units: if the smaller product has no SalesQuantity the unit
                            // count is reused; otherwise units are scaled by the two quantities,
                            // e.g. 2 units of 750 into smaller units of 25 gives 2 × 750 / 25 =
                            // 60.
                            SmallProd = SdhProduct.GetProduct(product.SmallUnitsProductID);
                            if (SmallProd.SalesQuantity <= 0)
                            { SmallUnits = UnitsAvailableFractional; }
                            else if (product.SalesQuantity > 0)
                            { SmallUnits = UnitsAvailableFractional * product.SalesQuantity / SmallProd.SalesQuantity; }
                            else
                            { SmallUnits = UnitsAvailableFractional / SmallProd.SalesQuantity; }

                        }
                        else
                        {
                            // Without a smaller product, the smaller-unit count equals the unit
                            // count.
                            SmallUnits = UnitsAvailableFractional;
                        }


                        //***********************************
                        //Get the Portions

                        if (product.IsBulkProduct == true)
                        {
                            // Bulk stock is scaled to litres or kilograms, e.g. 2500 becomes 2.5;
                            // SmallUnits was computed before this, so it keeps the unscaled value.
                            if (product.MeasurementTypeID == (int)MeasurementTypes.Volume)
                            {
                                UnitsAvailableFractional = UnitsAvailableFractional / 1000;
                            }
                            else
                            {
                                if (product.MeasurementTypeID == (int)MeasurementTypes.Mass)
                                {
                                    UnitsAvailableFractional = UnitsAvailableFractional / 1000000;
                                }
                            }
                        }

                        excelView.setCellValue(row, col++, product.Name);
                        excelView.setCellValue(row, col++, product.Description);


                        // Tax-inclusive price for today; zero or a missing rate entry shows "Not
                        // Specified".
                        var perSaleUnit = monthRates.mRateVals.Where(R => R.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                        excelView.setCellValue(row, col++, (perSaleUnit > 0 ? perSaleUnit.ToString("0.00") : "Not Specified"));

                        decimal ppp = 0.00M;
                        // UnitsAvailableFractional, ppp and SmallProd are passed by reference;
                        // whatever values the call leaves in them feed the Units Available and
                        // Portions Available cells that follow.
                        BelraBex.SdhProduct.doStockProductFractionUnits(product, ref UnitsAvailableFractional, ref ppp, ref SmallProd);

                        string unitStr = "";
                        string upString = UnitsAvailableFractional.ToString("0.00");

                        // For a product measured in units, only the whole part of the two-decimal
                        // text is kept, so 6.67 shows as 6 and 6.999 rounds to "7.00" first and
                        // shows as 7.
                        if (BelraBex.SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                        {
                            if (upString.Contains("."))
                            {
                                unitStr = upString.Substring(0, upString.IndexOf("."));
                            }
                            else
                            {
                                unitStr = upString;
                            }
                        }
                        else
                        {
                            unitStr = upString;
                        }

                        excelView.setCellValue(row, col++, unitStr + " x " + BelraBex.SdhProduct.GetProductMeasurementString(product));
                        excelView.setCellValue(row, col++, ppp.ToString("0.00") + (SmallProd != null ? " x " + BelraBex.SdhProduct.GetProductMeasurementString(SmallProd) : ""));

                        // Suffix for the Smaller Units column: the measurement type name, or " x "
                        // and the smaller product's name when there is one.
                        var productMeasure = SmallProd == null ? " " + SdhProduct.GetProductMeasurementType(product.ProductID).ToString() : " x " + SmallProd.Name;

                        // Volume and mass products only take this path when SmallUnitsProductID is
                        // below zero; an ID of exactly 0 falls through to the generic branches.
                        // Bulk stock shows litres, e.g. 2500 becomes "2.5 x 1 litre".
                        if (product.MeasurementTypeID == ((int)MeasurementTypes.Volume) && product.SmallUnitsProductID < 0)
                        {
                            if (product.IsBulkProduct == true)
                            {
                                excelView.setCellValue(row, col++, (SmallUnits / 1000).ToString() + " x 1" + " litre");
                            }
                            else
                            {
                                // A non-bulk bottle size of 1000 or more is shown in litres, e.g.
                                // 1500 as 1.5 litre; smaller sizes are shown in ml.
                                excelView.setCellValue(row, col++, SmallUnits.ToString() + " x " + (product.SalesQuantity >= 1000 ? (product.SalesQuantity / 1000).ToString() + " litre" : product.SalesQuantity.ToString() + " ml"));
                            }
                        }
                        else if (product.MeasurementTypeID == ((int)MeasurementTypes.Mass) && product.SmallUnitsProductID < 0)
                        {
                            if (product.IsBulkProduct == true)
                            {
                                excelView.setCellValue(row, col++, (SmallUnits / 1000000).ToString() + " x 1" + " kg");
                            }
                            else
                            {
                                // Mass sizes show as kg from 1,000,000, as mg up to 999, and as
                                // grams between, e.g. 500000 shows as 500 g.
                                excelView.setCellValue(row, col++, SmallUnits.ToString() + " x " + (product.SalesQuantity >= 1000000 ? (product.SalesQuantity / 1000000).ToString() + " kg" : product.SalesQuantity <= 999 ? product.SalesQuantity.ToString() + " mg" : (product.SalesQuantity / 1000).ToString() + " g"));
                            }
                        }
                        else if (SmallUnits.ToString().Contains("."))
                        {
                            // The decimal's own text keeps its scale, so 60.5 has one fraction
                            // digit and shows as "60.5", while 2.50 has two and goes to the branch
                            // that formats to two places.
                            if (SmallUnits.ToString().Split(Convert.ToChar("."))[1].Length == 1)
                            {
                                excelView.setCellValue(row, col++, SmallUnits.ToString("0.0") + productMeasure);
                            }
                            else
                            {
                                var preUnitStr = "";
                                string unitStr2 = SmallUnits.ToString("0.00");

                                if (BelraBex.SdhProduct.GetProductMeasurementString(product).Trim().ToUpper() == "UNITS")
                                {
                                    if (unitStr2.Contains("."))
                                    {
                                        preUnitStr = unitStr2.Substring(0, unitStr2.IndexOf("."));
                                    }
                                    else
                                    {
                                        preUnitStr = unitStr2;
                                    }
                                }
                                else
                                {
                                    preUnitStr = unitStr2;
                                }

                                excelView.setCellValue(row, col++, preUnitStr + productMeasure);
                            }
                        }
                        else
                        {
                            // A whole number is written as it stands, followed by the measure
                            // suffix.
                            excelView.setCellValue(row, col++, SmallUnits.ToString() + productMeasure);
                        }

                        // Cost is counted in sale units: a non-bulk measured product divides by
                        // SalesQuantity, which throws DivideByZeroException when that quantity is
                        // 0. Bulk stock divides by 1000 or 1,000,000. Other products use the raw
                        // balance.
                        var costUnits = unitsAvailable;
                        if (product.MeasurementTypeID == (int)MeasurementTypes.Volume || product.MeasurementTypeID == (int)MeasurementTypes.Mass)
                        {
                            if (product.IsBulkProduct == false)
                            {
                                costUnits = unitsAvailable / product.SalesQuantity;
                            }
                            else
                            {
                                costUnits = unitsAvailable / (product.MeasurementTypeID == (int)MeasurementTypes.Volume ? 1000 : 1000000);
                            }
                        }

                        // Total cost is average price times cost units, e.g. 120.00 × 6.5 =
                        // 780.00.
                        var avgPrice = await SdhProduct.GetAvgPrice(product, unitsAvailable);
                        var totalCostValue = avgPrice * costUnits;

                        var lastPrice = await SdhProduct.GetProductLastPrice(product.ProductID);
                        var taxPercent = await getTaxPercent(product.ProductTypeID);
                        var sellingPriceIncl = monthRates.mRateVals.Where(R => R.mProductID == product.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                        var sellingPriceExcl = removeTax(sellingPriceIncl, taxPercent);

                        // These stay 0 without a smaller product, so the smaller-unit value and
                        // price cells show "Not Specified".
                        var SmalltaxPercent = 0.00M;
                        var sellingPriceExclBU = 0.00M;
                        var perPortion = 0.00M;

                        if (SmallProd != null)
                        {
                            await SdhProduct.GetAvgPrice(SmallProd, unitsAvailable);

                            // Portion cost comes from the last price. For bulk stock it is a share
                            // of a litre or kilogram, e.g. 250 ml at 80.00 per litre gives 20.00.
                            // Otherwise it is a share of the product's SalesQuantity, e.g. 25 /
                            // 750 × 300.00 = 10.00. Other bulk measurement types leave it at 0.
                            var smallSalesQty = SmallProd.SalesQuantity > 0 ? SmallProd.SalesQuantity : 0.00M;
                            if (product.IsBulkProduct)
                            {
                                switch ((MeasurementTypes)product.MeasurementTypeID)
                                {
                                    case MeasurementTypes.Volume:
                                        perPortion = (smallSalesQty / 1000) * lastPrice;
                                        break;
                                    case MeasurementTypes.Mass:
                                        perPortion = (smallSalesQty / 1000000) * lastPrice;
                                        break;
                                }
                            }
                            else
                            {
                                if (product.SalesQuantity > 0)
                                {
                                    perPortion = (smallSalesQty / product.SalesQuantity) * lastPrice;
                                }
                            }

                            // The smaller product has its own tax rate and rate entry, used to get
                            // its exclusive price.
                            SmalltaxPercent = await getTaxPercent(SmallProd.ProductTypeID);
                            var SmallsellingPriceIncl = monthRates.mRateVals.Where(R => R.mProductID == SmallProd.ProductID).Select(t => t.mUnit[Methods.GetCurrentDate().Day - 1]).FirstOrDefault();
                            sellingPriceExclBU = removeTax(SmallsellingPriceIncl, SmalltaxPercent);
                        }

                        // Cells continue in heading order, from Total Cost Value onward.
                        excelView.setCellValue(row, col++, totalCostValue.ToString("0.00")); // This is totalcost
                        excelView.setCellValue(row, col++, avgPrice.ToString("0.00"));
                        excelView.setCellValue(row, col++, lastPrice.ToString("0.00"));
                        excelView.setCellValue(row, col++, (sellingPriceExclBU > 0 ? (SmallUnits * sellingPriceExclBU).ToString("0.00") : "Not Specified"));
                        excelView.setCellValue(row, col++, (sellingPriceExclBU > 0 ? sellingPriceExclBU.ToString("0.00") : "Not Specified"));
                        excelView.setCellValue(row, col++, (sellingPriceExcl > 0 ? (UnitsAvailableFractional * sellingPriceExcl).ToString("0.00") : "Not Specified"));
                        excelView.setCellValue(row, col++, (sellingPriceExcl > 0 ? sellingPriceExcl.ToString("0.00") : "Not Specified"));

                        // Prices here are already exclusive, so the calculation is given a tax
                        // rate of 0 and a non-taxable flag.
                        var gpSmallUnit = (sellingPriceExclBU > 0 ? GarletorCache.CalculateAmountsFromPriceIncl(sellingPriceExclBU, perPortion, 0, false) : new GarletorCache.CalculationType());
                        // The total gross profit is the unit margin times the stock, counted in the
                        // same units as the total selling value below.
                        GpValue += gpSmallUnit.mGpAmount * SmallUnits;
                        excelView.setCellValue(row, col++, gpSmallUnit.mGpAmount);

                        var gpUnit = (sellingPriceExcl > 0 ? GarletorCache.CalculateAmountsFromPriceIncl(sellingPriceExcl, lastPrice, 0, false) : new GarletorCache.CalculationType());
                        excelView.setCellValue(row, col++, gpUnit.mGpAmount);
                        // Unlike the price list layout, percentages are written as text with a "%"
                        // sign instead of a percent-formatted number.
                        excelView.setCellValue(row, col++, gpSmallUnit.mGpPercentage.ToString("0.00") + "%");
                        excelView.setCellValue(row, col++, gpUnit.mGpPercentage.ToString("0.00") + "%");

                        unitsAvailableValue += totalCostValue;
                        // The stock is valued once: in smaller units when the smaller unit has a
                        // selling price, otherwise in units.
                        sellingPriceValue += sellingPriceExclBU > 0 ? (SmallUnits * sellingPriceExclBU) : (UnitsAvailableFractional * sellingPriceExcl);
                        // Gross profit is added per unit only when the smaller unit has no price,
                        // matching the choice made for the selling total above.
                        if (sellingPriceExclBU <= 0) GpValue += gpUnit.mGpAmount * UnitsAvailableFractional;

                        // The row advances only after a product is written, so zero-balance
                        // products leave no gap.
                        row++;
                    }
                }

                // The totals go two rows below the last data row, in columns 5, 7 and 9.
                row++;
                row++;
                excelView.setRowFontBold(row);
                excelView.setCellValue(row, 5, "Total Cost Value: " + GarletorCache.ActiveVenue.CurrencySymbol + unitsAvailableValue.ToString(" 0.00"));
                excelView.setCellValue(row, 7, "Total Selling Value: " + GarletorCache.ActiveVenue.CurrencySymbol + sellingPriceValue.ToString(" 0.00"));
                // Here the currency symbol sits inside the custom format string, so its characters
                // are read as format text; the two totals above prepend the symbol to the number
                // instead.
                excelView.setCellValue(row, 9, "Total Gross Profit (Excl.): " + GpValue.ToString(GarletorCache.ActiveVenue.CurrencySymbol + " 0.00"));


            }

			// Both layouts finish here; the report's start and end dates are both today.
			return ReportConverter.Converter.ConvertFromExcel(excelView, reportTitle, reportNotes, Methods.GetCurrentDate(), Methods.GetCurrentDate());
		}

        /// <summary>
        /// will load the month rates for the specified rate, month and year
        /// </summary>
        private bool loadMonthRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            // Waits synchronously on the load and replaces the caller's model through the ref
            // parameter, then returns its Saved flag.
            pMonthRates = SdhMonthRates.Load(pRateNameID, pMonth, pYear).Result;
            return pMonthRates.Saved;
        }



        private async Task<decimal> getLastCostPrice(SdhProductModel pProduct)
        {
            // A small product with a master and a SalesQuantity is costed from the master's last
            // price, scaled down below; any other product uses its own last price.
            var costPrice = await SdhProduct.GetProductLastPrice(pProduct.IsSmallProduct && pProduct.MasterProductID > 0 && pProduct.SalesQuantity > 0.00M ? pProduct.MasterProductID : pProduct.ProductID);

            if (pProduct.IsSmallProduct == true && pProduct.MasterProductID > 0 && pProduct.SalesQuantity > 0.00M)
            {
                var MasterProduct = SdhProduct.GetProduct(pProduct.MasterProductID);
                if (MasterProduct.IsBulkProduct == true)
                {
                    switch (MasterProduct.MeasurementTypeID)
                    {
                        case 1: //MilliLitre                            
                            // Scales a per-litre price to the small size, e.g. 80.00 / (1000 /
                            // 250) = 20.00; case 2 does the same against 1,000,000. Any other type
                            // leaves the master price unchanged.
                            costPrice = costPrice / (1000 / pProduct.SalesQuantity);
                            break;
                        case 2: //Gram                            
                            costPrice = costPrice / (1000000 / pProduct.SalesQuantity);
                            break;
                    }
                }
                else
                {
                    // Scales the price of a non-bulk master by the size ratio, e.g. 300.00 / (750
                    // / 25) = 10.00; a master without SalesQuantity keeps the full price.
                    if (MasterProduct.SalesQuantity > 0.00M)
                    { costPrice = costPrice / (MasterProduct.SalesQuantity / pProduct.SalesQuantity); }
                }
            }

            return costPrice;
        }

        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            // Returns 0 when no tax row matches the product type.
            decimal taxPercent = 0.00M;

            // Get the tax of each product, based on the the ProductTypeID.
            var ds = await HelperClass.GetDataSet1("SELECT Percentage FROM GarletorTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false), "");
            // Only rows linked with IsMainCategory false are read; if several match, the last row
            // read wins, and an empty value counts as 0.
            foreach (DataRow tax in HelperClass.GetDataSetTable(ds).Rows)
            {
                taxPercent = tax[0].ToString().Length > 0 ? decimal.Parse(tax[0].ToString()) : 0.00M;
            }
            return taxPercent;
        }

        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            // Takes tax out of an inclusive amount, e.g. 115.00 at 15% gives 115 / 1.15 = 100.00;
            // a rate of 0 returns the amount unchanged.
            return pAmmount / (1.00M + (pTaxPercentage / 100));
        }

        public byte[] GetBytes()
        {
            // Returns the sheet built by the latest PricelistReport call.
            return excelView.GetAsStreamBytes();
        }
	}
}
