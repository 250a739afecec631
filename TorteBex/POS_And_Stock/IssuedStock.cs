/*
 * Builds the "Issued Stock" spreadsheet report from SdlIssuedStock rows, either for one exact
 * issue time and issuing user or for a date range with an optional receiving-user filter. Both
 * public entry points follow the same order: build the SELECT from getSelectStr, call setupExcel
 * to create the sheet and write the header row, run the query, then pass the table to printReport.
 * printReport writes one sheet row per issued-stock row, converting quantities and costs through
 * product lookups, and adds a grand total at the end. The sheet and the row/col cursor are
 * instance state, so setupExcel must run before printReport on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers.DatabaseInterface;
using Converter = TorteBex.ReportConverter.Converter;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStock
    {
        #region Fields

        /// <summary>
        /// Only IssuedStockReport adds lines here, so the selected-issue report is converted with
        /// an empty description list.
        /// </summary>
        private List<string> mDescriptions = new List<string>();
        private string mHead = "Issued Stock";
        private ClosedXML excelView;
        /// <summary>
        /// Sheet row cursor shared by setupExcel and printReport; setupExcel leaves it at 2, the
        /// first data row.
        /// </summary>
        private int row;
        private int col;

        #endregion


        #region Methods

        public async Task<ReportModel> SelectedIssuedStockReport(DateTime pIssueDate, int pIssueUserID)
        {
            string mAccounts = SdlCache.GetSharedTableName("SdAccounts");
            // Style 120 converts DateIssued to "yyyy-mm-dd hh:mi:ss" text and back, which drops
            // fractional seconds so that @IssueDate can match it exactly to the second.
            string selectStr = getSelectStr() + $" WHERE CONVERT(DATETIME, CONVERT(VARCHAR(19), stock.DateIssued, 120)) = @IssueDate AND stock.UserIDIssued = @UserIDIssued";

            List<DBParam> parameters = new List<DBParam>();

            setupExcel();
            DBParam param = new DBParam { Name = "@IssueDate", DBType = DbType.DateTime, Value = pIssueDate };
            parameters.Add(param);
            param = new DBParam { Name = "@UserIDIssued", DBType = DbType.Int32, Value = pIssueUserID };
            parameters.Add(param);

            DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(selectStr, parameters));
            // The single issue time is passed as both the start and the end of the reported
            // period.
            return await printReport(dataTable, pIssueDate, pIssueDate);
        }

        public async Task<ReportModel> IssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
        {
            // Moves the end to 23:59:59 of the same day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            mDescriptions.Add("This report displays a list of all stock issued within the user specified time period.");
            mDescriptions.Add("Option exists to display stock issued only by a certain employee or all employees.");

            string mAccounts = SdlCache.GetSharedTableName("SdAccounts");
            string selectStr = getSelectStr() + " WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate";

            List<DBParam> parameters = new List<DBParam>();

            setupExcel();

            // Zero or a negative value means all employees, and no receiving-user condition is
            // added.
            if (pEmployee > 0)
                selectStr += " AND ReceivingUserID=" + DBUtils.SQLSetIdStr(pEmployee);

            DBParam param = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            parameters.Add(param);
            param = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            parameters.Add(param);

            DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(selectStr, parameters));
            return await printReport(dataTable, pStartDate, pEndDate);
        }

        private string getSelectStr()
        {
            // printReport reads these columns by index (0 ReceivingUserID to 9 RecipeID), so their
            // order must not change.
            return "SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID," +
                "stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID " +
                "FROM SdlIssuedStock stock WITH (NOLOCK)";
        }

        /// <summary>
        /// Creates a new sheet, writes the nine bold column headers on row 1, and leaves row at 2
        /// so data starts directly below them.
        /// </summary>
        private void setupExcel()
        {
            //Setup Excel sheet
            excelView = new ClosedXML("Issued Stock");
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

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm:ss");
            excelView.setCellValue(row, col, "Date Issued");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");

            row++;
        }

        /// <summary>
        /// Writes one sheet row per data row: columns 1 to 3 hold names, 4 and 5 hold the whole and
        /// fractional quantities, 6 and 7 the storage area and issue time, 8 the cost and 9 the
        /// reason.
        /// </summary>
        private async Task<ReportModel> printReport(DataTable pDatatable, DateTime pStartDate, DateTime pEndDate)
        {
            decimal grandCost = 0;
            decimal subCost = 0;
            foreach (DataRow r in pDatatable.Rows)
            {
                string userName = SdlUser.UserDisplayName(DBUtils.SQLObjectGetId(r[0]));
                SdhProductModel product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(r[1]));
                decimal issuedQuantity = Convert.ToDecimal(r[2]);
                int storageArea = DBUtils.SQLObjectGetId(r[3]);
                string productName = DBUtils.SQLObjectGetString(r[5]);
                decimal productCostPrice = (DBUtils.SQLObjectGetDecimal(r[7]));
                string issueReason = DBUtils.SQLObjectGetString(r[8]);
                int recipeId = DBUtils.SQLObjectGetId(r[9]);

                SdhProductModel recipe = null;

                if(recipeId > 0)
                    recipe = SdhProduct.GetProduct(recipeId);

                decimal fractionQuantity = 0;
                SdhProductModel smallerProduct = null;

                excelView.setCellValue(row, 1, userName);
                // A stored product name takes precedence; the product's current name is used only
                // when the stored one is null or empty.
                excelView.setCellValue(row, 2, String.IsNullOrEmpty(productName) ? product.Name : productName);
                // When the row has a recipe id, that recipe's name is added in brackets after the
                // product description.
                excelView.setCellValue(row, 3, product.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));

                if (product.IsBulkProduct)
                {
                    // For bulk products, MeasurementTypeID 1 divides the quantity by 1000 and 2
                    // divides it by 1000000; any other type leaves it unchanged.
                    if (product.MeasurementTypeID == 1)
                        issuedQuantity = issuedQuantity / 1000;
                    else if (product.MeasurementTypeID == 2)
                        issuedQuantity = issuedQuantity / 1000000;
                }

                // This call receives the quantity, the fraction and the smaller product by ref, so
                // it may change all three before they are rendered and costed.
                SdhProduct.doStockProductFractionUnits(product, ref issuedQuantity, ref fractionQuantity, ref smallerProduct);

                // If the call did not supply a smaller product, the product's SmallUnitsProductID
                // is looked up as a fallback.
                if (smallerProduct == null)
                    smallerProduct = SdhProduct.GetProduct(product.SmallUnitsProductID);

                // When MeasurementTypeID is 0, the whole-unit quantity is shown with its decimals
                // dropped.
                excelView.setCellValue(row, 4, (product.MeasurementTypeID == 0 ? Math.Truncate(issuedQuantity) : issuedQuantity) + " x " + SdhProduct.GetProductMeasurementString(product));
                excelView.setCellValue(row, 6, StorageArea.GetStorageAreaName(storageArea));
                excelView.setCellValue(row, 7, DBUtils.SQLObjectGetDateTime(r[4]).ToString("dd/MM/yyyy HH:mm:ss"));

                // The CostPrice stored on the issued-stock row is used when it is positive;
                // otherwise the product's current CostPrice is used.
                decimal productCost = productCostPrice>0 ? productCostPrice * issuedQuantity : (product.CostPrice * issuedQuantity);

                decimal conversionRate;
                // The fraction cost is added on top of the whole-unit cost. Bulk example: price
                // 10, MeasurementTypeID 1, smaller SalesQuantity 500 and fraction 2 give a rate of
                // 0.5, adding 10 × 0.5 × 2 = 10. Other measurement types keep the rate at 0 and
                // add nothing.
                if (product.IsBulkProduct && smallerProduct != null)
                {
                    conversionRate = 0;
                    if(product.MeasurementTypeID == 1)
                        conversionRate = smallerProduct.SalesQuantity / 1000;
                    else if(product.MeasurementTypeID == 2)
                        conversionRate = smallerProduct.SalesQuantity / 1000000;

                    // The fraction part takes the stored cost too, or the product's cost when
                    // there is none.
                    productCost += smallerProduct != null ? (productCostPrice > 0 ? productCostPrice : product.CostPrice) * (conversionRate * fractionQuantity) : 0;
                }
                else
                    productCost += (smallerProduct != null ? (productCostPrice > 0 ? productCostPrice : product.CostPrice) * (smallerProduct.SalesQuantity * fractionQuantity / (product.SalesQuantity > 0 ? product.SalesQuantity : 1)) : 0);

                grandCost += productCost;
                subCost += productCost;
                excelView.setCellValue(row, 8, productCost);
                excelView.setCellValue(row, 9, issueReason);

                decimal currentStock = await SdhProduct.GetCurrentBalanceInStorageArea(product.ProductID, storageArea, null, null);
                if (!product.IsBulkProduct)
                    currentStock = currentStock / (product.SalesQuantity > 0 ? product.SalesQuantity : 1);
                else
                {
                    if(product.MeasurementTypeID == 1)
                        currentStock = currentStock / 1000;
                    else if(product.MeasurementTypeID == 2)
                        currentStock = currentStock / 1000000;
                }

                // The fraction is shown with up to four decimals followed by the smaller unit's
                // measurement, and the cell is left blank when there is no fraction.
                excelView.setCellValue(row, 5, fractionQuantity > 0 ? fractionQuantity.ToString("0.####") + (smallerProduct != null ? " x " + SdhProduct.GetProductMeasurementString(smallerProduct) : "") : "");

                row++;
            }

            // After the loop, row already points to the first empty row, so two more increments
            // leave two blank rows above the total.
            row++; row++;
            // The grand total is written to the cost column, formatted to two decimal places.
            excelView.setRowFontBold(row); excelView.setCellValue(row, 7, "Grand Total :"); excelView.setCellValue(row, 8, grandCost.ToString("0.00"));


            return Converter.ConvertFromExcel(excelView, mHead, mDescriptions, pStartDate, pEndDate);
        }

        #endregion
    }
}
