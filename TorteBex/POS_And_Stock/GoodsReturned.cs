/*
 * Builds a "Goods Returned" spreadsheet report and converts it into a ReportModel.
 * GoodsReturnedReport runs two queries over the same date window. The parent query sums returned
 * units per returned date and order, joined to the received-goods header and the supplier account.
 * The child query lists individual returned lines. Each qualifying parent row becomes a block: a
 * grey header row, one data row, a subheading row, and the child rows whose order number and
 * returned date match it. The excelView, row and col fields are reset at the start of each call
 * and advanced throughout it, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using DatabaseHandlers.MSSQLServer;
using System.Data.SqlClient;

namespace TorteBex.POS_And_Stock
{
    public class GoodsReturned
    {
        /// <summary>
        /// Workbook builder that every cell write goes to; it is replaced at the start of each
        /// report call and handed to the converter at the end.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// 1-based cursor for the next cell; row only moves forward within one call, while col is
        /// reset to 1 at the start of each block.
        /// </summary>
        int row, col;

        /// <summary>
        /// pByDate chooses ordering by returned date rather than by supplier name. A pEmployee
        /// above zero limits the parent rows to that receiving user; zero or negative includes all
        /// users. With no qualifying rows, the converter still receives an empty workbook.
        /// </summary>
        public async Task<ReportModel> GoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
        {
            List<string> _reportParams;
            string _title, sqlStmnt;
            List<DBParam> _params;
            DataTable _parentData, _childData;

            _reportParams = new List<string>();
            _title = "Goods Returned";

            // These description lines are only passed through to the converter alongside the
            // workbook.
            _reportParams.Add("This report displays a list of all stock returned within the user specified time period.");
            _reportParams.Add("The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods returned entries logged for a certain user or for all users.");

            excelView = new ClosedXML(_title);
            row = 1;
            col = 1;
            // The account table name is looked up at run time and concatenated into the join,
            // GROUP BY and ORDER BY, so all three refer to the same table.
            string sdAccounts = BelraBex.GarletorCache.GetSharedTableName("SdAccounts");

            _params = new List<DBParam>();
            // The loop reads these columns by position: 0 DateReturned, 1 OrderNumber, 2
            // InvoiceNumber, 3 DiscountAmount, 4 DeliveryCost, 5 SupplierID, 6 StorageAreaID, 7
            // ReceivingUserID, 8 InvoiceAmount, 9 UnitsReturned, 10 DiscountIncTax, 11
            // DeliveryCostInclTax, 12 CurrencyNumber, 13 ForeignRate. Reordering the SELECT
            // requires changing every index below. The INNER JOIN drops returns whose header
            // supplier has no account row.
            sqlStmnt = "SELECT grd.DateReturned,grd.OrderNumber,grh.InvoiceNumber,grh.DiscountAmount,grh.DeliveryCost,grh.SupplierID," +
                "grh.StorageAreaID,grh.ReceivingUserID,grh.InvoiceAmount,SUM(grd.NumUnitsReturned) AS UnitsReturned,grh.DiscountIncTax,grh.DeliveryCostInclTax," +
                "grh.CurrencyNumber,grh.ForeignRate FROM GarletorGoodsReturnedDetail grd WITH (NOLOCK) LEFT JOIN GarletorGoodsReceivedHeader grh WITH (NOLOCK) ON grh.OrderNumber = grd.OrderNumber INNER JOIN " +
                sdAccounts + " WITH (NOLOCK) ON grh.SupplierID=" + sdAccounts + ".AccountID" +
                " WHERE grd.DateReturned >=@StartDate AND grd.DateReturned<=@EndDate";
            // The filter is appended only for a positive user id, so the statement is valid both
            // with and without it.
            if (pEmployee > 0)
                sqlStmnt += " AND ReceivingUserID=" + pEmployee.ToString();
            // grd.UnitPrice is grouped but not selected, so one date and order with several unit
            // prices yields several parent rows with equal leading columns; the loop collapses
            // consecutive ones.
            sqlStmnt += " GROUP BY grd.DateReturned,grd.OrderNumber,grd.UnitPrice,grh.InvoiceNumber,grh.DiscountAmount,grh.DeliveryCost,grh.SupplierID, " +
                "grh.StorageAreaID,grh.ReceivingUserID,grh.InvoiceAmount,DiscountIncTax,DeliveryCostInclTax," + sdAccounts + ".Name,grh.CurrencyNumber,grh.ForeignRate";
            // The ORDER BY must come after the GROUP BY, which is why it is appended last.
            if (pByDate)
                sqlStmnt += " ORDER BY DateReturned";
            else
                sqlStmnt += " ORDER BY " + sdAccounts + ".Name";

            // The start bound is truncated to midnight, so any time part of pStartDate is ignored.
            _params.Add(new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
            // The end bound is the last second of the end day; an end date at 14:30 becomes
            // 23:59:59 of that day, so the whole day is included.
            _params.Add(new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });

            // The parent rows are loaded before the child query is built because sqlStmnt is
            // reused; _params is shared by both queries.
            _parentData = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStmnt, _params));

            // Column positions used later: 0 OrderNumber, 1 ProductID, 2 NumUnitsReturned, 3
            // UnitPrice, 4 TaxPerc, 5 DateReturned, 6 StorageAreaID. This query has no user
            // filter; children are paired with parents in memory. Grouping on every selected
            // column merges identical return lines into one row.
            sqlStmnt = "SELECT grd.OrderNumber,grd.ProductID,grd.NumUnitsReturned,grd.UnitPrice,grd.TaxPerc " +
                ",grd.DateReturned ,grd.StorageAreaID " +
                " FROM GarletorGoodsReturnedDetail grd WITH (NOLOCK)" +
                " WHERE grd.DateReturned >=@StartDate AND grd.DateReturned<=@EndDate GROUP BY grd.DateReturned,grd.OrderNumber,grd.UnitPrice, " +
                "grd.ProductID,grd.NumUnitsReturned,grd.TaxPerc, grd.StorageAreaID ORDER BY grd.DateReturned";

            _childData = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStmnt, _params));

            // With no parent rows nothing is written and the empty workbook goes straight to
            // conversion.
            if (_parentData.Rows.Count > 0)
            {
                // The previous row is seeded with the first row; the _dataRow > 0 test stops that
                // row from being treated as a repeat of itself.
                DataRow _previousRow = _parentData.Rows[0];
                int _dataRow = 0;
                // Both lists start null and are filled lazily through getCurrencySymbol's ref
                // parameters, so later rows reuse what the first lookup loaded.
                List<BrameviaCurrencyModel> _currencies = null;
                List<CurrencyCodes.CurrencyCode> _codes = null;
                foreach (DataRow r in _parentData.Rows)
                {
                    // Rows whose summed units returned is null, zero or negative produce no block.
                    if ((r[9] == DBNull.Value ? 0 : Convert.ToDecimal(r[9])) <= 0)
                        continue;

                    // A row with the same returned date and order number as the last written row
                    // is skipped, since its child lines were already printed under that block.
                    // Values are compared as strings, and only against the immediately previous
                    // written row.
                    if (_dataRow > 0 && r[0].ToString() == _previousRow[0].ToString() && r[1].ToString() == _previousRow[1].ToString())
                    {
                        _previousRow = r;
                        continue;
                    }

                    // Each block's header row starts back at column 1; the header cells set the
                    // widths, font sizes and formats for the columns that the data rows below
                    // reuse.
                    col = 1;

                    // Parent Titles:
                    excelView.setRowFontBold(row);

                    // Date
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    // This date format is applied to the whole first column, the one that holds
                    // the returned date.
                    excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Returned");

                    // Order Number
                    col++;
                    excelView.setColWidth(col, 18);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Order Number");

                    // Invoice Number
                    col++;
                    excelView.setColWidth(col, 14);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Invoice Number");

                    // Discount Amount
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Discount Amount");

                    // Discount Tax
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Discount Tax");

                    // Delivery Charges
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Delivery Charges");

                    // Delivery Tax
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Delivery Tax");

                    //Supplier ( account Name )
                    col++;
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Supplier");

                    //Storage Area                     
                    col++;
                    excelView.setColWidth(col, 12);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Storage Area");

                    //Receiving User 
                    col++;
                    excelView.setColWidth(col, 15);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Receiving User");

                    //Invoice Amount
                    col++;
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);
                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Invoice Total (Incl.)");
                    // col is now 12, the slot for the optional foreign-currency total.
                    col++;

                    // A null currency number maps to -1; only a positive number adds the foreign
                    // total column, and otherwise the venue's own symbol stays in use.
                    int _currencyNumber = r[12] == DBNull.Value ? -1 : Convert.ToInt32(r[12]);
                    string _currencySymbol = BelraBex.GarletorCache.ActiveVenue.CurrencySymbol;
                    if (_currencyNumber > 0)
                    {
                        // A currency number found in neither lookup list gives an empty symbol, so
                        // the header then ends in "()".
                        _currencySymbol = getCurrencySymbol(ref _currencies, ref _codes, _currencyNumber);

                        excelView.setColWidth(col, 16);
                        excelView.setColFontSize(col, 8);
                        excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                        excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                        excelView.setCellValue(row, col, "Invoice Total (Incl.)(" + _currencySymbol + ")");
                        col++;
                    }
                    col++;
                    row++;

                    // Data-row alignment mirrors the header: money and inclusive/exclusive columns
                    // 4 to 7 and the invoice total in column 11 are right-aligned.
                    excelView.setCellAlignment(row, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 7, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellAlignment(row, 11, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

                    excelView.setCellValue(row, 1, DBUtils.SQLObjectGetDateTime(r[0]).ToString());
                    excelView.setCellValue(row, 2, DBUtils.SQLObjectGetString(r[1]));
                    // An invoice number stored as "?" is shown as a blank cell.
                    excelView.setCellValue(row, 3, DBUtils.SQLObjectGetString(r[2]) == "?" ? "" : DBUtils.SQLObjectGetString(r[2]));
                    excelView.setColFormat(4, excelView.getCurrencyFormat());
                    excelView.setCellValue(row, 4, DBUtils.SQLObjectGetDecimal(r[3]));
                    // Under the "Discount Tax" and "Delivery Tax" headings, the flag columns show
                    // whether the discount or delivery amount includes tax, not a tax value.
                    excelView.setCellValue(row, 5, DBUtils.SQLGetObjectBoolean(r[10]) ? "Inclusive" : "Exclusive");
                    excelView.setColFormat(6, excelView.getCurrencyFormat());
                    excelView.setCellValue(row, 6, DBUtils.SQLObjectGetDecimal(r[4]));
                    excelView.setCellValue(row, 7, DBUtils.SQLGetObjectBoolean(r[11]) ? "Inclusive" : "Exclusive");
                    // The supplier name is awaited per row; storage area and user names are looked
                    // up synchronously.
                    excelView.setCellValue(row, 8, await GarletorAccount.GetName(DBUtils.SQLObjectGetId(r[5])));
                    excelView.setCellValue(row, 9, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(r[6])));
                    excelView.setCellValue(row, 10, GarletorUser.UserDisplayName(DBUtils.SQLObjectGetId(r[7])));
                    excelView.setColFormat(11, excelView.getCurrencyFormat());
                    excelView.setCellValue(row, 11, DBUtils.SQLObjectGetDecimal(r[8]));

                    if (_currencyNumber > 0)
                    {
                        excelView.setColFormat(12, excelView.getCurrencyFormat(_currencySymbol));
                        // The foreign total is the invoice amount times the stored rate, for
                        // example 200 × 0.5 = 100, formatted with the foreign symbol.
                        excelView.setCellValue(row, 12, DBUtils.SQLObjectGetDecimal(r[8]) * DBUtils.SQLObjectGetDecimal(r[13]));
                    }

                    row++;

                    // Together with the increment above, this leaves one empty row between the
                    // data row and the subheadings.
                    row++;
                    col = 1;
                    excelView.setRowFontBold(row);

                    // SubHeadings
                    // Product
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Product");

                    // Quantity Short
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Units Returned/Short");

                    // Quantity Plus
                    col++;
                    excelView.setColFontSize(col, 8);
                    // Column 3 has no heading; it holds the folding-unit quantity written for each
                    // child line.
                    excelView.setCellValue(row, col, "");

                    // Unit Price
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Unit Price");

                    // Tax Perc
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Tax Percentage");

                    // Tax Amount
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Tax Amount");

                    // Total (Excl.)
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, "Total (Excl.)");

                    // Storage Area                     
                    col++;
                    excelView.setColFontSize(col, 8);
                    excelView.setCellAlignment(row, col, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Storage Area");

                    row++;

                    // Every child row is scanned for each parent block and matched on order number
                    // and returned date, both compared as strings.
                    foreach (DataRow _requiredRow in _childData.Rows)
                    {
                        if (r[1].ToString() != _requiredRow[0].ToString() || r[0].ToString() != _requiredRow[5].ToString())
                            continue;

                        BrameviaProductModel _product = BrameviaProduct.GetProduct(DBUtils.SQLObjectGetId(_requiredRow[1]));

                        // The line total excluding tax is unit price times units returned, for
                        // example 12.50 × 4 = 50.00; it is taken before the units are split below.
                        decimal _totalExcl = BelraBex.DBUtils.SQLObjectGetDecimal(_requiredRow[3]) *
                            Convert.ToDecimal(_requiredRow[2]);

                        excelView.setCellAlignment(row, 4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                        excelView.setCellAlignment(row, 5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                        excelView.setCellAlignment(row, 6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                        excelView.setCellAlignment(row, 7, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);

                        // Break up the returned quantity into foldable units and base units, if required.
                        decimal _quantityBase = 0.0M, _quantityFolding = 0.0M;
                        BrameviaProductModel _foldingProduct = null;
                        decimal _numUnitsReturned = Convert.ToDecimal(_requiredRow[2]);
                        // _numUnitsReturned is passed by ref, and its value after the call is used
                        // as the base quantity; the folding quantity and folding product come back
                        // through the other ref arguments.
                        BrameviaProduct.doStockProductFractionUnits(_product, ref _numUnitsReturned, ref _quantityFolding, ref _foldingProduct);
                        _quantityBase = _numUnitsReturned;

                        excelView.setCellValue(row, 1, _product.Name);
                        excelView.setCellValue(row, 2, _quantityBase.ToString() + " x " + BrameviaProduct.GetProductMeasurementString(_product));
                        // Column 3 stays blank unless a positive folding quantity came back; the
                        // measurement suffix is added only when a folding product was also
                        // returned.
                        excelView.setCellValue(row, 3, _quantityFolding > 0 ? _quantityFolding.ToString() + (_foldingProduct != null ? " x " + BrameviaProduct.GetProductMeasurementString(_foldingProduct) : "") : "");

                        // Unit Price
                        excelView.setColFormat(4, excelView.getCurrencyFormat());
                        excelView.setCellValue(row, 4, DBUtils.SQLObjectGetDecimal(_requiredRow[3]));

                        // Tax
                        decimal _taxPerc = DBUtils.SQLObjectGetDecimal(_requiredRow[4]);
                        excelView.setCellValue(row, 5, _taxPerc.ToString() + "%");

                        // Tax Amount
                        excelView.setColFormat(6, excelView.getCurrencyFormat());
                        // The tax amount is the line total times the percentage over 100, for
                        // example 50.00 at 15% gives 7.50; a zero or negative percentage gives 0.
                        excelView.setCellValue(row, 6, _totalExcl * (_taxPerc > 0 ? _taxPerc / 100 : 0));

                        // Total(Excl.)
                        excelView.setColFormat(7, excelView.getCurrencyFormat());
                        excelView.setCellValue(row, 7, _totalExcl);

                        // The storage-area cell is set to text format before its name is written.
                        excelView.setCellFormatText(row, 8);
                        excelView.setCellValue(row, 8, StorageArea.GetStorageAreaName(DBUtils.SQLObjectGetId(_requiredRow[6])));

                        row++;
                    }

                    // Two increments leave a blank row before the next block's header.
                    row++;
                    row++;
                    // The previous row and counter are updated only after a block is written, so
                    // rows skipped for zero units do not affect the duplicate check.
                    _previousRow = r;
                    _dataRow++;
                }
            }

            // The filled workbook, title, description lines and date range are handed to the
            // converter, and its result is returned to the caller.
            return Converter.ConvertFromExcel(excelView, _title, _reportParams, pStartDate, pEndDate);
        }

        /// <summary>
        /// Looks in the cached currency list first and then in the currency code table, returning
        /// the first symbol whose number matches, or an empty string if neither has one.
        /// pCurrencies is loaded only while it is null, while pCodes is reassigned whenever the
        /// fallback is reached.
        /// </summary>
        string getCurrencySymbol(ref List<BrameviaCurrencyModel> pCurrencies, ref List<CurrencyCodes.CurrencyCode> pCodes, int pCurrencyNumber)
        {
            if (pCurrencies == null)
                pCurrencies = GarletorCache.Currencies;
            // A null or empty currency list skips directly to the code table.
            if (!GarletorCache.ListIsNullOrEmpty(pCurrencies))
            {
                for (int i = 0; i < pCurrencies.Count; i++)
                {
                    if (pCurrencies[i].CurrencyNumber == pCurrencyNumber)
                        return pCurrencies[i].Symbol;
                }
            }

            pCodes = GarletorCache.CurrencyCodes.CurrCodes;
            for (int i = 0; i < pCodes.Count; i++)
            {
                if (pCodes[i].Number == pCurrencyNumber)
                    return pCodes[i].Symbol;
            }

            // An empty symbol is passed on unchanged to the header text and to the currency format
            // of column 12.
            return String.Empty;
        }
    }
}
