/*
 * Builds an Excel-backed report of deposit transactions on patron or staff accounts whose
 * effective date falls in a chosen range, and returns it as a ReportModel. The public entry point
 * resets the dates and the write cursor, creates a fresh worksheet wrapper and awaits
 * getAccDepositsApplied. That method writes a title and the column header row, builds the SQL join
 * and filter fragments, then calls getDepositDetails, which calls getDetails to query the database
 * and write one row per transaction while adding up the amounts. printDepositTotals then writes
 * the total row. Every step reads and moves the shared mRow and mCol cursor, so the steps depend
 * on running in this order.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TorteBex.Patron_and_Employee_Accounts
{
    /// <summary>
    /// Report builder that keeps its worksheet, write cursor and running totals in instance fields
    /// between the steps of a single report run.
    /// </summary>
    public class AccountDepositsApplied
    {
        /// <summary>
        /// Worksheet wrapper that a new one replaces on every call to AccountDepositsAppliedReport.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based column cursor; each write with mCol++ moves it one cell to the right.
        /// </summary>
        private int mCol;
        /// <summary>
        /// 1-based row cursor; a write with mRow++ finishes the current row.
        /// </summary>
        private int mRow;
        private DateTime mStartDate;
        /// <summary>
        /// Set to midnight at the start of a run, then overwritten in getDetails with the last
        /// second of the end day.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// Running sum of the Amount column, cleared in getDetails and again after
        /// printDepositTotals reads it.
        /// </summary>
        private Decimal mTotalDepAmount = 0.00M;
        /// <summary>
        /// Receives the total that printDepositTotals returns.
        /// </summary>
        private Decimal mTotalReceived = 0.00M;
        /// <summary>
        /// Column of the Amount header (Folio is 1, Capture Date 2, and so on up to Amount at 10),
        /// where the total amount goes on the total row.
        /// </summary>
        private int mTotalDepAmountCol = 10;

        /// <summary>
        /// Only the date part is kept for the query, but the converter gets the original arguments
        /// with their time parts.
        /// </summary>
        public async Task<ReportModel> AccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;
            List<String> description = new List<string>();
            String header = "Accounts Deposits Applied";
            description.Add("This report generates a list of all deposits that were applied during the user specified time period that only apply to patron or employee accounts.");
            mExcelView = new ClosedXML("Accounts Deposits Applied");
            mCol = 1;
            mRow = 1;
            // Awaited before conversion so the worksheet is complete when it is converted.
            await getAccDepositsApplied();
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        async Task getAccDepositsApplied()
        {
            String DepositInSearchJoinString = "";
            String DepositInSearchWhereString = "";
            // Title row, which is row 1 on a fresh run.
            mExcelView.setRowFontBold(mRow);
            //merge the cells of the column headers row to be sure that the formatting is okay
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            // The title goes in the current row, and the postfix increment together with the next
            // line leaves a blank row, so the header lands two rows lower.
            mExcelView.setCellValue(mRow++, mCol, "Account Deposits Received");
            mRow++;
            printDepositDetailsHeader();
            // Joins each transaction to its account and that account's type; the account table
            // name comes from the shared cache. Rows with no matching account are dropped by the
            // type test in the filter below.
            DepositInSearchJoinString = " LEFT OUTER JOIN " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID  LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Keeps only transactions that have an account whose type id is the default patron or
            // staff type.
            DepositInSearchWhereString = " AND SdTransactions.AccountID IS NOT NULL " + " AND ( " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + ((int)SdlAccountTypes.DefaultTypeEnum.patron).ToString() + " OR " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID    = " + ((int)SdlAccountTypes.DefaultTypeEnum.staff).ToString() + " ) ";

            // The ORDER BY goes at the end of this fragment, so getDetails must append this string
            // last. @StartDate and @EndDate are bound in getDetails.
            DepositInSearchWhereString = DepositInSearchWhereString + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate ORDER BY SdlPaymentTypes.Name, SdTransactions.DateCreated";
            await getDepositDetails(mStartDate, mEndDate, DepositInSearchJoinString, DepositInSearchWhereString);
            //Total Received
            mTotalReceived = printDepositTotals();
            // Leaves the cursor one row below the total, back at column 1.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Sets the formatting for all thirteen report columns and writes their labels in the
        /// current row. The column formats also apply to the data rows that getDetails writes
        /// later.
        /// </summary>
        private void printDepositDetailsHeader()
        {
            ////Set the Page Orientation
            mExcelView.setPageOrientation(true);
            //Set all column Header font sizes to 8
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            mCol = 1;
            //Update the global Top header row number
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // "@" is the Excel text format, so folio numbers are shown as text.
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
            // Column 10 uses the currency format; mTotalDepAmountCol points at this same column.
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
            // The postfix increment moves the cursor to the first data row.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, String pJoinStr, String pWhereStr)
        {
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false);
        }

        /// <summary>
        /// Runs the deposit query with the given extra join and filter and writes each result row
        /// at the cursor. Each written row advances mRow and resets mCol to 1, and each Amount is
        /// added to mTotalDepAmount.
        /// </summary>
        async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, String pJoinStr, String pWhereStr, Boolean pHasThirdDate)
        {
            // Starts the sum from zero so totals from an earlier call do not carry over.
            mTotalDepAmount = 0.00M;
            // Turns end date D into D at 23:59:59, so transactions with any time on the last day
            // still pass the <= @EndDate test.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1); //add 1 day to account for the time portion on the endDates  - should go past midnith.
            try
            {
                // The order of the selected columns matters, because the loop below reads them by
                // index: 0 ReservationID, 1 to 3 dates, 4 account name, 5 comments, 6 amount, 7
                // user name, 8 and 9 arrival and departure, 10 contact, 11 IsActive, 12 cancel
                // user, 13 deposit sum, 14 refund-type sum, 15 status. Only uncancelled deposit
                // transactions of the active venue that have a reservation are selected.
                String selectStr = "SELECT  " +
                    "SdTransactions.ReservationID, " +
                    "SdTransactions.DateCreated, " +
                    "SdTransactions.BankDate, " +
                    "SdTransactions.DateEffective, " +
                    "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                    "SdTransactions.Comments, " +
                    "SdTransactions.Amount, " +
                    "(SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) " +
                    "FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, " +
                    "(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                    "(SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                    "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                    "(SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                    "(SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), " +
                    "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + ((int)SdlProducts.SdlProductsEnum.Deposit).ToString() + "), " +
                    "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL " +
                    "AND t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund= " + DatabaseHandler.SQLBoolean(true) + ")), " +
                    "(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) " +
                    "FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + pJoinStr + " WHERE " + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.ReservationID IS NOT NULL ";
                // The listed transactions exclude refund payment types, although column 14 still
                // adds up refund-type amounts for the same reservation.
                selectStr += " AND SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " ";
                // Appended last because the caller's fragment ends with ORDER BY.
                selectStr += pWhereStr;
                List<DBParam> parameters = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate;
                parameters.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate;
                parameters.Add(param);
                // Bound only when the caller asks for it; this report's path never does.
                if (pHasThirdDate)
                {
                    param = new DBParam();
                    param.Name = "@ThirdDate";
                    param.DBType = DbType.DateTime;
                    param.Value = pThirdDate;
                    parameters.Add(param);
                }
                DataTable rTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(selectStr, parameters));
                mCol = 1;
                foreach (DataRow row in rTable.Rows)
                {
                    // A folio is written only for a positive reservation id; otherwise the cell is
                    // skipped so the later columns stay aligned.
                    if (BelraBex.DBUtils.SQLObjectGetId(row[0]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(row[0]));
                    else
                        mCol++;
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[2]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[3]).ToString());
                    // Transactions with an empty account name are labelled "Guest".
                    if (BelraBex.DBUtils.SQLObjectGetString(row[4]) == "")
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Guest");
                    }
                    else
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[4]).Trim());
                    if (BelraBex.DBUtils.SQLObjectGetId(row[0]) > 0)
                    {
                        // Loads the reservation before the contact name is looked up.
                        await BelraBex.SdhReservation.Load(BelraBex.DBUtils.SQLObjectGetId(row[0]));
                        mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlContact.GetTitleSurname(BelraBex.DBUtils.SQLObjectGetId(row[10])));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[8]).Date.ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[9]).Date.ToString());
                    }
                    else
                    {
                        // Without a reservation, the Guest, Arrival Date and Departure Date cells
                        // stay empty.
                        mCol++;
                        mCol++;
                        mCol++;
                    }
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[5]).Trim());
                    // Every listed amount goes into the total, including rows from inactive
                    // reservations.
                    mTotalDepAmount += BelraBex.DBUtils.SQLObjectGetDecimal(row[6]);
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(row[6]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[7]).Trim());

                    // An inactive reservation is shown as "Cancelled" with its deposit sum and
                    // refund sum as text. Otherwise only the status description is written, and
                    // the last two columns stay empty. Both branches end the row with mRow++.
                    if (!BelraBex.DBUtils.SQLGetObjectBoolean(row[11]))
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(row[13]).ToString());
                        mExcelView.setCellValue(mRow++, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(row[14]).ToString());
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow++, mCol++, BelraBex.SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(row[15])).Description);
                    }
                    // Returns to column 1 for the next row.
                    mCol = 1;
                }
                return;
            }
            catch (Exception e)
            {
                // Rethrows with the same message and keeps the caught exception as the inner
                // exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Writes "Total" in column 1 and the running sum under Amount, then clears the sum and
        /// returns the value it had. For example, rows of 150.00 and 50.00 give 200.00 on the total
        /// row, the return value is 200.00, and mTotalDepAmount goes back to 0.
        /// </summary>
        private Decimal printDepositTotals()
        {
            Decimal lTemp = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            // The postfix increment leaves the cursor on the row below the total.
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);
            mTotalDepAmount = 0.00M;
            return lTemp;
        }
        
    }
}
