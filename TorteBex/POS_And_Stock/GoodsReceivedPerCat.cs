/*
 * Builds a goods-received spreadsheet that lists received stock per product category, and
 * optionally per subcategory, between two dates, then converts the sheet into a ReportModel.
 * GoodsReceivedPerCatReport runs one grouped SQL query and walks its rows in category order. It
 * collects rows into a GRVCategory until the category or subcategory name changes, and then
 * printCategory writes that group with its own heading row, one line per order and a totals row.
 * The excelView and row fields carry the sheet and the next write position across these calls, so
 * groups appear in the order they are printed. Foreign-currency amounts are summed per currency
 * into the group's headers, with getCurrencySymbol resolving each symbol. Discounts and delivery
 * costs are summed once per order and written beneath the last group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using CurrencyCodes;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using System.Threading.Tasks;
using System.Drawing;


namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Holds per-run state: each call to GoodsReceivedPerCatReport replaces excelView and resets
    /// row and col, so two overlapping calls on one instance would share and overwrite these
    /// fields.
    /// </summary>
    public class GoodsReceivedPerCat
    {
        /// <summary>
        /// Sheet being built for the current run; it is created at the start of the report method
        /// and handed to the converter at the end.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Next sheet row to write. printCategory advances it by reference, so after each group it
        /// points below that group's totals.
        /// </summary>
        private int row;
        private int col;

        #region Goods Received per Category Report

        /// <summary>
        /// Returns the report from the start of pStartDate's day to the end of pEndDate's day.
        /// pCategoryID and pSubCategoryID narrow the query only when greater than zero.
        /// pFilterByDateCreated picks which header date the range is checked against.
        /// pSplitBySubCategory adds the subcategory name to the select, grouping and ordering, so
        /// groups then break on both names.
        /// </summary>
        public async Task<ReportModel> GoodsReceivedPerCatReport(
            DateTime pStartDate, 
            DateTime pEndDate, 
            bool pInclLordaliaVariance, 
            int pCategoryID, 
            int pSubCategoryID, 
            bool pFilterByDateCreated, 
            bool pSplitBySubCategory)
        {
            var description = new List<string>();
            var head = "Goods Received per Category";

            description.Add("This report displays a list of all stock received per category within the user specified time period.");

            excelView = new ClosedXML("Goods Received per Category");
            row = 1;
            col = 1;

            string selectQuery;
            var paramList = new List<DBParam>();

            // The supplier accounts table name is resolved at run time and spliced into the LEFT
            // JOIN, so the query text does not fix it.
            var tableName = GarletorCache.GetSharedTableName("SdAccounts");

            // Grouping is on header fields only, so each result row is one order within one
            // product type, and within one subcategory when split. Amounts net returned units
            // against received units. For example, unit price 10 with 5 received, 1 returned and
            // tax 15 gives excl 50-10=40, tax 7.5-1.5=6 and incl 57.5-11.5=46. Columns 0 to 14 are
            // read by position below, and the subcategory name sits at 15 only when split.
            selectQuery = @"SELECT 
					PT.Name, 
					GH.DateTimeReceived AS TimeReceived, 
					GH.OrderNumber, 
					GH.InvoiceNumber, 
					A.Name AS Supplier, 
					S.Name AS StorageArea, 
					GH.ReceivingUserID,
					SUM(GD.UnitPrice * GD.NumUnitsReceived) - SUM(GD.UnitPrice * GD.NumUnitsReturned) AS TotalExcl,
					SUM((GD.UnitPrice * GD.NumUnitsReceived) * (GD.TaxPerc / 100)) 
							-SUM((GD.UnitPrice * GD.NumUnitsReturned) * (GD.TaxPerc / 100)) AS TotalTax,
					SUM((GD.UnitPrice * GD.NumUnitsReceived) * ((100 + GD.TaxPerc) / 100)) 
							-SUM((GD.UnitPrice * GD.NumUnitsReturned) * ((100 + GD.TaxPerc) / 100)) AS TotalIncl,
					GH.DiscountAmount,
					GH.DeliveryCost,
					GH.CurrencyNumber,
					GH.ForeignRate,
					GH.DateCreated
					" + (pSplitBySubCategory ? ",SC.Name" : "") + @"
			FROM
					GarletorGoodsReceivedDetail GD WITH (NOLOCK)
					INNER JOIN GarletorGoodsReceivedHeader GH WITH (NOLOCK) ON GD.OrderNumber = GH.OrderNumber
					INNER JOIN GarletorProducts P WITH (NOLOCK) ON GD.ProductID = P.ProductID
					INNER JOIN GarletorProductTypes PT WITH (NOLOCK) ON P.ProductTypeID = PT.ProductTypeID
					LEFT JOIN " + tableName + @" A WITH (NOLOCK) ON GH.SupplierID = A.AccountID
					LEFT JOIN GarletorStorageAreas S WITH (NOLOCK) ON GH.StorageAreaID = S.AreaID
					" + (pSplitBySubCategory ? "LEFT JOIN GarletorSubCategories SC WITH (NOLOCK) ON P.SubCategoryID = SC.SubCategoryID" : "") + @"
			";

            // The date range is applied to either the header's creation date or its received date,
            // never both.
            if (pFilterByDateCreated)
            {
                selectQuery += " WHERE GH.DateCreated>=@StartDate AND GH.DateCreated<=@EndDate";
            }
            else
            {
                selectQuery += " WHERE GH.DateTimeReceived>=@StartDate AND GH.DateTimeReceived<=@EndDate";
            }

            // An ID of zero or less adds no condition, so every category or subcategory is
            // included.
            selectQuery += pCategoryID > 0 ? (" AND PT.ProductTypeID=" + DBUtils.SQLSetIdStr(pCategoryID)) : "";
            selectQuery += pSubCategoryID > 0
                ? (" AND P.SubCategoryID=" + DBUtils.SQLSetIdStr(pSubCategoryID))
                : "";

            if (!pInclLordaliaVariance)
            {
                // Orders whose number starts with "LORDALIA VARIANCE" are left out unless the caller
                // asks for them.
                selectQuery += " AND GD.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
            }

            // Every non-aggregated selected column is grouped on. Ordering by category, then
            // subcategory, lets the loop below find group breaks by comparing each row with the
            // previous one.
            selectQuery += " GROUP BY PT.Name,GH.DateTimeReceived,GH.OrderNumber,GH.InvoiceNumber,A.Name,S.Name,GH.ReceivingUserID,GH.DiscountAmount,GH.DeliveryCost,GH.CurrencyNumber,GH.ForeignRate,GH.DateCreated" + (pSplitBySubCategory ? ",SC.Name" : "") + " ORDER BY PT.Name" + (pSplitBySubCategory ? ",SC.Name" : "");

            // The start is cut to midnight so the whole first day is included.
            var param1 = new DBParam
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date
            };

            paramList.Add(param1);

            // The end becomes the last second of the end day, which is midnight of the next day
            // minus one second. An input at 14:30 therefore yields 23:59:59 of that same day.
            var param2 = new DBParam
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate.Date.AddDays(1).AddSeconds(-1)
            };

            paramList.Add(param2);

            // Execute Query
            DataTable stockDT = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(selectQuery, paramList));

            // These hold the previous row's category and subcategory names. An empty buffer means
            // no group has been started yet.
            var buffer = "";
            var bufferSplit = "";

            // When true, the group about to be printed shares its category with the group printed
            // just before it, so only its starred subcategory line is written.
            var resetSubTotal = false;

            var delChargesTotal = 0M;
            var discountTotal = 0M;

            // Order numbers already counted across the whole report, not per group.
            var orderIDs = new List<string>();

            // Lazy caches for getCurrencySymbol. They are filled by reference on first use and
            // reused for later rows.
            List<SdhCurrencyModel> currencies = null;
            List<CurrencyCode> currencyCodes = null;

            // The first group starts with Headers null and later groups get an empty list. The
            // header checks use ListIsNullOrEmpty, so both cases are handled the same way.
            var category = new GRVCategory { Rows = new List<GRVCategoryRow>() };

            // The loop variable row hides the row field, which is why the field is written as
            // this.row below.
            foreach (DataRow row in stockDT.Rows)
            {
                var typeName = DBUtils.SQLObjectGetString(row[0]);

                var subCategory = pSplitBySubCategory ? DBUtils.SQLObjectGetString(row[15]) : string.Empty;

                // Rows with no subcategory are grouped under "None" so they still form their own
                // block when splitting.
                if (pSplitBySubCategory && string.IsNullOrWhiteSpace(subCategory))
                    subCategory = "None";

                // A null currency becomes -1, which keeps the row out of the per-currency headers
                // and columns.
                var currencyNumber = row[12] == DBNull.Value ? -1 : Convert.ToInt32(row[12]);

                var isNewCategory = typeName != buffer;
                var isNewSubCategory = subCategory != bufferSplit;

                // A change of either name flushes the collected group before this row is added to
                // a fresh one. While buffer is empty (the first row, or rows whose category name
                // is empty) nothing is flushed. Without splitting, both subcategory values stay
                // empty, so only category changes count.
                if (!string.IsNullOrEmpty(buffer) && (isNewCategory || isNewSubCategory))
                {
                    printCategory(ref excelView, ref this.row, category, (resetSubTotal ? "" : buffer), bufferSplit);

                    if (pSplitBySubCategory)
                    {
                        // Trace with groups A/X, A/Y and B/Z. At the first A/Y row, A/X prints
                        // with heading A and X*, and the flag becomes true. At B/Z, A/Y prints
                        // with only Y*, and the flag goes back to false.
                        resetSubTotal = !isNewCategory;
                    }

                    category = new GRVCategory { Rows = new List<GRVCategoryRow>(), Headers = new List<GRVCategoryHeader>() };
                }

                // row[8], the query's TotalTax, is stored in UnitsReturnedTax. The user name is
                // looked up for each row from the receiving user ID.
                var currentRow = new GRVCategoryRow
                {
                    CurrencyNumber = currencyNumber,
                    DateReceived = DBUtils.SQLObjectGetDateTime(row[1]),
                    DateCreated = DBUtils.SQLObjectGetDateTime(row[14]),
                    OrderNumber = DBUtils.SQLObjectGetString(row[2]),
                    InvoiceNumber = DBUtils.SQLObjectGetString(row[3]),
                    Supplier = DBUtils.SQLObjectGetString(row[4]),
                    StorageArea = DBUtils.SQLObjectGetString(row[5]),
                    UserName = GarletorUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(row[6])),
                    TotalExcl = DBUtils.SQLObjectGetDecimal(row[7]),
                    UnitsReturnedTax = DBUtils.SQLObjectGetDecimal(row[8]),
                    TotalIncl = DBUtils.SQLObjectGetDecimal(row[9]),
                    ForeignRate = DBUtils.SQLObjectGetDecimal(row[13])
                };

                category.Rows.Add(currentRow);

                // Only rows with a positive currency number feed the per-currency totals. Each
                // distinct currency in a group gets one header and, when printed, one extra
                // column.
                if (currencyNumber > 0)
                {
                    var symbol = getCurrencySymbol(ref currencies, ref currencyCodes, currencyNumber);

                    if (GarletorCache.ListIsNullOrEmpty(category.Headers))
                    {
                        category.Headers = new List<GRVCategoryHeader>();
                    }

                    var foundHead = false;

                    for (var i = 0; i < category.Headers.Count; i++)
                    {
                        if (category.Headers[i].CurrencyNumber == currentRow.CurrencyNumber)
                        {
                            foundHead = true;

                            // GRVCategoryHeader is a struct, so indexing the list returns a copy.
                            // The changed copy must be stored back, or the added total would be
                            // lost.
                            var header = category.Headers[i];
                            // The header total is the converted amount. For example, incl 46 at
                            // rate 0.5 adds 23 to this currency's total.
                            header.Total += currentRow.TotalIncl*currentRow.ForeignRate;

                            category.Headers[i] = header;

                            break;
                        }
                    }

                    if (!foundHead)
                    {
                        category.Headers.Add(new GRVCategoryHeader
                        {
                            CurrencyNumber = currentRow.CurrencyNumber,
                            Symbol = symbol,
                            Total = currentRow.TotalIncl * currentRow.ForeignRate
                        });
                    }
                }

                // Discount and delivery cost are header values repeated on each of an order's
                // rows, one row per category. They are added only the first time the order number
                // is seen.
                if (!orderIDs.Contains(currentRow.OrderNumber))
                {
                    orderIDs.Add(currentRow.OrderNumber);

                    discountTotal += DBUtils.SQLObjectGetDecimal(row[10]);
                    delChargesTotal += DBUtils.SQLObjectGetDecimal(row[11]);
                }

                buffer = typeName;
                bufferSplit = subCategory;
            }

            // With no rows, nothing is written and the empty sheet goes to the converter.
            if (stockDT.Rows.Count > 0)
            {
                // The last group is still held in category. It is printed with buffer directly, so
                // it always shows its category heading even when resetSubTotal is true.
                printCategory(ref excelView, ref this.row, category, buffer, bufferSplit);

                // These two steps, plus the two left by printCategory, leave blank rows between
                // the last totals and the summary lines.
                this.row++;
                this.row++;

                excelView.setCellValue(this.row, 1, "Total Delivery Charges");
                excelView.setCellAlignment(this.row, 2, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(this.row, 2, excelView.getCurrencyFormat());
                excelView.setCellValue(this.row, 2, delChargesTotal);

                this.row++;

                excelView.setCellValue(this.row, 1, "Total Discount");
                excelView.setCellAlignment(this.row, 2, XLDrawingHorizontalAlignment.Right);
                excelView.setCellFormat(this.row, 2, excelView.getCurrencyFormat());
                // The discount is always shown as a negative amount, whatever sign it was stored
                // with.
                excelView.setCellValue(this.row, 2, -Math.Abs(discountTotal));
            }

            // The finished sheet, heading, description and date range are passed on to build the
            // returned ReportModel.
            return Converter.ConvertFromExcel(excelView, head, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Looks for the symbol first in the configured currencies list, then in the general
        /// currency code list, and returns an empty string if neither has the number. pCurrencies
        /// is loaded once and kept by reference for later calls. pCodes is reloaded from the cache
        /// each time the fallback is reached.
        /// </summary>
        private string getCurrencySymbol(ref List<SdhCurrencyModel> pCurrencies, ref List<CurrencyCode> pCodes, int pCurrencyNumber)
        {
            if (pCurrencies == null)
                pCurrencies = GarletorCache.Currencies;

            if (!GarletorCache.ListIsNullOrEmpty(pCurrencies))
            {
                for (var i = 0; i < pCurrencies.Count; i++)
                {
                    if (pCurrencies[i].CurrencyNumber == pCurrencyNumber)
                    {
                        return pCurrencies[i].Symbol;
                    }
                }
            }

            pCodes = GarletorCache.CurrencyCodes.CurrCodes;

            for (var i = 0; i < pCodes.Count; i++)
            {
                if (pCodes[i].Number == pCurrencyNumber)
                {
                    return pCodes[i].Symbol;
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Writes one group below the current row. With both names it writes a bold upper-case
        /// category line, then the subcategory followed by "*". With only a category it writes just
        /// the bold line. With only a subcategory, the starred line goes on the current row without
        /// advancing first. Then come a bold grey heading row, one line per GRVCategoryRow and a
        /// bold totals row. On return, row is two past the totals row.
        /// </summary>
        private void printCategory(ref ClosedXML pExcelView, ref int row, GRVCategory pCategory, string pCategoryName, string pSubCategoryName = "")
        {
            var pos = 1;

            if (!string.IsNullOrEmpty(pCategoryName) && !string.IsNullOrEmpty(pSubCategoryName))
            {
                row++;
                pExcelView.setRowFontBold(row);
                pExcelView.setCellValue(row, pos, pCategoryName.ToUpper());

                row++;
                pExcelView.setCellValue(row, pos, (pSubCategoryName + "*"));
            }
            else if (!string.IsNullOrEmpty(pCategoryName) && string.IsNullOrEmpty(pSubCategoryName))
            {
                row++;
                pExcelView.setRowFontBold(row);
                pExcelView.setCellValue(row, pos, pCategoryName.ToUpper());
            }

            else if (string.IsNullOrEmpty(pCategoryName) && !string.IsNullOrEmpty(pSubCategoryName))
            {
                pExcelView.setCellValue(row, pos, (pSubCategoryName + "*"));
            }

            row++;

            pExcelView.addRowToColumnHeadersRange(row);

            pExcelView.setRowFontBold(row);

            pExcelView.setColWidth(pos, 20);
            pExcelView.setColFontSize(pos, 8);
            // Column-wide settings such as this date format apply to every group's rows, not just
            // this one; columns 1 and 2 use day, month, year and time.
            pExcelView.setColFormat(pos, "dd/MM/yyyy HH:mm");
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Delivery");

            pos++;

            pExcelView.setColWidth(pos, 20);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setColFormat(pos, "dd/MM/yyyy HH:mm");
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Date Created");

            pos++;

            pExcelView.setColWidth(pos, 25);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Order Number");
            
            pos++;

            pExcelView.setColWidth(pos, 14);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Invoice Number");
            
            pos++;

            pExcelView.setColWidth(pos, 15);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Supplier");
            
            pos++;

            pExcelView.setColWidth(pos, 12);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Storage Area");
            
            pos++;

            pExcelView.setColWidth(pos, 15);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setColAlignment(pos, XLDrawingHorizontalAlignment.Left);
            pExcelView.setCellValue(row, pos, "Receiving User");
            
            pos++;

            // Columns 8 to 10 hold the excl, tax and incl amounts. The totals row below writes to
            // these fixed column numbers, so this order must stay in step with it.
            pExcelView.setColWidth(pos, 16);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
            pExcelView.setColFormat(pos, pExcelView.getCurrencyFormat());
            pExcelView.setCellValue(row, pos, "Category Total (Excl.)");
            
            pos++;

            pExcelView.setColWidth(pos, 16);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
            pExcelView.setColFormat(pos, pExcelView.getCurrencyFormat());
            pExcelView.setCellValue(row, pos, "Tax Total");
            
            pos++;

            pExcelView.setColWidth(pos, 16);
            pExcelView.setColFontSize(pos, 8);
            pExcelView.setCellColor(row, pos, Color.LightGray);
            pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
            pExcelView.setColFormat(pos, pExcelView.getCurrencyFormat());
            pExcelView.setCellValue(row, pos, "Category Total (Incl.)");
            
            pos++;

            // One extra column is added per currency header from column 11 on, in header order.
            // The row loop and the totals row rely on that same order.
            if (!GarletorCache.ListIsNullOrEmpty(pCategory.Headers))
            {
                for (var i = 0; i < pCategory.Headers.Count; i++)
                {
                    pExcelView.setColWidth(pos, 15);
                    pExcelView.setColFontSize(pos, 8);
                    pExcelView.setCellColor(row, pos, Color.LightGray);
                    pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
                    pExcelView.setCellValue(row, pos, "Category Total (Incl.)(" + pCategory.Headers[i].Symbol + ")");

                    pos++;
                }
            }

            pos = 1;

            row++;

            var totalExcl = 0.00M;
            var totalTax = 0.00M;
            var totalIncl = 0.00M;

            for (var i = 0; i < pCategory.Rows.Count; i++)
            {
                var dateCreated = pCategory.Rows[i].DateCreated;
                // The created date is left blank unless it is later than SqlDateTime.MinValue.
                var minDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                var dateCreatedStr = DateTime.Compare(dateCreated, minDate) > 0 ? dateCreated.ToString() : "";
                
                pos = 1;

                pExcelView.setCellValue(row, pos++, pCategory.Rows[i].DateReceived);
                pExcelView.setCellValue(row, pos++, dateCreatedStr);
                pExcelView.setCellValue(row, pos++, pCategory.Rows[i].OrderNumber);
                pExcelView.setCellValue(row, pos++, pCategory.Rows[i].InvoiceNumber);
                pExcelView.setCellValue(row, pos++, pCategory.Rows[i].Supplier);
                pExcelView.setCellValue(row, pos++, pCategory.Rows[i].StorageArea);
                pExcelView.setCellValue(row, pos++, pCategory.Rows[i].UserName);

                var catTotalExcl = pCategory.Rows[i].TotalExcl;

                totalExcl += catTotalExcl;

                pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
                pExcelView.setCellFormat(row, pos, pExcelView.getCurrencyFormat());
                pExcelView.setCellValue(row, pos++, catTotalExcl);

                var catTaxTotal = pCategory.Rows[i].UnitsReturnedTax;

                totalTax += catTaxTotal;

                pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
                pExcelView.setCellFormat(row, pos, pExcelView.getCurrencyFormat());
                pExcelView.setCellValue(row, pos++, catTaxTotal);

                var catTotalIncl = pCategory.Rows[i].TotalIncl;

                totalIncl += catTotalIncl;

                pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
                pExcelView.setCellFormat(row, pos, pExcelView.getCurrencyFormat());
                pExcelView.setCellValue(row, pos++, catTotalIncl);

                pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);

                // Walks the headers in order and steps pos past each non-matching currency, so the
                // converted value lands in its own currency's column. With headers for currencies
                // 1 and 2, a currency-2 row's value goes to column 12.
                if (pCategory.Rows[i].CurrencyNumber > 0)
                {
                    for (var j = 0; j < pCategory.Headers.Count; j++)
                    {
                        if (pCategory.Headers[j].CurrencyNumber != pCategory.Rows[i].CurrencyNumber)
                        {
                            pos++;
                            continue;
                        }

                        pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
                        pExcelView.setCellFormat(row, pos, pExcelView.getCurrencyFormat(pCategory.Headers[j].Symbol));
                        pExcelView.setCellValue(row, pos++, (catTotalIncl * pCategory.Rows[i].ForeignRate));
                    }
                }

                row++;
            }

            pExcelView.setRowFontBold(row);

            // The label sits in column 7, just left of the three amount columns.
            pExcelView.setCellValue(row, 7, "Totals :");

            pExcelView.setCellAlignment(row, 8, XLDrawingHorizontalAlignment.Right);
            pExcelView.setCellValue(row, 8, totalExcl);

            pExcelView.setCellAlignment(row, 9, XLDrawingHorizontalAlignment.Right);
            pExcelView.setCellValue(row, 9, totalTax);

            pExcelView.setCellAlignment(row, 10, XLDrawingHorizontalAlignment.Right);
            pExcelView.setCellValue(row, 10, totalIncl);

            // Per-currency totals come from the header totals built during the query loop, not
            // from the values written in this method.
            if (!GarletorCache.ListIsNullOrEmpty(pCategory.Headers))
            {
                pos = 11;

                for (var i = 0; i < pCategory.Headers.Count; i++)
                {
                    pExcelView.setCellAlignment(row, pos, XLDrawingHorizontalAlignment.Right);
                    pExcelView.setCellFormat(row, pos, pExcelView.getCurrencyFormat(pCategory.Headers[i].Symbol));
                    pExcelView.setCellValue(row, pos, pCategory.Headers[i].Total);

                    pos++;
                }
            }

            totalExcl = 0.00M;
            totalTax = 0.00M;
            totalIncl = 0.00M;

            // Moves past the totals row. The next group's heading advances once more before
            // writing, or writes here when it has only a subcategory name.
            row++;

            row++;
        }

        #endregion

        #region Internal structs

        /// <summary>
        /// One group of report rows plus its per-currency totals. Headers can be null or empty when
        /// no row in the group has a currency.
        /// </summary>
        private struct GRVCategory
        {
            public List<GRVCategoryRow> Rows;
            public List<GRVCategoryHeader> Headers;
        }

        /// <summary>
        /// Running total for one currency within a group, already multiplied by each row's
        /// ForeignRate.
        /// </summary>
        private struct GRVCategoryHeader
        {
            public string Symbol;
            public int CurrencyNumber;
            public decimal Total;
        }

        /// <summary>
        /// One query row as written to the sheet. CurrencyNumber is -1 when the order has no
        /// currency.
        /// </summary>
        private struct GRVCategoryRow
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
            public decimal UnitsReturnedTax;
            public decimal TotalIncl;
            public decimal ForeignRate;
        }
        #endregion
    }
}
