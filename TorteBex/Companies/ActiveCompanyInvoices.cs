/*
 * Builds a spreadsheet of the invoices issued to company accounts in a date range, listing each
 * invoice's transaction lines with a total per invoice. ActiveCompanyInvoicesReport stores the
 * dates and the date mode in fields, creates the sheet and resets the cursor.
 * getDetailedCompanyInvoices then adds the account join and filter, and getInvTransactions runs
 * the query and writes the rows. The row and column cursor fields are shared by these calls, so
 * they must be reset before any writing starts. The finished sheet goes to the converter with the
 * caller's original, unextended dates.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    public class ActiveCompanyInvoices
    {
        /// <summary>
        /// Sheet being filled; a new one is created on each report call, so earlier output never
        /// carries over.
        /// </summary>
        private ClosedXML mExcelView;
        int mCol = 1;
        int mRow = 1;
        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// When true, the date range is matched on SdInvoices.IssueDate, otherwise on
        /// SdInvoices.DateCreated.
        /// </summary>
        bool mByEffective;


        public async Task<ReportModel> ActiveCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            mStartDate = pStartDate;
            // Moves the end to the last second of that day so the inclusive <= test covers the
            // whole day: 31/03 00:00 becomes 31/03 23:59:59.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mByEffective = pByEffective;

            List<string> description = new List<string>();
            string header = "Active Company Invoices";
            description.Add("This report lists all details contained on all invoices issued to all companies between a user defined time period. Invoices are listed in ascending order of Invoice number.");
            description.Add("The report may be produced by Effective or Creation date.");
            description.Add("Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date.");
            description.Add("The capture date may not be changed and is the date the invoice was created.");
            description.Add("The report indicates each item that was on each of these invoices as well as their amounts and the total for each individual invoice.");
            mExcelView = new ClosedXML("Active Company Invoices");
            mCol = 1; mRow = 1;

            // Passing false limits the listing to invoices that are not cancelled, and to their
            // transaction links that are not cancelled.
            await getDetailedCompanyInvoices(false);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task getDetailedCompanyInvoices(bool pIsCancelled)
        {
            string whereStr = "";
            string joinStr = "";


            // Left joins the accounts table, whose name is resolved through the cache, and its
            // account type so that the type can be filtered.
            joinStr = " LEFT OUTER JOIN " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " +
                         BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                         " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") +
                         ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Starts with AND because it is appended after the date condition. A null
            // AccountTypeID fails the <> tests, so invoices without a matching account drop out,
            // as do Guest and Internal accounts.
            whereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                       " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)DefaultAccountType.Guest +
                       " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)DefaultAccountType.Internal;

            await getInvTransactions(mStartDate, mEndDate, whereStr, joinStr, pIsCancelled);
        }
        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled)
        {
            decimal lAmount;
            lAmount = 0;
            int lInvoiceID = 0;
            // Zero means that no invoice block has been started yet.
            int lPrevInvID = 0;
            decimal lTotalAmount;
            lTotalAmount = 0;
            string lDateField = "";
            //FIRST STAGE : SQL QUERY

            if (mByEffective)
            {
                lDateField = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else
            {
                lDateField = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }



            // The rows are read by position: 0 invoice ID, 1 invoice comments, 2 creation date, 3
            // creator name, 4 cancel date, 5 canceller name, 6 reason, 7 line comments, 8 amount.
            // The two name subqueries share one alias, which does no harm because of this.
            // Ordering by InvoiceID keeps each invoice's lines next to each other, which the
            // grouping loop depends on.
            string lSQL = "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, " +
                          " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, " +
                          " SdInvoices.CancelDate, " +
                          " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, " +
                          " SdInvoices.CancelReason, " +
                          " SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                          " FROM SdTransactions WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) " +
                          " ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                          " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                          pJoinStr +
                          " WHERE SdInvoices.IsCancelled =  " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelled) +
                          " AND " + lDateField +
                          pWhereStr + (!pIsCancelled ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) : "") +
                          " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, " +
                          "SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";


            List<DBParam> lParams = new List<DBParam>();
            DBParam lParam;

            // The start is cut to midnight, so the range begins at the start of the first day.
            lParam = new DBParam
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date,
            };
            lParams.Add(lParam);


            // Rebuilds the end of day from the date part: 31/03 23:59:59 becomes 31/03 00:00, then
            // 01/04 00:00, then 31/03 23:59:59 again.
            lParam = new DBParam
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate.Date.AddDays(1).AddSeconds(-1),
            };
            lParams.Add(lParam);


            DataTable lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQL, lParams));

            // Rows are grouped by a change of invoice ID. For IDs 5, 5, 7, the first row opens
            // block 5 and the second adds a line to it. The third row writes the total for 5 and
            // opens block 7, and the code after the loop writes the total for 7.
            foreach (DataRow row in lDataTable.Rows)
            {
                lInvoiceID = BelraBex.DBUtils.SQLObjectGetId(row[0]);

                if (lInvoiceID != lPrevInvID)
                {
                    // Closes the previous invoice with a bold Total row, then skips one blank row
                    // before the next block.
                    if (lPrevInvID != 0)
                    {
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Total");
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol, lTotalAmount);
                        mCol++;
                        lTotalAmount = 0;
                        mRow++;
                        mRow++;
                    }


                    // Invoice header: a bold ID row, then a row with the comments, the creation
                    // date and the creator. The column widths are set again for each invoice.
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 9);
                    mExcelView.setColWidth(mCol, 55);
                    mExcelView.setColWidth(2, 14);
                    mExcelView.setCellValue(mRow, mCol, "Invoice No. " + lInvoiceID.ToString());
                    mRow = mRow + 1;
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(row[1]).Trim() + " - Generated on : " + BelraBex.DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy") + " - By: " + BelraBex.DBUtils.SQLObjectGetString(row[3]).Trim());
                    mCol = 1;
                    mRow = mRow + 1;

                    // Adds the cancel date, the canceller and the reason as an extra row, but only
                    // when cancelled invoices are listed.
                    if (pIsCancelled)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, "Cancelled on : " + BelraBex.DBUtils.SQLObjectGetDateTime(row[4]).ToString("dd/MM/yyyy") + " - By: " + BelraBex.DBUtils.SQLObjectGetString(row[5]).Trim() + " - Reason: " + BelraBex.DBUtils.SQLObjectGetString(row[6]).Trim());
                        mRow = mRow + 1;
                    }
                }


                // One row per transaction line: its comment in column 1 and its amount in column
                // 2, in currency format and right-aligned.
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(row[7]).Trim());
                mCol++;

                lAmount = BelraBex.DBUtils.SQLObjectGetDecimal(row[8]);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, lAmount);
                mCol++;
                lTotalAmount = lTotalAmount + BelraBex.DBUtils.SQLObjectGetDecimal(row[8]);
                mRow = mRow + 1;
                lPrevInvID = lInvoiceID;
            }

            // Writes the total for the last invoice. If the query returns no rows, nothing is
            // written and the sheet stays empty.
            if (lPrevInvID != 0)
            {
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Total");
                mCol++;
                mExcelView.setCellValue(mRow, mCol, lTotalAmount);
                mCol++;
                mRow++;
                mRow++;
            }
        }
    }
}
