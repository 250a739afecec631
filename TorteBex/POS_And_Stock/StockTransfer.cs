/*
 * Builds stock transfer reports as spreadsheets and converts them into a ReportModel. Each public
 * report method first calls setupExcel, which creates a fresh sheet, writes the bold header row
 * and leaves mRow on the first data row. It then runs the shared SELECT from setupSelectString
 * with its own WHERE clause and writes one row per transfer. Last, it hands the sheet, header and
 * description list to Converter.ConvertFromExcel. The sheet and the row and column cursors are
 * instance fields shared by setupExcel and the report loops, so setupExcel must run before any
 * data row is written.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;
using BelraBex;
using TorteBex.ReportConverter;
using ClosedXML;

namespace TorteBex.POS_And_Stock
{
    public class StockTransfer
    {
        /// <summary>
        /// Description lines passed to the converter. The list is created once per instance, and
        /// setupExcel appends its two lines to it.
        /// </summary>
        private List<string> mDescription = new List<string>();

        public StockTransfer()
        {
        }

        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based column cursor within the current row.
        /// </summary>
        private int mCol;
        /// <summary>
        /// 1-based row that the next write goes to; row 1 holds the column headers.
        /// </summary>
        private int mRow;
        private string mHeader;

        /// <summary>
        /// Lists transfers recorded at pDate by pUserID. pDate is bound unchanged, so a row matches
        /// only when its TransferDate equals it exactly, time included. The converter gets pDate as
        /// both the start and the end of the period.
        /// </summary>
        public async Task<ReportModel> SelectedStockTransferReport(DateTime pDate, int pUserID)
        {
            setupExcel();

            // The ORDER BY subquery sorts by product name, looked up for each row from SdlProducts
            // by the row's ProductID.
            string SelectString = setupSelectString() + " WHERE TransferDate = @Date  AND UserID = @UserID ORDER BY (SELECT Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdlStockTransfer.ProductID)";
            DBParam DBParam;
            List<DBParam> DBParamCollection = new List<DBParam>();
         
            //Parameters
            DBParam = new DBParam();
            DBParam.Name = "@Date";
            DBParam.DBType = DbType.DateTime;
            DBParam.Value = pDate;
            DBParamCollection.Add(DBParam);

            DBParam = new DBParam();
            DBParam.Name = "@UserID";
            DBParam.DBType = DbType.Int32;
            DBParam.Value = pUserID;
            DBParamCollection.Add(DBParam);
         
            // Row indexes below follow the column order in setupSelectString: 0 date, 1 product, 2
            // units, 3 from area, 4 to area, 5 user.
            DataTable Dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(SelectString, DBParamCollection));
            foreach (DataRow Row in Dt.Rows)
            {
                // Resetting the cursor makes every data row fill columns 1 to 9 under the headers
                // written by setupExcel.
                mCol = 1;

                SdhProductModel lProduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(Row[1]));
                
                //Transfer Date
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(Row[0]));

                mExcelView.setCellValue(mRow, mCol++, lProduct.Name);
                mExcelView.setCellValue(mRow, mCol++, lProduct.Description);
                
                decimal Units = DBUtils.SQLObjectGetDecimal(Row[2]);
                // "0.####" keeps up to four decimals and drops trailing zeros, so 2.5 shows "2.5",
                // 3 shows "3" and 1.23456 shows "1.2346".
                mExcelView.setCellValue(mRow, mCol++, Units.ToString("0.####") + " x " + SdhProduct.GetProductMeasurementString(lProduct));

                mExcelView.setCellValue(mRow, mCol++, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(Row[3])));
                mExcelView.setCellValue(mRow, mCol++, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(Row[4])));
                mExcelView.setCellValue(mRow, mCol++, SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(Row[5])));

                decimal Cost = 0;
                decimal TotalValue = 0;

                //Get Cost price from the ToStorageArea
                ProductCostPrices lProductCosts = GoodsOnHand.GetCostPricesForProducts(new List<int> { lProduct.ProductID}, new List<decimal> { Units }, DBUtils.SQLObjectGetId(Row[4]))[lProduct.ProductID];
                // The cost lookup uses Row[4], the destination area, and the result is indexed by
                // ProductID. An average of zero or less falls back to the product's last price.
                if (lProductCosts.AverageCostPrice <= 0)
                {
                    //Product has probebly been deleted from the destination storage area we therefore get the last price of the product
                    Cost = await SdhProduct.GetProductLastPrice(lProduct.ProductID);
                }
                else
                {
                    Cost = lProductCosts.AverageCostPrice; ;
                }

                // For example, a cost of 12.50 and 4 units give a total of 50.00.
                TotalValue = Cost * Units;

                // Cost and total are written as decimals so the currency format that setupExcel
                // sets on columns 8 and 9 applies to them.
                mExcelView.setCellValue(mRow, mCol, Cost);
                mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

                mExcelView.setCellValue(mRow, mCol, TotalValue);
                mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

                // The row advances only after all nine cells are written.
                mRow++;
            }

            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, pDate, pDate);
        }

        /// <summary>
        /// Lists transfers between two dates, optionally narrowed by area, product, category and
        /// subcategory. Any id of zero or less turns its filter off.
        /// </summary>
        public async Task<ReportModel> StockTransferReport(DateTime pStartDate, DateTime pEndDate, int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
        {
            setupExcel();

            string SelectString = setupSelectString();
            // The area and product clauses are appended only when their id is positive. Category
            // and subcategory are checked per row below against the loaded product instead.
            SelectString = SelectString + " WHERE TransferDate >= @StartDate AND TransferDate <= @EndDate" + (pFromStorageAreaID > 0 ? " AND FromStorageAreaID = @FromStorageAreaID" : "") + (pToStorageAreaID > 0 ? " AND ToStorageAreaID = @ToStorageAreaID" : "") + (pProductID > 0 ? " AND ProductID = @ProductID" : "") + " ORDER BY (SELECT Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdlStockTransfer.ProductID)";
            DBParam DBParam;
            List<DBParam> DBParamCollection = new List<DBParam>();
            
            //Parameters
            DBParam = new DBParam();
            DBParam.Name = "@StartDate";
            DBParam.DBType = DbType.DateTime;
            // The start is truncated to midnight, so a time part on pStartDate does not drop
            // earlier transfers made that day.
            DBParam.Value = pStartDate.Date;
            DBParamCollection.Add(DBParam);

            DBParam = new DBParam();
            DBParam.Name = "@EndDate";
            DBParam.DBType = DbType.DateTime;
            // The end is moved to the last second of its day, so with <= the whole end day is
            // included. An end of 14:30 on any day becomes 23:59:59 on that day.
            DBParam.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
            DBParamCollection.Add(DBParam);

            // These three parameters are added whether or not their clause was appended to the SQL
            // text.
            DBParam = new DBParam();
            DBParam.Name = "@FromStorageAreaID";
            DBParam.DBType = DbType.Int32;
            DBParam.Value = pFromStorageAreaID;
            DBParamCollection.Add(DBParam);

            DBParam = new DBParam();
            DBParam.Name = "@ToStorageAreaID";
            DBParam.DBType = DbType.Int32;
            DBParam.Value = pToStorageAreaID;
            DBParamCollection.Add(DBParam);

            DBParam = new DBParam();
            DBParam.Name = "@ProductID";
            DBParam.DBType = DbType.Int32;
            DBParam.Value = pProductID;
            DBParamCollection.Add(DBParam);

            DataTable Dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(SelectString, DBParamCollection));
            foreach (DataRow Row in Dt.Rows)
            {
                mCol = 1;

                SdhProductModel lProduct = SdhProduct.GetProduct(DBUtils.SQLObjectGetId(Row[1]));
                // A row is kept when the category is zero or less or equals the product's
                // ProductTypeID, and the subcategory is zero or less or equals its SubCategoryID.
                // Skipped rows do not advance mRow, so no blank rows appear.
                if (
                    (
                        pCategoryID <= 0
                        || pCategoryID == lProduct.ProductTypeID
                    )
                    && (
                        pSubCategoryID <= 0 || pSubCategoryID == lProduct.SubCategoryID
                    )
                )
                {
                    //Transfer Date
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(Row[0]));

                    mExcelView.setCellValue(mRow, mCol++, lProduct.Name);
                    mExcelView.setCellValue(mRow, mCol++, lProduct.Description);

                    decimal Units = DBUtils.SQLObjectGetDecimal(Row[2]);
                    mExcelView.setCellValue(mRow, mCol++, Units.ToString("0.####") + " x " + SdhProduct.GetProductMeasurementString(lProduct));

                    mExcelView.setCellValue(mRow, mCol++, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(Row[3])));
                    mExcelView.setCellValue(mRow, mCol++, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(Row[4])));
                    mExcelView.setCellValue(mRow, mCol++, SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(Row[5])));

                    decimal Cost = 0;
                    decimal TotalValue = 0;

                    //Get Cost price from the ToStorageArea
                    ProductCostPrices lProductCosts = GoodsOnHand.GetCostPricesForProducts(new List<int> { lProduct.ProductID }, new List<decimal> { Units }, DBUtils.SQLObjectGetId(Row[4]))[lProduct.ProductID];
                    // Same cost rule as the single-day report: the destination area's average cost
                    // is used, or the product's last price when that average is zero or less.
                    if (lProductCosts.AverageCostPrice <= 0)
                    {
                        //Product has probebly been deleted from the destination storage area we therefore get the last price of the product
                        Cost = await SdhProduct.GetProductLastPrice(lProduct.ProductID);
                    }
                    else
                    {
                        Cost = lProductCosts.AverageCostPrice; ;
                    }

                    // The total is units times the cost chosen above.
                    TotalValue = Cost * Units;

                    mExcelView.setCellValue(mRow, mCol, Cost);
                    mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

                    mExcelView.setCellValue(mRow, mCol, TotalValue);
                    mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

                    // The row advances only for rows that passed the category filter.
                    mRow++;
                }
            }

            // The converter receives the caller's original dates, not the midnight and end-of-day
            // values bound to the query.
            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, pStartDate, pEndDate);
        }

        /// <summary>
        /// Starts a new sheet and writes the nine column headers in row 1, leaving mRow at 2.
        /// Widths, font sizes and formats are set on whole columns, so the data rows written later
        /// inherit them.
        /// </summary>
        private void setupExcel()
        {
            mExcelView = new ClosedXML("Stock Transfer");
            mCol = 1;
            mRow = 1;
            mHeader = "Stock Transfer";

            mDescription.Add("This report generates a list of all stock products that were transferred from one storage area to another using the Transfer Stock function in RES.");
            mDescription.Add("Products included in this report are those, where the transfer date of the product falls between the user specified period.");
          
            // Row 1 is made bold and registered as the column header range before its cells are
            // filled.
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            // This whole-column format shows transfer dates down to the second.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transfer Date");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Name");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Description");

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "No of Units");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "From Storage Area");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "To Storage Area");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // Columns 8 and 9 get the currency format because the report loops write decimal cost
            // values into them.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Avg. Cost per Unit (Excl.)");

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            // The cursor is not advanced after the last header; each report loop resets mCol to 1
            // anyway.
            mExcelView.setCellValue(mRow, mCol, "Total Cost (Excl.)");

            // Moves the cursor to row 2, the first data row.
            mRow++;     
        }

        /// <summary>
        /// The column order here fixes the Row indexes used in both loops. Callers append WHERE and
        /// ORDER BY, so the string must end at the FROM clause. The NOLOCK hint makes SQL Server
        /// read without waiting on locks.
        /// </summary>
        private string setupSelectString()
        {
            return "SELECT TransferDate,ProductID,Units,FromStorageAreaID,ToStorageAreaID,UserID " +
                    " FROM SdlStockTransfer WITH (NOLOCK)";
        }

        
    }
}
