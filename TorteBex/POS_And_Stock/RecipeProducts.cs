/*
 * Builds a recipe costing spreadsheet. Recipes are loaded, with their cost prices recalculated
 * first when requested. For each recipe the sheet gets a bold title row, one row per ingredient
 * product showing measurement text and cost, and then a totals block: summed cost, today's selling
 * price from the monthly rate row, price excluding tax, gross profit and GP%. The ingredient rows
 * and the totals block are grouped as one outline under the recipe title. The fields excelView,
 * row and col are a shared cursor. GetBytes returns the workbook from the most recent
 * RecipeProductsReport call.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using Infrastructure.Common.Enums;

namespace TorteBex.POS_And_Stock
{
    public class RecipeProducts
    {
        /// <summary>
        /// Stays null until RecipeProductsReport runs, and GetBytes reads it.
        /// </summary>
        private ClosedXML excelView;

        private int col = 1;
        private int row = 1;

        public async Task<ReportModel> RecipeProductsReport(bool pRecalculate, int pActiveUserID, bool pPrintHeader = false)
        {
            // The venue's default rate name decides which monthly rate row supplies the selling
            // price.
            var RateNameID = BelraBex.GarletorCache.ActiveVenue.DefaultRateNameID;

            List<string> description = new List<string>();
            string header = "Recipe Products";
            description.Add("This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.");

            excelView = new ClosedXML("Recipe Products");

            if (pPrintHeader)
            {
                // With s as setHeader's return value, the description goes on row s-1 and row ends
                // at s+1. The loop's two increments then put the first recipe title on s+3.
                row = excelView.setHeader("Recipe Products");
                row--;
                col = 1;
                excelView.setCellValue(row++, col, "This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.");
                row++;
            }

            ////////////////// Insert Data  /////////////

            List<RecipeStruct> lrecipes = new List<RecipeStruct>();
            // The recalculation path takes the recipe list from Item2 of the returned tuple.
            // Otherwise the recipes are loaded as of the current date.
            if (pRecalculate == true)
            { lrecipes = (await BelraBex.Recipes.UpdateRecipesCostPrices(pActiveUserID)).Item2; }
            else
            { lrecipes = await BelraBex.Recipes.LoadAll(true, Methods.GetCurrentDate()); }

            foreach (var lrecipe in lrecipes)
            {
                col = 1;
                // Two increments leave a blank row between consecutive recipes.
                row = row + 1;
                row = row + 1;

                excelView.setRowFontBold(row);
                excelView.setRowFontSize(row, 10);

                excelView.setCellValue(row, col++, lrecipe.Name);
                excelView.setCellValue(row, col++, "Measurement");
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, col++, "Cost Price (Excl.) ");

                row = row + 1;

                // The group starts on the first row under the title and ends after the GP% row.
                int groupStart = row;

                foreach (var recipeProduct in lrecipe.Products)
                {
                    col = 1;
                    // Ingredients whose product cannot be found produce no row.
                    var product = SdhProduct.GetProduct(recipeProduct.ProductId);
                    if (product != null)
                    {
                        string measurement = string.Empty; string units = string.Empty;
                        decimal qty = recipeProduct.Qty;
                        // Any exception while building the text leaves measurement as it stood,
                        // possibly empty, and the row is still written. For example, a
                        // SalesQuantity of 0 makes the decimal division throw.
                        try
                        {
                            switch (SdhProduct.GetProductMeasurementType(recipeProduct.ProductId))
                            {
                                case MeasurementTypes.volume:
                                    {
                                        // Below 1000 the quantity is shown in ml; otherwise it is
                                        // divided by 1000, so 1500 becomes "1.5 litre". The Units
                                        // suffix is plural when Qty / SalesQuantity > 1; for
                                        // example, 500 / 250 = 2 gives " Units". The number before
                                        // it is recipeProduct.Units.
                                        if (qty < 1000) { units = "ml"; }
                                        else if (qty >= 1000) { qty = recipeProduct.Qty / 1000; units = "litre"; }

                                        measurement = qty.ToString("0.##") + " " + units + " - " + recipeProduct.Units.ToString("0.##")
                                                      + ((recipeProduct.Qty / product.SalesQuantity > 1) ? " Units" : " Unit");
                                    }
                                    break;
                                case MeasurementTypes.weight:
                                    {
                                        // Weight uses the same 1000 threshold and plural rule,
                                        // with gram and kg.
                                        if (qty < 1000) { units = "gram"; }
                                        else if (qty >= 1000) { qty = recipeProduct.Qty / 1000; units = "kg"; }

                                        measurement = qty.ToString("0.##") + " " + units + " - " + recipeProduct.Units.ToString("0.##")
                                                      + ((recipeProduct.Qty / product.SalesQuantity > 1) ? " Units" : " Unit");
                                    }
                                    break;
                                default:
                                    {
                                        // Other measurement types show the raw quantity with no
                                        // unit name and pluralise on Qty > 1.
                                        measurement = qty.ToString("0.##") + " - " + ((recipeProduct.Qty > 1) ? " Units" : " Unit");
                                    }
                                    break;
                            }
                        }
                        catch { }

                        excelView.setCellValue(row, col++, product.Name);
                        excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                        excelView.setCellValue(row, col++, measurement);

                        excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                        excelView.setCellFormat(row, col, excelView.getCurrencyFormat());
                        excelView.setCellValue(row, col++, recipeProduct.CostPrice);

                        row = row + 1;
                    }

                }
                // Leaves a blank row between the ingredient list and the totals block.
                row = row + 1;



                // Calculate recipe totals
                decimal recipeCostPrice = recipeTotalCostPrice(lrecipe);
                decimal recipeSellingPrice = 0;
                bool taxable = false;
                // Takes at most one active rate row. It matches the recipe ID as ProductID, the
                // current month and year, and the default rate name. Its Unit column holds
                // comma-separated daily prices.
                DataSet ds = await HelperClass.GetDataSet1("SELECT TOP 1 SdMonthRates.Unit, GarletorProducts.IsTaxable " +
                                          "FROM SdMonthRates WITH (NOLOCK) " +
                                          "LEFT JOIN GarletorProducts GarletorProducts WITH (NOLOCK) ON SdMonthRates.ProductID=GarletorProducts.ProductID " +
                                          "WHERE SdMonthRates.ProductID=" + lrecipe.RecipeID + " " +
                                          "AND SdMonthRates.MonthVal=" + Methods.GetCurrentDate().Month + " AND SdMonthRates.YearVal=" + Methods.GetCurrentDate().Year + " " +
                                          "AND SdMonthRates.RateNameID=" + RateNameID + " AND SdMonthRates.IsActive=" + DatabaseHandler.SQLBoolean(true), "");
                foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
                {
                    string[] str = DBUtils.SQLObjectGetString(dr[0]).Split(Convert.ToChar(","));
                    // Today's price is picked by day-of-month index, so day 15 reads str[14]. If
                    // no row is found, the price stays 0 and taxable stays false.
                    recipeSellingPrice = Convert.ToDecimal(str[Methods.GetCurrentDate().Day - 1]);
                    taxable = DBUtils.SQLGetObjectBoolean(dr[1]);
                    break;
                }
                // Only mPriceExcl and mGpPercentage from the result are written below.
                GarletorCache.CalculationType totals = GarletorCache.CalculateAmountsFromPriceIncl(recipeSellingPrice, recipeCostPrice, await getTaxPercent(lrecipe.ProductTypeID), taxable);

                // Each totals line puts its label in column 2 and its value in column 3.
                col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, col++, "Recipe Cost Price (Excl.): ");
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, col++, recipeCostPrice);

                row = row + 1;
                col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, col++, "Recipe Selling Price (Incl.): ");
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, col, recipeSellingPrice);

                row = row + 1;
                col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, col++, "Recipe Selling Price (Excl.): ");
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, col, excelView.getCurrencyFormat());
                excelView.setCellValue(row, col, totals.mPriceExcl);

                row = row + 1;
                col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, col++, "Recipe Gross Profit (Excl.): ");
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(row, col, excelView.getCurrencyFormat());
                // Gross profit is price excluding tax minus cost; for example, 40.00 − 25.00 =
                // 15.00.
                excelView.setCellValue(row, col, totals.mPriceExcl - recipeCostPrice);

                row = row + 1;
                col = 2;
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, col++, "Recipe Gross Profit % (Excl.): ");
                excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                // GP% is written as text such as "37.50%", not as a number.
                excelView.setCellValue(row, col, (totals.mGpPercentage.ToString("0.00") + "%"));



                row = row + 1;
                // Collapses everything from groupStart through the GP% row under the recipe title.
                excelView.group(groupStart, row - 1);
            }

            // The first three columns are widened.
            for (int i = 1; i < 4; i++) { excelView.setColWidth(i, 25); }

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }
        /// <summary>
        /// Sums the ingredient cost prices and rounds to two places through a string round trip, so
        /// 1.234 + 2.1 = 3.334 becomes 3.33. A recipe with no products gives 0.
        /// </summary>
        private decimal recipeTotalCostPrice(RecipeStruct pRecipe)
        {
            decimal cost = 0;
            if (pRecipe.Products.Count > 0)
            {
                foreach (var r in pRecipe.Products) { cost = cost + Convert.ToDecimal(r.CostPrice); }
            }
            return Convert.ToDecimal(cost.ToString("0.00"));
        }
        /// <summary>
        /// If several tax rows match, the last one read wins. An empty value, or no rows at all,
        /// gives 0.
        /// </summary>
        private async Task<decimal> getTaxPercent(int productTypeID)
        {
            decimal taxPercent = 0;
            DataSet ds = await HelperClass.GetDataSet1("SELECT Percentage FROM GarletorTaxes sdt WITH (NOLOCK) INNER JOIN SxProductTypeTax sxt WITH (NOLOCK) ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID + " AND sxt.IsMainCategory=" + DatabaseHandler.SQLBoolean(false), "");
            foreach (DataRow dr in HelperClass.GetDataSetTable(ds).Rows)
            {
                taxPercent = (dr[0].ToString().Length > 0) ? decimal.Parse(dr[0].ToString()) : 0;
            }
            return taxPercent;
        }

        /// <summary>
        /// Valid only after RecipeProductsReport has created excelView.
        /// </summary>
        public Byte[] GetBytes()
        {
            return excelView.GetAsStreamBytes();
        }
    }
}
