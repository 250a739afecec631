/*
 * Builds a spreadsheet listing non-cancelled invoices of patron and employee accounts whose issue
 * date or creation date falls in a chosen range, and converts it into a ReportModel. The public
 * method stores the dates and flags, then getDetailedAccountInvoices builds the account join and
 * filter. getInvTransactions runs a single query over invoice lines ordered by invoice. It walks
 * the rows, writing a heading for each invoice, one row per line with its amount, and a bold total
 * when the invoice changes and after the last row.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class DetailedActiveInvoices
    {
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Chooses which invoice date the range applies to: when mEffective is set it wins and
        /// IssueDate is used, otherwise DateCreated is used when mCreated is set.
        /// </summary>
        private bool mEffective;
        private bool mCreated;

        /// <summary>
        /// Entry point; it always requests non-cancelled invoices and passes the caller's dates to
        /// the converter.
        /// </summary>
        public async Task<ReportModel> DetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            mEffective = pEffective;
            mCreated = pCreated;
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            List<string> description = new List<string>();
            string header = "Detailed Active Invoices";

            description.Add("This report generates a detailed list of all invoices created where either the effective date or the created date falls in between the user specified time period, for all patron and employee accounts only.");
            mExcelView = new ClosedXML("Detailed Active Invoices");
            mCol = 1;
            mRow = 1;
            await getDetailedAccountInvoices(false);
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }


        /// <summary>
        /// Limits the invoices to those with an account of type Patron or Employee, by joining the
        /// account and its type.
        /// </summary>
        private async Task getDetailedAccountInvoices(bool pIsCancelled)
        {
            string lWhereStr = "";
            string lJoinStr = "";

            lJoinStr = " LEFT OUTER JOIN " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " + "ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID" + " = SdInvoices.AccountID " + " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) " + "ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            lWhereStr = " AND SdInvoices.AccountID IS NOT NULL " + " AND ( " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + ((int)DatabaseEnumerators.AccountTypes.Patron).ToString() + " OR " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " + ((int)DatabaseEnumerators.AccountTypes.Employee).ToString() + " ) ";
            await getInvTransactions(mStartDate, mEndDate, lWhereStr, lJoinStr, pIsCancelled);
        }

        /// <summary>
        /// Writes the invoice blocks; rows from the same invoice arrive together because of the
        /// ORDER BY, so a change in InvoiceID marks a new block.
        /// </summary>
        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled)
        {
            decimal lAmount;
            lAmount = 0.00m;
            int lInvoiceID = 0;
            int lPrevInvID = 0;
            decimal lTotalAmount;
            lTotalAmount = 0.00m;
            string lDtStr = "";

            if (mEffective)
                lDtStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            else if (mCreated)
                lDtStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";

            try
            {
                // Result columns by index: 0 InvoiceID, 1 invoice Comments, 2 DateCreated, 3
                // creator name, 4 CancelDate, 5 canceller name, 6 CancelReason, 7 transaction
                // Comments, 8 line Amount from SxInvoiceTransaction.
                string whereStr = "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, " + " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, SdInvoices.CancelDate, " + " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, SdInvoices.CancelReason, " + " SdTransactions.Comments, SxInvoiceTransaction.Amount FROM SdTransactions WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" + pJoinStr + " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) + " AND " + lDtStr + pWhereStr;
                // For non-cancelled invoices, cancelled invoice-transaction links are also left
                // out.
                whereStr += (pIsCancelled == false ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "");
                // Sorting by InvoiceID first keeps each invoice's lines adjacent, which the
                // grouping loop relies on.
                whereStr += " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                List<DBParam> lParams = new List<DBParam>();
                DBParam lParam = new DBParam();
                lParam.Name = "@StartDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pStartDate.Date;
                lParams.Add(lParam);
                lParam = new DBParam();
                lParam.Name = "@EndDate";
                lParam.DBType = DbType.DateTime;
                // Inclusive end of day, for example an end of 31/03 becomes 31/03 23:59:59.
                lParam.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
                lParams.Add(lParam);

                DataTable lDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(whereStr, lParams));

                // Column 1 (descriptions) is wide, and column 2 holds the amounts.
                mExcelView.setColWidth(mCol++, 80);
                mExcelView.setColWidth(mCol++, 16);

                foreach (DataRow lDr in lDt.Rows)
                {
                    lInvoiceID = BelraBex.DBUtils.SQLObjectGetId(lDr[0]);
                    if (lInvoiceID != lPrevInvID)
                    {
                        // Closes the previous invoice before a new heading; it is skipped on the
                        // first row, when lPrevInvID is still 0.
                        if (lPrevInvID != 0)
                        {
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol++;
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, lTotalAmount);
                            mCol++;
                            lTotalAmount = 0.00m;
                            mRow++;
                            // Two increments leave one blank row between invoice blocks.
                            mRow++;
                        }

                        // Bold invoice heading, followed by a line with the comments, creation
                        // date and creator.
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFontSize(mRow, 9);
                        mExcelView.setCellValue(mRow, mCol, "Invoice No. " + lInvoiceID.ToString());
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(lDr[1]).Trim() + " - Generated on : " + BelraBex.DBUtils.SQLObjectGetDateTime(lDr[2]).ToString("dd/MM/yyyy") + " - By: " + BelraBex.DBUtils.SQLObjectGetString(lDr[3]).Trim());
                        mCol = 1;
                        mRow++;
                    }

                    // One row per invoice line: the transaction comment in column 1 and the amount
                    // in column 2, also added to the invoice total.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(lDr[7]).Trim());
                    mCol++;
                    lAmount = BelraBex.DBUtils.SQLObjectGetDecimal(lDr[8]);
                    mExcelView.setCellValue(mRow, mCol, lAmount);
                    mCol++;
                    lTotalAmount += BelraBex.DBUtils.SQLObjectGetDecimal(lDr[8]);

                    mRow++;
                    lPrevInvID = lInvoiceID;
                }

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
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
