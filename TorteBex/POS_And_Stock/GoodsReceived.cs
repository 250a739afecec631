/*
 * Builds a "Goods Received" Excel-style report from goods-received header and detail rows in the
 * database, then converts it to a ReportModel. The two public entry points fetch header rows,
 * either for one order by number or for a filtered date range, and fetch detail rows. Both tables
 * then go to printReport. printReport walks the header rows. For each header that has detail
 * lines, it writes a labelled header block followed by the matching detail lines, pairing them by
 * order number. Cell positions come from the instance fields row and col, which printReport resets
 * and advances as it writes, so one instance should not build two reports at once.
 */
using ClosedXML;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Holds the sheet being built and the write cursor between the steps of printReport; the query
    /// helpers share no state with it.
    /// </summary>
    public class GoodsReceived
    {
        /// <summary>
        /// The sheet for the report being built; printReport replaces it with a new instance on
        /// each call and finally passes it to the report converter.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// Current 1-based write position in the sheet; printReport moves row down as it writes
        /// each block and resets col to 1 at the start of each labelled row.
        /// </summary>
        int row, col;
        /// <summary>
        /// Report for one order: the header and the details are both filtered by the trimmed order
        /// number, so pOrderNumber must not be null.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> SelectedGoodsReceivedReport(string pOrderNumber)
        {
            var dtHeader = await getSelectedHeaderData(pOrderNumber);
            var dtDetails = await getDetailData(null, pOrderNumber);
            // The current date is passed as both start and end date, since a single order has no
            // selected period.
            var startDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            // Printing style
            return printReport(dtHeader, dtDetails, startDate, startDate, true);
        }
        /// <summary>
        /// Builds the report for a date range. pLordaliaVariance false leaves out orders whose number
        /// starts with "LORDALIA VARIANCE". pEmployee above zero limits the report to one receiving
        /// user. pByDate sorts by receive time, otherwise by supplier name.
        /// </summary>
        public async Task<ReportModel> GoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pLordaliaVariance, int pEmployee, bool pFilterByDateCreated)
        {
            // The header query carries all the filters: date range, variance exclusion, employee
            // and sort order.
            var dtHeader = await getHeaderData(pLordaliaVariance, pByDate, pStartDate, pEndDate, pFilterByDateCreated,pEmployee);
            // Details are filtered only by the variance flag, not by date or employee; printReport
            // shows only those whose order number matches a fetched header, so extra detail rows
            // are read but never shown.
            var dtDetails = await getDetailData(pLordaliaVariance);
            // Printing style
            return printReport(dtHeader, dtDetails, pStartDate, pEndDate, false);
        }
        /// <summary>
        /// Uses the shared header SELECT with a single order-number condition; the result has no
        /// ORDER BY.
        /// </summary>
        private async Task<DataTable> getSelectedHeaderData(string pOrderNumber)
        {
            var suppliersTbl=GarletorCache.GetSharedTableName("SdAccounts");
            var paramsl = new List<DBParam>();
            var sqlwhere = " WHERE OrderNumber = @OrderNumber";
            var sql = getHeaderSelectStr() + sqlwhere;
            // Surrounding spaces are trimmed from the order number before it is bound as a
            // parameter.
            DBParam param = new DBParam { Name = "@OrderNumber", DBType = DbType.String, Value = pOrderNumber.Trim() };
            paramsl.Add(param);
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql,paramsl));
        }
        private async Task<DataTable> getHeaderData(bool pLordaliaVariance, bool pByDate, DateTime pStartDate, DateTime pEndDate, bool pFilterByDateCreated, int pEmployee)
        {
            var suppliersTbl = GarletorCache.GetSharedTableName("SdAccounts");
            var paramsl = new List<DBParam>();
            var sqlwhere = " WHERE "+createHeaderWhereStr(pLordaliaVariance, pByDate, pStartDate, pEndDate, pFilterByDateCreated, pEmployee);
            var sql = getHeaderSelectStr() + sqlwhere;

            // The start is moved to midnight of its day so the whole first day is included.
            DBParam param = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            paramsl.Add(param);
            // The end is widened to the last second of its day: an end of 5 March 14:30 becomes 5
            // March 00:00, plus one day is 6 March 00:00, minus one second is 5 March 23:59:59.
            param = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            paramsl.Add(param);
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql,paramsl));
        }
        /// <summary>
        /// Returns detail lines with columns in the order printReport reads them: 0 order number, 1
        /// product id, 2 units received, 3 unit price, 4 tax percentage, 5 units returned. A given
        /// order number takes precedence over the variance flag; with no number and a flag of null
        /// or true, every detail row is read.
        /// </summary>
        private async Task<DataTable> getDetailData(bool? pLordaliaVariance,string pOrderNumber=null)
        {
            var paramsl = new List<DBParam>();
            var sql =
                   "SELECT OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,SUM(ISNULL(NumUnitsReturned,0)) AS NumUnitsReturned FROM GarletorGoodsReceivedDetail WITH (NOLOCK)";
                  
            if (pOrderNumber != null)
            {
                sql += " WHERE OrderNumber = @OrderNumber";
                DBParam param = new DBParam { Name = "@OrderNumber", DBType = DbType.String, Value = pOrderNumber.Trim() };
                paramsl.Add(param);
            }
            else if (pLordaliaVariance == false)
            {
                // Same prefix test as the header filter, so variance orders are dropped from both
                // tables alike.
                sql += " WHERE OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
            }
            // Grouping keeps one row per distinct combination including GoodsID, so
            // NumUnitsReturned is summed only over rows sharing all these values; two lines of the
            // same product with different GoodsID stay separate rows, and since GoodsID is not
            // selected they differ in the report only by their values.
            sql+= " GROUP BY OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,NumUnitsReceived, GoodsID";
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, paramsl));
        }
        /// <summary>
        /// Returns the condition text without the WHERE keyword and ends it with ORDER BY, so
        /// callers must append it last. The date condition always comes first, which lets each
        /// later filter begin with AND.
        /// </summary>
        private string createHeaderWhereStr(bool pLordaliaVariance, bool pByDate, DateTime pStartDate, DateTime pEndDate, bool pFilterByDateCreated, int pEmployee)
        {
            var sqlWhere = string.Empty;
            
            var suppliersTbl = GarletorCache.GetSharedTableName("SdAccounts");
            // pFilterByDateCreated chooses whether the creation time or the receive time is
            // bounded by @StartDate and @EndDate.
            if (pFilterByDateCreated)
            {
                sqlWhere += " G.DateCreated>=@StartDate AND G.DateCreated<=@EndDate";
            }
            else
            {
                sqlWhere += " G.DateTimeReceived>=@StartDate AND G.DateTimeReceived<=@EndDate";
            }
            if (pLordaliaVariance == false)
            {
                sqlWhere += " AND G.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
            }
            if (pEmployee >0)
            {
                // The employee id is written into the SQL text through DBUtils.SQLSetIdStr; zero
                // or a negative value adds no condition.
                sqlWhere += " AND G.ReceivingUserID=" + DBUtils.SQLSetIdStr(pEmployee);
            }
            if (pByDate)
            {
                sqlWhere += " ORDER BY G.DateTimeReceived";
            }
            else
            {
                // Sorting by supplier name depends on the supplier table that getHeaderSelectStr
                // joins under the same name from GarletorCache.
                sqlWhere += " ORDER BY " + suppliersTbl + ".Name";
            }
            return sqlWhere;
        }
        /// <summary>
        /// Column positions are fixed because printReport reads header rows by index, e.g. grh[9]
        /// for the detail count and grh[13] for the currency number; adding or reordering columns
        /// needs matching index changes there. The inner join means a header whose SupplierID has
        /// no matching account row is not returned.
        /// </summary>
        private string getHeaderSelectStr()
        {
            var suppliersTbl = GarletorCache.GetSharedTableName("SdAccounts");
            return "SELECT " +
                   "G.DateTimeReceived," + //0
                   "G.OrderNumber," +//1
                   "G.InvoiceNumber," +//2
                   "G.DiscountAmount," +//3
                   "G.DeliveryCost," +//4
                   "G.SupplierID," +//5
                   "G.StorageAreaID," +//6
                   "G.ReceivingUserID," +//7
                   "G.InvoiceAmount," +//8
                   "(SELECT COUNT(*) FROM GarletorGoodsReceivedDetail WITH (NOLOCK) WHERE GarletorGoodsReceivedDetail.OrderNumber=G.OrderNumber)," +//9
                   "G.DiscountIncTax," +//10
                   "G.DeliveryCostInclTax," +//11
                   "G.DeliveryCostInclTax," +//12
                   "G.CurrencyNumber,"+//13
                   "G.ForeignRate,"+//14
                   "G.DateCreated "+//15
                   "FROM GarletorGoodsReceivedHeader G WITH (NOLOCK) " +
                   "INNER JOIN "+suppliersTbl+" WITH (NOLOCK) ON G.SupplierID="+suppliersTbl+".AccountID";
        }
        /// <summary>
        /// Writes the sheet and converts it. pStartDate and pEndDate only go to the converter and
        /// do not filter any rows. pRemoveSubHeaders clears the sub-headers of the converted report
        /// and is set by the single-order report.
        /// </summary>
        private ReportModel printReport(DataTable pDtHeader, DataTable pDtDetails, DateTime pStartDate, DateTime pEndDate, bool pRemoveSubHeaders)
        {
            string pageTitle;
            List<string> reportDescription = new List<string>();
            // Link to Excel
            excelView = new ClosedXML("Goods Received");
            // Row
            row = 1;
            col = 1;
            pageTitle = "Goods Received";
            reportDescription.Add("This report displays a list of all stock received within the user specified time period.");
            reportDescription.Add("The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods received entries logged for a certain user or for all users.");
            // The currency list is fetched from GarletorCache at the first header with a currency
            // number above zero, then reused for the rest of the report.
            List<Infrastructure.Common.Models.SdhCurrencyModel> currencies = null;
            foreach (DataRow grh in pDtHeader.Rows)
            {
                // Column 9 is the detail-line count from the header query; orders with no detail
                // lines produce no block at all.
                if (Convert.ToInt32(grh[9]) > 0)
                {
                    // Each block starts with a grey label row; the widths and font size set here
                    // apply to whole columns, so every later block sets them again to the same
                    // values.
                    col = 1;
                    excelView.setRowFontBold(row);
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Delivery");
                    col++;
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Date Created");
                    col++;
                    excelView.setColWidth(col, 14);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Order Number");

                    col++;
                    excelView.setColWidth(col, 14);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Invoice Number");
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Discount Amount");
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Discount Tax");
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Delivery Charges");
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Delivery Tax");
                    col++;
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Supplier");
                    col++;
                    excelView.setColWidth(col, 12);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Storage Area");
                    col++;
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Receiving User");
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Invoice Total (Incl.)");
                    col++;
                    // A null currency number becomes -1, so it is treated like any value of zero
                    // or less: no foreign-currency label is added and the venue symbol stays in
                    // use.
                    var dtCurrency = grh[13] == DBNull.Value ? -1 : Convert.ToInt32(grh[13]);
                    var currencySymbol = GarletorCache.ActiveVenue.CurrencySymbol;
                    if (dtCurrency > 0)
                    {
                        if (currencies == null)
                            currencies = GarletorCache.Currencies;
                        if (!GarletorCache.ListIsNullOrEmpty(currencies))
                        {
                            for (int index = 0; index < currencies.Count; index++)
                            {
                                // The first cached currency whose number matches adds a 13th label
                                // with its symbol, and its symbol replaces the venue symbol for
                                // this block's foreign total.
                                if (currencies[index].CurrencyNumber == dtCurrency)
                                {
                                    excelView.setColWidth(col, 16);
                                    excelView.setColFontSize(col, 8);
                                    excelView.setCellColor(row, col, Color.LightGray);
                                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                                    excelView.setCellValue(row, col, "Invoice Total (Incl.)(" + currencies[index].Symbol + ")");
                                    currencySymbol = currencies[index].Symbol;
                                    col++;
                                    break;
                                }
                            }
                        }
                    }
                    // Moves to the data row under the labels; right alignment goes on the numeric
                    // and flag columns.
                    row++;
                    excelView.setCellAlignment(row, 4, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 12, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, 1, DBUtils.SQLObjectGetDateTime(grh[0]).ToString());
                    excelView.setCellFormat(row, 1, "dd/MM/yyyy HH:mm");
                    SqlDateTime SqlMinDateTime = SqlDateTime.MinValue;
                    DateTime SqlMinDateTimeValue;
                    DateTime dtCreated = DBUtils.SQLObjectGetDateTime(grh[15]);
                    SqlMinDateTimeValue = SqlMinDateTime.Value;
                    // A creation date not later than SqlDateTime.MinValue (1 January 1753) leaves
                    // the cell empty instead of printing that date.
                    var dtCreatedStr = DateTime.Compare(dtCreated, SqlMinDateTimeValue) > 0 ? dtCreated.ToString() : "";
                    excelView.setCellValue(row, 2, dtCreatedStr);
                    excelView.setCellFormat(row, 2, "dd/MM/yyyy HH:mm");
                    excelView.setCellFormatText(row, 3);
                    excelView.setCellValue(row, 3, DBUtils.SQLObjectGetString(grh[1]));
                    excelView.setCellFormatText(row, 4);
                    // An invoice number of "?" is shown as an empty cell.
                    excelView.setCellValue(row, 4, DBUtils.SQLObjectGetString(grh[2]) == "?" ? "" : DBUtils.SQLObjectGetString(grh[2]));
                    excelView.setColFormat(5, excelView.getCurrencyFormat());
                    // The discount always shows as negative, whatever its stored sign: 12.50 and
                    // -12.50 both print as -12.50.
                    excelView.setCellValue(row, 5, -(Math.Abs(DBUtils.SQLObjectGetDecimal(grh[3]))));
                    // Under the "Discount Tax" label, column 6 shows whether the discount includes
                    // tax, from the DiscountIncTax flag; column 8 does the same for delivery with
                    // DeliveryCostInclTax.
                    excelView.setCellValue(row, 6, DBUtils.SQLGetObjectBoolean(grh[10]) ? "Inclusive" : "Exclusive");
                    excelView.setColFormat(7, excelView.getCurrencyFormat());
                    excelView.setCellValue(row, 7, DBUtils.SQLObjectGetDecimal(grh[4]));
                    excelView.setCellValue(row, 8, DBUtils.SQLGetObjectBoolean(grh[11]) ? "Inclusive" : "Exclusive");
                    // Supplier, storage area and user ids are turned into display names, one
                    // lookup each per header row.
                    excelView.setCellValue(row, 9, GarletorAccount.GetAccountName(DBUtils.SQLObjectGetId(grh[5])));
                    excelView.setCellValue(row, 10, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(grh[6])));
                    excelView.setCellValue(row, 11, GarletorUser.UserDisplayName(DBUtils.SQLObjectGetId(grh[7])));
                    excelView.setColFormat(12, excelView.getCurrencyFormat());
                    excelView.setCellValue(row, 12, DBUtils.SQLObjectGetDecimal(grh[8]));
                    // Column 13 is filled whenever the currency number is above zero, even when no
                    // cached currency matched and the label row has no 13th label; in that case
                    // the venue symbol formats it.
                    if (dtCurrency > 0)
                    {
                        excelView.setColFormat(13, excelView.getCurrencyFormat(currencySymbol));
                        // The foreign total is the invoice amount times ForeignRate: an invoice of
                        // 200.00 at a rate of 0.5 shows 100.00.
                        excelView.setCellValue(row, 13, DBUtils.SQLObjectGetDecimal(grh[8])* DBUtils.SQLObjectGetDecimal(grh[14]));
                    }
                    // Leaves one empty row between the header data and the detail labels.
                    row++; row++;
                    col = 1;
                    excelView.setRowFontBold(row);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Product");
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Units Received");
                    col++;
                    excelView.setColFontSize(col, 8);
                    // Column 3 has an empty label; it holds the fractional quantity written for
                    // each detail line.
                    excelView.setCellValue(row, col, "");
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Unit Price");
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Tax Percentage");
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Tax Amount");
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Total (Excl.)");
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Units Returned/Short");
                    row++;
                    // Every detail row is scanned for every header block, comparing order numbers
                    // as strings, so the work grows with header count times detail count.
                    foreach (DataRow dtD in pDtDetails.Rows)
                    {

                        if (grh[1].ToString() == dtD[0].ToString())
                        {
                            BrameviaProductModel prod = BrameviaProduct.GetProduct(DBUtils.SQLObjectGetId(dtD[1]));
                            // subTotal excludes tax: a unit price of 4.50 times 10 units received
                            // gives 45.00.
                            decimal subTotal = DBUtils.SQLObjectGetDecimal(dtD[3]) * Convert.ToDecimal(dtD[2]);

                            excelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 7, XLDrawingHorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Left);
                            // col is still 8 here, left at the "Units Returned/Short" label, so
                            // this formats column 8 of each detail row as text.
                            excelView.setCellFormatText(row, col);
                            excelView.setCellValue(row, 1, prod.Name);
                            decimal numFullOrPart;
                            decimal numberFraction = 0;
                            BrameviaProductModel unitFraction = null;
                            numFullOrPart = Convert.ToDecimal(dtD[2]);
                            // numFullOrPart is passed by ref and may be changed. The other ref values
                            // carry any fractional quantity and the unit it is measured in.
                            BrameviaProduct.doStockProductFractionUnits(prod, ref numFullOrPart,ref numberFraction, ref unitFraction);

                            // Column 2 shows the quantity as left by the fraction call, with the
                            // product's measurement text. Column 3 is filled only when a fraction
                            // above zero remains, and adds the fraction unit's measurement text
                            // when a unit was returned.
                            excelView.setCellValue(row, 2, numFullOrPart +" x "+BrameviaProduct.GetProductMeasurementString(prod));
                            excelView.setCellValue(row, 3, (numberFraction > 0 ? numberFraction + (unitFraction != null ? " x " + BrameviaProduct.GetProductMeasurementString(unitFraction):"") : ""));
                            decimal taxPerc = DBUtils.SQLObjectGetDecimal(dtD[4]);

                            excelView.setCellFormat(row, 4, excelView.getCurrencyFormat());
                            excelView.setCellValue(row, 4, DBUtils.SQLObjectGetDecimal(dtD[3]));
                            // The tax percentage is written as text with a percent sign.
                            excelView.setCellValue(row, 5, $"{taxPerc.ToString()}%");
                            excelView.setColFormat(6, excelView.getCurrencyFormat());
                            // The tax amount is subTotal times taxPerc / 100, or zero when taxPerc
                            // is zero or negative: 45.00 at 15 gives 6.75.
                            excelView.setCellValue(row, 6, subTotal * (taxPerc > 0 ? taxPerc / 100 : 0));
                            excelView.setColFormat(7, excelView.getCurrencyFormat());
                            excelView.setCellValue(row, 7, subTotal);
                            decimal qtyReturned;
                            qtyReturned =Convert.ToDecimal(dtD[5]);
                            // Returned units are the SUM from the detail query, shown in the
                            // product's own measurement unit without any fraction splitting.
                            excelView.setCellValue(row, 8, qtyReturned.ToString() + " x "+ BrameviaProduct.GetProductMeasurementString(prod));
                            excelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);
                            row++;
                        }
                    }
                    // Two empty rows separate this block from the next order.
                    row++;
                    row++;
                }
            }
            // The finished sheet, title, description and period go to the converter, which builds
            // the returned model.
            var report = ReportConverter.Converter.ConvertFromExcel(excelView, pageTitle, reportDescription, pStartDate, pEndDate);
            if (pRemoveSubHeaders)
            {
                // Sub-headers are cleared only after conversion, and only for the single-order
                // report.
                report.SubHeaders.Clear();
            }
            return report;
        }

    }
}
