/*
 * Builds a spreadsheet report of reservations whose uncancelled transactions add up to a negative
 * (credit) balance and whose arrival date is already past. The method first lays out five
 * formatted header columns, then runs one SQL query and filters its rows in code. Each kept row is
 * written to the next sheet row. The finished sheet is converted into a ReportModel. The fields
 * mRow and mCol carry the write position through these steps and are reset at the start of each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using ClosedXML.Excel;

namespace TorteBex.Conference
{
    /// <summary>
    /// Generates a report of all functions with credit balances where the functions date is in the past
    /// </summary>
    public class FunctionsWithCreditBalances
    {
        ClosedXML mExcelView;
        int mRow, mCol;

        /// <summary>
        /// Creates a report of the functions having credit balances
        /// </summary>
        /// <returns>Task of Report Model</returns>
        public async Task<ReportModel> FunctionsWithCreditBalancesReport()
        {
            List<string> description = new List<string>();
            string Header = "Functions with Credit Balances";
            description.Add("This report generates a list of all functions with credit balances where the functions date is in the past.");

            // A fresh sheet is created on every call, so rows from an earlier run never carry over
            // into this one.
            mExcelView = new ClosedXML("Functions with Credit Balances");
            mRow = 1;
            mCol = 1;
            // Row 1 is the header row: it is set bold and registered as the column-headers range.
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Each block formats one column and writes its title, then mCol++ moves on, giving
            // Folio=1, Function Name=2, Start Date=3, End Date=4 and Balance=5. The data loop
            // writes to these fixed indices, so any reordering here must keep them matched.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Function Name");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Start Date");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "End Date");

            // The balance column uses the view's currency format and right alignment, unlike the
            // four left-aligned columns before it.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Balance");
            // Moves the write position to row 2 so data starts below the headers.
            mRow++;

            try
            {
                // Groups uncancelled transactions that have a conference reservation id by
                // ReservationID and keeps groups whose sum is below zero. For example, 500 and
                // -650 give -150 and the group is kept, while 500 and -500 give 0 and it is
                // dropped. The result columns are 0 id, 1 group name, 2 arrival, 3 departure and 4
                // sum, and the loop reads them by these positions.
                string query = @"SELECT ReservationID, 
                                (SELECT GroupName FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, 
                                (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Arrival, 
                                (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Depart, 
                                 SUM(amount) 
                                 FROM SdTransactions WITH (NOLOCK) 
                                 WHERE Conf_ReservationID IS NOT NULL 
                                 AND Amount IS NOT NULL 
                                 AND Cancel_TransactionID IS NULL 
                                 AND ReservationID IS NOT NULL 
                                 GROUP BY SdTransactions.ReservationID 
                                 HAVING(SUM(amount) < 0.00) 
                                 ORDER BY Arrival";
                List<DBParam> parameters = new List<DBParam>();
                DataTable msTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query.ToString(), parameters));
                DateTime today = Methods.GetCurrentDate();

                if (msTable != null)
                {
                    foreach (DataRow dr in msTable.Rows)
                    {
                        // A second guard on the balance skips rows that GarletorCache.IsZero
                        // reports as zero.
                        if (GarletorCache.IsZero(DBUtils.SQLObjectGetDecimal(dr[4])) == false)
                        {
                            DateTime startDate = DBUtils.SQLObjectGetDateTime(dr[2]);
                            // The comparison is strict, so only arrivals before today's value
                            // pass. An arrival on the 10th passes when today is the 12th, but an
                            // arrival equal to today does not.
                            if (today > startDate)
                            {
                                mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetString(dr[0]));
                                mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetString(dr[1]));
                                // The dates are written as DateTime.ToString() text rather than as
                                // date values.
                                mExcelView.setCellValue(mRow, 3, DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                                mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                                mExcelView.setCellValue(mRow, 5, DBUtils.SQLObjectGetDecimal(dr[4]));
                                mRow++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown with the original as its inner exception, and no
                // report is returned.
                throw new Exception(ex.Message, ex);
            }
            // The current date is passed for both date arguments of the conversion.
            return Converter.ConvertFromExcel(mExcelView, Header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }
    }
}
