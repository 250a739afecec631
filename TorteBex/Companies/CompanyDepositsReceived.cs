/*
 * Builds a report of deposit transactions received at the active venue within a bank-date range,
 * showing the paying company account for each, and converts the finished sheet into a ReportModel.
 * The public entry point sets the dates and creates the sheet. getCompDepositsReceived then writes
 * a title, the column headers, one row per deposit from a SQL query and a totals row, strictly in
 * that order. Every writer shares the sheet and a row/column cursor held in fields, so each step
 * starts where the previous one left the cursor. A running deposit total is summed while rows are
 * written and printed under the Amount column at the end.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    /// <summary>
    /// Each call to CompanyDepositsReceivedReport creates a new sheet and resets the cursor to row
    /// 1, column 1, and getDetails clears the running total, so one instance can be reused for
    /// successive reports but not for overlapping ones.
    /// </summary>
    public class CompanyDepositsReceived
    {
        // members
        ClosedXML mExcelView;

        /// <summary>
        /// Must match the position of the Amount header: Folio is column 1 and Amount is the tenth
        /// header written, so the total lands directly under the amounts.
        /// </summary>
        int mTotalDepAmountCol = 10;

        /// <summary>
        /// Shared write cursor; every writer reads and advances these, and data rows reset mCol to
        /// 1 after each row.
        /// </summary>
        int mCol;
        int mRow;

        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// Running sum of row amounts, zeroed at the start of getDetails and again after the totals
        /// row is printed.
        /// </summary>
        decimal mTotalDepAmount;
        /// <summary>
        /// Receives the total returned by printDepositTotals before it clears the running sum.
        /// </summary>
        decimal mTotalReceived;

        public async Task<ReportModel> CompanyDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Time of day is stripped here; getDetails later widens the end date to the last
            // second of that day.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;

            List<string> description = new List<string>();
            string header = "Company Deposits Received";

            description.Add("This report lists all deposit received within a selected date range.");
            description.Add("The Bank date is used to determine if a transaction falls within the date range.");
            description.Add("The company that pays the account is the entity displayed on the report.");

            // A new sheet per call, so rows from an earlier report on this instance never carry
            // over.
            mExcelView = new ClosedXML("Company Deposits Received");
            mCol = 1;
            mRow = 1;

            // Must finish before conversion, because ReportConverter reads the sheet as it stands
            // at that point.
            await getCompDepositsReceived();

            // The caller's original dates are passed on for the report header, not the stripped or
            // widened copies kept in fields.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task getCompDepositsReceived()
        {
            string joinStr = "";
            string whereStr = "";

            // Title goes on row 1, merged across columns 1 to 4; the post-increment moves to row 2
            // and the extra increment leaves row 2 blank, so the headers land on row 3.
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Account Deposits Received");
           
            mRow++;
           

            printDepositDetailsHeader();

            // Joins the shared accounts table and account types so the filters below can test the
            // paying account's type.
            joinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID " +
                " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";

            // Keeps only transactions charged to an account and drops the two excluded account
            // types; the string must start with AND because getDetails appends it after its own
            // conditions.
            whereStr = " AND SdTransactions.AccountID IS NOT NULL " +
                " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + "2" +
                " AND " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <>  " + "7";
            // deposit received within the period
            whereStr = whereStr + " AND SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate ORDER BY SdlPaymentTypes.Name, SdTransactions.DateCreated";

            // whereStr ends with ORDER BY, so getDetails must append it last; ordering by payment
            // type name depends on the inner join to SdlPaymentTypes in that query.
            await getDepositDetails(mStartDate, mEndDate, joinStr, whereStr);

            // Runs only after all data rows are written, so the cursor is on the row just below
            // the last deposit.
            mTotalReceived = printDepositTotals();

            mRow++;

            // Leaves the cursor on column 1 with one blank row after the totals.
            mCol = 1;
        }


        private void printDepositDetailsHeader()
        {

            // set page orientation
            mExcelView.setPageOrientation(pLandscape: true);
            // Shrinks the font on the leading columns so the wide layout fits a landscape page.
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            // Marks this row as the column-header range for the sheet wrapper.
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Folio
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, @"@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            // Transaction Date
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            // Bank Date
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");

            // Effective Date
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            // Where
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, @"@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            // Who
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, @"@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            // Arrival
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival Date");

            // Departure
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure Date");

            // Description
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, @"@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            // Amount
            mExcelView.setColWidth(mCol, 15);
            // Amount, Cancellation Fee and Refund Amount columns take the sheet's currency format
            // and right alignment.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            // User
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, @"@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            // Reservation Status
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, @"@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reservation Status");

            // Cancellation fee
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");

            // Refund Amount
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The post-increment on the last header cell moves the cursor to the first data row.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr)
        {
            // Today's date fills the third-date slot, but the false flag means no @ThirdDate
            // parameter is sent.
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false);
        }

        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate)
        {
            DBParam param;
            List<DBParam> parameters;
            DataTable dt;
            string sql;
            mTotalDepAmount = 0;

            // Widens the end to the last second of the day: an end of 31 Jan becomes 1 Feb
            // 00:00:00 minus one second, i.e. 31 Jan 23:59:59, so deposits banked with a time on
            // the final day still match.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Result columns by index: 0 reservation, 1 created, 2 bank date, 3 effective, 4
            // account name, 5 comments, 6 amount, 7 user, 8 arrival, 9 departure, 10 contact, 11
            // active flag, 12 cancel user, 13 fee ratio, 14 refund ratio, 15 status. Columns 13
            // and 14 each divide a sum of fee or refund transactions by the sum of negative
            // payments whose effective day is after their capture day.
            sql = "SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective, " +
                " (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                " SdTransactions.Comments, SdTransactions.Amount, " +
                " (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, " +
                " (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                " (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                " (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                " (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                " (SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), " +
                " ((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + "3" + ")/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), " +
                " ((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND ((t.ExpenseTypeID=" + "24" + ") OR (t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))))/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), " +

                " (SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) " +

                " FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " +
                pJoinStr + " WHERE " + SdhTransaction.GetIsDepositString("SdTransactions") + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " " +
                " AND SdTransactions.ReservationID IS NOT NULL  " + pWhereStr;

            // Dates go in as typed parameters rather than text, matching the @StartDate and
            // @EndDate placeholders in pWhereStr.
            parameters = new List<DBParam>();

            //start date
            param = new DBParam();
            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate;

            parameters.Add(param);

            //end date
            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            param.Value = mEndDate;

            parameters.Add(param);

            // only for some
            if (pHasThirdDate)
            {
                // third date
                param = new DBParam();
                param.Name = "@ThirdDate";
                param.DBType = DbType.DateTime;
                param.Value = pThirdDate;

                parameters.Add(param);
            }

            // Runs the query and takes its first table; the loop below reads columns only by
            // position, so the SELECT order must stay fixed.
            dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));

            // Each data row starts at column 1 and the branches below advance mCol once per
            // header, keeping cells under their headers.
            mCol = 1;
            foreach (DataRow r in dt.Rows)
            {
                // Folio
                if (DBUtils.SQLObjectGetId(r[0]) > 0)
                {
                    // Reservation id doubles as the folio number; without one the column is left
                    // blank.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(r[0]));
                }
                else
                {
                    // Skipping the column instead of writing keeps later cells aligned with their
                    // headers.
                    mCol++;
                }

                // These are ratios, not amounts; they are scaled by this row's amount when the
                // reservation is cancelled.
                decimal refund = DBUtils.SQLObjectGetDecimal(r[14]);
                decimal cancellationAmount = DBUtils.SQLObjectGetDecimal(r[13]);
                decimal amount = DBUtils.SQLObjectGetDecimal(r[6]);


                // Capture Date
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[1]).ToString());

                // Bank Date
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[2]).ToString());

                // Effective Date
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[3]).ToString());

                // Holder
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(r[4]).Trim());

                // Guest, arrival and departure come from the reservation, so rows without one skip
                // those three columns to stay aligned.
                if (DBUtils.SQLObjectGetId(r[0]) > 0)
                {
                    // Loads the reservation by id before the contact lookup below.
                    await SdhReservation.Load(DBUtils.SQLObjectGetId(r[0]));
                    // Guest
                    mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetTitleSurname(DBUtils.SQLObjectGetId(r[10])));

                    // Arrival
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[8]).Date.ToString());

                    // Departure
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(r[9]).Date.ToString());
                }
                else
                {
                    // Guest
                    mCol++;

                    // Arrival
                    mCol++;

                    // Departure
                    mCol++;


                }
                // Description
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[5]).Trim());

                // tally total
                mTotalDepAmount = mTotalDepAmount + DBUtils.SQLObjectGetDecimal(r[6]);

                // Amount
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(r[6]));

                // User
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(r[7]).Trim());

                // An inactive reservation is shown as cancelled with fee and refund scaled from
                // the row amount; for instance an amount of -300 with a fee ratio of -0.5 gives a
                // fee of 150. Both branches advance mRow once, on their last cell.
                if (!DBUtils.SQLGetObjectBoolean(r[11]))
                {
                    // Reservation Status
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                    // Cancellation Fee
                    mExcelView.setCellValue(mRow, mCol++, (amount * cancellationAmount).ToString());
                    // Refund Amount
                    mExcelView.setCellValue(mRow++, mCol++, (amount * refund).ToString());
                }
                else
                {
                    // Reservation Status

                    mExcelView.setCellValue(mRow++, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(r[15])).Description);
                }

                // Resets to column 1 for the next row, since both branches leave mCol past the
                // last written column.
                mCol = 1;
            }
        }
        private decimal printDepositTotals()
        {
            // Captures the sum before it is cleared below so the caller still gets it.
            decimal receivedTotal = mTotalDepAmount;

            mExcelView.setRowFontBold(mRow);
            // Label goes in column 1 and the value in the Amount column, on the same bold row.
            mExcelView.setCellValue(mRow, 1, "Total");

            // Total Received
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);

            // Clearing here means a later detail section starts its total from zero.
            mTotalDepAmount = 0;

            return receivedTotal;
        }

    }
}
