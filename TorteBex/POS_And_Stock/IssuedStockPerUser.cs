/*
 * Builds a report of stock issued between two dates, grouped by receiving user, and returns it as
 * a ReportModel. The one async method first writes a bold nine-column header row into the sheet
 * wrapper. It then queries issued-stock rows ordered by the receiving user's first name and writes
 * one row per issue: product, quantities split into whole and smaller units, storage area, date,
 * cost and reason. A running per-user cost is written as a bold subtotal row each time the
 * receiving user's display name changes and once more after the loop, and a grand total row
 * follows. The row and col fields act as a write cursor shared by these steps.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStockPerUser
    {
        /// <summary>
        /// Reassigned at the start of every report call together with the row/col cursor, so two
        /// overlapping calls on one instance would write into the same sheet and cursor.
        /// </summary>
        ClosedXML excelView;
        int row, col;

        public IssuedStockPerUser() { }

        /// <summary>
        /// Both dates are widened to whole days, so the range covers the start day's midnight
        /// through the end day's last second.
        /// </summary>
        public async Task<ReportModel> IssuedStockPerUserReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> reportDesc = new List<string>();
            string reportName = "Issued Stock Per User";
            reportDesc.Add("This report displays a list of all stock issued within the user specified time period.");

            excelView = new ClosedXML(reportName);

            // The cursor is 1-based; row 1 holds the headers and col advances once per header
            // block below.
            row = 1; col = 1;

            //Headers 1
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            //Column 1
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");

            //Column 2
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            
            //Column 3
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");

			//Column 4
			col++;
			excelView.setColWidth(col, 19);
			excelView.setColFontSize(col, 8);
			excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
			excelView.setCellValue(row, col, "Master Quantity Issued");

			//Column 5
			col++;
			excelView.setColWidth(col, 19);
			excelView.setColFontSize(col, 8);
			excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
			excelView.setCellValue(row, col, "Smaller Quantity Issued");

			//Column 6
			col++;
			excelView.setColWidth(col, 16);
			excelView.setColFontSize(col, 8);
			excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
			excelView.setCellValue(row, col, "Storage Area");

			//Column 7
			col++;
			excelView.setColWidth(col, 19);
			excelView.setColFontSize(col, 8);
			excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
			// This format applies to the date column. The data rows write the date as preformatted
			// text, though.
			excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
			excelView.setCellValue(row, col, "Date Issued");

			//Column 8
			col++;
			excelView.setColWidth(col, 12);
			excelView.setColFontSize(col, 8);
			excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
			// Column 8 carries both item costs and user subtotals, so it gets the currency format
			// and right alignment.
			excelView.setColFormat(col, excelView.getCurrencyFormat());
			excelView.setCellValue(row, col, "Total Cost Price");

            //Column 9
            col++;
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");
            
            // Data rows start on row 2, directly under the headers.
            row++;

            // Ordering by the user's first name and then by ReceivingUserID keeps all rows of one
            // user together, which the subtotal logic below relies on. Ties on first name are
            // split by ID.
            string querySQL = "SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID FROM GarletorIssuedStock as stock WITH (NOLOCK) WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate" +
            " ORDER BY (SELECT FirstName FROM SdUsers WITH (NOLOCK) WHERE UserID = stock.ReceivingUserID), stock.ReceivingUserID";

            List<Infrastructure.Common.Structs.DBParam> parameters = new List<Infrastructure.Common.Structs.DBParam>();
            parameters.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
            // Example: an end date at 00:00, plus one day and minus one second, gives 23:59:59 of
            // that same day. This makes the upper bound cover the whole end day.
            parameters.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });

            DataSet dataSet = await HelperClass.GetDataSet2(querySQL, parameters);
            DataTable SQLTemp = HelperClass.GetDataSetTable(dataSet);
            // An empty lastUser means no group has started yet, so the first data row does not
            // trigger a subtotal.
            string lastUser = "";

            decimal usersTotal = 0, grandTotal = 0;
            foreach (DataRow dataRow in SQLTemp.Rows)
            {
                // Column indexes follow the SELECT order: 0 user, 1 product, 2 quantity, 3 storage
                // area, 4 date, 5 name, 7 cost, 8 reason, 9 recipe.
                string receivingUserName = BelraBex.GarletorUser.UserDisplayName(DBUtils.SQLObjectGetId(dataRow[0]));
                SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dataRow[1]));
                decimal quantity = Convert.ToDecimal(dataRow[2]);
                int storageAreaId = DBUtils.SQLObjectGetId(dataRow[3]);
                string prodName = DBUtils.SQLObjectGetString(dataRow[5]);
                decimal costPriceOverride = DBUtils.SQLObjectGetDecimal(dataRow[7]);
                string issueReason = DBUtils.SQLObjectGetString(dataRow[8]);
                int recipeId = DBUtils.SQLObjectGetId(dataRow[9]);

                // The recipe is loaded only for a positive recipeId and is shown in parentheses
                // after the description.
                SdhProductModel recipe = null;
                if (recipeId > 0)
                {
                    recipe = SdhProduct.GetProduct(recipeId);
                }

                // The subtotal goes on the current empty row and the cursor then jumps two rows,
                // leaving one blank line before the next user's first item.
                if (receivingUserName != lastUser && !String.IsNullOrEmpty(lastUser))
                {
                    excelView.setRowFontBold(row);  //current row
                    excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);//current position
                    excelView.setCellValue(row, 7, lastUser + " Total :");
                    excelView.setCellValue(row, 8, usersTotal);
                    usersTotal = 0;
                    row += 2;   //skip to next line
                }

                decimal boxQuantity = 0;
                SdhProductModel boxProduct = null;
                excelView.setCellValue(row, 1, receivingUserName);
                // The name saved with the issue record takes precedence, and the product's current
                // name is used only when that is empty.
                excelView.setCellValue(row, 2, String.IsNullOrEmpty(prodName) ? product.Name : prodName);
                excelView.setCellValue(row, 3, product.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));

                // For bulk products the stored quantity is scaled down by measurement type. For
                // example, 2500 with type 1 becomes 2.5, and with type 2 becomes 0.0025.
                if (product.IsBulkProduct)
                {                    
                    if (product.MeasurementTypeID == 1)
                    {
                        quantity /= 1000;
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        quantity /= 1000000;
                    }
                }

                // The quantity and box values are passed by reference. Afterwards the code reads
                // quantity as the whole part and boxQuantity/boxProduct as the smaller-unit
                // remainder.
                SdhProduct.doStockProductFractionUnits(product, ref quantity, ref boxQuantity, ref boxProduct);

                // When no smaller-unit product came back, the product's SmallUnitsProductID is
                // loaded so the remainder column can still be labelled.
                if (boxProduct == null)
                {
                    boxProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);
                }

                // Measurement type 0 is shown truncated to a whole count, so 3.0 prints as "3".
                // Other types keep their fraction.
                excelView.setCellValue(row, 4, (product.MeasurementTypeID == 0 ? Math.Truncate(quantity) : quantity).ToString() + " x " + SdhProduct.GetProductMeasurementString(product));                
                // Left blank when there is no remainder. Otherwise "0.####" prints up to four
                // decimals, so 1.5 shows as "1.5".
                excelView.setCellValue(row, 5, boxQuantity > 0 ? boxQuantity.ToString("0.####") + (boxProduct != null ? " x " + SdhProduct.GetProductMeasurementString(boxProduct) : "") : "");

                excelView.setCellValue(row, 6, StorageArea.GetStorageAreaName(storageAreaId));
                excelView.setCellValue(row, 7, (DBUtils.SQLObjectGetDateTime(dataRow[4])).ToString("dd/MM/yyyy  HH:mm"));

                // A positive stored cost price overrides the product's current cost price for the
                // whole-unit part.
                decimal itemTotal = costPriceOverride > 0 ? (costPriceOverride * quantity) : (product.CostPrice * quantity);

                // The smaller-unit remainder is priced like the whole part: at the override price,
                // or at the product's cost price when there is none.
                if (product.IsBulkProduct && boxProduct != null)
                {
                    // The smaller unit's SalesQuantity is scaled by the same divisor as the bulk
                    // quantity. For example, 250 with type 1 becomes 0.25, and a remainder of 2
                    // adds 0.5 units at the chosen price.
                    decimal smallSalesQuantity = 0;

                    if (product.MeasurementTypeID == 1)
                    {
                        smallSalesQuantity = boxProduct.SalesQuantity / 1000;
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        smallSalesQuantity = boxProduct.SalesQuantity / 1000000;
                    }

                    itemTotal += boxProduct != null ? ((costPriceOverride > 0 ? costPriceOverride : product.CostPrice) * (smallSalesQuantity * boxQuantity)) : 0;
                }
                else
                {
                    // The remainder is turned into a fraction of one whole unit, with a divisor of
                    // 1 when SalesQuantity is not positive. For example, box SalesQuantity 1 × 6 /
                    // 12 gives 0.5, so a price of 10 adds 5.
                    itemTotal += boxProduct != null ? ((costPriceOverride > 0 ? costPriceOverride : product.CostPrice) * (boxProduct.SalesQuantity * boxQuantity / (product.SalesQuantity > 0 ? product.SalesQuantity : 1))) : 0;
                }

                // The same item cost feeds both the current user's subtotal and the grand total.
                usersTotal += itemTotal;
                grandTotal += itemTotal;

                excelView.setCellValue(row, 8, itemTotal);
                excelView.setCellValue(row, 9, issueReason);

                decimal quantityIssued = await SdhProduct.GetCurrentBalanceInStorageArea(product.ProductID, storageAreaId);

                if (product.IsBulkProduct == false)
                {
                    quantityIssued = quantityIssued / (product.SalesQuantity > 0 ? product.SalesQuantity : 1);
                }
                else
                {
                    if (product.MeasurementTypeID == 1)
                    {
                        quantityIssued = quantityIssued / 1000;
                    }
                    else if (product.MeasurementTypeID == 2)
                    {
                        quantityIssued = quantityIssued / 1000000;
                    }
                }

                SdhProduct.doStockProductFractionUnits(product, ref quantityIssued, ref boxQuantity, ref boxProduct);

                lastUser = receivingUserName;
                row++;

                // Clean up
                receivingUserName = null;
                product = null;
                boxProduct = null;
            }

            // Print the last total if there were rows
            if (SQLTemp.Rows.Count > 0)
            {
                excelView.setRowFontBold(row);  //current row
                excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);//current position
                excelView.setCellValue(row, 7, lastUser + " Total :");
                excelView.setCellValue(row, 8, usersTotal);
            }

            // The two increments move past the last subtotal row and leave one blank row. With no
            // data rows at all, the grand total lands on row 4.
            row++;
            row++;

            // Print final total
            excelView.setRowFontBold(row);  //current row
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);//current position
            excelView.setCellValue(row, 8, grandTotal.ToString("0.00"));

            // The finished sheet is passed to the converter together with the name, description
            // and original date range, and its result is the method's return value.
            ReportModel viewModel = ReportConverter.Converter.ConvertFromExcel(excelView, reportName, reportDesc, pStartDate, pEndDate);

            return viewModel;
        }
    }
}
