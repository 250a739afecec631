/*
 * Builds the month-end deposits report as a workbook and converts it into a ReportModel. The
 * workbook has four detail sheets (brought forward, received, applied, carried forward) and a
 * summary. Either public entry fixes the month window and calls MonthlyDepositDetails, which loads
 * the month's refund and cancellation transactions into mTrans once and then runs one section
 * method per sheet. Each section builds a SQL filter, writes rows through getDetails or
 * getNoRefundsDetails at the shared cursor mRow/mCol, and ends with printDepositTotals, whose
 * return value becomes that sheet's figure in the summary. The workbook, cursor and running totals
 * are all instance fields, so the steps must run in this order on one instance at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;


namespace TorteBex.Deposits
{
    /// <summary>
    /// Each public report call rebuilds the workbook, cursor and window on this instance, so two
    /// overlapping calls on one instance would write into each other's workbook and totals.
    /// </summary>
    public class OnHandAtMonthEnd
    {

        /// <summary>
        /// Workbook being filled. Each public report method recreates it and hands it to
        /// ReportConverter at the end. Every section method writes through it after
        /// MonthlyDepositDetails has added that section's sheet.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Refund, cancellation and product 3 transactions created up to the month end.
        /// GetRefundsAndCacellations loads them once per run, and GetRefundAmount and
        /// GetCancellationFee scan them for every row that getDetails writes.
        /// </summary>
        private List<AccountingTransStruct> mTrans;

        /// <summary>
        /// Write cursor shared by every method. mRow moves down one line per written row, and mCol
        /// walks across a row and is set back to 1 before the next. The unallocated-credit headings
        /// rely on mCol being 1 when they merge their cells.
        /// </summary>
        int mCol = 1,
            mRow = 1;

        /// <summary>
        /// Positions of the Amount, Cancellation Fee and Refund Amount headings laid down by
        /// printDepositDetailsHeader (the 10th, 13th and 14th columns). printDepositTotals writes
        /// its figures under them and its labels one column to the left.
        /// </summary>
        const int mTotalDepAmountCol = 10;
        const int mTotalCanFeesCol = 13;
        const int mTotalRefundsCol = 14;

        /// <summary>
        /// Report window: mStartDate is midnight on the first of the month and mEndDate is the last
        /// second of the same month. Both are bound as SQL parameters and printed in the summary
        /// labels.
        /// </summary>
        DateTime mStartDate,
                 mEndDate;

        /// <summary>
        /// mTotalDepAmount, mTotalCanFees and mTotalRefunds collect during row output and are
        /// cleared by printDepositTotals. The grand totals collect across a sheet's sections and
        /// are cleared by printDepositGrandTotals. The remaining fields each hold one per-sheet
        /// figure for the summary.
        /// </summary>
        decimal mTotalDepAmount = 0,
                mTotalCanFees = 0,
                mTotalRefunds = 0,
                mGrandTotalDepAmount = 0,
                mGrandTotalCanFees = 0,
                mGrandTotalRefunds = 0,
                mTotalBF = 0,
                mTotalReceived = 0,
                mTotalReceivedStartDate = 0,
                mTotalAppliedEndDate = 0,
                mTotalApplied = 0,
                mTotalCF = 0,
                mTotalRefunded = 0;

        /// <summary>
        /// Full report including the cancellation fee and refund columns. Any day of the month may
        /// be passed, since only its year and month are used; for example the 17th of a 30-day
        /// month covers day 1 at 00:00:00 through day 30 at 23:59:59.
        /// </summary>
        public async Task<ReportModel> OnHandAtMonthEndReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            string header = "Deposits on Hand at Month-end";
            description.Add("This report generates a breakdown of all the deposits on hand at the end of a user specified Month-end.");
            description.Add("The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and give an indication of where money is still owed.");
            mExcelView = new ClosedXML("Monthly Deposits");
            mCol = 1;
            mRow = 1;
            mStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            // Adding one month and subtracting one second gives the last second of the month
            // whatever its length, so comparisons with <= @EndDate take in the whole last day.
            mEndDate = mStartDate.AddMonths(1).AddSeconds(-1);
            await MonthlyDepositDetails(true);
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description,mStartDate,mEndDate);
        }

        /// <summary>
        /// Same layout as OnHandAtMonthEndReport, but false is passed through
        /// MonthlyDepositDetails. The main detail rows then come from getNoRefundsDetails, and the
        /// two refund columns are neither headed nor filled.
        /// </summary>
        public async Task<ReportModel> OnHandAtMonthEndExcludingRefundsReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            string header = "Deposits on Hand at Month-end (Excluding Refunds)";
            description.Add("The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and gives an indication of where money is still owed.");
            description.Add("It excludes refunds.");
            mExcelView = new ClosedXML("Monthly Deposits No Refunds");
            mCol = 1;
            mRow = 1;
            mStartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            mEndDate = mStartDate.AddMonths(1).AddSeconds(-1);
            await MonthlyDepositDetails(false);
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, mStartDate, mEndDate);
        }
        
        /// <summary>
        /// Runs the sheet builders in a fixed order and then writes the reconciliation summary.
        /// mTrans must be loaded before any section, because getDetails consults it for every row.
        /// Each sheet restarts at row 1 after addSheet. getAllDepositsAppliedEndDate runs straight
        /// after getAllDepositsApplied, so its rows continue on the "Deposits Applied" sheet below
        /// the unallocated credits.
        /// </summary>
        private async Task MonthlyDepositDetails(bool includeRefunds)
        {
            mRow = mCol = 1;
            mTrans = await this.GetRefundsAndCacellations(mStartDate, mEndDate);
            mExcelView.addSheet("Deposits BF");
            mRow = 1;
            await getDepositsBF(includeRefunds);
            mExcelView.addSheet("Deposits Received");
            mRow = 1;
            await getAllDepositsReceived(includeRefunds);
            mExcelView.addSheet("Deposits Applied");
            mRow = 1;
            await getAllDepositsApplied(includeRefunds);
            await getAllDepositsAppliedEndDate(includeRefunds);
            mExcelView.addSheet("Deposits CF");
            mRow = 1;
            await getDepositsCF(includeRefunds);
            // The summary goes onto the sheet selected here, starting at row 2. Labels go in
            // column 1, the operation word in column 2, and amounts in column 3, which is
            // formatted as currency and right-aligned.
            mExcelView.setActiveSheet(1);
            mCol = 1;
            mRow = 2;
            mCol = 1;
            mExcelView.setColWidth(1, 40);
            mExcelView.setColWidth(2, 8);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColFormat(3, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++,"Deposits Brought Forward");
            mCol++;
            mExcelView.setCellValue(mRow++, mCol--, mTotalBF);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, "Deposits Received");
            mExcelView.setCellValue(mRow, mCol++, "Plus");
            mExcelView.setCellValue(mRow++, mCol, mTotalReceived);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, "Deposits Received (Applied before " + mStartDate.ToString("dd/MM/yyyy") + ")");
            mExcelView.setCellValue(mRow, mCol++, "Minus");
            mExcelView.setCellValue(mRow++, mCol, mTotalReceivedStartDate);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, "Deposits Applied (Received after " + mEndDate.ToString("dd/MM/yyyy") + ")");
            mExcelView.setCellValue(mRow, mCol++, "Plus");
            mExcelView.setCellValue(mRow++, mCol, mTotalAppliedEndDate);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, "Deposits Applied");
            mExcelView.setCellValue(mRow, mCol++, "Minus");
            mExcelView.setCellValue(mRow++, mCol, mTotalApplied);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, "Deposits Carried Forward");
            mExcelView.setCellValue(mRow, mCol++, "Equals");
            // Carried forward is computed from the five totals above rather than taken from
            // mTotalCF. For example, brought forward 1,000, plus received 400, minus 0, plus 50,
            // minus applied 300 gives 1,150.
            mExcelView.setCellValue(mRow++, mCol, mTotalBF + mTotalReceived - mTotalReceivedStartDate + mTotalAppliedEndDate - mTotalApplied);
        }
        

        /// <summary>
        /// Brought-forward sheet: deposits created before the month whose effective date is on or
        /// after its start, plus type 31 rows. The first section's balance becomes mTotalBF. The
        /// unallocated-credit section below it is printed and added to the grand total, but its own
        /// balance is not kept.
        /// </summary>
        private async Task getDepositsBF(bool includeRefunds)
        {
            string whereStr = "";
            // Clears the grand totals so this sheet's Grand Total starts from zero;
            // printDepositTotals adds every section's balance into mGrandTotalDepAmount.
            mGrandTotalCanFees = mGrandTotalDepAmount = mGrandTotalRefunds = 0;
            printDepositDetailsHeader(includeRefunds);
            whereStr += " AND ((SdTransactions.DateEffective >= @StartDate) OR (SdTransactions.PaymentTypeID=" + 
                                31.ToString() + "))";
            // Two kinds of row are kept. The first is a reservation payment whose payment type has
            // ShowRefund off. The second is a type 31 reservation row with a negative amount whose
            // effective day is later than the day of @StartDate. Each DATEADD/DATEDIFF pair
            // truncates a value to midnight, so the time of day is ignored.
            whereStr += " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) "
                     + "OR (SdTransactions.PaymentTypeID=" + 
                     31.ToString() + " AND ((SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0)))))";
            whereStr += " AND SdTransactions.DateCreated < @StartDate";
            if (includeRefunds)
            {
                // The end argument is one second before the month. getDetails binds @EndDate from
                // mEndDate anyway, and this filter only refers to @StartDate.
                await getDepositDetails(mStartDate, mStartDate.AddSeconds(-1), "", whereStr);
            }
            else
            {
                // The no-refunds path uses the start-date variant, so its NOT IN subquery compares
                // TR.DateCreated with the month start instead of the month end.
                await getNoRefundsStartDateDetails(mStartDate, mStartDate.AddSeconds(-1), whereStr);
            }

            mTotalBF = printDepositTotals(includeRefunds);

            // Second section: type 31 rows with no reservation that were not paid by credit note,
            // are not in an uncancelled SxInvoiceTransaction row, and were created before the
            // month.
            whereStr = " AND ((SdTransactions.DateEffective >= @StartDate) OR (SdTransactions.PaymentTypeID=" + 
                                31.ToString() + "))";
            whereStr += " AND (SdTransactions.PaymentTypeID=" +
                        31.ToString()
                        + " AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + ")" +
                        "\tAND SdTransactions.TransactionID not in (select T.TransactionID from SxInvoiceTransaction T where T.IsCancelled = 0 and T.TransactionID = TransactionID)";
            whereStr += " AND SdTransactions.DateCreated < @StartDate";
            #region print sheet

            // Writes a blank row, then a bold heading merged over columns 1 and 2, then another
            // blank row before the new column header. mCol is 1 here because getDetails resets it
            // at its start and after every row.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Unallocated Retained Credits");
            mRow++;
            printDepositDetailsHeader(includeRefunds);
            // includeRefunds is passed explicitly, so in the no-refunds report these rows still
            // come from getDetails but without the fee and refund columns.
            await getDepositDetails(mStartDate, mStartDate.AddSeconds(-1), "", whereStr, includeRefunds);
            printDepositTotals(includeRefunds);
            // The Grand Total is the sum of both sections' balances, which printDepositTotals
            // accumulated.
            printDepositGrandTotals(includeRefunds);

            mRow++;
            mCol = 1;
            #endregion

            
        }

        /// <summary>
        /// Writes the column heading row at mRow, sets the width, format and alignment of each
        /// column, then moves mRow down one. The order here fixes the column numbers that
        /// getDetails, getNoRefundsDetails and the mTotal*Col constants depend on: 14 columns with
        /// includeRefunds, otherwise 12.
        /// </summary>
        private void printDepositDetailsHeader(bool includeRefunds)
        {
            mExcelView.setPageOrientation(true);
            // Font size is set only on the first ten columns.
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // "@" is the text number format, so folio numbers and names are kept as typed.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColWidth(mCol, 45);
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

            // The fee and refund headings land on columns 13 and 14, matching mTotalCanFeesCol and
            // mTotalRefundsCol.
            if (includeRefunds)
            {
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");

                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Refund Amount");
            }

            mRow++;
        }


        /// <summary>
        /// Overload of getDetails with no third date. The current date fills the required parameter
        /// but is never bound, because pHasThirdDate is false.
        /// </summary>
        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, bool includeRefunds = true)
        {
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false, includeRefunds);
        }

        /// <summary>
        /// Runs the deposit query for one section and writes one row per transaction at mRow. Each
        /// amount is added to mTotalDepAmount; with includeRefunds, the computed fee and refund are
        /// added to mTotalCanFees and mTotalRefunds. The base condition matches uncancelled type 31
        /// or deposit rows of the active venue. pWhereStr must begin with " AND" because it is
        /// appended straight after that condition.
        /// </summary>
        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate, bool includeRefunds)
        {
            mTotalDepAmount = 0;
            // Moves pEndDate to 23:59:59 of its day. The query still binds @EndDate from mEndDate,
            // not from this local.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // Columns read below: 0 reservation, 1 created, 2 bank date, 3 effective, 4 account
            // name, 5 comments, 6 amount, 7 user name, 8 arrival, 9 departure, 10 contact, 11
            // IsActive, 12 cancelling user, 13 status, 14 Refunded, 15 account, 16 earlier
            // deposits, 17 transaction id. Column 16 is filled only for rows not marked refunded.
            // It sums the reservation's uncancelled negative payments that are effective on a
            // later day than they were created and were created on an earlier day than this row.
            string sqlStr = "SELECT " +
                            " SdTransactions.ReservationID," +
                                                     @"SdTransactions.DateCreated," +
                                                     @"SdTransactions.BankDate," +
                                                     @"SdTransactions.DateEffective," +
                                                     @"(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)," +
                                                     @"SdTransactions.Comments," +
                                                     @"SdTransactions.Amount," +
                                                     @"(SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID " +
                                                     @") AS UserName ," +
                                                     @"(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)," +
                                                     @"(SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)," +
                                                     @"(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)," +
                                                     @"(SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)," +
                                                     @"(SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL)," +
                                                     @"(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                                                     @",SdTransactions.Refunded,SdTransactions.AccountID" +
                                                     @",(CASE WHEN (SdTransactions.Refunded = " + DatabaseHandler.SQLBoolean(false) + ") THEN (SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND (DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0))) ELSE (SELECT NULL) END)" +
                                                     ",SdTransactions.TransactionID" +
                                                     @" FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " +
                                                     pJoinStr + @" WHERE ((SdTransactions.PaymentTypeID=" +
                                                     31.ToString()
                                                     + ") OR (" + SdhTransaction.GetIsDepositString("SdTransactions") + @")) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " " + pWhereStr + " ORDER BY SdTransactions.ReservationID,SdTransactions.DateCreated";
            List<DBParam> parms = new List<DBParam>();
            DBParam p = new DBParam();
            p.Name = "@StartDate";
            p.DBType = DbType.DateTime;
            p.Value = pStartDate;
            parms.Add(p);
            p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            p.Value = mEndDate;
            parms.Add(p);
            // @ThirdDate is bound only when requested, so a pWhereStr that refers to it must be
            // paired with pHasThirdDate set to true.
            if (pHasThirdDate)
            {
                p = new DBParam();
                p.Name = "@ThirdDate";
                p.DBType = DbType.DateTime;
                p.Value = pThirdDate;
                parms.Add(p);
            }
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parms));
            mCol = 1;
            decimal receiptedAmount = 0;
            decimal refund = 0;
            int resID;
            decimal totalPrevDeposits = 0;
            int tranID;
            bool refunded = false;
            DateTime dateCreated;
            int accID;
            foreach (DataRow dr in dt.Rows)
            {
                // Rows without a reservation leave the Folio cell empty. The id is still passed as
                // resID to the fee and refund searches, where a value of 0 or less turns off the
                // reservation match.
                resID = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                if (resID > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, resID);
                }
                else { mCol++; }
                receiptedAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
                accID = BelraBex.DBUtils.SQLObjectGetId(dr[15]);
                totalPrevDeposits = BelraBex.DBUtils.SQLObjectGetDecimal(dr[16]);
                refunded = BelraBex.DBUtils.SQLGetObjectBoolean(dr[14]);
                dateCreated = BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]);
                tranID = BelraBex.DBUtils.SQLObjectGetId(dr[17]);
                // Both amounts are computed for every row, whether or not they are printed. They
                // use mTrans together with the row's reservation, account, Refunded flag, creation
                // time, amount, column 16 and transaction id.
                decimal cancellationAmount = GetCancellationFee(mTrans,
                    resID,
                    accID,
                    refunded, dateCreated, mEndDate,
                    receiptedAmount, totalPrevDeposits, tranID);

                refund = GetRefundAmount(mTrans,
                    resID,
                    accID,
                    refunded, dateCreated, mEndDate,
                    receiptedAmount, totalPrevDeposits, tranID);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                // An empty account name prints "Guest" in the Company column.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[4]) == "" ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(dr[4]).Trim());
                if (BelraBex.DBUtils.SQLObjectGetId(dr[0]) > 0)
                {
                    // Guest, Arrival and Departure come from the reservation's contact and stay
                    // dates. For rows without a reservation these three cells are skipped so that
                    // later columns stay under their headings.
                    await BelraBex.SdhReservation.Load(BelraBex.DBUtils.SQLObjectGetId(dr[0]), null, null);
                    mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlContact.GetTitleSurname(BelraBex.DBUtils.SQLObjectGetId(dr[10])));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]).Date.ToString());
                }
                else
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[5]).Trim());
                // The total adds the raw amount, so it keeps the sign stored on the transaction.
                mTotalDepAmount += BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[7]).Trim());
                // Column 11 is the reservation's IsActive flag. False prints "Cancelled";
                // otherwise the description of the status id in column 13 is looked up.
                if (!BelraBex.DBUtils.SQLGetObjectBoolean(dr[11]))
                {
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                }
                else
                {
                   SdlReservationStatusModel rs = SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(dr[13]));
                    mExcelView.setCellValue(mRow, mCol++, rs.Description);
                }

                // Fee and refund feed the section totals only when their columns are shown, and
                // they are written as ToString text.
                if (includeRefunds)
                {
                    mTotalCanFees += cancellationAmount;
                    mTotalRefunds += refund;
                    mExcelView.setCellValue(mRow, mCol++, cancellationAmount.ToString());
                    mExcelView.setCellValue(mRow, mCol++, refund.ToString());
                }
                mRow++;
                mCol = 1;
            }
        }

        /// <summary>
        /// Works out how much of one deposit has been refunded. For a deposit marked refunded, it
        /// sums the pTrans rows whose RefundID equals the deposit's transaction id. Otherwise it
        /// starts from pTotalPrevDeposits and walks the matching pTrans rows: non-product amounts
        /// add to the result, and product amounts lower the cap, which is the negated deposit
        /// amount. It stops once the result reaches the cap, and a negative result becomes 0.
        /// </summary>
        public decimal GetRefundAmount(List<AccountingTransStruct> pTrans, int pResID, int pAccID, bool pRefunded, DateTime pDateCreated, DateTime pEndDate, decimal pPayAmount, decimal pTotalPrevDeposits, int pTranID = -1)
        {
            decimal refundAmount = pRefunded ? 0 : pTotalPrevDeposits;
            // Deposits are compared as positive figures, so an amount of -500 gives a cap of 500.
            pPayAmount = pPayAmount * -1;
            if (!SdlCache.ListIsNullOrEmpty(pTrans))
            {
                if (pRefunded)
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        if (pTrans[i].RefundID == pTranID)
                        {
                            refundAmount += pTrans[i].Amount;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        // A reservation or account filter applies only when that id is positive; a
                        // row with neither id matches every transaction.
                        if (pResID > 0)
                        {
                            if (pTrans[i].ReservationID != pResID)
                            {
                                continue;
                            }
                        }
                        if (pAccID > 0)
                        {
                            if (pTrans[i].AccountID != pAccID)
                            {
                                continue;
                            }
                        }
                        // pRefunded is false in this branch, so this keeps only rows with no
                        // refund or cancellation link, created between the deposit's creation and
                        // pEndDate inclusive.
                        if (pRefunded == (pTrans[i].RefundID > 0 || pTrans[i].CancellationID > 0) && pDateCreated <= pTrans[i].CreatedDate && pTrans[i].CreatedDate <= pEndDate)
                        {
                            if (pTrans[i].ProductID > 0)
                            {
                                pPayAmount = pPayAmount - pTrans[i].Amount;
                            }
                            else
                            {
                                refundAmount += pTrans[i].Amount;
                            }

                            // Example with column 16 at 0 and a cap of 500. A non-product 200
                            // makes the result 200. A product 100 drops the cap to 400. A
                            // non-product 300 makes the result 500, which passes the cap, so the
                            // result becomes 400 and the walk ends. Rows are visited in pTrans
                            // order.
                            if (refundAmount >= pPayAmount)
                            {
                                refundAmount = pPayAmount;
                                break;
                            }
                        }
                    }
                }
            }
            if (refundAmount < 0) { refundAmount = 0; }
            return refundAmount;
        }

        /// <summary>
        /// Mirror of GetRefundAmount with the roles swapped. A refunded deposit sums the rows whose
        /// CancellationID equals its transaction id. Otherwise product amounts add to the fee and
        /// non-product amounts lower the cap. Example with column 16 at 0 and a cap of 500: a
        /// product 100 gives 100; a non-product 300 lowers the cap to 200; a product 150 gives 250,
        /// which passes the cap, so the fee is 200. Negative results become 0.
        /// </summary>
        public decimal GetCancellationFee(List<AccountingTransStruct> pTrans, int pResID, int pAccID, bool pRefunded, DateTime pDateCreated, DateTime pEndDate, decimal pPayAmount, decimal pTotalPrevDeposits, int pTranID=-1)
        {
            decimal refundAmount = pRefunded ? 0 : pTotalPrevDeposits;
            pPayAmount = pPayAmount * -1;
            if (!SdlCache.ListIsNullOrEmpty(pTrans))
            {
                if (pRefunded)
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        if (pTrans[i].CancellationID == pTranID)
                        {
                            refundAmount += pTrans[i].Amount;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < pTrans.Count; i++)
                    {
                        if (pResID > 0)
                        {
                            if (pTrans[i].ReservationID != pResID) { continue; }
                        }
                        if (pAccID > 0)
                        {
                            if (pTrans[i].AccountID != pAccID) { continue; }
                        }
                        if (pRefunded == (pTrans[i].RefundID > 0 || pTrans[i].CancellationID > 0) &&
                            pDateCreated <= pTrans[i].CreatedDate && pTrans[i].CreatedDate <= pEndDate)
                        {
                            if (pTrans[i].ProductID > 0)
                            {
                                refundAmount += pTrans[i].Amount;
                            }
                            else
                            {
                                pPayAmount = pPayAmount - pTrans[i].Amount;
                            }
                            if (refundAmount >= pPayAmount)
                            {
                                refundAmount = pPayAmount;
                                break;
                            }
                        }
                    }
                }
            }
            if (refundAmount < 0) { refundAmount = 0; }
            return refundAmount;
        }

        public async Task<List<AccountingTransStruct>> GetRefundsAndCacellations(DateTime pStartDate, DateTime pEndDate)
        {
            mTotalDepAmount = 0;
            List<AccountingTransStruct> trans = new List<AccountingTransStruct>();
            string sqlStr = "SELECT " +
                                " SdTransactions.ReservationID" +
                                ",SdTransactions.DateCreated" +
                                @",SdTransactions.DateEffective" +
                                ",SdTransactions.AccountID" +
                                ",SdTransactions.Amount" +
                                ",SdTransactions.Refund_TransactionID" +
                                ",SdTransactions.Cancellation_TransactionID" +
                                ",SdTransactions.ProductID" +
                                " FROM SdTransactions WITH (NOLOCK) FULL OUTER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + 
                                " WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                                " AND ((SdTransactions.PaymentTypeID IS NOT NULL) AND (((SdTransactions.PaymentTypeID<>" +
                                31.ToString()
                                + ") AND SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(true)
                                + ") OR (SdTransactions.PaymentTypeID="
                                + 31.ToString()
                                + " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.Amount > 0)) OR (SdTransactions.ProductID = "
                                + 3.ToString()
                                + "))" +
                                " AND SdTransactions.DateCreated <= @EndDate" +
                                " ORDER BY SdTransactions.ReservationID,SdTransactions.DateCreated";
            List<DBParam> parms = new List<DBParam>();
            DBParam p = new DBParam();
            p.Name = "@StartDate";
            p.DBType = DbType.DateTime;
            p.Value = pStartDate;
            parms.Add(p);
            p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            p.Value = pEndDate;
            parms.Add(p);
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parms));
            AccountingTransStruct trs;
            // Each row maps column by column into an AccountingTransStruct, in reservation then
            // creation order.
            foreach (DataRow dr in dt.Rows)
            {
                trs = new AccountingTransStruct();
                trs.ReservationID = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                trs.CreatedDate = BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]);
                trs.EffectiveDate = BelraBex.DBUtils.SQLObjectGetDateTime(dr[2]);
                trs.AccountID = BelraBex.DBUtils.SQLObjectGetId(dr[3]);
                trs.Amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[4]);
                trs.RefundID = BelraBex.DBUtils.SQLObjectGetId(dr[5]);
                trs.CancellationID = BelraBex.DBUtils.SQLObjectGetId(dr[6]);
                trs.ProductID = BelraBex.DBUtils.SQLObjectGetId(dr[7]);
                trans.Add(trs);
            }
            return trans;
        }

        /// <summary>
        /// Received sheet: rows created within the month and effective on or after its start. The
        /// first section's balance becomes mTotalReceived. The unallocated section takes type 31
        /// rows not paid by credit note that either have no reservation or are negative and
        /// effective after the start day; it only reaches the grand total.
        /// </summary>
        private async Task getAllDepositsReceived(bool includeRefunds)
        {
            string whereStr = "";
            printDepositDetailsHeader(includeRefunds);
            whereStr += " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.DateEffective >= @StartDate";
            whereStr += " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) "
                + "OR (SdTransactions.PaymentTypeID=" +
                        31.ToString() + " AND ((SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0)))))";

            if (includeRefunds)
            {
                await getDepositDetails(mStartDate, mEndDate, "", whereStr);
            }
            else
            {
                await getNoRefundsDetails(mStartDate, mEndDate, whereStr);
            }
            
            mTotalReceived = printDepositTotals(includeRefunds);
            
            whereStr = " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.DateEffective >= @StartDate";
            whereStr += " AND ((SdTransactions.PaymentTypeID=" +
                        31.ToString()	+ " AND ((SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0))) AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + "))";

            #region print sheet

            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Unallocated Retained Credits");
            mRow++;
            printDepositDetailsHeader(includeRefunds);
            await getDepositDetails(mStartDate, mEndDate, "", whereStr, includeRefunds);
            printDepositTotals(includeRefunds);
            printDepositGrandTotals(includeRefunds);

            mRow++;
            mCol = 1;
            #endregion
        }

        /// <summary>
        /// No-refunds overload used by the received, applied and carried-forward sections; its
        /// subquery compares TR creation with the month end.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pWhereStr, false, false);
        }

        /// <summary>
        /// Runs the deposit query for the no-refunds report and writes rows in the same
        /// twelve-column layout as getDetails. It adds each amount to mTotalDepAmount but never
        /// touches the fee or refund totals. Unlike getDetails it matches deposit rows only, with
        /// no separate type 31 branch. It also drops transactions returned by a NOT IN subquery
        /// over TR rows posted to the venue's own account with no original account. pUseStartDate
        /// chooses whether that subquery stops before the month start or at the month end.
        /// </summary>
        private async Task getNoRefundsDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pWhereStr, bool pHasThirdDate, bool pUseStartDate)
        {
            // Moves pEndDate to 23:59:59 of its day, and here @EndDate is bound from it. In the
            // carried-forward sheet both dates are mEndDate, so @StartDate and @EndDate are the
            // same instant.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // Columns 0 to 11 match getDetails. Column 12 here is the reservation's product 3
            // total divided by its earlier negative payments, and 13 is the status. There are no
            // Refunded, account, earlier-deposit or transaction-id columns. The ShowRefund,
            // reservation, type and credit-note tests inside the subquery refer to the outer
            // SdTransactions and SdlPaymentTypes rows, not to TR.
            string sqlStr = @"SELECT
                             
                              SdTransactions.ReservationID
                              ,SdTransactions.DateCreated
                              ,SdTransactions.BankDate
                              ,SdTransactions.DateEffective
                              ,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + @".AccountID = SdTransactions.AccountID) AS AccountName
                              ,SdTransactions.Comments
                              ,SdTransactions.Amount
                              ,(SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID " 
                              + ") AS UserName ,"+ 
                              @"(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)
                              ,(SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)
                              ,(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)
                              ,(SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)
                              ,((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + 3.ToString() + ")"
                              + @"/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0)))
                              ,(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)
                              FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + @" WHERE " + SdhTransaction.GetIsDepositString("SdTransactions") + @" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + @" " + pWhereStr +           
                              " AND SdTransactions.TransactionID NOT IN (SELECT TR.TransactionID FROM SdTransactions TR WITH (NOLOCK) WHERE TR.Cancel_TransactionID IS NULL AND TR.Original_AccountID IS NULL AND TR.AccountID=" + SdlCache.ActiveVenue.AccountID.ToString() +
                              " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) 
                                                                    + @" AND SdTransactions.ReservationID IS NOT NULL) "
                                                                    + @"OR (SdTransactions.PaymentTypeID=" + 
                                                    31.ToString()
                                                    + @" AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + ")) AND ";
            // The NOT IN subquery opened above stays unclosed until one of the two date clauses
            // below appends its closing parenthesis, so any added text must come after it.
            sqlStr += SdhTransaction.GetIsDepositString("TR");
            if (pUseStartDate)
            {
                // Start-date form: TR rows created before the month start, compared with
                // @DateCreatedStart, which is bound from mStartDate.
                sqlStr += @" AND TR.DateCreated < @DateCreatedStart)";
            }
            else
            {
                // End-date form: TR rows created up to the month end, compared with
                // @DateCreatedEnd, which is bound from mEndDate.
                sqlStr += @" AND TR.DateCreated <= @DateCreatedEnd)";
            }
            List<DBParam> parms = new List<DBParam>();
            DBParam p = new DBParam();
            p.Name = "@StartDate";
            p.DBType = DbType.DateTime;
            p.Value = pStartDate;
            parms.Add(p);
            p = new DBParam();
            p.Name = "@EndDate";
            p.DBType = DbType.DateTime;
            p.Value = pEndDate;
            parms.Add(p);
            if (pHasThirdDate)
            {
                p = new DBParam();
                p.Name = "@ThirdDate";
                p.DBType = DbType.DateTime;
                p.Value = pThirdDate;
                parms.Add(p);
            }
            // Only the creation-date parameter that matches the clause chosen above is bound.
            if (pUseStartDate)
            {
                p = new DBParam();
                p.Name = "@DateCreatedStart";
                p.DBType = DbType.DateTime;
                p.Value = mStartDate;
                parms.Add(p);
            }
            else
            {
                p = new DBParam();
                p.Name = "@DateCreatedEnd";
                p.DBType = DbType.DateTime;
                p.Value = mEndDate;
                parms.Add(p);
            }
            mCol = 1;
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parms));
            foreach (DataRow dr in dt.Rows)
            {
                if (BelraBex.DBUtils.SQLObjectGetId(dr[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                }
                else { mCol++; }
                // The creation time is passed as a DateTime here, while the other date columns,
                // and this column in getDetails, receive ToString text.
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[4]) == "" ? "Guest" : BelraBex.DBUtils.SQLObjectGetString(dr[4]).Trim());
                if (BelraBex.DBUtils.SQLObjectGetId(dr[0]) > 0)
                {
                    await BelraBex.SdhReservation.Load(BelraBex.DBUtils.SQLObjectGetId(dr[0]), null, null);
                    mExcelView.setCellValue(mRow, mCol++, await BelraBex.SdlContact.GetTitleSurname(BelraBex.DBUtils.SQLObjectGetId(dr[10])));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]).Date.ToString());
                }
                else
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[5]).Trim());
                mTotalDepAmount += BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[7]).Trim());
                if (!BelraBex.DBUtils.SQLGetObjectBoolean(dr[11]))
                {
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                }
                else
                {
                    SdlReservationStatusModel rs = SdlReservationStatus.GetReservationStatus(BelraBex.DBUtils.SQLObjectGetId(dr[13]));
                    mExcelView.setCellValue(mRow, mCol++, rs.Description);
                }
                mRow++;
                mCol = 1;
            }
        }

        /// <summary>
        /// Closes a section with a bold "Total" row: the amount goes at column 10 and, with
        /// refunds, fees and refunds at 13 and 14. A "Deposit Account Balance" row follows with the
        /// sum of all three. The balance is added to mGrandTotalDepAmount and returned, and the
        /// section totals are cleared for the next section. Example: amounts -900, fees 100 and
        /// refunds 200 give a balance of -600. In the no-refunds report fees and refunds stay 0, so
        /// the balance equals the total.
        /// </summary>
        private decimal printDepositTotals(bool includeRefunds)
        {
            decimal totalDepAmount = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mTotalDepAmountCol - 1, "Total");
            mExcelView.setCellValue(mRow, mTotalDepAmountCol, mTotalDepAmount);
            if (includeRefunds)
            {
                mExcelView.setCellValue(mRow, mTotalCanFeesCol, mTotalCanFees);
                mExcelView.setCellValue(mRow, mTotalRefundsCol, mTotalRefunds);
            }
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mTotalDepAmountCol - 1, "Deposit Account Balance");
            mExcelView.setCellValue(mRow, mTotalDepAmountCol, mTotalDepAmount + mTotalCanFees + mTotalRefunds);
            mRow++;
            mGrandTotalDepAmount += mTotalDepAmount;
            mGrandTotalDepAmount += mTotalCanFees;
            mGrandTotalDepAmount += mTotalRefunds;
            decimal total = totalDepAmount + mTotalCanFees + mTotalRefunds;
            mTotalDepAmount = 0;
            mTotalCanFees = 0;
            mTotalRefunds = 0;
            return total;
        }

        /// <summary>
        /// Prints the sum of the section balances collected since the last reset, then clears the
        /// grand totals. Callers here ignore its return value.
        /// </summary>
        private decimal printDepositGrandTotals(bool includeRefunds)
        {
            decimal totalDepAmount = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mTotalDepAmountCol - 1, "Grand Total");
            mExcelView.setCellValue(mRow, mTotalDepAmountCol, mGrandTotalDepAmount);

            mRow++;
            mGrandTotalDepAmount = 0;
            mGrandTotalCanFees = 0;
            mGrandTotalRefunds = 0;
            return totalDepAmount;
        }

        /// <summary>
        /// Start-date variant of getNoRefundsDetails, called only from the brought-forward sheet so
        /// that the subquery compares TR creation with the month start.
        /// </summary>
        private async Task getNoRefundsStartDateDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            await getNoRefundsDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pWhereStr, false, true);
        }

        /// <summary>
        /// Section for deposits created within the month but effective before its start, under a
        /// heading merged across columns 1 to 4. Its balance is stored in mTotalReceivedStartDate,
        /// which the summary subtracts after the received figure.
        /// </summary>
        private async Task getAllDepositsReceivedStartDate(bool includeRefunds)
        {
            string whereStr = "";
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Deposits Received (Applied before " + mStartDate.ToString("dd/MM/yyyy") + ")");
            mRow++;
            printDepositDetailsHeader(includeRefunds);
            whereStr += " AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.DateEffective < @StartDate";
            whereStr += " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) "
                    + "OR (SdTransactions.PaymentTypeID=" +
                        31.ToString() + " AND ((SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0))) AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + "))";
            if (includeRefunds)
            {
                await getDepositDetails(mStartDate, mEndDate, "", whereStr);
            }
            else
            {
                await getNoRefundsDetails(mStartDate, mEndDate, whereStr);
            }
            mTotalReceivedStartDate = printDepositTotals(includeRefunds);

            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Section for deposits created after the month end but effective within the month, written
        /// on the applied sheet under its own heading. Its balance goes to mTotalAppliedEndDate,
        /// which the summary adds back. It also adds to mGrandTotalDepAmount after the applied
        /// sheet's Grand Total has been printed, and getDepositsCF clears that figure before use.
        /// </summary>
        private async Task getAllDepositsAppliedEndDate(bool includeRefunds)
        {
            string whereStr = "";
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 3, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Deposits Applied (Received after " + mEndDate.ToString("dd/MM/yyyy") + ")");
            mRow++;
            printDepositDetailsHeader(includeRefunds);
            // mTrans holds nothing created after @EndDate. For rows not marked refunded, the fee
            // and refund searches therefore match nothing and return column 16's figure, raised to
            // 0 if negative.
            whereStr += " AND SdTransactions.DateCreated > @EndDate AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
            whereStr += " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) "
                    + "OR (SdTransactions.PaymentTypeID=" +
                        31.ToString() + " AND ((SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0))) AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + "))";

            if (includeRefunds)
            {
                await getDepositDetails(mStartDate, mEndDate, "", whereStr);
            }
            else
            {
                await getNoRefundsDetails(mStartDate, mEndDate, whereStr);
            }
            mTotalAppliedEndDate = printDepositTotals(includeRefunds);

            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Applied sheet: rows effective within the month. The first section takes non-31
        /// reservation payments whose type has ShowRefund off, and its balance becomes
        /// mTotalApplied. The unallocated section that follows only reaches the grand total.
        /// </summary>
        private async Task getAllDepositsApplied(bool includeRefunds)
        {
            string whereStr = "";
            printDepositDetailsHeader(includeRefunds);
            whereStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate AND SdTransactions.PaymentTypeID<>" + 
                31.ToString();
            whereStr += " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) 
                + " AND SdTransactions.ReservationID IS NOT NULL))";
            if (includeRefunds)
            {
                await getDepositDetails(mStartDate, mEndDate, "", whereStr);
            }
            else
            {
                await getNoRefundsDetails(mStartDate, mEndDate, whereStr);
            }
            mTotalApplied = printDepositTotals(includeRefunds);
            // Unallocated section: type-31 rows effective within the month with no reservation, or
            // negative amounts effective after the start day, in both cases not paid by credit note.
            whereStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
            whereStr += " AND ((SdTransactions.PaymentTypeID=" +
                31.ToString()
                + " AND ((SdTransactions.ReservationID IS NULL) OR (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0))) AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + "))";

            #region print sheet

            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Unallocated Retained Credits");
            mRow++;
            printDepositDetailsHeader(includeRefunds);
            await getDepositDetails(mStartDate, mEndDate, "", whereStr, includeRefunds);
            printDepositTotals(includeRefunds);
            printDepositGrandTotals(includeRefunds);

            mRow++;
            mCol = 1;
            #endregion
        }

        private async Task getDepositsCF(bool includeRefunds)
        {
            string whereStr = "";
            mGrandTotalCanFees = mGrandTotalDepAmount = mGrandTotalRefunds = 0;
            printDepositDetailsHeader(includeRefunds);
            whereStr += " AND ((SdTransactions.DateEffective > @EndDate) OR (SdTransactions.PaymentTypeID=" + 
                                            31.ToString() + "))";
            whereStr += " AND ((SdlPaymentTypes.ShowRefund= " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) "
                     + "OR (SdTransactions.PaymentTypeID=" +
                     31.ToString() + " AND ((SdTransactions.ReservationID IS NOT NULL) AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @StartDate), 0)))))";
            whereStr += " AND SdTransactions.DateCreated <= @EndDate";
            if (includeRefunds)
            {
                await getDepositDetails(mEndDate, mEndDate, "", whereStr);
            }
            else
            {
                await getNoRefundsDetails(mEndDate, mEndDate, whereStr);
            }

            mTotalCF = printDepositTotals(includeRefunds);

            // Unallocated credits at the month end: type 31 rows without a reservation that were
            // not paid by credit note, are not in an uncancelled SxInvoiceTransaction row, and
            // were created up to the month end.
            whereStr = " AND ((SdTransactions.DateEffective > @EndDate) OR (SdTransactions.PaymentTypeID=" + 
                            31.ToString() + "))";
            whereStr += " AND (SdTransactions.PaymentTypeID=" +
                        31.ToString()
                        + " AND SdTransactions.ReservationID IS NULL AND SdTransactions.CreditNotePaid=" + DatabaseHandler.SQLBoolean(false) + ")" +
                        "\tAND SdTransactions.TransactionID not in (select T.TransactionID from SxInvoiceTransaction T where T.IsCancelled = 0 and T.TransactionID = TransactionID)";
            whereStr += " AND SdTransactions.DateCreated <= @EndDate";
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow++, mCol, "Unallocated Retained Credits");
            mRow++;
            printDepositDetailsHeader(includeRefunds);
            // Passes includeRefunds explicitly, as the other unallocated sections do, so these
            // rows always come from getDetails.
            await getDepositDetails(mEndDate, mEndDate, "", whereStr, includeRefunds);
            printDepositTotals(includeRefunds);
            printDepositGrandTotals(includeRefunds);

            mRow++;
            mCol = 1;
        }
    }
}
