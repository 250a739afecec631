/*
 * Builds an audit-trail spreadsheet of invoices that are not cancelled, listing each invoice's
 * header lines, its linked transactions with amounts, and a total. GetTrailForInvoicesReport sets
 * up a text column and a currency column and stores the range and date mode, and ActiveInvoices
 * forwards them with the cancelled flag cleared. getInvTransactions reads all rows in one query
 * ordered by invoice and writes them in blocks. The shared mRow and mCol fields carry the write
 * position between these steps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using ClosedXML.Excel;

namespace TorteBex.Invoices
{
    public class TrialForInvoices
    {
        private ClosedXML mExcelView;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Values compared with mByDate to choose the date column: issue, creation or cancellation.
        /// No other value adds a date condition.
        /// </summary>
        private enum ByDate
        {
            EffectiveDate = 0,
            CreatedDate = 1,
            Cancelled = 2
        }
        private int mByDate;
        private int mCol = 1;
        private int mRow = 1;

        public async Task<ReportModel> GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            List<String> description = new List<string>(); ;
            mExcelView = new ClosedXML("Audit Trail for Invoices");
            mStartDate = pStartDate;
            // Kept as given; the end-of-day adjustment happens when getInvTransactions binds
            // @EndDate.
            mEndDate = pEndDate;
            mByDate = pByDate;

            description.Add("This report lists all invoices for the period selected.");
            description.Add("The effective date or creation date can be used as the selection criteria.");
            description.Add("The effective date is the date that appears on the invoice. It is set as the creation date unless altered.");
            description.Add("The report displays the detail of all transactions that appear on the invoice.");

            //Column 0
            //------------
            mCol = 1;
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 40);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

            //Column 1
            //----------------
            mCol++;
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            //-------------

            await ActiveInvoices();
            // The report model gets the caller's start and end dates, not the widened end.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Audit Trail for Invoices", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Passes no extra join or filter text, and false so that only active invoices and their
        /// uncancelled transaction links are read.
        /// </summary>
        private async Task ActiveInvoices()
        {
            string sWhereStr = "";
            string sJoinStr = "";

            await getInvTransactions(mStartDate, mEndDate, sWhereStr, sJoinStr, false);
        }

        /// <summary>
        /// pJoinStr follows the inner joins and pWhereStr follows the date condition verbatim, so
        /// any text passed needs its own leading space and AND. Because pIsCancelled is false here,
        /// the query also drops links flagged as cancelled.
        /// </summary>
        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled)

        {
            decimal Amount = decimal.Zero;
            int InvoiceID = 0;
            int prevInvID = 0;
            decimal totalAmount = decimal.Zero;
            String sSql = "";
            String sDateStr = "";

            // Each date string omits the AND, which the query inserts before it.
            if (mByDate == (int)ByDate.EffectiveDate) { sDateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate "; }
            else if (mByDate == (int)ByDate.CreatedDate) { sDateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate "; }
            else if (mByDate == (int)ByDate.Cancelled) { sDateStr = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate "; }

            // Columns are read back by index: invoice ID, invoice comments, creation date,
            // creator, cancel date, canceller, cancel reason, transaction comments, then linked
            // amount. Both name subqueries use the alias UserName, which has no effect on index
            // access. The ORDER BY groups rows per invoice as the loop requires.
            try
            {
                //Select all invoices and their transactions for the period specified
                sSql = sSql + "SELECT SdInvoices.InvoiceID, " +
                              " SdInvoices.Comments, " +
                               " SdInvoices.DateCreated, " +
                              " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, " +
                               " SdInvoices.CancelDate, " +
                              " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName,  " +
                               " SdInvoices.CancelReason, " +

                            " SdTransactions.Comments, " +
                            " SxInvoiceTransaction.Amount " +
                             " FROM SdTransactions WITH (NOLOCK) " +
                            " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                            " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                            pJoinStr +
                            " WHERE  SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) +
                            " AND " + sDateStr +
                            pWhereStr +
                            (!pIsCancelled ?   " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "") +
                            " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

                List<DBParam> Params = new List<DBParam>();
                DBParam Param = new DBParam();

                // Both ends are widened to whole days: midnight at the start, 23:59:59 at the end.
                // For example, an end of 31 March 14:00 binds as 31 March 23:59:59.
                Param.Name = "@StartDate";
                Param.DBType = System.Data.DbType.DateTime;
                Param.Value = pStartDate.Date;
                Params.Add(Param);

                Param.Name = "@EndDate";
                Param.DBType = System.Data.DbType.DateTime;
                Param.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
                Params.Add(Param);

                System.Data.DataSet DataSet = await HelperClass.GetDataSet2(sSql, Params);
                System.Data.DataTable Table = HelperClass.GetDataSetTable(DataSet);

                // prevInvID starts at 0 to mean that no invoice has been written, so a change of
                // ID first closes the previous block. For example, rows for invoice 3 of 50 and
                // 25, then invoice 4, print 75 for invoice 3 before invoice 4's header.
                foreach (System.Data.DataRow Row in Table.Rows)
                {
                    InvoiceID = DBUtils.SQLObjectGetId(Row[0]);

                    //Add totals
                    if (InvoiceID != prevInvID)
                    {
                        if (prevInvID != 0)
                        {
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol++;
                            mExcelView.setCellValue(mRow, mCol, totalAmount);
                            mCol++;
                            totalAmount = decimal.Zero;

                            // Skips one extra row so a blank line separates invoice blocks.
                            mRow++;mRow++;
                        }

                        //Add headers
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFontSize(mRow, 9);
                        mExcelView.setCellValue(mRow, mCol, "Invoice No. " + InvoiceID.ToString());
                        mRow++;

                        // Line under the title: invoice comments, then the creation date in
                        // dd/MM/yyyy form and the creator's name.
                        mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(Row[1]).Trim() + " - " +
                                                            "Generated on" + " : " +
                                                            DBUtils.SQLObjectGetDateTime(Row[2]).ToString("dd/MM/yyyy") +
                                                            " - " + "By" + ": " + DBUtils.SQLObjectGetString(Row[3]).Trim());
                        mCol = 1;
                        mRow++;


                        // Mode 2 both filters on CancelDate and adds a line with the cancel date,
                        // canceller and reason for each invoice.
                        if (mByDate == (int)ByDate.Cancelled)
                        {
                            mCol = 1;
                            mExcelView.setCellValue(mRow, mCol, ("Cancelled on" + " : " +
                                                                    DBUtils.SQLObjectGetDateTime(Row[4]).ToString("dd/MM/yyyy") +
                                                                    " - " + "By" + ": " + DBUtils.SQLObjectGetString(Row[5]).Trim() +
                                                                    " - " + "Reason" + ": " + DBUtils.SQLObjectGetString(Row[6]).Trim()));
                            mRow++;
                        }
                    }

                    // Runs for every row: the transaction's comments and amount, plus a running
                    // sum for the invoice total.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(Row[7]).Trim());

                    mCol++;
                    Amount = DBUtils.SQLObjectGetDecimal(Row[8]);
                    mExcelView.setCellValue(mRow, mCol, Amount);

                    mCol++;
                    totalAmount = totalAmount + DBUtils.SQLObjectGetDecimal(Row[8]);

                    mRow++;
                    prevInvID = InvoiceID;

                }

                //Add last total
                if (prevInvID != 0)
                {
                    // Closes the final invoice, whose total the loop never reaches. An empty
                    // result leaves prevInvID at 0, so no total row is written.
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, totalAmount);
                    mCol++;

                    mRow++; mRow++;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex);
            }
        }
    }
}
