/*
 * Counts reservations whose stay overlaps a date range, split into active and inactive ones, and
 * writes one sheet row with both counts, their total and the inactive share as a percentage. The
 * worksheet and cursors sit in fields: the header block fills row 1 first, the single query row is
 * written beneath it, and the sheet is then converted to a ReportModel for the given period.
 */
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;


namespace TorteBex.Reservations
{
    public class CancelledPercentageReservations
    {
        /// <summary>
        /// Worksheet plus 1-based cursors; each call replaces the worksheet and restarts at row 1,
        /// so calls on one instance overwrite each other.
        /// </summary>
        ClosedXML mExcelView;
        int mCol;
        int mRow;

        /// <summary>
        /// Any failure while querying or filling the sheet is rethrown with a fixed message,
        /// keeping the original as the inner exception.
        /// </summary>
        public async Task<ReportModel> CancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<String>();
            string header = "Cancelled Reservations";
            description.Add("This report generates a list of all cancelled reservations where the reservation cancelation date falls between the user specified time period.");
            description.Add("Start & End dates are inclusive.");
            description.Add("All the reservations details are included in the report, such as guests name, pax, guest balance, reason for cancellation, arrival/departure dates and date reservation was cancelled on.");

            #region spreadheader
            mExcelView = new ClosedXML("Cancelled Reservations");
            mCol = 1;
            mRow = 1;
            mExcelView.setColAlignment(1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(4, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(1, 15);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 20);
            mExcelView.setColWidth(4, 15);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Active");
            mExcelView.setCellValue(mRow, 2, "Cancelled");
            mExcelView.setCellValue(mRow, 3, "Total Reservations");
            // The post-increment writes the last header in row 1 and leaves mRow at 2 for the
            // data.
            mExcelView.setCellValue(mRow++, 4, "% Cancelled");
            #endregion

            // A reservation counts when it departs after StartDate and arrives on or before
            // EndDate, so its stay overlaps the range. IsActive true is counted as active and
            // false as cancelled, and a SELECT of scalar subqueries with no FROM returns exactly
            // one row.
            string pSQL = "SELECT (SELECT COUNT(*) from SdReservations where DateDepart>@StartDate AND DateArrival<=@EndDate and IsActive=" + DatabaseHandler.SQLBoolean(true) + "),(SELECT COUNT(*) from SdReservations where DateDepart>@StartDate AND DateArrival<=@EndDate and IsActive=" + DatabaseHandler.SQLBoolean(false) + ")";
            try
            {
                List<DBParam> listDBParams = new List<DBParam>();

                // Both dates go in as typed DateTime parameters, not as SQL text.
                DBParam dbParamStartDate = new DBParam();
                dbParamStartDate.Name = "@StartDate";
                dbParamStartDate.DBType = DbType.DateTime;
                dbParamStartDate.Value = pStartDate;
                listDBParams.Add(dbParamStartDate);

                DBParam dbParamEndDate = new DBParam();
                dbParamEndDate.Name = "@EndDate";
                dbParamEndDate.DBType = DbType.DateTime;
                dbParamEndDate.Value = pEndDate;
                listDBParams.Add(dbParamEndDate);

                DataTable dataTable = (await HelperClass.GetDataSet2(pSQL, listDBParams)).GetDataSetTable();
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    int pActiveReservations = Convert.ToInt32(dataRow[0]);
                    int pCancelledReservations = Convert.ToInt32(dataRow[1]);
                    mExcelView.setCellValue(mRow, 1, pActiveReservations);
                    mExcelView.setCellValue(mRow, 2, pCancelledReservations);
                    mExcelView.setCellValue(mRow, 3, (pActiveReservations + pCancelledReservations));
                    // Cancelled divided by total, times 100, written as a one-decimal string. A
                    // zero total is replaced by 1, so the result is 0.0 and no decimal
                    // divide-by-zero exception is thrown. For example, 3 active and 1 cancelled
                    // give a total of 4 and 25.0.
                    mExcelView.setCellValue(mRow, 4, (((decimal)pCancelledReservations / ((pActiveReservations + pCancelledReservations) > 0 ? (pActiveReservations + pCancelledReservations) : 1)) * 100).ToString("0.0"));

                }
                return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load all the Reservations", ex);
            }
        }
    }
}
