/*
 * Builds a spreadsheet of reservation deposits for a chosen period and turns it into a
 * ReportModel. OutstandingReport creates the sheet and sets the row and column cursor.
 * getAllDepositsOutstanding then picks a due-date window from the mode flags, writes the header
 * row and hands over to getOutstandingDepositDetails. That method queries reservations, writes one
 * row per reservation with a positive balance and ends with a totals row. All steps write through
 * the shared sheet and the mRow/mCol cursor, so they must run in that order within one call before
 * Converter.ConvertFromExcel reads the sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Deposits
{
    /// <summary>
    /// The sheet and cursor live in fields and each OutstandingReport call replaces them, so two
    /// overlapping calls on one instance would write into the same sheet.
    /// </summary>
    public class Outstanding
    {
        #region Variables

        /// <summary>
        /// Sheet that every private step writes into; created fresh at the start of each report.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based column cursor; each setCellValue call with mCol++ moves it one column right,
        /// and it goes back to 1 before each data row.
        /// </summary>
        private int mCol;
        /// <summary>
        /// One-based row cursor; the header takes row 1, and each written data row and the final
        /// totals row follow it.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Copy of the requested start, used for the month caption and as the default window start
        /// when no mode flag is set.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        #endregion

        #region Public Functions

        /// <summary>
        /// Flag precedence is settled further down: pOutstanding wins over pAll, which wins over
        /// pArrivingIn. The month caption is added whenever pAll is false, including outstanding
        /// mode.
        /// </summary>
        public async System.Threading.Tasks.Task<ReportModel> OutstandingReport(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
        {
            var description = new List<string>();
            var header = "Deposits Outstanding";

            description.Add("Outstanding deposits for a user defined period.");

            // The sheet and both cursors must exist before getAllDepositsOutstanding runs, because
            // every later write uses them.
            mExcelView = new ClosedXML("Outstanding Deposits");
            mCol = 1;
            mRow = 1;
            mStartDate = pStartDate;
            await getAllDepositsOutstanding(pStartDate, pAll, pOutstanding, pArrivingIn);

            var parameters = new List<string>();

            if (!pAll)
                parameters.Add(string.Format("Generated for {0:MM/yyyy}", mStartDate));

            // pStartDate is passed as both the start and the end argument of the conversion.
            return Converter.ConvertFromExcel(mExcelView, header, parameters, description, pStartDate, pStartDate, true);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Turns the mode flags into a start/end window for the deposit due date, or for the
        /// arrival date in arriving-in mode. It then writes the header and the detail rows.
        /// </summary>
        private async System.Threading.Tasks.Task getAllDepositsOutstanding(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
        {
            var now = Methods.GetCurrentDate();
            var startDate = mStartDate;
            var endDate = mEndDate;

            if (pOutstanding)
            {
                // Outstanding mode: from the earliest value SQL Server's datetime type accepts up
                // to the end of today, so any deposit due today or earlier qualifies.
                startDate = SqlDateTime.MinValue.Value;
                endDate = now.Date;
            }
            else if (pAll)
            {
                // All mode: no upper bound; DateTime.MaxValue also makes the end-of-day step below
                // skip this window.
                startDate = SqlDateTime.MinValue.Value;
                endDate = DateTime.MaxValue;
            }
            else if (pArrivingIn)
            {
                // Arriving-in mode covers the whole calendar month of pStartDate. A start on the
                // 15th of a 30-day month gives the 1st as start and the 30th as end, which becomes
                // 23:59:59 below.
                startDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
                endDate = startDate.AddMonths(1).AddDays(-1);
            }

            // Moves the end to the last second of its day so entries later that day still fall
            // inside. MaxValue is skipped because AddDays(1) on it would throw
            // ArgumentOutOfRangeException.
            if (endDate != DateTime.MaxValue)
                endDate = endDate.Date.AddDays(1).AddSeconds(-1);

            printDepositOutstandingDetailsHeader();
            // The header leaves mCol past the last column, so it is reset before the first data
            // cell.
            mCol = 1;
            await getOutstandingDepositDetails(startDate, endDate, pAll, pOutstanding, pArrivingIn);
        }

        /// <summary>
        /// Sets up the 11 columns on the current row: width, number format, alignment and title.
        /// The data writer fills cells in this same order.
        /// </summary>
        private void printDepositOutstandingDetailsHeader()
        {
            mExcelView.setPageOrientation(true);

            //set font size for whole sheet
            for (int i = 1; i <= 10; i++)
                mExcelView.setColFontSize(i, 8);

            mCol = 1;
            // Marks the current row as the column-header row of the sheet.
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 13);
            // The integer format "0" keeps reservation numbers free of separators or decimals.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Group Folio");

            mExcelView.setColWidth(mCol, 20);
            // "@" is Excel's text format, so names are shown exactly as written.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Group Name");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Due");

            mExcelView.setColWidth(mCol, 16);
            // The three money columns share the sheet's currency format and are right-aligned.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Deposit");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Paid");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Outstanding");

            // Data rows start on the row below the header.
            mRow++;
        }

        private async System.Threading.Tasks.Task getOutstandingDepositDetails(DateTime pStartDate, DateTime pEndDate, 
                                                                    bool pAll, bool pOutstanding, bool pArrivingIn)
        {
            int id, mgroupId;

            decimal depositAmnt = 0;
            decimal depositPaid = 0;

            string firstname, account;
            string contactname;

            DateTime dArrival, dDepart;
            DateTime depositDate;

            decimal totDepositAmnt = 0;
            decimal totDepositPaid = 0;

            // Running this a second time changes nothing, because .Date drops back to midnight
            // before 23:59:59 is added again.
            if (pEndDate != DateTime.MaxValue)
                pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Result columns are read by position below: 0 id, 1 group id, 2 agent account name, 3
            // guest full name, 4 group name, 5–6 arrival/departure, 7–9 read but unused, 10 sum of
            // non-cancelled deposit transactions, 11 deposit amount, 12 deposit due date.
            var sqlText = "SELECT " +
                            " SdReservations.ReservationID, " +
                            " SdReservations.Group_ReservationID, " +
                            " (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID) AS AccountName, " +
                            " (SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) AS Guest, " +
                            " SdReservations.GroupName, " +
                            " SdReservations.DateArrival, " +
                            " SdReservations.DateDepart, " +
                            " SdReservations.IsConference, " +
                            " SdReservations.DateCreated, " +
                            " SdReservations.Agent_AccountID, " +
                            " (SELECT SUM(SdTransactions.Amount) FROM SdTransactions  WITH (NOLOCK) WHERE " + SdhTransaction.GetIsDepositString("SdTransactions") +
                                    " AND SdTransactions.Cancel_TransactionID IS NULL " +
                                    " AND SdTransactions.ReservationID = SdReservations.ReservationID), " +
                            "SdReservations.DepositAmount," +
                            "SdReservations.DepositDate " +
                            "FROM SdReservations  WITH (NOLOCK) " +
                            "WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                            " AND SdReservations.DateArrival>=@DateArrival";

            // Only arriving-in mode sets an upper arrival bound in SQL; the other modes filter by
            // due date in the loop.
            if (pArrivingIn)
                sqlText += " AND SdReservations.DateArrival<@DateArrivalEnd";

            // Keeps reservations that belong to no group, group members with ChargeMaster false,
            // and the reservation that is its own group master with ChargeMaster true.
            sqlText += " AND SdReservations.ReservationStatusID=" + 0 + 
                            " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                            " AND ((SdReservations.Group_ReservationID IS NOT NULL " +
                                        " AND SdReservations.Group_ReservationID=SdReservations.ReservationID " +
                                        " AND ChargeMaster=" + DatabaseHandler.SQLBoolean(true) + ") " +
                            " OR (SdReservations.Group_ReservationID IS NULL) " +
                            " OR  (SdReservations.Group_ReservationID IS NOT NULL AND ChargeMaster=" + DatabaseHandler.SQLBoolean(false) + ")) " +
                            "ORDER BY SdReservations.ReservationID";

            var paramList = new List<DBParam>();

            // For the outstanding and all modes, and when no mode is set, only arrivals from today
            // onward are selected. The due-date window is checked in the loop instead.
            if (pOutstanding || pAll || !pArrivingIn)
            {
                var param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = Methods.GetCurrentDate().Date;
                paramList.Add(param);
            }
            else if (pArrivingIn)
            {
                var param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                paramList.Add(param);

                param = new DBParam();
                param.Name = "@DateArrivalEnd";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                paramList.Add(param);
            }

            // Rows arrive ordered by reservation id and are read by index, so the SELECT column
            // order and these indexes must change together.
            foreach (System.Data.DataRow dataRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlText, paramList)).Rows)
            {
                id = DBUtils.SQLObjectGetId(dataRow[0]);
                // A missing group id comes back as -1 and is written as 0.
                mgroupId = DBUtils.SQLObjectGetId(dataRow[1])==-1?0:DBUtils.SQLObjectGetId(dataRow[1]);
                
                // An empty agent name shows "Guest" and an empty contact name shows "Unknown";
                // other values are trimmed.
                account = DBUtils.SQLObjectGetString(dataRow[2]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dataRow[2]).Trim();
                contactname = DBUtils.SQLObjectGetString(dataRow[3]) == "" ? "Unknown" : DBUtils.SQLObjectGetString(dataRow[3]).Trim();

                // Holds the GroupName column, written under the "Group Name" header.
                firstname = DBUtils.SQLObjectGetString(dataRow[4]).Trim();
                dArrival = DBUtils.SQLObjectGetDateTime(dataRow[5]);
                dDepart = DBUtils.SQLObjectGetDateTime(dataRow[6]);
                Convert.ToBoolean(dataRow[7]);
                DBUtils.SQLObjectGetDateTime(dataRow[8]);
                DBUtils.SQLObjectGetId(dataRow[9]);
                
                // Index 10 is the summed transaction amount and index 11 the reservation's deposit
                // amount; the outstanding figure is their sum.
                depositPaid = DBUtils.SQLObjectGetDecimal(dataRow[10]);
                depositAmnt = DBUtils.SQLObjectGetDecimal(dataRow[11]);

                depositDate = DBUtils.SQLObjectGetDateTime(dataRow[12]);

                // In arriving-in mode the SQL arrival range already limits the rows, so every row
                // passes. Otherwise only deposits due inside the window are kept.
                if (pArrivingIn || (depositDate >= pStartDate && depositDate <= pEndDate))
                {
                    // Deposit 500 with paid -500 sums to 0 and is skipped; deposit 500 with paid
                    // -200 gives a row showing 300 outstanding.
                    if ((depositAmnt + depositPaid) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, id.ToString());
                        mExcelView.setCellValue(mRow, mCol++, mgroupId.ToString());
                        mExcelView.setCellValue(mRow, mCol++, account);
                        mExcelView.setCellValue(mRow, mCol++, contactname);
                        mExcelView.setCellValue(mRow, mCol++, firstname);
                        mExcelView.setCellValue(mRow, mCol++, dArrival.ToString());
                        mExcelView.setCellValue(mRow, mCol++, dDepart.ToString());
                        mExcelView.setCellValue(mRow, mCol++, depositDate.ToString());
                        mExcelView.setCellValue(mRow, mCol++, depositAmnt);
                        mExcelView.setCellValue(mRow, mCol++, depositPaid);
                        mExcelView.setCellValue(mRow, mCol++, depositAmnt + depositPaid);

                        // Deposits due at or before the current date and time are shown in red.
                        if (depositDate <= Methods.GetCurrentDate())
                            mExcelView.setRowFontColor(mRow, Color.Red);

                        // Totals only include rows that were written.
                        totDepositAmnt += depositAmnt;
                        totDepositPaid += depositPaid;

                        mRow++;
                        // Resets the column so the next row, or the totals row, starts in column
                        // 1.
                        mCol = 1;
                    }
                }
            }

            // The totals row goes directly under the last data row, or under the header when no
            // row qualified. Its label sits in column 1 and columns 2–8 are left blank.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            mExcelView.setCellValue(mRow, mCol++, "");
            // Totals fill the Deposit, Paid and Outstanding columns, with outstanding computed as
            // the sum of the two totals.
            mExcelView.setCellValue(mRow, mCol++, totDepositAmnt);
            mExcelView.setCellValue(mRow, mCol++, totDepositPaid);
            mExcelView.setCellValue(mRow, mCol++, totDepositAmnt + totDepositPaid);
        }

        #endregion
    }
}
