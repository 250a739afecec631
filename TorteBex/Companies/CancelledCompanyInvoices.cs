/*
 * Builds a spreadsheet report of cancelled invoices on company accounts within a date range. Each
 * invoice's transaction lines sit under an invoice header and end with a bold total row.
 * GetCancelledCompanyInvoicesReport creates the ClosedXML view and builds the join and filter that
 * drop conference and travel-agent accounts. It then sets the first two columns and awaits
 * getInvTransactions, which writes the sheet row by row. The cursors mRow and mCol are fields
 * shared by both methods and are never reset, so a second call on the same instance starts writing
 * below the rows of the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using Infrastructure.Common.Enums;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;

namespace TorteBex.Companies
{
    public class CancelledCompanyInvoices
    {
        /// <summary>
        /// Each value matches the integer a caller passes as pDateFilter and picks which invoice
        /// date column the range is tested against: IssueDate, DateCreated or CancelDate.
        /// </summary>
        private enum DateFilter
        {
            Effective = 1,
            Created = 2,
            Cancelled = 3
        }

        /// <summary>
        /// Column and row cursors, both 1-based, that getInvTransactions advances as it writes
        /// cells.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        private ClosedXML mExcelView;

        #region Public Functions

        /// <summary>
        /// pDateFilter is compared against the DateFilter values as a plain int. The dates are
        /// shown in the sheet title as dd/MM/yyyy.
        /// </summary>
        public async Task<ReportModel> GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
        {
            const string title = "Detailed Cancelled Invoices: ";

            mExcelView = new ClosedXML(title + pStartDate.Date.ToString("dd/MM/yyyy") + " to " + pEndDate.Date.ToString("dd/MM/yyyy"));

            var description = new List<string>();
            description.Add("This report list all details contained on all cancelled invoices issued to all companies between a selected date range.Invoices are listed in order of invoice number.");
            description.Add("The report may be produced by effective, cancelled or creation date.");
            description.Add("Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date.");
            description.Add("Cancelled date is the date the invoice was cancelled on.");
            description.Add("The creation date may not be changed and is the date the invoice was created (captured).");
            description.Add("The report lists the items that were on each cancelled invoice as well as the amounts of each cancelled invoice.");

            var whereStr = "";
            var joinStr = "";

            // The shared accounts table name comes from SdlCache, so the same lookup is repeated
            // in every place the table is referenced. The join exists only so that whereStr can
            // test the account's AccountTypeID.
            joinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") +
                      ".AccountID = SdInvoices.AccountID " + " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " +
                      SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";

            // Starts with " AND" because getInvTransactions appends it straight after the date
            // condition. With the non-null AccountID test and the two type exclusions, an invoice
            // with no matching account row drops out, even though the join is an outer join.
            whereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                       " AND " + SdlCache.GetSharedTableName("SdAccounts") +
                       ".AccountTypeID <> " + ((int)AccountType.Conference).ToString() +
                       " AND " + SdlCache.GetSharedTableName("SdAccounts") +
                       ".AccountTypeID <> " + ((int)AccountType.TravelAgent).ToString();

           
            // Column 1 carries labels and transaction comments and column 2 carries amounts, as
            // written by getInvTransactions.
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(1, 35);
            mExcelView.setColWidth(2, 18);
            // Passing true restricts the query to cancelled invoices. It also skips the extra
            // filter on uncancelled invoice links, so every line that was on the invoice is
            // listed.
            await getInvTransactions(pStartDate, pEndDate, whereStr, joinStr, true, pDateFilter);


            // The report is returned with an empty list in the position after the title and the
            // description built above.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Detailed Cancelled Invoices", (new List<string>()), description, pStartDate, pEndDate, false);
        }
        #endregion

        /// <summary>
        /// A control-break loop: rows arrive ordered by InvoiceID, so a change from prevInvID
        /// starts a new group. prevInvID starts at 0, so the first row writes no total. Example:
        /// invoice 5 with amounts 10 and 20, then invoice 7 with 15, gives header 5, two lines,
        /// Total 30, a blank row, header 7, one line, then the final Total 15 written after the
        /// loop.
        /// </summary>
        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled, int pDateFilter)
        {
            decimal tAmount;

            tAmount = default(Decimal);
            var tInvID = 0;
            var prevInvID = 0;
            decimal totalAmount;
            totalAmount = default(Decimal);

            var whereDate = "";

            // The chosen column is compared against @StartDate and @EndDate. Both bounds are
            // inclusive.
            if (pDateFilter == (int) DateFilter.Effective)
                whereDate = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            else if (pDateFilter == (int) DateFilter.Created)
                whereDate = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            else if (pDateFilter == (int) DateFilter.Cancelled)
                whereDate = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";

            // The select list is read by position below: 0 invoice id, 1 invoice comments, 2
            // creation date, 3 creating user, 4 cancel date, 5 cancelling user, 6 cancel reason, 7
            // transaction comment, 8 amount. Reordering it shifts every dR index.
            var SQLStmt =
                "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated,  (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, SdInvoices.CancelDate,  (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, SdInvoices.CancelReason,  SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                "FROM SdTransactions WITH (NOLOCK) " +
                " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" + pJoinStr +
                " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) +
                " AND " + whereDate + pWhereStr +
                (!pIsCancelled ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "") +
                " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

            var parameterList = new List<DBParam>();

            var param = new DBParam();

            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            // Truncated to midnight so the whole first day is included.
            param.Value = pStartDate.Date;
            parameterList.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            // Extends the end to the last second of the day: an end of 31/03/2024 becomes
            // 31/03/2024 23:59:59, so transactions later that day still match.
            param.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
            parameterList.Add(param);

            var dSet = await HelperClass.GetDataSet2(SQLStmt, parameterList);

            var tDataTable = HelperClass.GetDataSetTable(dSet);

            foreach (DataRow dR in tDataTable.Rows)
            {
                tInvID = DBUtils.SQLObjectGetId(dR[0]);

                if (tInvID != prevInvID)
                {
                    // Closes the previous invoice before the new header. The two row increments
                    // leave one blank row between groups.
                    if (prevInvID != 0)
                    {
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Total");
                        mCol += 1;
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, totalAmount);
                        mCol += 1;
                        // Resets the running total so the next invoice's sum starts at zero.
                        totalAmount = default(Decimal);
                        mRow += 1;
                        mRow += 1;
                    }
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    // Only the header row gets bold and size 9; the merged detail line below it
                    // does not.
                    mExcelView.setRowFontSize(mRow, 9);

                    mExcelView.setCellValue(mRow, mCol, "Invoice No. " + Convert.ToString(tInvID));
                    mRow += 1;
                    // Merges columns 1 to 3 so the long line showing comments, creation date and
                    // creating user is not cut off by column 1's width.
                    mExcelView.mergeAndAlign(mRow, mCol, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(dR[1]).Trim() + " - Generated on : " + BelraBex.DBUtils.SQLObjectGetDateTime(dR[2]).ToString("dd/MM/yyyy") + " - By: " + BelraBex.DBUtils.SQLObjectGetString(dR[3]).Trim());
                    mCol = 1;
                    mRow += 1;

                    // The cancellation line, with date, user and reason, is written only when the
                    // report is filtered by cancel date.
                    if (pDateFilter == (int) DateFilter.Cancelled)
                    {
                        mCol = 1;
                        mExcelView.mergeAndAlign(mRow, mCol, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, "Cancelled on : " + BelraBex.DBUtils.SQLObjectGetDateTime(dR[4]).ToString("dd/MM/yyyy") + " - By: " + BelraBex.DBUtils.SQLObjectGetString(dR[5]).Trim() + " - Reason: " + BelraBex.DBUtils.SQLObjectGetString(dR[6]).Trim());
                        mRow += 1;
                    }
                }

                // Runs for every row, including the first of an invoice, so the header lines are
                // followed directly by the first transaction line.
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(dR[7]).Trim());
                mCol += 1;

                tAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dR[8]);
                // Alignment and currency format are reapplied to column 2 on every row. They act
                // on the whole column, so repetition has no further effect.
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, tAmount);
                mCol += 1;

                // Adds the same value just written as tAmount to the current invoice's total.
                totalAmount += BelraBex.DBUtils.SQLObjectGetDecimal(dR[8]);

                mRow += 1;

                prevInvID = tInvID;
            }

            // Writes the total for the last invoice, which the loop never closes itself. When no
            // rows came back, prevInvID is still 0 and nothing is written.
            if (prevInvID != 0)
            {
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Total");
                mCol += 1;
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, totalAmount);
                mCol += 1;
                mRow += 1;
                mRow += 1;
            }
        }
        
    }
}
