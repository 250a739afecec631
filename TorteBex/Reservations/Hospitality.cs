/*
 * Builds a day-by-day spreadsheet of non-no-show room and conference-venue reservations that
 * overlap a chosen date range. HospitalityReport writes a bold header row and sets the format of
 * each column, then runs one query for all overlapping reservations. For each day in the range it
 * writes a day row, followed by every reservation whose stay covers that day. The filled sheet is
 * then converted into a ReportModel.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Keeps the sheet and the row and column cursors in fields, so one instance should build only
    /// one report at a time.
    /// </summary>
    public class Hospitality
    {
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;

        /// <summary>
        /// Writes the header, queries the reservations, and then lists them under each day. The
        /// whole sheet is built in this one method, and nothing catches its exceptions.
        /// </summary>
        public async Task<ReportModel> HospitalityReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "Hospitality";
            description.Add("This report selects all conference venue and room reservations where the arrival or departure date falls between the user selected period.");
            description.Add("Both dates are inclusive");
            description.Add("This report gives you an overview of all your incoming guests as well as the details of the bookings.");
            
            mExcelView = new ClosedXML("Hospitality");

            mCol = 1;
            mRow = 1;
            mCol = 1;
            // Row 1 is marked as the column header range. The two increments after the titles
            // leave row 2 blank, so the first day row is row 3.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Day");
            mExcelView.setCellValue(mRow, mCol++, "Date");
            mExcelView.setCellValue(mRow, mCol++, "Conference Venue | Room Number");
            mExcelView.setCellValue(mRow, mCol++, "CMS = Conference Type | RES = Room Name");
            mExcelView.setCellValue(mRow, mCol++, "Booking Name ");
            mExcelView.setCellValue(mRow, mCol++, "PAX");
            mExcelView.setCellValue(mRow, mCol++, "ETA");
            mExcelView.setCellValue(mRow, mCol++, "Employee");
            mExcelView.setCellValue(mRow, mCol++, "Remarks");
            mExcelView.setCellValue(mRow, mCol++, "Booked By  / Guest Name & Telephone Number");
            mRow++;
            mRow++;
            mCol = 1;

            mExcelView.setPageOrientation(true);

            // Column 1 uses the "dddd" format (day name) and column 2 a date format. Both receive
            // the same date for each day row, so the day name and the date can be shown side by
            // side.
            mExcelView.setColFormat(mCol, "dddd");
            mExcelView.setColFontBold(mCol);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontBold(mCol);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 33);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 40);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);
            
            // The PAX column uses a whole-number format, so counts are shown without decimals.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol++, 5);

            // Column 7 holds either a conference start time or a guest ETA, so it is set as text
            // rather than given a date format.
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 60);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 50);

            // Conference-venue rows (IsConfRoom) take their type, employee and remarks from the
            // linked conference reservation through Conf_ReservationID. Room rows take the product
            // type, their own responsible user and their own remarks. Booked-by shows the other
            // account's name and work number when Other_AccountID is above zero; otherwise it
            // shows the contact's name and cell number. The filter drops conference rows
            // themselves, inactive rows and no-shows, and keeps stays that overlap the range.
            var query = "Select DateArrival, DateDepart, (select Name from SdlProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID), case when IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " then (select C1.Name from SdlConferenceTypes C1 WITH (NOLOCK) where C1.ConferenceTypeID = (select R1.ConferenceTypeID from SdReservations R1 WITH (NOLOCK) where R1.ReservationID = SdReservations.Conf_ReservationID)) else (select Name from SdlProductTypes WITH (NOLOCK) where ProductTypeID = (select ProductTypeID from SdlProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID)) end, case when IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "  then GroupName else (select IsNull(LastName, '') from " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) where ContactID = SdReservations.ContactID) end, (Adults + Child1 + Child2 + Child3), case when IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " then StartTime else ETA end,case when IsConfroom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " then (select Username from SdUsers WITH (NOLOCK) where UserID in (select Responsible_UserID from SdReservations S1 WITH (NOLOCK) where S1.ReservationID = SdReservations.Conf_ReservationID)) else (select Username from SdUsers WITH (NOLOCK) where UserID in (select Responsible_UserID from SdReservations S1 WITH (NOLOCK) where S1.ReservationID = SdReservations.ReservationID)) end, case when IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " then (select D1.Remarks from SdReservations D1 WITH (NOLOCK) where D1.Conf_ReservationID = SdReservations.Conf_ReservationID AND D1.IsConference = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") else(ISNULL(Remarks,'')) end, case when Other_AccountID > 0 then (select IsNull(Name + ' ', '' ) + IsNull(TelNumberWork + ' ', '') from " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) where AccountID = Other_AccountID) else (select IsNull(FirstName + ' ', '') + IsNull(LastName + ' ', '') + IsNull(TelNumberCell, '') from " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) where ContactID = SdReservations.ContactID) end from SdReservations WITH (NOLOCK) where IsConference = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " And IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " And NoShow = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " And DateDepart >= @StartDate And DateArrival <= @EndDate";
            List<DBParam> pars = new List<DBParam>();
            DBParam par = new DBParam();
            par.Name = "@StartDate";
            par.DBType = System.Data.DbType.DateTime;
            par.Value = pStartDate;
            pars.Add(par);

            par = new DBParam();
            par.Name = "@EndDate";
            par.DBType = System.Data.DbType.DateTime;
            par.Value = pEndDate;
            pars.Add(par);

            var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, pars));


            // Both ends of the range are counted. For example, a start of the 1st and an end of
            // the 3rd give (3 - 1) + 1 = 3 days. If the end is before the start, the count is zero
            // or less and no day rows are written.
            int NumDays = (pEndDate - pStartDate).Days + 1;
            
            for (int i = 0; i < NumDays; i++)
            {
                // The day row has only the date in columns 1 and 2; the reservations for that day
                // go on the rows below it.
                this.mExcelView.setCellValue(this.mRow, 1, pStartDate.AddDays(i).ToString());
                this.mExcelView.setCellValue(this.mRow, 2, pStartDate.AddDays(i).ToString());
                this.mRow++;

                // The whole result set is scanned again for each day, so a multi-day stay is
                // listed under every day it covers.
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    DateTime dateArrival = BelraBex.DBUtils.SQLObjectGetDateTime(r[0]);
                    DateTime dateDepart = BelraBex.DBUtils.SQLObjectGetDateTime(r[1]);
                    bool isOnDay = false;
                    // The check includes both ends and compares full DateTime values, including
                    // the time of day of pStartDate. For example, arrival on the 5th and departure
                    // on the 7th lists the booking under the 5th, the 6th and the 7th.
                    if (dateDepart >= pStartDate.AddDays(i) && dateArrival <= pStartDate.AddDays(i))
                        isOnDay = true;

                    if (isOnDay)
                    {
                        // Columns 1 and 2 are left empty on reservation rows, and query columns 2
                        // to 9 fill sheet columns 3 to 10.
                        mCol = 3;

                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[2]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[3]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[4]));
                        // The PAX sum is converted to Int16, which throws on a DBNull value.
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(r[5]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[6]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[7]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[8]));
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(r[9]));
                        mRow++;
                    }
                }

               
            }
            // Converts the sheet using the same header, description and range that the caller
            // passed in.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
    }
}
