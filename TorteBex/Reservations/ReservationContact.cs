/*
 * Builds a reservation contact spreadsheet for a date range and returns it as a report model. The
 * one method first writes a bold header row of fourteen columns, taking the last six labels from
 * the active venue's text captions. It then runs one parameterised SQL query that joins
 * reservations to contacts, and writes each result row below the header in reservation ID order.
 * The workbook and the current row and column sit in instance fields that each call resets, and
 * the filled workbook goes to the converter with the title, description lines and the two dates.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    public class ReservationContact
    {
        /// <summary>
        /// Workbook being filled, plus a 1-based write cursor: the header takes row 1 and data rows
        /// start at row 2.
        /// </summary>
        ClosedXML                                   mExcelView;
        Int32                                       mCol;
        Int32                                       mRow;

        /// <summary>
        /// Values are read from the query result by position, so the SELECT list and the indices in
        /// the row loop must change together. When the query yields no table, the returned report
        /// still holds the header row.
        /// </summary>
        public async Task<ReportModel> ReservationContactReport(DateTime pStartDate, DateTime pEndDate)
        {
            // prepare Excel header
            List<string> description = new List<string>();
            var header = "Reservation Contact";
            // These three lines go unchanged to the converter along with the title; none of them
            // is written into the sheet.
            description.Add("Reservation Contact");
            description.Add("A list of no show reservations arriving between the user specified dates, along with the reservation details.");
            description.Add("Items are arranged in ascending numerical order according to the folio number of each no show.");

            mExcelView = new ClosedXML("Reservation Contact");
            mCol = 1;
            mRow = 1;
            try
            {
                // Add ROW Headers for Column Descriptions
                mExcelView.setPageOrientation(false);
                // Each block below sets width, header text and alignment for one column. The
                // post-increment inside setColAlignment moves mCol on only after the column is set
                // up, so that call must stay last in each block.
                mCol = 1;
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);

                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol, "Folio");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Arrival Date");
                // The date columns get a dd/MM/yyyy format, but the data loop writes their values
                // as strings.
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Departure Date");
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Guest Name");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Guest Surname");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                // Mobile Number is the only column given a text format, and it is applied before
                // the header value is written.
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol, "Mobile Number");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "City/Town");
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                // From here on, the header labels come from the active venue's text settings.
                // Under them go, in order, the ContactText1 name, ContactText2 name, market
                // category name, UserField1, ReservationText3 name and UserField3.
                mExcelView.setCellValue(mRow, mCol, BelraBex.GarletorCache.ActiveVenue.ContactText1);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, BelraBex.GarletorCache.ActiveVenue.ContactText2);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, BelraBex.GarletorCache.ActiveVenue.ReservationText1);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, BelraBex.GarletorCache.ActiveVenue.ReservationText2);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, BelraBex.GarletorCache.ActiveVenue.ReservationText3);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, BelraBex.GarletorCache.ActiveVenue.ReservationText4);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                // Step past the header so the first data row lands in row 2.
                mRow++;

                StringBuilder Query = new StringBuilder();
                Query.Append("SELECT R.ReservationID");
                Query.Append(",C.FirstName");
                Query.Append(",C.LastName");
                Query.Append(",C.TelNumberCell");
                Query.Append(",C.EmailAddress");
                // Falls back to the home city only when the postal city is NULL; an empty postal
                // city is kept as it is.
                Query.Append(",ISNULL(C.AddressPostalCity, C.AddressHomeCity)");
                // Each lookup subquery returns the Name for the linked ID, or NULL when none
                // matches, so a missing lookup gives an empty cell instead of dropping the
                // reservation.
                Query.Append(",(SELECT T.Name FROM " + BelraBex.GarletorCache.GetSharedTableName("GarletorContactText1s") + " T WITH (NOLOCK) WHERE T.ContactText1ID=C.ContactText1ID)");
                Query.Append(",(SELECT M.Name FROM " + BelraBex.GarletorCache.GetSharedTableName("GarletorMarketCategories") + " M WITH (NOLOCK) WHERE M.MarketCategoryID=R.MarketCategoryID)");
                Query.Append(",R.UserField1");
                Query.Append(",(SELECT T.Name FROM GarletorReservationText3s T WITH (NOLOCK) WHERE T.ReservationText3ID=R.ReservationText3ID)");
                Query.Append(",R.UserField3");
                Query.Append(",R.DateArrival");
                Query.Append(",R.DateDepart");
                Query.Append(",(SELECT T.Name FROM " + BelraBex.GarletorCache.GetSharedTableName("GarletorContactText2s") + " T WITH (NOLOCK) WHERE T.ContactText2ID=C.ContactText2ID)");
                Query.Append(" FROM SdReservations R WITH (NOLOCK)");
                Query.Append(" INNER JOIN " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID");
                // Keeps reservations whose stay overlaps the range. With a start of 1 March and an
                // end of 10 March, an arrival on 28 February with departure on 2 March is kept. A
                // departure exactly equal to the start value is left out, because both comparisons
                // are strict.
                Query.Append(" WHERE R.DateDepart > @StartDate AND R.DateArrival < @EndDate");
                Query.Append(" AND R.IsActive = "+ DatabaseHandler.SQLBoolean(true));
                // The inner join drops reservations without a matching contact, and contacts with
                // this last name are excluded.
                Query.Append(" AND C.Lastname != 'Out of Service'");
                Query.Append(" ORDER BY R.ReservationID");

                // Only the two dates are bound as parameters; the boolean literal and the shared
                // table names are concatenated into the SQL text.
                List<DBParam> Params = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate;
                Params.Add(param);

                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                Params.Add(param);

                // The table may come back null, which the check below handles by writing no data
                // rows.
                var dataSet = await HelperClass.GetDataSet2(Query.ToString(), Params);
                var dataTable = HelperClass.GetDataSetTable(dataSet);

                // Add a row in Excel for every row in the datTable, in turn
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // Restart at the first column for every result row.
                        mCol = 1;
                        // Indices follow the SELECT list: 0 is the ID, 11 and 12 are the dates,
                        // and 1 to 5 are the contact fields. After that, 6, 13, 7, 8, 9 and 10 are
                        // placed to match the order of the venue captions in the header.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(row[0]));
                        // ToShortDateString uses the current culture's short date pattern, not the
                        // column's dd/MM/yyyy format.
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[11]).ToShortDateString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(row[12]).ToShortDateString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[1]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[2]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[3]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[4]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[5]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[6]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[13]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[7]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[8]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[9]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(row[10]));
                        mRow++;
                    }
                }
            }
            catch (Exception e)
            {
                // The rethrow keeps the message and puts the original exception in InnerException.
                // The conversion below sits outside the try, so its exceptions propagate
                // unwrapped.
                throw new Exception(e.Message, e);
            }
            // The converter receives the filled workbook together with the title, the description
            // lines and the caller's original start and end dates.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
    }
}
