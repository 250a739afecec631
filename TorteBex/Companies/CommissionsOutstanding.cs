/*
 * Builds a spreadsheet of commission expense transactions that are unpaid, uncancelled and not on
 * any active invoice, one row per transaction, followed by a totals row.
 * GetCommissionsOutstandingReport composes the filter and has printCommHeader write the header row
 * and column layout. It then calls getCommDetails, which appends data rows and reports whether it
 * wrote any. Totals follow only if rows were written; otherwise a "No Values Returned" cell is
 * written. The row and column cursors and the two running totals are fields shared by these
 * helpers, so the header must come first and the totals last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.Companies
{
    public class CommissionsOutstanding
    {
        private ClosedXML mExcelView;

        /// <summary>
        /// Running sums of the Amount and Tax1 columns. getCommDetails adds to them and
        /// printCommTotals writes and then zeroes them.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;
        private int mRow = 1;
        private int mCol = 1;

        /// <summary>
        /// The current date from Methods.GetCurrentDate is used both in the description text and as
        /// the report's start and end dates.
        /// </summary>
        public async Task<ReportModel> GetCommissionsOutstandingReport()
        {
            const string title = "Commissions Outstanding";

            mExcelView = new ClosedXML(title);

            var description = new List<string>();
            description.Add("This report displays a list of all the outstanding commission amounts that are payable to the companies who made bookings on the current date, the " + Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy") + " and have/will invoice you for their commisions.");
            description.Add("This occurs when a company makes a booking (and is entitled to a commission) and the guest pays the account.");
            description.Add("Else, when one company makes the booking (and is entitled to the commission) and another company pays the account, this will also show on the report.");

            var whereStr = "";


            mCol = 1;

            // Keeps only expense (non-income) commission transactions that are unpaid, uncancelled
            // and not linked to any uncancelled invoice. The reservation's other account must also
            // differ from its agent account. Missing ids become -1: agent 12 and other 12 is
            // excluded, agent 12 and other null compares 12 with -1 and is kept, and both null is
            // excluded. A transaction with no reservation gives NULL on both sides, so it never
            // passes.
            whereStr = " AND SdTransactions.IsIncome=" + DatabaseHandler.SQLBoolean(false) +
                       " AND SdTransactions.ExpenseTypeID=" + ((int) SpecificExpenseTypes.Commission).ToString() +
                       " AND SdTransactions.CommissionPaid=" + DatabaseHandler.SQLBoolean(false) +
                       " AND (SELECT isnull(Other_AccountID, -1) FROM SdReservations WITH (NOLOCK)" +
                       " WHERE ReservationID = SdTransactions.ReservationID)<>(SELECT isnull(Agent_AccountID, -1) FROM SdReservations WITH (NOLOCK)" +
                       " WHERE ReservationID = SdTransactions.ReservationID) " +
                       " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID" +
                       " FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" +
                       DatabaseHandler.SQLBoolean(false) + ")";
            // The header occupies the first row, so data rows start at row 2.
            printCommHeader();
            // The range is effectively unbounded. The end is DateTime.MaxValue less a day because
            // getCommDetails adds a day to it, and adding a day to MaxValue itself would throw.
            if (await getCommDetails(SqlDateTime.MinValue.Value, DateTime.MaxValue.AddDays(-1), whereStr, false))
                printCommTotals();
            else
                mExcelView.setCellValue(mRow, 1, "No Values Returned");
       
            
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Commissions Outstanding", description,Methods.GetCurrentDate(), Methods.GetCurrentDate());
            
        }

        /// <summary>
        /// Remembers mRow on entry and returns true only if at least one data row was written.
        /// pWhereStr is appended as-is after the base conditions, so it must begin with " AND".
        /// pIsCancelled picks cancelled or uncancelled transactions; this class passes false.
        /// </summary>
        private async Task<bool> getCommDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pIsCancelled)
        {
            decimal tAmount;

            tAmount = default(Decimal);

            var rowCount = mRow;
            // Moves the end to 23:59:59 of its day, as an inclusive upper bound.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Columns, read by position below: 0 company name, 1 first active invoice id, 2
            // reservation id, 3 that invoice's issue date, 4 effective date, 5 capture date, 6
            // arrival, 7 departure, 8 guest contact name, 9 tax, 10 amount, 11 capturing user, 12
            // expense type of a linked commission transaction. The query is limited to the active
            // venue and to reservations with no Conf_ReservationID.
            var SQLStmt = "SELECT (SELECT " + SdlCache.GetSharedTableName("SdAccounts") +
                          ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") +
                          " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") +
                          ".AccountID = SdTransactions.AccountID), (SELECT TOP 1 SdInvoices.InvoiceID" +
                          " FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction" +
                          " WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")," +
                          " SdTransactions.ReservationID, (SELECT TOP 1 SdInvoices.IssueDate" +
                          " FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction" +
                          " WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
                          ", SdTransactions.DateEffective, SdTransactions.DateCreated, (SELECT DateArrival FROM SdReservations WITH (NOLOCK)" +
                          " WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), (SELECT DateDepart " +
                          " FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL)," +
                          " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") +
                          ".Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") +
                          " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") +
                          ".ContactID = (SELECT SdReservations.ContactID" +
                          " FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID))," +
                          " (SdTransactions.Tax1), SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname)" +
                          " FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID ) AS UserName,"+
                          " (SELECT T.ExpenseTypeID from "+
                          " SdTransactions T WITH (NOLOCK) WHERE T.Comm_TransactionID=SdTransactions.TransactionID AND T.Cancel_TransactionID is null) AS ExpenseTypeID"+
                          " FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdReservations" +
                          " WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID WHERE " +
                          " SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() +
                          " AND SdReservations.Conf_ReservationID IS NULL";

                    if (pIsCancelled)
                        SQLStmt += " AND SdTransactions.Cancel_TransactionID IS NOT NULL";
                    else
                        SQLStmt += " AND SdTransactions.Cancel_TransactionID IS NULL";


                    // Ordering by account, then capture date, keeps each company's transactions
                    // together in date order.
                    SQLStmt = SQLStmt + " " + pWhereStr + " ORDER BY SdTransactions.AccountID,SdTransactions.DateCreated";

            var parameterList = new List<DBParam>();

            var param = new DBParam();

            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate.Date;
            parameterList.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate;
            parameterList.Add(param);

            var dSet = await HelperClass.GetDataSet2(SQLStmt, parameterList);

            var tDataTable = HelperClass.GetDataSetTable(dSet);

                    // Each row fills columns 1 to 12 in header order, with mCol incremented after
                    // each cell.
                    foreach (DataRow dR in tDataTable.Rows)
                    {
                        // If the helper returns null for the company name, "n/a" is shown instead.
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetString(dR[0]) == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(dR[0]).Trim()));
                        // An invoice id of 0 or less is written as an empty cell rather than a
                        // number.
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetId(dR[1]) > 0 ? Convert.ToString(BelraBex.DBUtils.SQLObjectGetId(dR[1]))
                                                                                                          : ""));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(dR[2]));
                        // Date columns treat SqlDateTime.MinValue as missing and write "n/a".
                        // Other dates are written as ToString text.
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetDateTime(dR[3]) != SqlDateTime.MinValue.Value ? BelraBex.DBUtils.SQLObjectGetDateTime(dR[3]).ToString()
                                                                                                         : "n/a"));
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetDateTime(dR[4]) != SqlDateTime.MinValue.Value ? BelraBex.DBUtils.SQLObjectGetDateTime(dR[4]).ToString()
                                                                                                                 : "n/a"));
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetDateTime(dR[5]) != SqlDateTime.MinValue.Value ? BelraBex.DBUtils.SQLObjectGetDateTime(dR[5]).ToString()
                                                                                                                 : "n/a"));
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetDateTime(dR[6]) != SqlDateTime.MinValue.Value ? BelraBex.DBUtils.SQLObjectGetDateTime(dR[6]).ToString()
                                                                                                                 : "n/a"));
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetDateTime(dR[7]) != SqlDateTime.MinValue.Value ? BelraBex.DBUtils.SQLObjectGetDateTime(dR[7]).ToString()
                                                                                                                 : "n/a"));
                        // A transaction whose reservation has no contact name is labelled "Guest".
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetString(dR[8]) == null ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(dR[8]).Trim()));
                        // Tax goes into column 10 and is added to the running tax total.
                        tAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dR[9]);
                        mTotalUnInvTax += tAmount;
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, tAmount);
                        // The amount goes into column 11 and is added to the running amount total.
                        tAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dR[10]);
                        mTotalUnInvAmount += tAmount;
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, tAmount);
                        // The capturing user's name goes into column 12, or "n/a" if null.
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetString(dR[11]) == null ? "n/a" : BelraBex.DBUtils.SQLObjectGetString(dR[11]).Trim()));

                        // Moves to the next row and resets the column cursor for the next
                        // transaction.
                        mRow += 1;
                        mCol = 1;
                    }
                
            return (rowCount == mRow ? false : true);
        }

        /// <summary>
        /// Writes "Totals" in column 1, the tax sum in column 10 and the amount sum in column 11,
        /// matching the header's Tax and Amount columns. It then zeroes both sums. mRow++ inside
        /// the call plus the extra increment leaves a blank row after the totals.
        /// </summary>
        private void printCommTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol = 10;
            mExcelView.setCellValue(mRow, (mCol++), mTotalUnInvTax);
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);
            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow += 1;
        }

        #region Excel View Functions
        /// <summary>
        /// Writes the twelve column titles on the current row, sets each column's width and, for
        /// dates and money, its display format. The row is registered as the column-header range.
        /// Columns 1 to 11 get font size 8 and left alignment, which Tax and Amount then override
        /// with right alignment and currency format.
        /// </summary>
        private void printCommHeader()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            // Applies small font and left alignment to the first eleven columns before the
            // individual settings below.
            for (int c = 1; c <= 11; c++)
            {
                mExcelView.setColFontSize(c, 8);
                mExcelView.setColAlignment(c, XLDrawingHorizontalAlignment.Left);
            }
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, (mCol++), "Company");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, (mCol++), "Inv. Number");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, (mCol++), "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, (mCol++), "Inv. Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, (mCol++), "Effective Date");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setCellValue(mRow, (mCol++), "Capture Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, (mCol++), "Arrival");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, (mCol++), "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, (mCol++), "Guest");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, (mCol++), "Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, (mCol++), "Amount");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setCellValue(mRow, (mCol++), "User");

            // Advances past the header and resets the column so getCommDetails starts at column 1
            // of the next row.
            mRow += 1;
            mCol = 1;

        }
        #endregion
    }
}
