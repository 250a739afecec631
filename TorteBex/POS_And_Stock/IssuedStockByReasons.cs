/*
 * Builds a nine-column spreadsheet of stock issued between two dates, optionally limited to one
 * reason, and turns it into a ReportModel. It writes a bold header row, queries issued-stock rows
 * sorted by reason and then product name, and writes one line per row with product details,
 * converted quantities, storage area, date and cost. Because the rows arrive grouped by reason, a
 * subtotal line is written each time the reason changes and once after the last row, followed by a
 * grand total. The row and col fields are the write cursor that every step of the method advances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStockByReasons
    {
        /// <summary>
        /// Created anew on each call, so each report gets its own sheet.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Current sheet row; reset to 1 at the start of each call and advanced as header, data,
        /// subtotal and total lines are written.
        /// </summary>
        private int row;
        private int col;

        public async Task<ReportModel> IssuedStockByReasonsReport(DateTime pStartDate, DateTime pEndDate, String pReason)
        {
            String vSheetName = "Issued Stock By Reason";
            List<String> vDescTexts = new List<string> { "This report displays a list of all stock issued within the user specified time period.",
                                                            "Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock.",
                                                            "Option exists to select one or all reasons, grouped accordingly."};

            // Row 1 becomes the bold header row, and each block below sets one column's width,
            // font size, alignment and heading before moving col to the next column.
            excelView = new ClosedXML(vSheetName);
            row = 1;
            col = 1;
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");
            col++;

            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Master Quantity Issued");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Smaller Quantity Issued");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;

            excelView.setColWidth(col, 15);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
            excelView.setCellValue(row, col, "Date Issued");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Only the cost column is right-aligned and currency-formatted, which matches the
            // decimal subtotals later written into column 8.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");

            row++;

            List<Infrastructure.Common.Structs.DBParam> vSqlParams = new List<Infrastructure.Common.Structs.DBParam>();
            // A given reason is trimmed and its straight apostrophes replaced with typographic
            // ones, so the LIKE match only finds reasons stored that way; an empty or null reason
            // becomes the SQL wildcard "%", which matches every reason.
            if (!string.IsNullOrEmpty(pReason))
            {
                pReason = pReason.Trim();
                pReason = pReason.Replace("'", "’");
            }
            else
            {
                pReason = "%";
            }
            // The subquery joins first and last name with ISNULL so a missing part gives an empty
            // string rather than a null name. Both date bounds are inclusive. Ordering by Reason
            // is what keeps each reason's rows together for the subtotals below.
            String vGetSearch = @"SELECT (SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '')FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = stock.ReceivingUserID) AS ReceivingUser,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID " +
            "FROM SdlIssuedStock as stock WITH (NOLOCK) WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate AND stock.Reason Like @Reason ORDER BY stock.Reason, stock.ProductName";
            vSqlParams.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate });
            vSqlParams.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });
            vSqlParams.Add(new Infrastructure.Common.Structs.DBParam() { Name = "@Reason", DBType = DbType.String, Value = pReason });

            DataSet dsData = await HelperClass.GetDataSet2(vGetSearch, vSqlParams);
            DataTable vData = HelperClass.GetDataSetTable(dsData);

            String vReason = "";
            decimal vTotal = 0;
            decimal vGrandTotal = 0;
            foreach (DataRow dataRow in vData.Rows)
            {
                // Indexes follow the SELECT column order (index 6, Measurement, is not read), so
                // any change to the query's column list must be mirrored here.
                String vReceivingUser = DBUtils.SQLObjectGetString(dataRow[0]);
                SdhProductModel mproduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dataRow[1]));
                decimal vQuantity = Convert.ToDecimal(dataRow[2]);
                int vStorageID = DBUtils.SQLObjectGetId(dataRow[3]);
                DateTime vDateIssued = DBUtils.SQLObjectGetDateTime(dataRow[4]);
                String vProdName = DBUtils.SQLObjectGetString(dataRow[5]);
                // This is the cost price stored on the issued-stock row; when it is zero or less,
                // the product's own cost price is used instead.
                decimal vConvert = DBUtils.SQLObjectGetDecimal(dataRow[7]);
                String vReason2 = DBUtils.SQLObjectGetString(dataRow[8]);
                int vRecipeID = DBUtils.SQLObjectGetId(dataRow[9]);
                SdhProductModel mrecipe = null;
                if (vRecipeID > 0)
                {
                    mrecipe = SdhProduct.GetProduct(vRecipeID);
                }
                // Checking the row stops a subtotal before the first row, which is written at row
                // 2.
                if (vReason2 != vReason && row > 2)
                {
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, 8, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, 7, vReason + " Total :");
                    excelView.setCellValue(row, 8, vTotal);
                    vTotal = 0;
                    row += 2;
                }
                vReason = vReason2;

                decimal vConvertQuantity = 0;
                SdhProductModel largestUnit = null;

                excelView.setCellValue(row, 1, vReceivingUser);
                // The name saved on the issue row takes priority, and the current product name is
                // used only when it is empty.
                excelView.setCellValue(row, 2, String.IsNullOrEmpty(vProdName) ? mproduct.Name : vProdName);
                // Issues linked to a recipe show the recipe name in brackets after the
                // description.
                excelView.setCellValue(row, 3, mproduct.Description + (mrecipe != null ? " (" + mrecipe.Name + ")" : ""));
                // Bulk quantities are scaled down by 1000 for measurement type 1 and by 1000000
                // for type 2, e.g. 2500 becomes 2.5.
                if (mproduct.IsBulkProduct)
                {
                    if (mproduct.MeasurementTypeID == 1)
                        vQuantity = vQuantity / 1000;
                    else if (mproduct.MeasurementTypeID == 2)
                        vQuantity = vQuantity / 1000000;
                }
                // This may change vQuantity and fill vConvertQuantity and largestUnit, which the
                // quantity and cost columns below depend on.
                SdhProduct.doStockProductFractionUnits(mproduct, ref vQuantity, ref vConvertQuantity, ref largestUnit);

                // When no larger unit was set, the product's small-units product supplies the unit
                // label for column 5.
                if (largestUnit == null)
                    largestUnit = SdhProduct.GetProduct(mproduct.SmallUnitsProductID);

                // Measurement type 0 shows whole units only, e.g. 3.7 is shown as 3.
                excelView.setCellValue(row, 4, (mproduct.MeasurementTypeID == 0 ? Math.Truncate(vQuantity) : vQuantity) + " x " + SdhProduct.GetProductMeasurementString(mproduct));

                // Column 5 stays blank unless there is a converted quantity; "0.####" shows at
                // most four decimals, e.g. 1.50 as "1.5".
                excelView.setCellValue(row, 5, vConvertQuantity > 0 ? vConvertQuantity.ToString("0.####") + (largestUnit != null ? " x " + SdhProduct.GetProductMeasurementString(largestUnit) : "") : "");
                excelView.setCellValue(row, 6, StorageArea.GetStorageAreaName(vStorageID));
                excelView.setCellValue(row, 7, vDateIssued.ToString("dd/MM/yyyy  HH:mm"));

                // Base cost is the unit cost times the quantity as it stands after the
                // fraction-unit call, e.g. 4 × 2.5 = 10.
                decimal vTotalPrice = vConvert > 0 ? vConvert * vQuantity : mproduct.CostPrice * vQuantity;
                if (mproduct.IsBulkProduct && largestUnit != null)
                {
                    decimal vMainUnitQuantity = 0;
                    if (mproduct.MeasurementTypeID == 1)
                        vMainUnitQuantity = largestUnit.SalesQuantity / 1000;
                    else if (mproduct.MeasurementTypeID == 2)
                        vMainUnitQuantity = largestUnit.SalesQuantity / 1000000;

                    vTotalPrice += largestUnit != null ? (vConvert > 0 ? vConvert : mproduct.CostPrice) * (vMainUnitQuantity * vConvertQuantity) : 0;
                }
                else
                    vTotalPrice += largestUnit != null ? (vConvert > 0 ? vConvert : mproduct.CostPrice) * ((decimal)largestUnit.SalesQuantity * vConvertQuantity / (mproduct.SalesQuantity > 0 ? (decimal)mproduct.SalesQuantity : 1)) : 0;

                // Each line's cost feeds both the current reason's subtotal and the grand total.
                vTotal += vTotalPrice;
                vGrandTotal += vTotalPrice;
                excelView.setCellValue(row, 8, vTotalPrice);
                excelView.setCellValue(row, 9, vReason2);

                decimal balance = await SdhProduct.GetCurrentBalanceInStorageArea(mproduct.ProductID, vStorageID);
                if (!mproduct.IsBulkProduct)
                    balance /= mproduct.SalesQuantity > 0 ? mproduct.SalesQuantity : 1;
                else if (mproduct.MeasurementTypeID == 1)
                    balance = balance / 1000;
                else if (mproduct.MeasurementTypeID == 2)
                    balance = balance / 1000000;

                SdhProduct.doStockProductFractionUnits(mproduct, ref balance, ref vConvertQuantity, ref largestUnit);

                vReason = vReason2;
                row++;

                mproduct = null;
                mrecipe = null;
                largestUnit = null;
            }
            // The last group never meets a change of reason, so its subtotal is written here; with
            // no rows this is skipped.
            if (vData.Rows.Count > 0)
            {
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, 8, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(row, 7, vReason + " Total :");
                excelView.setCellValue(row, 8, vTotal);
            }
            row += 1;

            // The two increments leave a blank line, so with no data the grand total lands on row
            // 4.
            row += 1;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellAlignment(row, 8, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // The grand total is written as text with two decimals rather than as a
            // currency-formatted number.
            excelView.setCellValue(row, 8, vGrandTotal.ToString("0.00"));

            // The converter receives the sheet together with its name, the description lines and
            // the date range.
            ReportModel mdl = Converter.ConvertFromExcel(excelView, vSheetName, vDescTexts, pStartDate, pEndDate);
            return mdl;
        }
    }
}
