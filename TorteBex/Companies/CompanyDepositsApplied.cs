/*
 * Builds the company deposits-applied report: the public method starts a new spreadsheet builder
 * and sets the row and column cursor to the top. It then writes a title and a header row. It runs
 * one SQL query for deposit transactions whose effective date falls in the chosen range and writes
 * one row per transaction. Last, it writes a total row and converts the sheet into a ReportModel.
 * All writing methods share mRow and mCol as a cursor, so they must run in the order
 * getCompDepositsApplied calls them: header, details, totals. The Amount column is summed into
 * mTotalDepAmount during the detail loop and read back when the total row is written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;
using ClosedXML.Excel;
using DatabaseHandlers;
using BelraBex;

namespace TorteBex.Companies
{
    /// <summary>
    /// Keeps its per-run state in fields, so an instance builds one report at a time; each call to
    /// CompanyDepositsAppliedReport replaces the builder and resets the cursor.
    /// </summary>
    public class CompanyDepositsApplied
    {
        /// <summary>
        /// Sheet being built; created again by each report call and handed to the report converter
        /// at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor: mRow is the next row to write and mCol the next column; most writes
        /// post-increment them.
        /// </summary>
        private int  mCol, mRow;
        /// <summary>
        /// Report range at midnight; getDetails later overwrites mEndDate with the last second of
        /// the end day.
        /// </summary>
        private DateTime mStartDate, mEndDate;
        /// <summary>
        /// Column of the total, 10, which is the Amount column in the header order (Folio is 1).
        /// </summary>
        private int mTotalDepAmountCol = 10;
        /// <summary>
        /// mTotalDepAmount adds up Amount across detail rows and is zeroed after the total row;
        /// mTotalReceived keeps the value that row showed.
        /// </summary>
        private decimal mTotalDepAmount, mTotalReceived;


        /// <summary>
        /// Produces the report for an inclusive date range; times on the inputs are dropped for the
        /// query, but the unmodified values go to the converter.
        /// </summary>
        public async Task<ReportModel> CompanyDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;
            List<string> description = new List<string>();

            string header = "Company  Deposits Applied";

            description.Add("This reports lists all deposits that must be applied during a selected period.");
            description.Add("The effective date of each deposit must fall within the date range selected.");
            description.Add("The company that pays the account is the entity displayed on the report.");

            
            // A new builder per call, with the cursor at the top-left cell, so repeated calls on
            // one instance don't carry rows over.
            mExcelView = new ClosedXML("Company  Deposits Applied");
            mCol = 1;
            mRow = 1;
            // Must finish before conversion, since it fills mExcelView.
            await getCompDepositsApplied();

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }


        /// <summary>
        /// Writes the title, header, detail rows and total row in that order, each starting where
        /// the previous one left mRow.
        /// </summary>
        private async Task getCompDepositsApplied()
        {
            string  vColumn, vWhereStr = "";

            // Title spans four merged cells from the current column; the row advances twice,
            // leaving one blank row before the headers.
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 3);
            mExcelView.setCellValue(mRow++, mCol, "Account Deposits Applied");
            mRow++;

            printDepositDetailsHeader();

            // Extra joins for getDetails: the shared accounts table, whose name SdlCache resolves
            // at run time, and account types, so the where clause can filter on account type.
            vColumn = " LEFT OUTER JOIN " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID " +
                " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Appended as the last part of the query because it ends with ORDER BY. It keeps only
            // transactions with an account whose type is neither 2 nor 7 and whose effective date
            // lies between @StartDate and @EndDate. Because SQL comparisons with NULL are not
            // true, a transaction whose account row is not found is also dropped despite the outer
            // join. Rows are ordered by payment type name, then capture time.
            vWhereStr =  " AND SdTransactions.AccountID IS NOT NULL " +
                " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + 2 +
                " AND " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <>  " + 7 +
                " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate ORDER BY SdlPaymentTypes.Name, SdTransactions.DateCreated";

            await getDepositDetails(mStartDate, mEndDate, vColumn, vWhereStr);

            // Writes the total row and keeps its value; the running total is zeroed inside.
            mTotalReceived = printDepositTotals();

            
            // Leaves a blank row and resets the column after the section.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes the fourteen-column header row and sets each column's width, format and
        /// alignment; this column order must match the cell order written per row in getDetails and
        /// mTotalDepAmountCol.
        /// </summary>
        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);
            
            // Smaller font for the first ten columns.
            for (int i = 1; i <= 10; i++)
                mExcelView.setColFontSize(i, 8);

            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // "@" is the Excel text format, so values in this column stay as entered.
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
            // Amount uses the builder's currency format; the detail loop writes it as a decimal so
            // the format applies, while Cancellation Fee and Refund Amount are written as text.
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

            // The last header cell also advances the row, so detail rows start directly beneath.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        private async Task getDepositDetails(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr)
        {
            await getDetails(pStartDate, pEndDate, Methods.GetCurrentDate().Date, pJoinStr, pWhereStr, false);
        }

        private async Task getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, string pJoinStr, string pWhereStr, bool pHasThirdDate)
        {
            // Zeroed here so a second run does not add to an earlier total.
            mTotalDepAmount = 0;

            // Makes the end bound cover the whole end day: midnight of day D plus one day minus
            // one second is 23:59:59 on D, matching the <= @EndDate test. This also overwrites the
            // field.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Result columns are read by position below, so their order must stay: 0
            // ReservationID, 1 capture, 2 bank, 3 effective date, 4 account name, 5 comments, 6
            // amount, 7 user, 8 arrival, 9 departure, 10 contact, 11 IsActive, 12 cancel user, 13
            // fee ratio, 14 refund ratio, 15 status. The base filter from
            // SdhTransaction.GetIsDepositString is limited to uncancelled transactions of the
            // active venue with a reservation, then pJoinStr and pWhereStr are appended.
            string vDetSQL = "SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective, " +
                "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                "SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName, " +
                "(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                "(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID), " +
                "(SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL), " +
                "((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + (int)Products.CancellationFee + ")/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), " +
                "((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND ((t.ExpenseTypeID=" +
                (int)Expenses.Refund + ") OR (t.PaymentTypeID IN (SELECT P.PaymentTypeID FROM SdlPaymentTypes P WITH (NOLOCK)WHERE P.ShowRefund= " + DatabaseHandler.SQLBoolean(true) + "))))/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0))), " +
                "(SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) " +
                "FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + pJoinStr +
                " WHERE " + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") +
                " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + BelraBex.SdlCache.ActiveVenue.VenueID + " AND SdTransactions.ReservationID IS NOT NULL  " + pWhereStr;

            // Dates are bound as parameters rather than concatenated; @StartDate is midnight of
            // the first day and @EndDate the end-of-day value.
            List<DBParam> mParams = new List<DBParam>();

            DBParam sParam = new DBParam();
            sParam.Name = "@StartDate";
            sParam.DBType = DbType.DateTime;
            sParam.Value = pStartDate;
            mParams.Add(sParam);

            sParam = new DBParam();
            sParam.Name = "@EndDate";
            sParam.DBType = DbType.DateTime;
            sParam.Value = mEndDate;
            mParams.Add(sParam);

            if (pHasThirdDate)
            {
                sParam = new DBParam();
                sParam.Name = "@ThirdDate";
                sParam.DBType = DbType.DateTime;
                sParam.Value = pThirdDate;
                mParams.Add(sParam);
            }
            
            DataTable vTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vDetSQL, mParams));

            mCol = 1;
            foreach (DataRow vRow in vTable.Rows)
            {

                // Folio: the reservation id when positive; otherwise the column is left empty by
                // only moving the cursor.
                if (DBUtils.SQLObjectGetId(vRow[0]) > 0)               
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(vRow[0]));
                
                else mCol++;

                // Columns 13 and 14 divide the reservation's cancellation-fee or refund total by
                // the sum of its negative payments whose effective day is after their capture day.
                // Multiplying by this row's amount gives its share: a fee of 100 over payments of
                // -400 gives -0.25, so a -200 deposit row shows 50.
                decimal vRefund = DBUtils.SQLObjectGetDecimal(vRow[14]);
                decimal vCancellationAmount = DBUtils.SQLObjectGetDecimal(vRow[13]);
                decimal vAmount = DBUtils.SQLObjectGetDecimal(vRow[6]);

                // Dates are written as their ToString text, including the time part.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[3]).ToString());
                // An empty account name shows as "Guest".
                if(DBUtils.SQLObjectGetString(vRow[4]) == "")
                    mExcelView.setCellValue(mRow, mCol++, "Guest");
                else
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[4]).Trim());


                // Without a positive reservation id, the Guest, Arrival Date and Departure Date
                // columns are skipped, keeping later cells under their headers.
                if (DBUtils.SQLObjectGetId(vRow[0]) <= 0)
                {
                    mCol++;
                    mCol++;
                    mCol++;
                }
                else
                {
                    // The guest name is looked up from the reservation's contact id in column 10;
                    // arrival and departure drop the time part.
                    mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetTitleSurname(DBUtils.SQLObjectGetId(vRow[10])));

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[8]).Date.ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[9]).Date.ToString());
                }
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[5]).Trim());
                // Column 6 is added to the running total that printDepositTotals writes under
                // Amount.
                mTotalDepAmount = mTotalDepAmount + DBUtils.SQLObjectGetDecimal(vRow[6]);

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[6]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[7]).Trim());

                // IsActive false is treated as cancelled: the status column shows Cancelled, and
                // the fee and refund columns get this row's share as text. Otherwise only the
                // status description is written and the last two columns stay empty. Each branch
                // advances mRow on its final cell.
                if (DBUtils.SQLGetObjectBoolean(vRow[11]) == false)
                {                 
                    mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                    mExcelView.setCellValue(mRow, mCol++, (vAmount * vCancellationAmount).ToString());
                    mExcelView.setCellValue(mRow++, mCol++, (vAmount * vRefund).ToString());

                }
                else
                {
                    mExcelView.setCellValue(mRow++, mCol++, SdlReservationStatus.GetReservationStatus(DBUtils.SQLObjectGetId(vRow[15])).Description);
                }

                // Resets the column for the next row.
                mCol = 1;

            }
        }

        /// <summary>
        /// Writes a bold Total row with the sum in column 10 under Amount, moves past it, zeroes
        /// the running total and returns the value that was written.
        /// </summary>
        private decimal printDepositTotals()
        {
            decimal vReceivedAmt = mTotalDepAmount;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);

            mTotalDepAmount = 0;

            return vReceivedAmt;
        }
    }
}
