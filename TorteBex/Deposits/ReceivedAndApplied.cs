/*
 * Builds a two-section spreadsheet report of deposit transactions for the active venue between two
 * dates and converts it into a ReportModel. ReceivedAndAppliedReport resets the row and column
 * cursors, then writes the applied section and then the received section into one shared sheet.
 * Each section writes a title, a column header row, one row per queried transaction and a bold
 * totals row. The sections share mRow as a running cursor, so each writer starts where the
 * previous one stopped. Running sums collect in fields while rows are written, and
 * printDepositTotals writes and clears them, so totals must be printed once after each detail pass
 * and before the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Deposits
{
    /// <summary>
    /// Single-use report builder whose fields carry the sheet, the write cursor and the running
    /// totals between its private steps, so one instance should not run two reports at once.
    /// </summary>
    public class ReceivedAndApplied
    {
        /// <summary>
        /// Section totals captured from printDepositTotals after each section; only kept here, not
        /// written to the sheet by this class.
        /// </summary>
        private decimal mTotalReceived;
        private decimal mTotalApplied;

        /// <summary>
        /// Sheet that every writer fills; it is replaced on each ReceivedAndAppliedReport call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor: mCol is the next column on the current row and mRow the next free row,
        /// shared by all sections.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Fixed 1-based columns for the totals row, matching the header layout: Amount is the 10th
        /// header, Cancellation Fee the 13th and Refund Amount the 14th.
        /// </summary>
        private int mTotalDepAmountCol = 10;
        private int mTotalCanFeesCol = 13;
        private int mTotalRefundsCol = 14;

        /// <summary>
        /// Running sums for the section being written, added to per row by the detail writers and
        /// reset to zero by printDepositTotals.
        /// </summary>
        private decimal mTotalDepAmount;
        private decimal mTotalCanFees;
        private decimal mTotalRefunds;

        /// <summary>
        /// Entry point: the two sections must run in this order, because each advances mRow for the
        /// next and overwrites its own section total.
        /// </summary>
        public async Task<ReportModel> ReceivedAndAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // The start is cut to midnight; the detail queries recompute the end bound themselves
            // as the last second of the end date's day.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.ToEndOfDay();

            List<string> description = new List<string>();
            string header = "Deposits Applied and Received";
            description.Add("This report generates a list of all applied and received deposits between a user specified time period.");
            description.Add("Deposits are divided into applied and received sections and are listed in order of the deposits capture date.");
            description.Add("The report includes a description of each deposit as well as its amount and the entity who paid the deposit.");

            mExcelView = new ClosedXML("Deposits Applied and Received");

            // Cursors restart at the top-left cell because the sheet was just created.
            mCol = 1;
            mRow = 1;

            // Both sections pass true, so both take the full path through getDepositDetails with
            // cancellation fee and refund columns.
            await getAllDepositsApplied(true, pStartDate, pEndDate);
            await getAllDepositsReceived(true, pStartDate, pEndDate);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the Deposits Applied section: a merged bold title, a blank row, the column
        /// headers, the detail rows and the totals row. Rows are chosen by effective date inside
        /// the range, and refund-type payments are left out.
        /// </summary>
        private async Task getAllDepositsApplied(bool includeRefunds, DateTime pStartDate, DateTime pEndDate)
        {
            string whereStr = "";

            // Only this section's title merges columns 1 to 3 of its row; the received title is
            // written unmerged.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setRowFontBold(mRow);
            // The post-increment moves to the next row, and the second increment leaves one blank
            // row before the headers.
            mExcelView.setCellValue(mRow++, mCol, "Deposits Applied");
            mRow++;

            printDepositDetailsHeader();

            // The fragment starts with AND because it is appended to the end of an existing WHERE
            // clause; @StartDate and @EndDate are bound by the detail query methods.
            whereStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate AND SdTransactions.PaymentTypeID<>" + ((int)eTransactionPayType.Refund).ToString();

            if (includeRefunds)
                await getDepositDetails(pStartDate, pEndDate, "", whereStr);
            else
                await getNoRefundsDetails(pStartDate, pEndDate, whereStr);

            // Writes the totals row and clears the running sums, returning the amount total of
            // this section.
            mTotalApplied = printDepositTotals();

            // Leaves a blank row after the totals so the next section does not touch this one.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes the Deposits Received section with the same layout as the applied section. Rows
        /// are chosen by creation date inside the range, and only those whose effective date is on
        /// or after the start; refund-type payments are not excluded here.
        /// </summary>
        private async Task getAllDepositsReceived(bool includeRefunds, DateTime pStartDate, DateTime pEndDate)
        {
            string whereStr = "";

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, "Deposits Received");
            mRow++;

            printDepositDetailsHeader();

            // Unlike the applied filter, this one keys on DateCreated and keeps refund payment
            // types.
            whereStr = " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.DateEffective >= @StartDate";

            if (includeRefunds)
                await getDepositDetails(pStartDate, pEndDate, "", whereStr);
            else
                await getNoRefundsDetails(pStartDate, pEndDate, whereStr);

            // Totals row for this section; the blank row after it ends the report.
            mTotalReceived = printDepositTotals();
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes the 14-column header row at mRow and sets each column's width, number format and
        /// alignment, then advances mRow to the first detail row. Headers are written again for
        /// each section, so column settings are simply re-applied with the same values.
        /// </summary>
        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);
            // Font size 8 is applied to the first ten columns only.
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }
            #region Set Column Headers

            // Column order here is the contract for the detail writers: Folio, Created, Bank,
            // Effective, Company, Guest, Arrival, Departure, Transaction Desc, Amount, User,
            // Reservation Status, Cancellation Fee, Refund Amount.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The Excel format "@" marks the column as text, so folio numbers and names are not
            // reformatted as numbers.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 16);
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

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Only the last header cell advances mRow, so every header shares one row and the
            // details start just below it.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
            #endregion Set Column Headers
        }

        /// <summary>
        /// Runs the full detail query with no extra join and no third date, using the current date
        /// only as an unused placeholder because pHasThirdDate is false.
        /// </summary>
        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr)
        {
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false);
        }

        /// <summary>
        /// Queries deposit and refund transactions for the active venue, then writes one 14-column
        /// row per result, adding to the amount, cancellation fee and refund sums. The result
        /// columns are read by position, so the select list and the rw[n] indexes below must stay
        /// in step.
        /// </summary>
        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate)
        {
            // Resets only the amount sum here; the fee and refund sums rely on the previous
            // printDepositTotals call having cleared them.
            mTotalDepAmount = 0;
            // Any time on the end date becomes 23:59:59 of that day, so the inclusive <= @EndDate
            // test covers the whole last day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            #region Subquery Folio Amount

            // Sum of the reservation's non-cancelled negative payment amounts whose effective day
            // is later than their creation day; DATEADD/DATEDIFF from day 0 truncates each
            // timestamp to midnight. It is NULL when no such payment exists and is used as the
            // divisor for the two ratio columns.
            string subqueryFolioAmt = "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))";

            #endregion Subquery Folio Amount

            // Result positions: 0 ReservationID, 1 DateCreated, 2 BankDate, 3 DateEffective, 4
            // account name, 5 Comments, 6 Amount, 7 user full name, 8 arrival, 9 departure, 10
            // ContactID, 11 IsActive, 12 Cancel_UserID, 13 fee-product total over the folio sum,
            // 14 apply-deposit and refund-type total over the folio sum, 15 ReservationStatusID,
            // 16 refunds linked by Refund_TransactionID, 17 amounts linked by
            // Cancellation_TransactionID. Columns 16 and 17 are 0 unless the row is flagged
            // Refunded. The WHERE clause keeps non-cancelled refund or deposit rows of the active
            // venue: either reservation rows whose payment type does not show refunds, or refund
            // rows without a reservation whose credit note is unpaid.
            string srchStr = "SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                "SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, " +
                "(SELECT DateArrival " + "FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                "(SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), " +
                "((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + ((int)eProduct.Fees).ToString() + ")/" + subqueryFolioAmt + "), " +
                "((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND ((t.ExpenseTypeID=" + ((int)eExpenseType.ApplyDeposit).ToString() +
                ") OR ((t.PaymentTypeID=" + ((int)eTransactionPayType.Refund).ToString() + ") AND (t.Amount > 0)) OR ((t.PaymentTypeID<>" + ((int)eTransactionPayType.Refund).ToString() + ") AND (t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))))/" + subqueryFolioAmt + "), " +
                "(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)," +
                "(CASE WHEN (SdTransactions.Refunded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Refund_TransactionID IS NOT NULL) AND (T.Refund_TransactionID=SdTransactions.TransactionID))) END) ," +
                "(CASE WHEN (SdTransactions.Refunded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT 0) ELSE (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE (T.Amount > 0) AND (T.Cancel_TransactionID IS NULL) AND ((T.Cancellation_TransactionID IS NOT NULL) AND (T.Cancellation_TransactionID=SdTransactions.TransactionID))) END) " +
                " FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + pJoinStr + " WHERE ((SdTransactions.PaymentTypeID=" +
                ((int)eTransactionPayType.Refund).ToString() + ") OR (" + SdhTransaction.GetIsDepositString("SdTransactions") + ")) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " +
                "((SdlPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=" + ((int)eTransactionPayType.Refund).ToString() + " AND SdTransactions.ReservationID IS NULL AND " +
                "SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) " + pWhereStr;

            // Dates go in as typed parameters, not into the SQL text; the text itself is built
            // only from enum values, cache names and boolean literals.
            var parms = new List<DBParam>();

            DBParam temp = new DBParam();
            temp.Name = "@StartDate";
            temp.DBType = DbType.DateTime;
            temp.Value = pStartDate;
            parms.Add(temp);

            temp = new DBParam();
            temp.Name = "@EndDate";
            temp.DBType = DbType.DateTime;
            temp.Value = pEndDate;
            parms.Add(temp);

            // @ThirdDate is bound only when asked for, so a pWhereStr that references it needs
            // pHasThirdDate true; both callers pass false.
            if (pHasThirdDate)
            {
                temp = new DBParam();
                temp.Name = "@ThirdDate";
                temp.DBType = DbType.DateTime;
                temp.Value = pThirdDate;
                parms.Add(temp);
            }

            DataTable depDetails = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(srchStr, parms));  //deposit details

            mCol = 1;
            decimal pTotalAmt = 0;

            foreach (DataRow rw in depDetails.Rows)
            {
                // Rows without a reservation, which the WHERE clause allows only for refunds,
                // leave the Folio cell empty but still step over it to keep the columns aligned.
                if (DBUtils.SQLObjectGetId(rw[0]) > 0)
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(rw[0]));
                else
                    mCol++;

                // The detail Amount is the base for the proportional fallbacks below.
                pTotalAmt = DBUtils.SQLObjectGetDecimal(rw[6]);
                decimal folioTotalAmt = DBUtils.SQLObjectGetDecimal(rw[16]);
                decimal chargesAmt = DBUtils.SQLObjectGetDecimal(rw[17]);

                // When no linked refund or cancellation amounts exist, each column is estimated
                // from this transaction's amount times a ratio from the query. For example, if
                // column 17 is 0, the amount is 200 and column 13 is 0.25, the cancellation fee
                // shown is 50.
                if (folioTotalAmt == 0)
                    folioTotalAmt = pTotalAmt * DBUtils.SQLObjectGetDecimal(rw[14]);
                if (chargesAmt == 0)
                    chargesAmt = pTotalAmt * DBUtils.SQLObjectGetDecimal(rw[13]);

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[3]).ToString());
                // An empty account name is shown as "Guest".
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(rw[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(rw[4]).Trim()));

                // Guest, arrival and departure are filled only for reservation rows; otherwise
                // three columns are skipped.
                if (DBUtils.SQLObjectGetId(rw[0]) > 0)
                {
                    // The reservation is loaded and awaited for each row before its contact's
                    // title and surname are looked up.
                    await SdhReservation.Load(DBUtils.SQLObjectGetId(rw[0]));

                    mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetTitleSurname(DBUtils.SQLObjectGetId(rw[10])));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[9]).Date.ToString());
                }
                else
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rw[5]).Trim());

                // The amount is added to the section sum and also written as a number, so the
                // currency format of column 10 applies to it.
                mTotalDepAmount += DBUtils.SQLObjectGetDecimal(rw[6]);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(rw[6]));

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rw[7]).Trim());

                // An inactive reservation shows as "Cancelled" whatever its status ID; otherwise
                // column 15 is looked up for the status description.
                if (DBUtils.SQLGetObjectBoolean(rw[11]) == false)
                {
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                }
                else
                    mExcelView.setCellValue(mRow, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(rw[15])).Description);

                // Fee and refund values go into the running sums as decimals but are written to
                // the sheet as strings.
                mTotalCanFees += chargesAmt;
                mTotalRefunds += folioTotalAmt;
                mExcelView.setCellValue(mRow, mCol++, chargesAmt.ToString());
                // The last cell advances mRow, and the column cursor is reset for the next row.
                mExcelView.setCellValue(mRow++, mCol++, folioTotalAmt.ToString());

                mCol = 1;

                DBUtils.SQLObjectGetId(rw[0]);
            }
        }

        /// <summary>
        /// Runs the reduced query without a third date and with the end-date creation cutoff.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pWhereStr, false, false);
        }

        /// <summary>
        /// Same selection as getDetails, plus an exclusion, writing only the first eleven columns
        /// per row, so the status, fee and refund cells stay empty and the fee and refund sums are
        /// not changed. The amount sum keeps growing from its current value, because this method
        /// does not reset it.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pWhereStr, bool pHasThirdDate, bool pUseStartDate)
        {
            // Extends the end to 23:59:59 of its day, as in getDetails.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Reads only positions 0 to 10, in the same order as the first eleven columns of the
            // getDetails query.
            string srchStr = "SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                "SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, " +
                "(SELECT DateArrival " + "FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " +
                " WHERE ((SdTransactions.PaymentTypeID=" +
                ((int)eTransactionPayType.Refund).ToString() + ") OR (" + SdhTransaction.GetIsDepositString("SdTransactions") + ")) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " +
                "((SdlPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) OR (SdTransactions.PaymentTypeID=" + ((int)eTransactionPayType.Refund).ToString()
                + " AND SdTransactions.ReservationID IS NULL AND " +
                "SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) " + pWhereStr;

            // Leaves out deposit transactions without an Original_AccountID whose AccountID equals
            // the active venue's ID and that were created within the cutoff below. The opening
            // parenthesis of the NOT IN subquery is closed by whichever cutoff clause is appended
            // next, so both branches must end with ")".
            srchStr += " AND SdTransactions.TransactionID NOT IN (SELECT TR.TransactionID FROM SdTransactions TR WITH (NOLOCK) WHERE TR.Cancel_TransactionID IS NULL AND TR.Original_AccountID IS NULL AND " +
                "TR.AccountID=" + SdlCache.ActiveVenue.VenueID + " AND " + SdhTransaction.GetIsDepositString("TR");
            // With pUseStartDate the cutoff is strictly before the range start; otherwise it runs
            // up to the end of the range.
            if (pUseStartDate)
                srchStr += " AND TR.DateCreated < @DateCreatedStart)";
            else
                srchStr += " AND TR.DateCreated <= @DateCreatedEnd)";

            var parms = new List<DBParam>();

            DBParam temp = new DBParam();
            temp.Name = "@StartDate";
            temp.DBType = DbType.DateTime;
            temp.Value = pStartDate;
            parms.Add(temp);

            temp = new DBParam();
            temp.Name = "@EndDate";
            temp.DBType = DbType.DateTime;
            temp.Value = pEndDate;
            parms.Add(temp);

            if (pHasThirdDate)
            {
                temp = new DBParam();
                temp.Name = "@ThirdDate";
                temp.DBType = DbType.DateTime;
                temp.Value = pThirdDate;
                parms.Add(temp);
            }

            // Exactly one of @DateCreatedStart or @DateCreatedEnd is bound, matching the clause
            // chosen above; binding the other would leave the SQL referencing a parameter that has
            // no value.
            if (pUseStartDate)
            {
                temp = new DBParam();
                temp.Name = "@DateCreatedStart";
                temp.DBType = DbType.DateTime;
                temp.Value = pStartDate;
                parms.Add(temp);
            }
            else
            {
                temp = new DBParam();
                temp.Name = "@DateCreatedEnd";
                temp.DBType = DbType.DateTime;
                temp.Value = pEndDate;
                parms.Add(temp);
            }

            mCol = 1;
            DataTable depDetails = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(srchStr, parms));  //deposit details

            foreach (DataRow rw in depDetails.Rows)
            {
                if (DBUtils.SQLObjectGetId(rw[0]) > 0)
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(rw[0]));
                else
                    mCol++;

                // Here the creation date is written as a DateTime value, while the other date
                // cells on this row are written as strings.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[1]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(rw[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(rw[4]).Trim()));

                if (DBUtils.SQLObjectGetId(rw[0]) > 0)
                {
                    await SdhReservation.Load(DBUtils.SQLObjectGetId(rw[0]));

                    mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetTitleSurname(DBUtils.SQLObjectGetId(rw[10])));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(rw[9]).Date.ToString());
                }
                else
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(rw[5]).Trim());

                mTotalDepAmount += DBUtils.SQLObjectGetDecimal(rw[6]);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(rw[6]));
                // User is the last column written; the row then ends and mRow moves down.
                mExcelView.setCellValue(mRow++, mCol++, DBUtils.SQLObjectGetString(rw[7]).Trim());
                mCol = 1;
            }
        }

        /// <summary>
        /// Writes a bold "Total" row at mRow with the amount, cancellation fee and refund sums in
        /// their fixed columns, moves mRow down one row, clears all three sums, and returns the
        /// amount sum as it was before clearing.
        /// </summary>
        private decimal printDepositTotals()
        {
            // Copied first because the field is cleared before the method returns.
            decimal pApplied = mTotalDepAmount;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow, mTotalDepAmountCol, mTotalDepAmount);
            mExcelView.setCellValue(mRow, mTotalCanFeesCol, mTotalCanFees);
            mExcelView.setCellValue(mRow, mTotalRefundsCol, mTotalRefunds);

            mRow++;

            // Clearing here gives the next section's sums a zero start, which getDetails depends
            // on for the fee and refund sums.
            mTotalDepAmount = 0;
            mTotalCanFees = 0;
            mTotalRefunds = 0;

            return pApplied;
        }
    }
}
