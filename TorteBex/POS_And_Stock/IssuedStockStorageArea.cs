/*
 * Builds a spreadsheet report of stock issued between two dates, optionally limited to one storage
 * area, and converts it into a ReportModel. A nine-column header row is written first. The
 * issued-stock rows are then read in storage-area order, so a subtotal row can be written each
 * time the storage area changes. Each row's quantity is split into whole and smaller units before
 * its cost is worked out, and every cost feeds both the running storage-area subtotal and the
 * grand total written at the end. The sheet position lives in the row and col fields, which each
 * call resets.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStockStorageArea
    {
        /// <summary>
        /// Sheet being built; a new one is created on every report call, and the converter reads it
        /// at the end.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Next sheet row to write; the data loop refers to it as this.row because its own DataRow
        /// variable is also named row.
        /// </summary>
        private int row;
        private int col;

        /// <summary>
        /// pStorageAreaID of -1 or lower includes every storage area; both dates are widened to
        /// whole days, so issues on the end date are included.
        /// </summary>
        public async Task<ReportModel> IssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID)
        {
            var heading = "Issued Stock By Storage Area";
            var description = new List<string>();
            description.Add("This report displays a list of all stock issued within the user specified time period.");
            description.Add("Option exists to display stock issued by storage areas.");
            excelView = new ClosedXML("Issued Stock By Storage Area");
            // Headers take row 1 from column 1 onward; each block below sets width, font size,
            // alignment and sometimes a number format for the whole column before writing its
            // title.
            this.row = 1;
            this.col = 1;
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;
            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;
            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Master Quantity Issued");
            col++;
            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Smaller Quantity Issued");
            col++;
            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;
            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            // Column 7 shows issue timestamps and also carries the storage-area total labels.
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
            excelView.setCellValue(row, col, "Date Issued");
            col++;
            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Distributed);
            // Column 8 holds each row's cost and the storage-area subtotals, hence the currency
            // format.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");
            row++;

            var query = "SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,"
                    + "stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID "
                    + "FROM GarletorIssuedStock as stock WITH (NOLOCK) "
                    + "WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate";
            if (pStorageAreaID > -1)
            {
                query += " AND stock.StorageAreaID=" + DBUtils.SQLSetIdStr(pStorageAreaID);
            }
            // The ordering is required: the loop only detects a change between consecutive rows,
            // so unordered rows would produce several partial subtotals for the same area.
            query += " ORDER BY stock.StorageAreaID";
            var dbParams = new System.Collections.Generic.List<DBParam>();

            //Param for the Start Date
            var param = new DBParam
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date
            };
            dbParams.Add(param);

            //Param for the End Date
            param = new DBParam
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate.Date.AddDays(1).AddSeconds(-1)
            };
            dbParams.Add(param);
            var DataSet = await HelperClass.GetDataSet2(query, dbParams);
            var DataTable = HelperClass.GetDataSetTable(DataSet);

            //Create the report totals
            decimal subTotal = 0;
            // subTotal resets at each storage-area break while totalCosts keeps every row;
            // storageAreaID starts at -1 so no subtotal is written before the first row.
            decimal totalCosts = 0;
            int storageAreaID = -1;
            foreach (DataRow row in DataTable.Rows)
            {
                // Columns are read by position, so these indexes must stay in step with the SELECT
                // list above.
                var receivingUser = GarletorUser.UserDisplayName(DBUtils.SQLObjectGetId(row[0]));
                var product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(row[1]));
                var quantity = Convert.ToDecimal(row[2]);
                var storageArea = DBUtils.SQLObjectGetId(row[3]);
                var productName = DBUtils.SQLObjectGetString(row[5]);
                var costPrice = DBUtils.SQLObjectGetDecimal(row[7]);
                var reason = DBUtils.SQLObjectGetString(row[8]);
                var recipeID = DBUtils.SQLObjectGetId(row[9]);
                // A recipe is loaded only for positive recipe IDs and only adds its name in
                // brackets to the description column.
                SdhProductModel recipe = null;
                if (recipeID > 0)
                {
                    recipe = SdhProduct.GetProduct(recipeID);
                }

                //Storage Area Total
                if (storageArea != storageAreaID && storageAreaID >= 0)
                {
                    excelView.setRowFontBold(this.row);
                    excelView.setCellAlignment(this.row, 8, XLDrawingHorizontalAlignment.Distributed);
                    excelView.setCellValue(this.row, 7, StorageArea.GetStorageAreaName(storageAreaID) + " Total :");
                    excelView.setCellValue(this.row, 8, subTotal);
                    subTotal = 0;
                    this.row += 2;
                }
                storageAreaID = storageArea;
                excelView.setCellAlignment(this.row, 7, XLDrawingHorizontalAlignment.Left);

                decimal fractionQuantity = 0;
                SdhProductModel smallerSizeProduct = null;
                excelView.setCellValue(this.row, 1, receivingUser);
                // The name stored with the issue record wins; the product's current name is used
                // only when that is empty.
                excelView.setCellValue(this.row, 2, string.IsNullOrEmpty(productName) ? product.Name : productName);
                excelView.setCellValue(this.row, 3, product.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));
                // Bulk gram quantities are divided by 1000 before splitting, so 2500 becomes 2.5.
                if (product.IsBulkProduct)
                {
                    if (product.MeasurementTypeID == (int)MeasurementTypes.Grams)    //grams
                        quantity /= 1000;
                    else if (product.MeasurementTypeID == (int)MeasurementTypes.Milliliters)  //milliliters
                        quantity /= 1000000;
                }
                // quantity, fractionQuantity and smallerSizeProduct are passed by reference, so
                // the values written to columns 4 and 5 are the ones this call leaves; if it
                // leaves no smaller product, the product's SmallUnitsProductID is looked up
                // instead.
                SdhProduct.doStockProductFractionUnits(product, ref quantity, ref fractionQuantity, ref smallerSizeProduct);
                if (smallerSizeProduct == null) smallerSizeProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);

                // Unit-measured products show only the whole part of the quantity; other types
                // show it unchanged.
                excelView.setCellValue(this.row, 4, (product.MeasurementTypeID == (int)MeasurementTypes.Units ? Math.Truncate(quantity) : quantity) + " x " + SdhProduct.GetProductMeasurementString(product));
                // Column 5 stays empty unless the fraction is positive, which is printed with up
                // to four decimals.
                excelView.setCellValue(this.row, 5, fractionQuantity > 0 ? fractionQuantity.ToString("0.####") + (smallerSizeProduct != null ? " x " + SdhProduct.GetProductMeasurementString(smallerSizeProduct) : "") : "");
                excelView.setCellValue(this.row, 6, StorageArea.GetStorageAreaName(storageArea));
                excelView.setCellValue(this.row, 7, DBUtils.SQLObjectGetDateTime(row[4]));
                excelView.setCellFormat(this.row, 7, "dd/MM/yyyy HH:mm");
                //use the issued cost price when set, otherwise the product cost price
                decimal costNum = (costPrice > 0 ? costPrice * quantity : product.CostPrice * quantity);
                // Non-bulk fractions are priced relative to the product's SalesQuantity (1 when
                // not positive): cost 24, whole quantity 2, product SalesQuantity 12, smaller
                // SalesQuantity 1 and fraction 3 give 48 + 24 × 3/12 = 54.
                if (product.IsBulkProduct && smallerSizeProduct != null)
                {
                    decimal bulkMeasurementToUnitsFormat = 0;   //g and ml are converted to units value
                    if (product.MeasurementTypeID == (int)MeasurementTypes.Grams)    //grams
                        bulkMeasurementToUnitsFormat = smallerSizeProduct.SalesQuantity / 1000;
                    else if (product.MeasurementTypeID == (int)MeasurementTypes.Milliliters)  //milliliters
                        bulkMeasurementToUnitsFormat = smallerSizeProduct.SalesQuantity / 1000000;
                    // For bulk grams the fraction is priced per smaller SalesQuantity/1000: cost
                    // 10, smaller SalesQuantity 500 and fraction 2 add 10 × 0.5 × 2 = 10.
                    costNum += smallerSizeProduct != null ? (costPrice > 0 ? costPrice : product.CostPrice) * (bulkMeasurementToUnitsFormat * fractionQuantity) : 0;
                }
                else
                    costNum += smallerSizeProduct != null ? (costPrice > 0 ? costPrice : product.CostPrice) * (smallerSizeProduct.SalesQuantity * fractionQuantity / (product.SalesQuantity > 0 ? product.SalesQuantity : 1)) : 0;

                // Each row's cost feeds both the current area's subtotal and the grand total.
                subTotal += costNum;

                totalCosts += costNum;

                excelView.setCellValue(this.row, 8, costNum);
                excelView.setCellValue(this.row, 9, reason);

                //Stock display quantity, fractions
                var stockBal = await SdhProduct.GetCurrentBalanceInStorageArea(product.ProductID, storageArea);
                stockBal = !product.IsBulkProduct ? stockBal / (product.SalesQuantity > 0 ? product.SalesQuantity : 1) :
                            (product.MeasurementTypeID == (int)MeasurementTypes.Grams) ? stockBal / 1000 :     //grams to kg
                            (product.MeasurementTypeID == (int)MeasurementTypes.Milliliters) ? stockBal / 1000000 : stockBal;  //milliliters converted to l

                SdhProduct.doStockProductFractionUnits(product, ref stockBal, ref fractionQuantity, ref smallerSizeProduct);

                this.row++;
            }
            //Last Storage Area Total
            if (DataTable.Rows.Count > 0)
            {
                // The last area's subtotal is written here because the loop only writes one on a
                // change; with no rows nothing is written.
                excelView.setRowFontBold(this.row);
                excelView.setCellAlignment(this.row, 8, XLDrawingHorizontalAlignment.Distributed);
                excelView.setCellValue(this.row, 7, StorageArea.GetStorageAreaName(storageAreaID) + " Total :");
                excelView.setCellValue(this.row, 8, subTotal);
            }
            //Grand Total
            this.row++;
            // Two increments leave one blank row between the last subtotal and the grand total.
            this.row++;
            excelView.setRowFontBold(this.row);
            excelView.setCellValue(this.row, 7, "Grand Total :");
            // The grand total is written as text formatted to two decimals, unlike the numeric
            // subtotals above it.
            excelView.setCellValue(this.row, 8, totalCosts.ToString("0.00"));

            // The heading, description and requested dates travel with the sheet into the
            // converted report.
            return ReportConverter.Converter.ConvertFromExcel(excelView, heading, description, pStartDate, pEndDate);
        }
    }
}
