/*
 * Builds a seven-column spreadsheet of reservations and hands it to ConvertFromExcel with a header
 * and description lines. It selects rows from SdReservations with ReservationStatusID 2, a nonzero
 * guest or company balance and no Conf_ReservationID. InHouseGuestBalanceReport first lays out the
 * header row and per-column formats, then queries the database. It writes one row per record while
 * adding up both balances, and ends with a bold totals row. The workbook and the row and column
 * counters are instance fields that each call resets, so they reflect only the latest call.
 */
namespace TorteBex.Reservations
{
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    using static TorteBex.ReportConverter.Converter;

    public class InHouseGuestBalance
    {
        /// <summary>
        /// Workbook wrapper for the current report; it is recreated at the start of every call, so
        /// nothing carries over between reports.
        /// </summary>
        ClosedXML mExcelView;
        int mCol;
        int mRow;

        /// <summary>
        /// Takes no date range because the report shows current balances, and the current date is
        /// passed as both period bounds when converting.
        /// </summary>
        public async Task<ReportModel> InHouseGuestBalanceReport()
        {
            // Local variable declarations
            decimal totalGuest = 0;
            // Running sums of the guest and company balance columns, written to the totals row
            // after the loop.
            decimal totalCompany = 0;
            List<string> description = new List<string>();
            string header = "In-House Guest Balance Report";
            description.Add("In-House Guest Balance");
            description.Add("This report generates a list of all reservations where the status of ");
            description.Add("the reservation is in-house and the reservation has a balance.");

            // excelview
            mExcelView = new ClosedXML("InHouseGuestBalance");
              
            // current column and row
            mCol = 1;
            mRow = 1;

            // row one
            mExcelView.setRowFontBold(mRow);
            // Row 1 is registered as the column header row before any header cells are written.
            mExcelView.addRowToColumnHeadersRange(mRow);
            // Each header block formats column mCol, then writes its caption with mCol++, so the
            // seven blocks fill columns 1 to 7 in order; the data loop below uses literal indices
            // 1 to 7 that must follow this same order if a column is added or moved.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Room");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Room Description");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Arrival Date");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Departure Date");
            // The two balance columns take the currency format from the wrapper and are
            // right-aligned, unlike the text and date columns.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Guest Balance");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Company Balance");

            try
            {
                // Selected columns are read by position below: 0 folio, 1 room name, 2 room
                // description, 3 arrival, 4 departure, 5 guest balance, 6 company balance. The
                // subqueries on GarletorProducts yield NULL when no product matches, and rows come
                // ordered by arrival, then departure.
                string sql = "SELECT ReservationID, " +
                    "(SELECT RM.Name FROM GarletorProducts RM WITH (NOLOCK) WHERE RM.ProductID=SdReservations.ProductID), " +
                    "(SELECT Description FROM GarletorProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID) as Description, " +
                    "DateArrival, " +
                    "DateDepart, " +
                    "BalanceGuest, " +
                    "BalanceCompany FROM SdReservations WITH (NOLOCK) " +
                    " WHERE ReservationStatusID = 2 AND (BalanceGuest != 0 OR BalanceCompany != 0) AND Conf_ReservationID IS NULL " +
                    "ORDER BY DateArrival, DateDepart";
                // The list stays empty because every filter value is literal in the SQL text.
                List<DBParam> parameters = new List<DBParam>();
                DataTable rs = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));

                // Data starts on row 2, directly below the header.
                mRow++;
                // When no table comes back, no data rows are written and the totals row lands on
                // row 2 with both sums at zero.
                if (rs != null)
                {
                    foreach (DataRow dr in rs.Rows)
                    {
                        mExcelView.setCellValue(mRow, 1, BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                        mExcelView.setCellValue(mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                        mExcelView.setCellValue(mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                        // Dates are written as the text of DateTime.ToString, which follows the
                        // current culture, rather than as date values.
                        mExcelView.setCellValue(mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                        mExcelView.setCellValue(mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToString());
                        // Each balance is read twice, once for the running sum and once for the
                        // cell.
                        totalGuest += BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                        mExcelView.setCellValue(mRow, 6, BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]));
                        totalCompany += BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
                        mExcelView.setCellValue(mRow, 7, BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]));
                        mRow++;
                    }
                }

                // After the loop mRow already points past the last data row, so the totals sit
                // directly beneath it: three records fill rows 2 to 4 and the totals go on row 5.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total");
                mExcelView.setCellValue(mRow, 6, totalGuest);
                mExcelView.setCellValue(mRow, 7, totalCompany);
            }
            catch (Exception ex)
            {
                // Any failure while querying or filling rows is rethrown as a new Exception with
                // the same message and the original kept as inner exception, so no report is
                // converted.
                throw new Exception(ex.Message, ex);
            }

            // convert to pdf and insert generation text
            return ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }
    }
}
