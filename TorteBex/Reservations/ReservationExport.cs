/*
 * Builds a reservation spreadsheet for a date range and turns it into a ReportModel.
 * ReservationExportReport sets the report title and description text, then puts a new ClosedXML
 * workbook in the mExcelView field. doReport writes an 83-column header row, queries the ids of
 * active reservations whose dates match the chosen mode, and writes one row per reservation. Each
 * row is filled from the loaded reservation, its main contact, cached lookups, up to two payments
 * and any other contacts. doReport reads the field without creating it, so the public method must
 * run first. Failures while building the sheet are wrapped in one exception; the final conversion
 * runs outside that handler.
 */
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models.SdlReportModels;
using DatabaseHandlers;
using System.Data.SqlClient;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Builds one reservation export per call to ReservationExportReport, holding the sheet being
    /// built in an instance field between its two methods.
    /// </summary>
    public class ReservationExport
    {
        /// <summary>
        /// Sheet being filled. It is replaced on every ReservationExportReport call and read by
        /// doReport, so one instance builds one report at a time.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Entry point: prepares the header and description strings, starts a fresh sheet, and
        /// returns whatever doReport produces. pReservationByStruct picks which reservation date
        /// the range is matched against.
        /// </summary>
        public async Task<ReportModel> ReservationExportReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            string cHeader;
            var mDescription = new List<string>();

            cHeader = "Reservation Export";
            mDescription.Add("This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
            mDescription.Add(" This report only display the main contact on a reservation.");

            // A new sheet is created on every call, so rows from an earlier report never carry
            // into this one.
            mExcelView = new ClosedXML("Reservation Export");
            return await doReport(cHeader, mDescription, pStartDate, pEndDate, pReservationByStruct);
        }

        /// <summary>
        /// Writes the header row, selects the matching reservation ids, fills one sheet row per id,
        /// then converts the sheet. Row and column indexes start at 1, and every data column must
        /// line up with the header written for it earlier.
        /// </summary>
        private async Task<ReportModel> doReport(string pHeader, List<string> pDescription, DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            var mSelect = "";
            try
            {
                // Row 1 is the header row, and data starts at row 2. mCol advances with each
                // mCol++ so a column's formatting and its label share one index.
                var mRow = 1;
                var mCol = 1;
                mExcelView.setPageOrientation(false);

                // The header row is registered with the wrapper before any label is written to it.
                mExcelView.addRowToColumnHeadersRange(mRow);

                mExcelView.setRowFontBold(mRow);

                mExcelView.setRowFontBold(mRow);
                // Each block formats column mCol (alignment, width and, for some, a number
                // format), writes the label, then moves to the next column. The 83 blocks fix the
                // column order that the data loop below must follow exactly.
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol++, "Title");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                // The phone-number columns here and for each extra guest are set to text format
                // before any value is written to them.
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Cell Number");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Tel Number Home");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "Tel Number Work");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "Email Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "Nationality");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "Special Requirements");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 30);
                // Column 10 gets the reservation's own remarks, not a contact field. The nine
                // columns before it come from the main contact.
                mExcelView.setCellValue(mRow, mCol++, "Reservation Remarks");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Postal Country");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Postal Province/State");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Postal City/Town");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "Postal Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Postal Code/Zip");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Residential Country");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Residential Province/State");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Residential City/Town");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Residential Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Residential Code/Zip");

                // Arrival and departure columns (21 and 22) carry a day/month/year format. The
                // data loop writes the reservation's date values straight into them.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, "Arrival Date");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, "Departure Date");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 10);
                // Column 23 is headed Room Number but is filled with the name of the reservation's
                // product from the cached product list.
                mExcelView.setCellValue(mRow, mCol++, "Room Number");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Adult");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Child 1");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Child 2");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Child 3");

                // Columns 28–30: the account name from OtherAccID, then the first and last name of
                // the BookedByContactID contact.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Booked By Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Booked By Contact First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Booked By Contact Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Rate Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Accommodation Total");

                // Columns 33–35: the account name from AgentID, then the names of the
                // PaymentContactID contact.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Responsible");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Resp First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Resp Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                // Two fixed slots of three columns (type, capture date, amount) hold the first two
                // payment transactions. Their date columns use a day/month/year hour:minute
                // format.
                mExcelView.setCellValue(mRow, mCol++, "Payment Type 1");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Capture Date 1 ");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Amount 1");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Type 2");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Capture Date 2");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Payment Amount 2");

                // Column 42 takes the referral name and column 43 the reservation status id
                // written as text.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "Business Source");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "Status");

                // The four ReservationText columns (44–47) receive, in order, the market category
                // name, UserText1, the ReservationText3 lookup name and UserText3.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "ReservationText1");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "ReservationText2");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "ReservationText3");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "ReservationText4");

                // Each extra-guest block is nine columns in the same order as the main contact's
                // first nine. The 2nd guest starts at column 48, then 57, 66 and 75.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Title");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Cell Number");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Tel Number Home");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Tel Number Work");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Email Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Nationality");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "2nd Guest Special Requirements");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Title");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Cell Number");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Tel Number Home");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Tel Number Work");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Email Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Nationality");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "3rd Guest Special Requirements");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Title");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Cell Number");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Tel Number Home");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Tel Number Work");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Email Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Nationality");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "4th Guest Special Requirements");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Title");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest First Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Last Name");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Cell Number");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Tel Number Home");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Tel Number Work");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Email Address");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Nationality");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "5th Guest Special Requirements");

                // Resets to the first column and moves to row 2 before any data is written.
                mCol = 1;
                mRow++;

                // Base query: active reservations other than status 5, returning only ids. The
                // boolean literal comes from DatabaseHandler.SQLBoolean. The dates themselves are
                // passed as parameters, not spliced into the text.
                mSelect = "SELECT  R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID <> " + 5;
                // Only the first true flag applies. If none is set, no date condition is added and
                // every active reservation other than status 5 is selected, although both date
                // parameters are still sent.
                if (pReservationByStruct.Arrival)
                {
                    // Arrival mode: arrival on or after the start and on or before the adjusted
                    // end, both inclusive.
                    mSelect += " AND R.DateArrival>=@DateArrival AND R.DateArrival<=@DateDepart";
                }
                else if (pReservationByStruct.ArrivalAndStayOver)
                {
                    // Stay-over mode selects stays that overlap the range. Departure must be
                    // strictly after the start and arrival on or before the end. A guest leaving
                    // exactly at the start time is excluded; one arriving before the range and
                    // leaving inside it is included.
                    mSelect += " AND R.DateDepart>@DateArrival AND R.DateArrival<=@DateDepart";
                }
                else if (pReservationByStruct.Departure)
                {
                    // Departure mode: departure date inside the inclusive range.
                    mSelect += " AND R.DateDepart>=@DateArrival AND R.DateDepart<=@DateDepart";
                }
                else if (pReservationByStruct.Capture)
                {
                    // Capture mode filters on when the reservation record was created rather than
                    // on stay dates.
                    mSelect += " AND R.DateCreated>=@DateArrival AND R.DateCreated<=@DateDepart";
                }

                // Grouping on the id yields each reservation id once in the result.
                mSelect += " GROUP BY R.ReservationID";

                // Moves the end to the last second of the end day so that day is fully included.
                // An end of midnight becomes 23:59:59 on the same day. An end with a time already
                // set is pushed about a day past that time.
                DateTime cEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                // @DateArrival always carries the start and @DateDepart the adjusted end,
                // whichever column the mode compares them with.
                List<DBParam> cParams = new List<DBParam>();
                DBParam cParam = new DBParam();
                cParam.Name = "@DateArrival";
                cParam.DBType = DbType.DateTime;
                cParam.Value = pStartDate;
                cParams.Add(cParam);

                cParam = new DBParam();
                cParam.Name = "@DateDepart";
                cParam.DBType = DbType.DateTime;
                cParam.Value = cEndDate;
                cParams.Add(cParam);

                // Runs the query asynchronously and takes its table. A null table leaves the sheet
                // with only its header row.
                DataTable cTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(mSelect.ToString(), cParams));
                if (cTable != null)
                {
                    // One sheet row per returned id. Each iteration awaits several separate loads
                    // one after another, so run time grows with the number of reservations.
                    foreach (DataRow cRow in cTable.Rows)
                    {
                        // Every data row starts again at column 1 so it lines up with the header.
                        mCol = 1;
                        // The id is read from the first column of the result row and used to load
                        // the full reservation.
                        SdhReservationModel res = await SdhReservation.Load(DBUtils.SQLObjectGetId(cRow[0]));

                        // Only the main contact (res.ContactID) fills columns 1–9 and the address
                        // columns. Other contacts are handled after the payment and text columns.
                        SdlContactModel contact = await SdlContact.Load(res.ContactID);

                        // A title id with no match in the cached list gives an empty cell instead
                        // of failing on null.
                        mExcelView.setCellValue(mRow, mCol++, SdlCache.LuLookupTitles.List.Find(T => T.ID == contact.TitleID)?.name ?? "");
                        mExcelView.setCellValue(mRow, mCol++, contact.Firstname);
                        mExcelView.setCellValue(mRow, mCol++, contact.Lastname);
                        mExcelView.setCellValue(mRow, mCol++, contact.TelNumberCell);
                        mExcelView.setCellValue(mRow, mCol++, contact.TelNumberHome);
                        mExcelView.setCellValue(mRow, mCol++, contact.TelNumberWork);
                        mExcelView.setCellValue(mRow, mCol++, contact.EmailAddress);
                        // Nationality is the country name resolved from the contact's CountryID.
                        mExcelView.setCellValue(mRow, mCol++, SdlCountry.getName(contact.CountryID));
                        mExcelView.setCellValue(mRow, mCol++, contact.Comment);

                        // Column 10: reservation remarks, between the contact's comment and the
                        // postal address.
                        mExcelView.setCellValue(mRow, mCol++, res.Remarks);
                        // Columns 11–20: postal then residential address parts, written as stored
                        // on the contact.
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressPostalCntry);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressPostalProv);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressPostalCity);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressPostalAddress);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressPostalCode);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressHomeCntry);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressHomeProv);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressHomeCity);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressHomeAddress);
                        mExcelView.setCellValue(mRow, mCol++, contact.AddressHomeCode);
                        // Dates go in as values, so the column formats set in the header step
                        // control their display.
                        mExcelView.setCellValue(mRow, mCol++, res.DateArrival);
                        mExcelView.setCellValue(mRow, mCol++, res.DateDeparture);
                        // Missing products give an empty string, keeping the column count
                        // unchanged.
                        mExcelView.setCellValue(mRow, mCol++, SdlCache.Products.Find(P => P.ProductID == res.ProductID)?.Name ?? "");
                        mExcelView.setCellValue(mRow, mCol++, res.Adults);
                        mExcelView.setCellValue(mRow, mCol++, res.Child1);
                        mExcelView.setCellValue(mRow, mCol++, res.Child2);
                        mExcelView.setCellValue(mRow, mCol++, res.Child3);
                        // Columns 28–35 take names resolved through further awaited lookups. The
                        // order here must match the Booked By and Payment headers.
                        mExcelView.setCellValue(mRow, mCol++, await SdlAccount.GetName(res.OtherAccID));
                        mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetFirstName(res.BookedByContactID));
                        mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetLastName(res.BookedByContactID));
                        mExcelView.setCellValue(mRow, mCol++, SdhRateName.GetRateName(res.RateNameID));
                        mExcelView.setCellValue(mRow, mCol++, res.AccommodationTotal);
                        // AgentID feeds the column headed Payment Responsible.
                        mExcelView.setCellValue(mRow, mCol++, await SdlAccount.GetName(res.AgentID));
                        mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetFirstName(res.PaymentContactID));
                        mExcelView.setCellValue(mRow, mCol++, await SdlContact.GetLastName(res.PaymentContactID));

                        // Loads the reservation's payment transactions. Only the first two are
                        // exported; any further ones are left out of the sheet.
                        List<SdhTransactionModel> trans = await SdhTransaction.getAllPaymentTransaction(res);
                        // A null or empty list fails this test, because a null count compares as
                        // false. The else branch then skips the three columns so later values stay
                        // under their headers.
                        if (trans?.Count > 0)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SdlPaymentType.GetPaymentTypeName(trans[0].PaymentTypeID));
                            mExcelView.setCellValue(mRow, mCol++, trans[0].DateCreated);
                            mExcelView.setCellValue(mRow, mCol++, trans[0].Amount);
                        }
                        else
                            mCol += 3;

                        // Same pattern for the second slot. With one payment, columns 36–38 are
                        // filled and 39–41 stay empty, so Business Source still lands in column
                        // 42.
                        if (trans?.Count > 1)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SdlPaymentType.GetPaymentTypeName(trans[1].PaymentTypeID));
                            mExcelView.setCellValue(mRow, mCol++, trans[1].DateCreated);
                            mExcelView.setCellValue(mRow, mCol++, trans[1].Amount);
                        }
                        else
                            mCol += 3;
                        // Column 42 is the referral name and column 43 the raw status id as text,
                        // not a status name.
                        mExcelView.setCellValue(mRow, mCol++, SdlReferal.GetName(res.ReferalID));
                        mExcelView.setCellValue(mRow, mCol++, res.ReservationStatusID.ToString());

                        // Resolves the market category name from the cache. A missing entry gives
                        // null, which is written as an empty string.
                        string cMarketCategory = SdlCache.MarketCategories.Find(MC => MC.MarketCategoryID == res.MarketCatID)?.Name;
                        mExcelView.setCellValue(mRow, mCol++, string.IsNullOrEmpty(cMarketCategory) ? "" : cMarketCategory);
                        mExcelView.setCellValue(mRow, mCol++, res.UserText1);

                        // ReservationText3ID is resolved through its own cached list. Column 47
                        // then takes the free text UserText3.
                        string cReservationText3 = SdlCache.ReservationText3s.Find(T => T.ReservationText3ID == res.ReservationText3ID)?.Name;
                        mExcelView.setCellValue(mRow, mCol++, string.IsNullOrEmpty(cReservationText3) ? "" : cReservationText3);
                        mExcelView.setCellValue(mRow, mCol++, res.UserText3);

                        // Extra contacts are written only when the reservation lists more than
                        // one. The main contact is skipped, and each other contact takes the next
                        // nine columns in list order: three others fill columns 48–74.
                        if (res.Contacts.Count > 1)
                        {
                            foreach (SdlContactModel C in res.Contacts)
                            {
                                // Skipping the main contact by id keeps it from appearing again in
                                // a guest block after already filling columns 1–9.
                                if (C.ContactID != res.ContactID)
                                {
                                    mExcelView.setCellValue(mRow, mCol++, SdlCache.LuLookupTitles.List.Find(T => T.ID == C.TitleID)?.name ?? "");
                                    mExcelView.setCellValue(mRow, mCol++, C.Firstname);
                                    mExcelView.setCellValue(mRow, mCol++, C.Lastname);
                                    mExcelView.setCellValue(mRow, mCol++, C.TelNumberCell);
                                    mExcelView.setCellValue(mRow, mCol++, C.TelNumberHome);
                                    mExcelView.setCellValue(mRow, mCol++, C.TelNumberWork);
                                    mExcelView.setCellValue(mRow, mCol++, C.EmailAddress);
                                    mExcelView.setCellValue(mRow, mCol++, SdlCountry.getName(C.CountryID));
                                    mExcelView.setCellValue(mRow, mCol++, C.Comment);
                                }
                            }
                        }
                        // Moves to the next sheet row once all of this reservation's columns are
                        // written.
                        mRow++;
                    }
                }

            }
            catch (Exception E)
            {
                // Any failure in the header, query or row loading is rethrown with the original as
                // its inner exception. Rows already written are not returned.
                throw new Exception("Could not get report data for reservation export", E);
            }
            // Converts the finished sheet into the report model. It passes the caller's original
            // end date, not the adjusted one used in the query. Errors raised here are not wrapped
            // by the handler above.
            return Converter.ConvertFromExcel(mExcelView, pHeader, pDescription, pStartDate, pEndDate);
        }
    }
}
