/*
 * Builds a spreadsheet report of cancelled invoices on employee and corporate accounts, one block
 * per invoice. DetailedCancelledInvoicesReport copies its arguments into fields, creates the sheet
 * and resets the write cursor. getDetailedAccountInvoices then builds the account joins and the
 * account-type filter and hands them to getInvTransactions, which runs the query and writes rows
 * at the shared cursor. The finished sheet goes to Converter.ConvertFromExcel to become the
 * ReportModel. The fields must be set before getInvTransactions runs, since it reads the date
 * range and the date-choice flags from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;
using DatabaseHandlers;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class DetailedCancelledInvoices
    {
        /// <summary>
        /// Created anew on each report call; every write in this class goes into it.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based column and row write cursor shared by all methods, so each block starts where
        /// the previous one left off.
        /// </summary>
        private int mCol, mRow;
        private DateTime mStartDate, mEndDate;
        /// <summary>
        /// These pick which invoice date is filtered on. getInvTransactions checks them in the
        /// order effective, created, cancelled, so only the first true flag counts; mCancelled
        /// alone also decides whether a cancellation line is printed.
        /// </summary>
        private bool mEffective, mCreated, mCancelled;
   
        public async System.Threading.Tasks.Task<ReportModel> DetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate,
            bool pEffective, bool pCreated , bool pCancelled)
        {
            mCancelled = pCancelled;
            mEffective = pEffective;
            mCreated = pCreated;
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            var description = new List<string>();
            const string header = "Detailed Cancelled Invoices";
            description.Add("This report generates a detailed list of all cancelled invoices created where either the effective date, the cancelled date" +
                            " or the created date falls in between the user specified time period, for all patron and employee accounts only.");
        
            mExcelView = new ClosedXML("Detailed Cancelled Invoices");
            mCol = 1;
            mRow = 1;
            // Always passes true, so only invoices flagged IsCancelled are read and the extra
            // filter on non-cancelled transaction links is left out.
            await getDetailedAccountInvoices(true);
        
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async System.Threading.Tasks.Task getDetailedAccountInvoices(bool pIsCancelled)
        {
            string whereStr = "";
            string joinStr = "";
            // Joins each invoice to its account and account type so the filter below can test
            // AccountTypeID; rows with no matching account fail that test and are excluded.
            joinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " +
                      SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                      " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") +
                      ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Starts with AND because getInvTransactions appends it after the date condition.
            whereStr = " AND SdInvoices.AccountID IS NOT NULL " +
                       " AND ( " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + (int) AccountType.Employee +
                       " OR " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " +
                       (int) AccountType.Corporate + " ) ";

            await getInvTransactions(mStartDate, mEndDate, whereStr, joinStr, pIsCancelled);
        }

    
        private async System.Threading.Tasks.Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled)
        {
            decimal amount = 0;
            int invoiceID = 0, prevInvID = 0;
            decimal totalAmount = 0;
            string dateC = "";
            mExcelView.setColWidth(1, 60);
            mExcelView.setColWidth(2, 20);
            // Only the first true flag picks the column; for example, with mEffective and
            // mCancelled both true the filter uses IssueDate.
            if (mEffective)
            {
                dateC = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else if (mCreated)
            {
                dateC = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }
            else if (mCancelled)
            {
                dateC = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";
            }

            try
            {
                // Both user subqueries are aliased UserName, so the loop reads columns by
                // position: 0 invoice ID, 1 invoice comments, 2 creation date, 3 creator, 4 cancel
                // date, 5 canceller, 6 reason, 7 transaction comments, 8 amount. Ordering by
                // InvoiceID first keeps each invoice's transactions together, which the grouping
                // in the loop depends on.
                var sqlString = "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, " +
                                " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName,  SdInvoices.CancelDate, " +
                                " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, SdInvoices.CancelReason, " +
                                " SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                                " FROM SdTransactions WITH (NOLOCK) " +
                                " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                                " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                                pJoinStr +
                                " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) +
                                " AND " + dateC +
                                pWhereStr +
                                (!pIsCancelled ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "") +
                                " ORDER BY SdInvoices.InvoiceID," +
                                "SdTransactions.ProductID," +
                                "SdTransactions.LevyID, " +
                                "SdTransactions.ExpenseTypeID," +
                                "SdTransactions.PaymentTypeID";

                // The end becomes the last second of the end day, so 31/03 covers up to 31/03
                // 23:59:59 and the whole day is included.
                var sqlParams = new List<DBParam>
                {
                    new DBParam {Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date},
                    new DBParam {Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1)}
                };
                var currentDb = await HelperClass.GetDataSet2(sqlString, sqlParams);

                // Rows are grouped by watching for a change of invoice ID; prevInvID of 0 means no
                // invoice has been written yet.
                foreach (DataRow row in HelperClass.GetDataSetTable(currentDb).Rows)
                {
                    invoiceID = DBUtils.SQLObjectGetId(row[0]);
                    if (invoiceID != prevInvID)
                    {

                        // Closes the previous invoice with its bold total row before the next
                        // header, then advances two rows to leave a blank line between blocks.
                        if (prevInvID != 0)
                        {


                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol++;
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, totalAmount);
                            mCol++;



                            // Reset so the next invoice's total starts from zero.
                            totalAmount = 0;

                            mRow++;
                            mRow++;
                        }

        
                        // Header block: the invoice number in bold, then its comments, creation
                        // date and creator on the next row.
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFontSize(mRow, 9);
                        mExcelView.setCellValue(mRow, mCol, "Invoice No. " + invoiceID);
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[1]).Trim() + " - Generated on : " + DBUtils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(row[3]).Trim());
                        mCol = 1;
                        mRow++;
                        // Depends on the mCancelled flag, not on the IsCancelled filter passed to
                        // the query.
                        if (mCancelled) 
                        {
                            mCol = 1;
                            mExcelView.setCellValue(mRow, mCol, "Cancelled on : " + DBUtils.SQLObjectGetDateTime(row[4]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(row[5]).Trim() + " - Reason: " + DBUtils.SQLObjectGetString(row[6]).Trim());
                            mRow++;
                        }
                    }
                
                    // Every row, including the first row of a new invoice, writes one transaction
                    // line with comments in column 1 and amount in column 2, and adds the amount
                    // to the running total; an invoice with transactions of 50 and 30 gets a total
                    // row of 80.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(row[7]).Trim());
                    mCol++;
                    amount = DBUtils.SQLObjectGetDecimal(row[8]);
                    mExcelView.setCellValue(mRow, mCol, amount);
                    mCol++;
                    totalAmount += DBUtils.SQLObjectGetDecimal(row[8]);
                    mRow++;

                    prevInvID = invoiceID;
                }
            
                // The last invoice has no following ID change, so its total is written here; with
                // no rows at all nothing is written.
                if (prevInvID != 0)
                {

                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, totalAmount);
                    mCol++;

                    mRow++;
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

     
     
    }

 

}
