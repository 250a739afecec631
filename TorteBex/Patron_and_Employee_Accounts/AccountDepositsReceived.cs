/*
 * Builds a spreadsheet report of deposit transactions on reservations that belong to patron or
 * employee accounts and were created within a chosen date range, then converts it into a
 * ReportModel. AccountDepositsReceivedReport stores the dates, creates the sheet and resets the
 * cursor. getAccDepositsReceived writes the title and column headers, builds the account join and
 * filter, and hands them to getDetails. getDetails runs one SQL query and writes one row per
 * transaction while adding up the amounts. printDepositTotals then writes the total row. All of
 * these methods share the mRow/mCol cursor and the running total, so they must run in this order.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class AccountDepositsReceived
    {
        /// <summary>
        /// Sheet being built for the current report; it is recreated on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current 1-based write position; every method reads and advances it in turn.
        /// </summary>
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Running sum of the Amount column, added to per row in getDetails and cleared by
        /// printDepositTotals.
        /// </summary>
        private decimal mTotalDepAmount;
        /// <summary>
        /// Holds the total returned by printDepositTotals for the last run.
        /// </summary>
        private decimal mTotalReceived;

        /// <summary>
        /// Entry point: builds the whole sheet and converts it along with the header text, the
        /// description and the caller's own dates.
        /// </summary>
        public async Task<ReportModel> AccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Time parts are dropped, so the range starts at midnight of the start day.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;

            List<string> description = new List<string>();
            string header = "Accounts Deposits Received";

            description.Add("This report generates a list of all deposits that were received during the user specified time period that only apply to patron or employee accounts.");

            // A fresh sheet and a cursor reset to row 1, column 1 keep a second call from writing
            // onto the previous output.
            mExcelView = new ClosedXML("Accounts Deposits Received");
            mCol = 1;
            mRow = 1;
            await getAccDepositsReceived();
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Lays out the sheet top-down: the title in row 1, a blank row 2, headers in row 3, data
        /// from row 4, then the Total row.
        /// </summary>
        private async Task getAccDepositsReceived()
        {
            string whereStr = "";
            string joinStr = "";

            mExcelView.setRowFontBold(mRow);
            // The title cell spans columns 1 to 3 of the current row.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Account Deposits Received");
            // Leaves one empty row between the title and the column headers.
            mRow++;

            printDepositDetailsHeader();
            // Joins each transaction to its account and that account's type, so the filter below
            // can test AccountTypeID.
            joinStr = " LEFT OUTER JOIN " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " + "ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID " + " = SdTransactions.AccountID " + " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) " + "ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Keeps only transactions that have an account whose type is Patron or Employee.
            whereStr = " AND SdTransactions.AccountID IS NOT NULL " + " AND ( " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + ((int)DatabaseEnumerators.AccountTypes.Patron).ToString() + " OR " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " + ((int)DatabaseEnumerators.AccountTypes.Employee).ToString() + " ) ";
            // The ORDER BY is added here because this string is appended last in the full query
            // built by getDetails; rows are grouped by payment type name, then by creation time.
            whereStr = whereStr + " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate ORDER BY SdlPaymentTypes.Name, SdTransactions.DateCreated";

            await getDepositDetails(mStartDate, mEndDate, joinStr, whereStr);

            // The Total row goes directly under the last detail row.
            mTotalReceived = printDepositTotals();
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Column of the Amount header (Folio=1 … Transaction Desc=9, Amount=10), where the total
        /// is written.
        /// </summary>
        private int mTotalDepAmountCol = 10;

        /// <summary>
        /// Sets each column's width, format and alignment, then writes its caption, 14 columns in
        /// all, and leaves mRow on the first data row.
        /// </summary>
        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);
            // Only the first ten columns get the smaller 8-point font.
            for (int i = 1; i <= 10; i++)
                mExcelView.setColFontSize(i, 8);
            mCol = 1;
            // Marks the current row as the column-header row of the sheet.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure Date");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");
            mExcelView.setColWidth(mCol, 15);
            // Amount, Cancellation Fee and Refund Amount use the sheet's currency format and are
            // right-aligned.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reservation Status");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The post-increment moves mRow past the header row, onto the first data row.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr)
        {
            await getDetails(pStartDate, pEndDate, Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false);
        }

        /// <summary>
        /// Runs the deposit query with the supplied join and trailing filter text and writes one
        /// sheet row per result row, adding each amount to mTotalDepAmount.
        /// </summary>
        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate)
        {
            // Reset so the total covers only this query's rows.
            mTotalDepAmount = 0.00m;
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            try
            {
                // Result columns by index: 0 ReservationID, 1 DateCreated, 2 BankDate, 3
                // DateEffective, 4 account name, 5 Comments, 6 Amount, 7 user name, 8 arrival, 9
                // departure, 10 ContactID, 11 IsActive, 12 Cancel_UserID, 13 cancellation fee sum,
                // 14 refund sum, 15 ReservationStatusID. The base filter keeps deposit,
                // non-cancelled transactions of the active venue that have a reservation and a
                // payment type with ShowRefund false; pWhereStr must come last because it carries
                // the ORDER BY.
                string whereStr = "SELECT " + " SdTransactions.ReservationID, " + " SdTransactions.DateCreated, " + " SdTransactions.BankDate, " + " SdTransactions.DateEffective, " + " (SELECT " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".Name " + " FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " + " WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID" + " = SdTransactions.AccountID) AS AccountName, " + " SdTransactions.Comments, " + " SdTransactions.Amount, " + " (SELECT (SdUsers.Firstname " + "  + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID " + " ) AS UserName, " + "(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " + "(SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " + " (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)," + " (SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), " + " (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + ((int)DatabaseEnumerators.Products.Cancellation) + "), (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund= " + DatabaseHandler.SQLBoolean(true) + ")), " + "(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) " + " FROM SdTransactions WITH (NOLOCK) " + " INNER JOIN SdlPaymentTypes WITH (NOLOCK) " + " ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + pJoinStr + " WHERE " + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") + " AND SdTransactions.Cancel_TransactionID IS NULL " + " AND SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.ReservationID IS NOT NULL " + " AND SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " " + pWhereStr;
                List<DBParam> lParams = new List<DBParam>();
                DBParam lParam = new DBParam();
                lParam.Name = "@StartDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pStartDate;
                lParams.Add(lParam);
                lParam = new DBParam();
                lParam.Name = "@EndDate";
                lParam.DBType = DbType.DateTime;
                // Makes the end inclusive of the whole day, for example an end date of 31/03
                // becomes 31/03 23:59:59.
                lParam.Value = mEndDate.Date.AddDays(1).AddSeconds(-1);
                lParams.Add(lParam);
                if (pHasThirdDate)
                {
                    lParam = new DBParam();
                    lParam.Name = "@ThirdDate";
                    lParam.DBType = DbType.DateTime;
                    lParam.Value = pThirdDate;
                    lParams.Add(lParam);
                }

                // Executes the query and takes its result table.
                DataTable lDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(whereStr, lParams));

                mCol = 1;
                foreach (DataRow lDr in lDt.Rows)
                {
                    // Folio is written only for a positive reservation ID; otherwise the cell is
                    // skipped so that later values stay in their columns.
                    if (BelraBex.DBUtils.SQLObjectGetId(lDr[0]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(lDr[0]));
                    else
                        mCol++;
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(lDr[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(lDr[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(lDr[3]).ToString());
                    // Company shows the trimmed account name, or "Guest" when the name is empty.
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(lDr[4]) == "" ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(lDr[4]).Trim());

                    if (BelraBex.DBUtils.SQLObjectGetId(lDr[0]) > 0)
                    {
                        // Loads the reservation through BelraBex.SdhReservation before the guest
                        // name is looked up from the reservation's ContactID (column 10).
                        await BelraBex.SdhReservation.Load(BelraBex.DBUtils.SQLObjectGetId(lDr[0]));
                        mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlContact.GetTitleSurname(BelraBex.DBUtils.SQLObjectGetId(lDr[10])));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(lDr[8]).Date.ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(lDr[9]).Date.ToString());
                    }
                    else
                    {
                        // Skips Guest, Arrival Date and Departure Date so Transaction Desc still
                        // lands in column 9.
                        mCol++;
                        mCol++;
                        mCol++;
                    }

                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(lDr[5]).Trim());
                    // The same Amount value is added to the running total and written to column
                    // 10.
                    mTotalDepAmount += BelraBex.DBUtils.SQLObjectGetDecimal(lDr[6]);
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(lDr[6]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(lDr[7]).Trim());

                    // An inactive reservation (IsActive false) is shown as "Cancelled" with its
                    // cancellation-fee and refund sums in columns 13 and 14, written as text.
                    if (BelraBex.DBUtils.SQLGetObjectBoolean(lDr[11]) == false)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(lDr[13]).ToString());
                        // The last cell of a row also advances mRow to the next line.
                        mExcelView.setCellValue(mRow++, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(lDr[14]).ToString());

                    }
                    else
                        mExcelView.setCellValue(mRow++, mCol++, BelraBex.SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(lDr[15])).Description);
                  
                    // Each row starts again at column 1.
                    mCol = 1;
                }

            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes a bold "Total" row with the accumulated amount under the Amount column, clears
        /// the accumulator and returns the amount it held.
        /// </summary>
        private decimal printDepositTotals()
        {
            decimal ret = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);
            mTotalDepAmount = 0.00m;
            return ret;
        }
    }
}
