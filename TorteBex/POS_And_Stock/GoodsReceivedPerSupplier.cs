/*
 * Builds the "Goods Received per Supplier" report: it reads goods-received header records within a
 * date range, joined to supplier accounts, and writes them as one spreadsheet block per supplier.
 * GoodsReceivedPerSupplierReport runs the query, walks the rows (sorted by supplier name) and
 * collects each supplier's rows and totals into a GRVSupplier. When the name changes, or after the
 * last row, it passes that GRVSupplier to printSupplier. printSupplier appends the block under the
 * shared excelView, advancing the shared row counter by reference. Invoices in a foreign currency
 * also get one converted-total column per currency, and getCurrencySymbol supplies the symbol for
 * each.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using ClosedXML.Excel;
using TorteBex.ReportConverter;

using CurrencyCodes;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Holds the workbook being built and its write position between calls. Each call of
    /// GoodsReceivedPerSupplierReport resets all three fields, so one instance should not run two
    /// reports at once.
    /// </summary>
    public class GoodsReceivedPerSupplier
    {
        private ClosedXML excelView;
        /// <summary>
        /// Next sheet row. printSupplier takes it by reference, so each supplier block starts below
        /// the previous one.
        /// </summary>
        private int row;
        /// <summary>
        /// Set to 1 per report; printSupplier tracks columns with its own local col instead.
        /// </summary>
        private int col;

        /// <summary>
        /// Returns the report for goods received between pStartDate and pEndDate, by creation date
        /// when pFilterByDateCreated is set and by receipt date otherwise. A pSupplierID of 0 or
        /// less covers every supplier. An empty result still produces a report, with no supplier
        /// blocks.
        /// </summary>
        public async Task<ReportModel> GoodsReceivedPerSupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pSupplierID, bool pFilterByDateCreated)
        {
            List<string> description = new List<string>();

            string head = "Goods Received per Supplier";
            description.Add("This report displays a list of all stock received within the user specified time period.");
            description.Add("The report shows the stock received per supplier");

            excelView = new ClosedXML("Goods Received per Supplier");
            row = 1;
            col = 1;

            #region get goods received data

            string lSqlCmd;
            List<DBParam> lParams = new List<DBParam>();
            // The accounts table name comes from the cache and is spliced into the SQL text, so it
            // cannot be passed as a parameter.
            string lSharedAccounts = BelraBex.SdlCache.GetSharedTableName("SdAccounts");

            // The column order here fixes the ordinals read below (lRow[0] is DateTimeReceived, up
            // to lRow[14] for DateCreated), so reordering or inserting columns shifts every lRow
            // index.
            lSqlCmd = "SELECT"
                            + " GR.DateTimeReceived, GR.OrderNumber, GR.InvoiceNumber, GR.DiscountAmount, GR.DeliveryCost, AC.Name, GR.StorageAreaID, GR.ReceivingUserID, GR.InvoiceAmount, GR.DiscountIncTax, GR.DeliveryCostInclTax, GR.InvTaxTotal"
                            + ", GR.CurrencyNumber, GR.ForeignRate, GR.DateCreated";

            lSqlCmd += " FROM SdlGoodsReceivedHeader AS GR WITH (NOLOCK) INNER JOIN " + lSharedAccounts + " AS AC WITH (NOLOCK) ON GR.SupplierID=AC.AccountID";

            if (pFilterByDateCreated)
            {
                lSqlCmd += " WHERE GR.DateCreated>=@StartDate AND GR.DateCreated<=@EndDate";
            }
            else
            {
                lSqlCmd += " WHERE GR.DateTimeReceived>=@StartDate AND GR.DateTimeReceived<=@EndDate";
            }

            // The supplier ID is concatenated into the SQL text rather than passed as a DBParam.
            lSqlCmd += pSupplierID > 0 ? " AND GR.SupplierID=" + BelraBex.DBUtils.SQLSetIdStr(pSupplierID) : "";

            if (!pInclLordaliaVariance)
            {
                // Order numbers that begin with "LORDALIA VARIANCE" are left out unless the caller
                // asks for them.
                lSqlCmd += " AND GR.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
            }

            // Sorting by supplier name first is what lets the loop below detect a new supplier by
            // a simple name change. Without it, one supplier would be split over several blocks.
            // Accounts that share a name end up merged into one block.
            lSqlCmd += " ORDER BY AC.Name, GR.DateTimeReceived";

            // Only the day of the start date counts, so any time on pStartDate is dropped and the
            // range starts at midnight.
            DBParam lStartParam = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
            lParams.Add(lStartParam);

            // Moves the end to the last second of the end day: an end value of 14:30 on some day
            // becomes 23:59:59 on that same day, so the whole day is included by the <=
            // comparison.
            DBParam lEndParam = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            lParams.Add(lEndParam);

            DataSet lReportDataSet = await HelperClass.GetDataSet2(lSqlCmd, lParams);
            DataTable lTable = HelperClass.GetDataSetTable(lReportDataSet);

            #endregion

            // Empty until the first row is read. That is how the loop knows not to print a block
            // before any data exists.
            string lLastSupplierName = "";
            // Both lists start null and are filled lazily by getCurrencySymbol through ref, so the
            // currency cache is read once and reused across rows.
            List<SdhCurrencyModel> lCurrencies = null;
            string lVenueSymbol = BelraBex.SdlCache.ActiveVenue.CurrencySymbol;
            List<CurrencyCode> lCurrCode = null;

            // Accumulates the current supplier's block. Headers stays null until a
            // foreign-currency row appears for the first supplier.
            GRVSupplier lWastSupplier = new GRVSupplier();
            lWastSupplier.Rows = new List<GRVSupplierRow>();

            foreach (DataRow lRow in lTable.Rows)
            {
                decimal lInvoiceAmount = BelraBex.DBUtils.SQLObjectGetDecimal(lRow[8]);
                decimal lInvoiceTax = BelraBex.DBUtils.SQLObjectGetDecimal(lRow[11]);

                string lSupplierName = BelraBex.DBUtils.SQLObjectGetString(lRow[5]);

                // A name different from the previous row's closes the previous supplier's block.
                // That block is printed, then a fresh accumulator is started for the new name.
                if (!string.IsNullOrEmpty(lLastSupplierName) && lLastSupplierName != lSupplierName)
                {
                    printSupplier(ref excelView, ref row, lWastSupplier, lLastSupplierName);
                    lWastSupplier = new GRVSupplier();
                    lWastSupplier.Rows = new List<GRVSupplierRow>();

                    lWastSupplier.Headers = new List<GRVSupplierHeader>();
                }

                GRVSupplierRow lNewGRVRow = new GRVSupplierRow();

                lNewGRVRow.DateReceived = BelraBex.DBUtils.SQLObjectGetDateTime(lRow[0]);
                lNewGRVRow.DateCreated = BelraBex.DBUtils.SQLObjectGetDateTime(lRow[14]);
                lNewGRVRow.OrderNumber = BelraBex.DBUtils.SQLObjectGetString(lRow[1]);
                // An invoice number stored as "?" is shown as blank.
                lNewGRVRow.InvoiceNumber = BelraBex.DBUtils.SQLObjectGetString(lRow[2]) == "?" ? "" : BelraBex.DBUtils.SQLObjectGetString(lRow[2]);
                lNewGRVRow.DiscountAmount = BelraBex.DBUtils.SQLObjectGetDecimal(lRow[3]);
                lNewGRVRow.DeliveryCharges = BelraBex.DBUtils.SQLObjectGetDecimal(lRow[4]);
                lNewGRVRow.DiscountTaxIncl = BelraBex.DBUtils.SQLGetObjectBoolean(lRow[9]);
                lNewGRVRow.DeliveryTaxIncl = BelraBex.DBUtils.SQLGetObjectBoolean(lRow[10]);
                lNewGRVRow.SupplierName = lSupplierName;
                lNewGRVRow.StorageArea = BelraBex.StorageArea.GetStorageAreaName(BelraBex.DBUtils.SQLObjectGetId(lRow[6]));
                lNewGRVRow.ReceivingUser = BelraBex.SdlUser.GetUserFirstLastName(BelraBex.DBUtils.SQLObjectGetId(lRow[7]));
                lNewGRVRow.TotalIncl = lInvoiceAmount;
                lNewGRVRow.Tax = lInvoiceTax;
                lNewGRVRow.ForeignRate = BelraBex.DBUtils.SQLObjectGetDecimal(lRow[13]);
                // A null currency number becomes -1. Like 0, it fails the > 0 test below, so such
                // rows get no foreign-currency column.
                lNewGRVRow.CurrencyNumber = (lRow[12] == DBNull.Value) ? -1 : Convert.ToInt32(lRow[12]);

                lWastSupplier.Rows.Add(lNewGRVRow);

                // Only foreign-currency rows add to the per-currency headers. Every row, in any
                // currency, still adds to the supplier totals below.
                if (lNewGRVRow.CurrencyNumber > 0)
                {
                    // The looked-up symbol is stored on a header only when this currency is first
                    // seen for the current supplier.
                    lVenueSymbol = getCurrencySymbol(ref lCurrencies, ref lCurrCode, lNewGRVRow.CurrencyNumber);

                    if (BelraBex.SdlCache.ListIsNullOrEmpty(lWastSupplier.Headers))
                    {
                        lWastSupplier.Headers = new List<GRVSupplierHeader>();
                    }

                    bool lIsFound = false;
                    // Finds this currency's header, if any. Each currency number gets at most one
                    // header per supplier, so each currency has one column.
                    for (int xLoop = 0; xLoop < lWastSupplier.Headers.Count; xLoop++)
                    {
                        if (lWastSupplier.Headers[xLoop].CurrencyNumber == lNewGRVRow.CurrencyNumber)
                        {
                            lIsFound = true;
                            // GRVSupplierHeader is a struct, so lHeader is a copy. Writing it back
                            // into the list is what keeps the new total.
                            GRVSupplierHeader lHeader = lWastSupplier.Headers[xLoop];
                            // Converts the invoice at the row's rate: an invoice of 100 at
                            // ForeignRate 0.05 adds 5 to that currency's total.
                            lHeader.Total += (lInvoiceAmount * lNewGRVRow.ForeignRate);
                            lWastSupplier.Headers[xLoop] = lHeader;
                            break;
                        }
                    }

                    if (!lIsFound)
                    {
                        // New currencies are appended, so column order follows the first
                        // appearance of each currency in this supplier's rows.
                        lWastSupplier.Headers.Add(new GRVSupplierHeader { CurrencyNumber = lNewGRVRow.CurrencyNumber, Symbol = lVenueSymbol, Total = (lInvoiceAmount * lNewGRVRow.ForeignRate) });
                    }
                }

                // The totals add the invoice amount as stored, without ForeignRate, which matches
                // the fixed Incl./Tax columns.
                lWastSupplier.TotalIncl += lInvoiceAmount;
                lWastSupplier.TotalTax += lInvoiceTax;

                lLastSupplierName = lSupplierName;
            }

            // Prints the final supplier, which no name change ever closes. When the query returned
            // no rows, nothing is printed.
            if (!string.IsNullOrEmpty(lLastSupplierName) && !BelraBex.SdlCache.ListIsNullOrEmpty(lWastSupplier.Rows))
            {
                printSupplier(ref excelView, ref row, lWastSupplier, lLastSupplierName);
            }

            // Packages the workbook with the title, description lines and the requested date range
            // into the returned ReportModel.
            return Converter.ConvertFromExcel(excelView, head, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Returns the symbol for pCurrencyNumber. It first searches the cached venue currencies,
        /// then the general currency-code list, and returns an empty string if neither has the
        /// number.
        /// </summary>
        private string getCurrencySymbol(ref List<SdhCurrencyModel> pCurrencies, ref List<CurrencyCode> pCodes, int pCurrencyNumber)
        {
            // Loads the cached currency list on the first call only. Because pCurrencies is by
            // reference, the caller's variable keeps it for later calls.
            if (pCurrencies == null)
            {
                pCurrencies = BelraBex.SdlCache.Currencies;
            }

            if (!BelraBex.SdlCache.ListIsNullOrEmpty(pCurrencies))
            {
                for (int xLoop = 0; xLoop < pCurrencies.Count; xLoop++)
                {
                    if (pCurrencies[xLoop].CurrencyNumber == pCurrencyNumber)
                    {
                        return pCurrencies[xLoop].Symbol;
                    }
                }
            }

            // Fallback: reached only when the currency list is empty or lacks the number. pCodes
            // is refreshed from the cache on every such call.
            pCodes = BelraBex.SdlCache.CurrencyCodes.CurrCodes;
            for (int xLoop = 0; xLoop < pCodes.Count; xLoop++)
            {
                if (pCodes[xLoop].Number == pCurrencyNumber)
                {
                    return pCodes[xLoop].Symbol;
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Writes one supplier block: a bold name line, a grey header row with fixed columns 1 to
        /// 14, and one extra column per foreign currency in supplier.Headers. Then one line per
        /// goods-received record and a bold totals line. row ends on the totals line, and the next
        /// call starts below it.
        /// </summary>
        private void printSupplier(ref ClosedXML excelView, ref int row, GRVSupplier supplier, string supplierName)
        {
            // These three increments leave blank rows between the previous block and this
            // supplier's name line.
            row++;
            int col = 1;

            //Supplier
            row++;
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 1, supplierName);
            row++;

            // Leaves a blank row between the supplier name and the column headings.
            row++;

            excelView.setRowFontBold(row);

            // Marks this row as a column-header row in the ClosedXML wrapper.
            excelView.addRowToColumnHeadersRange(row);

            excelView.setColWidth(col, 30);
            excelView.setColFontSize(col, 8);

            // The first two columns get a date-time format, though the values written to them
            // later are already strings.
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm:ss");

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Delivery");
            col++;
            excelView.setColWidth(col, 30);
            excelView.setColFontSize(col, 8);

            excelView.setColFormat(col, "dd/MM/yyyy HH:mm:ss");

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Date Created");
            col++;
          
            excelView.setColWidth(col, 18);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Order Number");
            col++;

            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Invoice Number");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Discount Amount");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Discount Tax");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, col, "Delivery Charges");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Delivery Tax");
            col++;

            excelView.setColWidth(col, 15);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Supplier");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;

            excelView.setColWidth(col, 15);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            // Columns 12 to 14 hold money, so they get the currency format along with their
            // headings.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Invoice Total (Excl.)");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Tax Amount");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);

            excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
            excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Invoice Total (Incl.)");
            col++;

            // One heading per foreign currency, from column 15 on, in the order of
            // supplier.Headers. The per-row and total loops below rely on that same order.
            if (!BelraBex.SdlCache.ListIsNullOrEmpty(supplier.Headers))
            {
                for (int xLoop = 0; xLoop < supplier.Headers.Count; xLoop++)
                {
                    excelView.setColWidth(col, 16);
                    excelView.setColFontSize(col, 8);

                    excelView.setCellColor(row, col, System.Drawing.Color.LightGray);
                    excelView.setCellAlignment(row, col, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(row, col, "Invoice Total (Incl.)(" + supplier.Headers[xLoop].Symbol + ")");
                    col++;
                }
            }

            for (int xLoop = 0; xLoop < supplier.Rows.Count; xLoop++)
            {
                // A DateCreated that is not later than the SQL minimum date is treated as unset
                // and shown blank.
                SqlDateTime lDateTime = SqlDateTime.MinValue;
                DateTime lDateTime1 = lDateTime.Value;
                DateTime lDateTime2 = supplier.Rows[xLoop].DateCreated;

                string lDateCreated = DateTime.Compare(lDateTime2, lDateTime1) > 0 ? lDateTime2.ToString() : "";

                row++;
                excelView.setCellValue(row, 1, supplier.Rows[xLoop].DateReceived.ToString());
                excelView.setCellValue(row, 2, lDateCreated);
                excelView.setCellValue(row, 3, supplier.Rows[xLoop].OrderNumber);
                excelView.setCellValue(row, 4, supplier.Rows[xLoop].InvoiceNumber);

                excelView.setColFormat(5, excelView.getCurrencyFormat()); //Discount Amount
                // Discounts are always shown as negative, whatever sign they are stored with.
                excelView.setCellValue(row, 5, -Math.Abs(supplier.Rows[xLoop].DiscountAmount));

                excelView.setCellValue(row, 6, supplier.Rows[xLoop].DiscountTaxIncl ? "Inclusive" : "Exclusive");

                excelView.setColFormat(7, excelView.getCurrencyFormat()); //Delivery Charges
                excelView.setCellValue(row, 7, supplier.Rows[xLoop].DeliveryCharges);

                excelView.setCellValue(row, 8, supplier.Rows[xLoop].DeliveryTaxIncl ? "Inclusive" : "Exclusive");

                excelView.setCellValue(row, 9, supplier.Rows[xLoop].SupplierName);
                excelView.setCellValue(row, 10, supplier.Rows[xLoop].StorageArea);

                excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(row, 11, supplier.Rows[xLoop].ReceivingUser);

                excelView.setColFormat(12, excelView.getCurrencyFormat());
                // The excluding-tax figure is derived, not read: TotalIncl of 115 with Tax of 15
                // shows 100.
                excelView.setCellValue(row, 12, supplier.Rows[xLoop].TotalIncl - supplier.Rows[xLoop].Tax);

                excelView.setColFormat(13, excelView.getCurrencyFormat());
                excelView.setCellValue(row, 13, supplier.Rows[xLoop].Tax);

                excelView.setColFormat(14, excelView.getCurrencyFormat());
                excelView.setCellValue(row, 14, supplier.Rows[xLoop].TotalIncl);

                // Rows with no foreign currency leave columns 15 onward empty.
                if (supplier.Rows[xLoop].CurrencyNumber > 0)
                {
                    col = 15;
                    // Walks the headers in column order: each non-matching header moves col one
                    // column right, so the value lands under its own currency's heading. With
                    // headers [A, B], a row in B skips A and writes at column 16.
                    for (int yLoop = 0; yLoop < supplier.Headers.Count; yLoop++)
                    {
                        if (supplier.Headers[yLoop].CurrencyNumber != supplier.Rows[xLoop].CurrencyNumber)
                        {
                            col++;
                            continue;
                        }

                        // The column format uses the currency's own symbol, so converted amounts
                        // show in that currency.
                        excelView.setColFormat(col, excelView.getCurrencyFormat(supplier.Headers[yLoop].Symbol));
                        excelView.setCellValue(row, col, supplier.Rows[xLoop].TotalIncl * supplier.Rows[xLoop].ForeignRate);
                    }
                }
            }

            // The totals line comes right after the last record row.
            row++;
            excelView.setRowFontBold(row);

            excelView.setCellAlignment(row, 11, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 11, "Totals :");

            excelView.setColFormat(12, excelView.getCurrencyFormat());
            // Same derivation as the per-row excluding-tax column, applied to the supplier's
            // running totals.
            excelView.setCellValue(row, 12, supplier.TotalIncl - supplier.TotalTax);

            excelView.setColFormat(13, excelView.getCurrencyFormat());
            excelView.setCellValue(row, 13, supplier.TotalTax);

            excelView.setColFormat(14, excelView.getCurrencyFormat());
            excelView.setColAlignment(14, XLDrawingHorizontalAlignment.Right);
            excelView.setCellValue(row, 14, supplier.TotalIncl);

            if (!BelraBex.SdlCache.ListIsNullOrEmpty(supplier.Headers))
            {
                // Writes each currency's converted total under its heading, in the same order the
                // headings were written.
                col = 15;
                for (int yLoop = 0; yLoop < supplier.Headers.Count; yLoop++)
                {
                    excelView.setColAlignment(col, XLDrawingHorizontalAlignment.Right);
                    excelView.setCellValue(row, col, supplier.Headers[yLoop].Total);
                    col++;
                }
            }
        }

        /// <summary>
        /// One supplier's block: its records, its per-currency converted totals, and its running
        /// including-tax and tax totals.
        /// </summary>
        private struct GRVSupplier
        {
            public List<GRVSupplierRow> Rows;
            public List<GRVSupplierHeader> Headers;
            public decimal TotalIncl;
            public decimal TotalTax;

        }

        /// <summary>
        /// One foreign-currency column of a supplier block. Total is the sum of invoice amount
        /// times ForeignRate for that currency. Being a struct, it must be copied out, changed and
        /// written back to update it in a list.
        /// </summary>
        private struct GRVSupplierHeader
        {
            public string Symbol;
            public int CurrencyNumber;
            public decimal Total;

        }

        /// <summary>
        /// One goods-received record as shown in a supplier block. The report fills CurrencyNumber,
        /// the dates, numbers, amounts, names and tax flags from the query row.
        /// </summary>
        private struct GRVSupplierRow
        {
            public int CurrencyNumber;
            public DateTime DateReceived;
            public DateTime DateCreated;
            public string OrderNumber;
            public string InvoiceNumber;
            public string Supplier;
            public string StorageArea;
            public string UserName;
            public decimal TotalExcl;
            public decimal Tax;
            public decimal TotalIncl;
            public decimal ForeignRate;
            public decimal DiscountAmount;
            public decimal DeliveryCharges;
            public string SupplierName;
            public string ReceivingUser;
            public bool DiscountTaxIncl;
            public bool DeliveryTaxIncl;
        }
    }
}
