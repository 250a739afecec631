/*
 * Builds the Covers spreadsheet. CoversReport fixes the date window, starts a fresh sheet at row 1
 * and calls printCovers. printCovers writes the header through printCoversHeader, then writes one
 * row per POS tab returned by a single query. The fields mRow and mCol are the write cursor that
 * all three methods advance, so printCoversHeader must run first and leave mRow on the first data
 * row. While rows stream in, running subtotals per calendar day and grand totals for the whole
 * range are kept in locals and printed as bold rows. The finished sheet, header and description go
 * to Converter.ConvertFromExcel to form the ReportModel.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// The fields carry the sheet and cursor between calls within one report run. Each CoversReport
    /// call reassigns them, so overlapping calls on one instance would share them.
    /// </summary>
    public class Covers
    {
        /// <summary>
        /// Sheet being built. It stays null until CoversReport creates it, so printCovers and
        /// printCoversHeader only work after that.
        /// </summary>
        private ClosedXML mExcelView = null;
        /// <summary>
        /// mRow and mCol are the 1-based row and column of the next cell to write.
        /// </summary>
        private int mRow = 0;
        private int mCol = 0;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private decimal mTotalAmount = 0;
        /// <summary>
        /// Returns the report for tabs created from the start of pStartDate's day through the end
        /// of pEndDate's day. The time parts of both inputs are dropped before the query.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> CoversReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // The end becomes that day's 23:59:59 so the query's inclusive <= takes in the whole
            // end day. For example, an end given as 14:00 still covers a tab created at 18:00 that
            // day.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<string> description = new List<string>();
            string header = "Covers";
            description.Add("This report generates a list of all recorded covers of POS tables.");
            description.Add("The effective date of the sale must fall between the user specified time period. Included are the dates of the sales, ");
            description.Add("the product sold, the transaction description, amounts and the user.");

            // A new sheet is made on each call, so rows from an earlier run never carry over.
            mExcelView = new ClosedXML("Covers");

            // The cursor starts at row 1, column 1, where printCoversHeader writes the header.
            mRow = 1;
            mCol = 1;

            await printCovers();

            // The converter gets the caller's original pStartDate and pEndDate, not the widened
            // mStartDate and mEndDate.
            return Converter.ConvertFromExcel(pExcelView: mExcelView, pHeader: header, pDescription: description, pStartDate: pStartDate, pEndDate: pEndDate);
        }

        /// <summary>
        /// Daily subtotals assume the rows arrive grouped by date; the query orders by day first and
        /// then by revenue centre, terminal and user, so a subtotal row is written when the day changes.
        /// </summary>
        private async Task printCovers()
        {
            int countDateRows = 0;
            // Subtotals for the current calendar day. They are cleared each time a day's totals
            // row is written.
            decimal exclSubTotal = 0;
            decimal inclSubTotal = 0;
            decimal expenseSubTotal = 0;
            decimal paymentSubTotal = 0;
            decimal avePerHeadSubTotal = 0;
            int coversSubTotal = 0;

            // Grand totals for the whole range. They are never cleared and are printed once, after
            // the last row, when more than one day was seen.
            decimal exclTotal = 0;
            decimal inclTotal = 0;
            decimal expenseTotal = 0;
            decimal paymentTotal = 0;
            decimal avePerHeadTotal = 0;
            int coversTotal = 0;

            // Writes the column header on row 1 and leaves mRow at 2, where the first tab row
            // goes.
            printCoversHeader();

            try
            {
                // Returns one row per tab (grouped by PosTabID), read by index below: 0 name, 1
                // terminal, 2 created, 3 covers, 4 product sales, 5 sales less Tax1, 6 expenses, 7
                // payments, 8 user name, 9 revenue centre. Each sum counts only that tab's
                // non-cancelled transactions and picks lines by whether ProductID, ExpenseTypeID
                // or PaymentTypeID is set. A tab is kept if a joined transaction ties it to a
                // terminal in SdPOSTerminals, checking POSTerminalIDs first, then TerminalID. If
                // neither is set, or the tab has no transactions, the tab's opening terminal is
                // checked.
                string query = "SELECT P.Name,(P.Open_POSTerminalID) AS Terminal,P.DateCreated,P.Covers,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) " +
                               "WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Amount,"+
                               "(SELECT SUM(Amount - Tax1) FROM SdTransactions WITH (NOLOCK) " +
                               "WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS AmountExcl," +
                               "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND " +
                               $"SdTransactions.ExpenseTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Expenses,(SELECT SUM(Amount) FROM " +
                               $"SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.PaymentTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Payments,"+
                               "(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " +
                               $"{GarletorCache.GetSharedTableName("SdUsers")} U WITH (NOLOCK) WHERE U.UserID=P.UserID) AS UserName,"+
                               "(SELECT PR.Name FROM GarletorPOSRevenueCentres PR WITH (NOLOCK) WHERE PR.POSRevenueId =  (SELECT RevGroup FROM SdPOSTerminals PTS WITH (NOLOCK) WHERE PTS.TerminalNo = P.Open_POSTerminalID)) AS RevenueCentre " +
                               "FROM SdPosTabs P WITH (NOLOCK) LEFT OUTER JOIN SdTransactions T " +
                               "WITH (NOLOCK) ON P.PosTabID = T.PosTabID WHERE (P.DateCreated >= @StartDate AND P.DateCreated <= @EndDate) AND T.Cancel_TransactionID IS NULL " +
                               $"AND P.IsDeleted = {DatabaseHandler.SQLBoolean(false)} AND " +
                               "(((T.POSTerminalIDs IS NOT NULL) AND (T.POSTerminalIDs IN (SELECT TerminalNo FROM SdPOSTerminals WITH (NOLOCK)))) OR " +
                               "((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NOT NULL) AND (T.TerminalID IN(SELECT TerminalNo FROM SdPOSTerminals WITH (NOLOCK)))) OR " +
                               "((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NULL) AND (P.Open_POSTerminalID IN(SELECT TerminalNo FROM SdPOSTerminals WITH (NOLOCK))))) " +
                               "GROUP BY P.PosTabID, P.Name, P.Open_POSTerminalID, P.UserID, P.DateCreated, P.Covers ORDER BY CAST(P.DateCreated AS DATE), RevenueCentre, Terminal, UserName";

                // The dates go in as typed DateTime parameters, not as text in the SQL.
                List<DBParam> @params = new List<DBParam>();

                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate;
                @params.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate;
                @params.Add(param);

                DataSet dataSet = await HelperClass.GetDataSet2(query, @params);

                DataTable dt = HelperClass.GetDataSetTable(dataSet);
               
                mTotalAmount = 0;

                int x = 0;
                mCol = 1;
                int i = 0;

                // groupCount is the index of the current row in dt.Rows, so groupCount + 1 looks
                // ahead to the next tab. dateCountRows counts the days whose subtotal has been
                // written.
                int groupCount = 0;
                int dateCountRows = 0;
                List<string> revenueList = new List<string>();
                // An empty result writes no rows, so the sheet holds only the header.
                foreach (DataRow row in dt.Rows)
                {
                    revenueList.Add(DBUtils.SQLObjectGetString(row[0]));
                    // Columns 1 to 4 hold name, terminal, created time and user. The user comes
                    // from row[8], so it is printed before the covers even though it comes later
                    // in the query.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[0]));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[1]));
                    mCol++;
                    // Written as text from DateTime.ToString(), so it uses the current culture's
                    // format.
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDateTime(row[2]).ToString());
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[8]));

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetId(row[3]).ToString());
                    mCol++;
                    // Covers are added to both the day and range totals, and the totals rows later
                    // divide sales by these counts.
                    coversSubTotal += DBUtils.SQLObjectGetId(row[3]);
                    coversTotal += DBUtils.SQLObjectGetId(row[3]);

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(row[4]).ToString());
                    inclSubTotal += DBUtils.SQLObjectGetDecimal(row[4]);
                    inclTotal += DBUtils.SQLObjectGetDecimal(row[4]);
                    // The per-tab averages are summed here, but the printed subtotals divide the
                    // day's sales by its covers: 100 for 2 covers and 60 for 3 give 160 / 5 = 32.
                    if (DBUtils.SQLObjectGetDecimal(row[4]) > 0 && DBUtils.SQLObjectGetId(row[3]) > 0)
                    {
                        avePerHeadSubTotal += DBUtils.SQLObjectGetDecimal(row[4]) / DBUtils.SQLObjectGetId(row[3]);
                    }
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(row[5]).ToString());
                    exclSubTotal += DBUtils.SQLObjectGetDecimal(row[5]);
                    exclTotal += DBUtils.SQLObjectGetDecimal(row[5]);
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(row[6]).ToString());
                    expenseSubTotal += DBUtils.SQLObjectGetDecimal(row[6]);
                    expenseTotal += DBUtils.SQLObjectGetDecimal(row[6]);
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetDecimal(row[7]).ToString());
                    paymentSubTotal += DBUtils.SQLObjectGetDecimal(row[7]);
                    paymentTotal += DBUtils.SQLObjectGetDecimal(row[7]);
                    mCol++;

                    // Per-tab income per head is incl. sales over covers; for example, 150 over 4
                    // covers prints 37.5. A tab with no covers or no positive sales prints 0
                    // instead of dividing.
                    if (DBUtils.SQLObjectGetDecimal(row[4]) > 0 && DBUtils.SQLObjectGetId(row[3]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDecimal(row[4]) / DBUtils.SQLObjectGetId(row[3])).ToString());

                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, "0");
                    }
                    // Goes back to column 1 for the next tab. The totals rows below use x instead
                    // of mCol.
                    mCol = 1;
                    i++;

                    // x = 4 puts "Totals :" under User, followed by covers, incl., excl.,
                    // expenses, payments and the average, each under its own header.
                    x = 4;
                    // If a next row exists, the days are compared. Otherwise this is the last row,
                    // and its day's subtotal is always written.
                    if(dt.Rows.Count > (groupCount + 1))
                    {
                        // Only the calendar day (dd/MM/yyyy) of this tab and the next is compared,
                        // so tabs at 09:00 and 22:00 on the same day stay in one group.
                        if(DBUtils.SQLObjectGetDateTime(dt.Rows[groupCount + 1][2].ToString()).ToString("dd/MM/yyyy") != DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy"))
                        {
                            // The subtotal goes on the row after the tab. mRow ends two rows past
                            // the tab, and the step at the end of the loop adds one more, leaving
                            // one blank row before the next day.
                            mRow++;
                            mExcelView.setCellValue(mRow, x++, "Totals :");
                            mExcelView.setCellValue(mRow, x++, coversSubTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, inclSubTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, exclSubTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, expenseSubTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, paymentSubTotal.ToString());
                            // A day with zero covers prints 0 here rather than dividing by zero.
                            mExcelView.setCellValue(mRow, x++, (coversSubTotal > 0 ? inclSubTotal / coversSubTotal : 0).ToString());
                            mExcelView.setRowFontBold(mRow);
                            mRow++;

                            // Clearing the day's sums here keeps each subtotal to one day. The
                            // range totals keep accumulating.
                            inclSubTotal = 0;
                            exclSubTotal = 0;
                            expenseSubTotal = 0;
                            paymentSubTotal = 0;
                            coversSubTotal = 0;
                            countDateRows = 0;
                            avePerHeadTotal += avePerHeadSubTotal;
                            avePerHeadSubTotal = 0;
                            dateCountRows++;
                        }
                    }
                    else
                    {
                        // Last row: its day's subtotal is written the same way as in the branch
                        // above.
                        mRow++;
                        mExcelView.setCellValue(mRow, x++, "Totals :");
                        mExcelView.setCellValue(mRow, x++, coversSubTotal.ToString());
                        mExcelView.setCellValue(mRow, x++, inclSubTotal.ToString());
                        mExcelView.setCellValue(mRow, x++, exclSubTotal.ToString());
                        mExcelView.setCellValue(mRow, x++, expenseSubTotal.ToString());
                        mExcelView.setCellValue(mRow, x++, paymentSubTotal.ToString());
                        mExcelView.setCellValue(mRow, x++, (coversSubTotal > 0 ? inclSubTotal / coversSubTotal : 0).ToString());
                        mExcelView.setRowFontBold(mRow);
                        mRow++;

                        inclSubTotal = 0;
                        exclSubTotal = 0;
                        expenseSubTotal = 0;
                        paymentSubTotal = 0;
                        coversSubTotal = 0;
                        avePerHeadTotal += avePerHeadSubTotal;
                        avePerHeadSubTotal = 0;
                        // dateCountRows now counts every day printed, including this last one.
                        dateCountRows++;
                        countDateRows = 0;
                        // Grand totals appear only when the range has tabs on more than one day;
                        // for a single day the subtotal already equals them. They sit two blank
                        // rows below the last subtotal. For example, a last tab on row 10 gives
                        // its subtotal on row 11 and the grand totals on row 14.
                        if (dateCountRows > 1)
                        {
                            x = 4;
                            mRow++;
                            mRow++;
                            mExcelView.setCellValue(mRow, x++, "Totals :");
                            mExcelView.setCellValue(mRow, x++, coversTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, inclTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, exclTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, expenseTotal.ToString());
                            mExcelView.setCellValue(mRow, x++, paymentTotal.ToString());
                            // The range average is again total incl. sales over total covers, with
                            // 0 when there are no covers.
                            mExcelView.setCellValue(mRow, x++, (coversTotal > 0 ? inclTotal / coversTotal : 0).ToString());
                            mExcelView.setRowFontBold(mRow);
                        }
                    }
                       
                    countDateRows ++;
                    // Moves to the next free row. After a totals row, this step adds the blank
                    // spacer row.
                    mRow++;
                    // Keeps groupCount equal to the index of the next row to be read.
                    groupCount ++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the caught exception as the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes ten column headers on the current row and sets each column's width, format and
        /// alignment. It ends with mRow on the next row and mCol at 1.
        /// </summary>
        private void printCoversHeader()
        {
            // Only columns 1 to 6 get the size-8 font. Columns 7 to 10 keep the default size.
            for (int col = 1; col <= 6; col++)
            {
                mExcelView.setColFontSize(col, 8);
            }

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            // "@" is the Excel text format, used for the name, terminal, user and covers columns.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Table Name");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Terminal");
            mExcelView.setColWidth(mCol, 20);
            // The Created column gets a day/month/year date-time format.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Number of Covers");

            mExcelView.setColWidth(mCol, 18);
            // The five money columns, from Total Sales (Incl.) to Av. Income / Head, use the
            // sheet's currency format and are right-aligned.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Incl.)");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Excl.)");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Expenses");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total Payments");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Av. Income / Head");

            // Leaves the cursor on the row below the header, where printCovers starts writing
            // tabs.
            mRow++;
            mCol = 1;
        }
    }
}
