/*
 * Builds the "Bottom N Products" sales report as a spreadsheet and returns it as a report model.
 * BottomMoversReport first writes a category caption and three column headers, then runs one
 * grouped query over SdTransactions for the date range. That query returns the N products with the
 * lowest quantity sold. Each result row becomes a product line, and a bold total line follows. The
 * row and col fields are the write cursor and are reset at the start of every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using BelraBex;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;
using Logging;


namespace TorteBex.POS_And_Stock
{
    public class BottomMovers
    {
        /// <summary>
        /// Sheet being filled by the current call; it is replaced on each call to
        /// BottomMoversReport.
        /// </summary>
        private ClosedXML excelView;
        private int row = 0;
        private int col = 0;
             
        /// <summary>
        /// pProducts sets both the TOP count in the query and the header text. pUseMainCat chooses
        /// whether pCategoryID is matched against main categories or selling categories, and a
        /// pCategoryID of 0 or less means no category filter.
        /// </summary>
        public async Task<ReportModel> BottomMoversReport(DateTime pStartDate, DateTime pEndDate , bool pUseMainCat , int pProducts , int pCategoryID)
        {
            // Moves the end to the last second of its day, so the inclusive DateCreated <=
            // @EndDate test covers the whole final day; for example, an end of 14:30 becomes
            // 23:59:59 of that day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            var description = new List<string>();
            var header = "Bottom " + pProducts.ToString() + " Products";

            description.Add("This report displays a list of the least sold products within a specific period, ordered by the least sold products first.");
            description.Add("Products are displayed based on the created date of the charge. The number of products to show on the report can be chosen (e.g. bottom 3 products only).");
            description.Add("Products where the quantity sold is 0 in the selected time period, will not be included in this report.");

            excelView = new ClosedXML("Bottom " + pProducts.ToString() + " Products");
            row = 1;
            col = 1;

            // The caption uses the same category meaning as the WHERE filter built further down,
            // so the two always agree.
            if (pUseMainCat)
            {
                excelView.setCellValue(row, col, "Category - " + (pCategoryID > 0 ? SdhProductType.GetProductTypeDescription(pCategoryID) : "< All >"));
            }
            else
            {
                excelView.setCellValue(row, col, "Category - " + (pCategoryID > 0 ? SdhProductType.GetSalesProductTypeDescription(pCategoryID) : "< All >"));
            }
            excelView.setRowFontBold(row);
            row++;
            // Row 2 is marked as the column header row; data starts on row 3.
            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col = col + 1;
            excelView.setColWidth(col, 8);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            excelView.setCellValue(row, col, "Qty Sold");
            col = col + 1;
            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(4,excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Amount (Excl.)");
            row++;
            col = 1;

            // Result columns by index are 0 ProductID, 1 qty, 2 Amount and 3 AmountExcl (Amount
            // minus Tax1). Only products flagged as stock item, recipe or small product are
            // counted.
            var qry = "SELECT TOP " + pProducts.ToString() + " SdTransactions.ProductID ,SUM(SdTransactions.Quantity) as qty ,SUM(Amount) AS Amount ,SUM(Amount) - SUM(Tax1) AS AmountExcl " +
                    "FROM SdTransactions WITH (NOLOCK)" +
                    "WHERE SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe=" + DatabaseHandler.SQLBoolean(true) + " OR IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + "))";

            var parameters = new List<DBParam>();

            if (pUseMainCat)
            {
                qry += (pCategoryID > 0 ? " AND MainCategoryID=" + DBUtils.SQLSetIdStr(pCategoryID) : "");
            }
            else
            {
                qry += (pCategoryID > 0 ? " AND CategoryID=" + DBUtils.SQLSetIdStr(pCategoryID) : "");
            }
            qry += " AND SdTransactions.DateCreated>=@StartDate AND SdTransactions.DateCreated<=@EndDate ";
            // Leaves out transactions with no storage area, cancelled ones and those on AccountID
            // 1. Sorting by qty and then Amount ascending makes TOP keep the least sold products.
            qry += "AND SdTransactions.StorageAreaID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL AND (AccountID <> 1 OR AccountID IS NULL) " +
                 " GROUP BY SdTransactions.ProductID ORDER BY qty ASC, Amount ASC";

            var p = new DBParam();
            p.Name = "@StartDate";
            p.DBType = DbType.DateTime;
            // The start is cut to midnight so the whole first day is included.
            p.Value = pStartDate.Date;
            parameters.Add(p);

            p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            p.Value = pEndDate;
            parameters.Add(p);

            var cat = new System.Data.DataTable();

            cat = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, parameters));

            var total = 0.0m;

            foreach (DataRow dr in cat.Rows)
            {
                var product = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(dr[0]));

                excelView.setCellValue(row, 1, product.Name);

                // Bulk quantities are scaled before display: divided by 1000 for measurement type
                // 1 and by 1,000,000 otherwise. For example, a stored 2500 with type 1 shows as
                // "2.5 x " plus the measurement string.
                excelView.setCellValue(row, 2, (product.IsBulkProduct ? 
                    product.MeasurementTypeID == 1 ? Convert.ToDecimal(dr.ItemArray[1]) / 1000 : Convert.ToDecimal(dr.ItemArray[1]) / 1000000
                    : Convert.ToDecimal(dr.ItemArray[1])).ToString() + " x " + SdhProduct.GetProductMeasurementString(product));

                // Column 3 and the running total use AmountExcl, the tax-exclusive sum.
                excelView.setCellValue(row, 3,Convert.ToDecimal(dr[3]));

                total += Convert.ToDecimal(dr[3]);

                row++;
            }

            // Leaves one empty row between the last product and the total line.
            row = row + 1;
            excelView.setRowFontBold(row);
            excelView.setCellAlignment(row, 2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 2, "Total :");
            excelView.setCellAlignment(row, 3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(3, excelView.getCurrencyFormat());
            excelView.setCellValue(row, 3, total);

            // Uses the converter overload that supplies an empty sub-header list.
            return ReportConverter.Converter.ConvertFromExcel(excelView, header, description, pStartDate, pEndDate);

        }

    }
}
