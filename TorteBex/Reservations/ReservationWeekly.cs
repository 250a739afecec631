/*
 * Builds a weekly bookings grid in a spreadsheet. ReservationWeeklyReport writes a status colour
 * legend, loads the active venue's reservations that overlap seven days from the start date, calls
 * PrintBookingsReportData once for 24-hour rooms and once for the other rooms, and converts the
 * sheet into a report model. Each section lists rooms in columns 1 and 2, days in columns 3 to 9,
 * and guest totals in column 10 and a bottom row. The fields carry the sheet, the row cursor mRow,
 * the dates, the option flags and the day totals between calls, so each section starts where the
 * previous one left mRow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;
using DatabaseHandlers;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Weekly bookings report
    /// </summary>
    public class ReservationWeekly
    {
        /// <summary>
        /// Running count of adults and children, keyed by TagID, which addReportTotal matches on.
        /// The tag is a day offset for the bottom totals, a ProductID for 24-hour side totals, or a
        /// sheet row number for the other side totals.
        /// </summary>
        private struct ReportTotal
        {
            public int TagID;
            public short Adults;
            public short Children;
        }

        /// <summary>
        /// A reservation that arrives and departs on the same day of the week. The layout pass
        /// records it per room so the data pass can find which of that room's rows it goes on.
        /// </summary>
        private struct RoomReservations
        {
            public int ProductID;

            public int ResID;
        }

        //Field definitions
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor; reset to the column being written before each heading cell.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor shared with PrintBookingsReportData, which reads it as the top of its section
        /// and leaves it on that section's total row.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Scratch value, rebuilt each time a new total entry is created before it is added to a
        /// list.
        /// </summary>
        private ReportTotal mTot;
        /// <summary>
        /// First day of the grid; a section's day columns 3 to 9 show mStartDate plus 0 to 6 days.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;  //One week from mStartDate

        //contains all bottom totals
        private List<ReportTotal> mBottomRepTotals;

        //Number of columns in the report
        private int mReportColumns;

        /// <summary>
        /// Copies of the report options, set at the start of ReservationWeeklyReport and read by
        /// PrintBookingsReportData. groupNamecheckBox adds group name and pax lines to each booking
        /// cell. checkBoxRemarks adds the remarks line, and the same option decides whether the
        /// query selects Remarks as column 11.
        /// </summary>
        private bool groupNamecheckBox;
        private bool checkBoxRemarks;

        /// <summary>
        /// Generate a Weekly Bookings Report for given start date
        /// </summary>
        /// <param name="pStartDate">Start date</param>
        /// <param name="pInclRemarks">Include remarks</param>
        /// <param name="pGroupNameAndPax"></param>
        /// <returns>The bookings report view</returns>
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.ReportModel> ReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
        {
            // Any exception is rethrown as a new Exception with the same message and the original
            // as its inner exception.
            try
            {
                string lSelectStr = "";
                DataTable lDataSet;
                List<DBParam> lParams;
                DBParam lParam;
                   
                // Stored in fields because PrintBookingsReportData reads the options and dates
                // from here instead of taking them as parameters.
                checkBoxRemarks = pInclRemarks;
                groupNamecheckBox = pGroupNameAndPax;
                mStartDate = pStartDate;   //We would like to start on the pStartDate
                mEndDate = mStartDate.AddDays(6);
                // Week number shown in the description; dates before the year's first Monday give
                // 0 (see calcWeek).
                int lWeek = calcWeek((DateTime)mStartDate);
                
                //Set the number of columns in the report
                mReportColumns = 9;
                // A fresh list for each call, so totals from an earlier report on the same
                // instance do not carry over.
                mBottomRepTotals = new List<ReportTotal>();

                mReportColumns = 9;
                mEndDate = mStartDate.AddDays(6);   //One week from the startDate

                //Create a new ExcelView object
                mExcelView = new ClosedXML("Weekly Bookings");
                
                //Initialize the mRow and mCol
                mRow = 1;
                // Row 1 is the top of the sheet; the legend goes two rows below it.
                mCol = 1;
                
                //Initialize Column Widths
                mExcelView.setColWidth(1, 25);
                // Column 1 holds the room description and column 2 the room name; the loop below
                // gives the day columns 3 to 9 width 15.
                mExcelView.setColWidth(2, 15);

                //Setup bottom row total array and column widths
                for (int i = 1; i <= mReportColumns; i++)
                {
                    // Builds nine bottom totals with TagID -1 to 7, so list index k carries tag
                    // k-1. A booking in sheet column c adds to tag c-2, which the total row reads
                    // at index c-1 and prints back in column c. Example: column 5 adds to tag 3,
                    // held at index 4.
                    mTot = new ReportTotal();
                    mTot.TagID = i - 2;
                    mBottomRepTotals.Add(mTot);
                    // Only the day columns are widened here; row 1 gets height 20 on each of these
                    // iterations.
                    if (i >= 3)
                    {
                        mExcelView.setColWidth(i, 15);
                        mExcelView.setRowHeight(mRow, 20);
                    }
                }

                mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);

                //Make landscape pages
                mExcelView.setPageOrientation(true);

                //Add a report description
                List<string> description = new List<string>();
                // Header and description are handed to the converter together with the finished
                // sheet at the end.
                string header = "Reservations Weekly";
                description.Add("Week nr: " + lWeek.ToString());
                description.Add("This report shows all reservations that fall in the user specified week in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one room. The Reservation status for each reservation is marked by using a colour key.");
               
                // Moves the cursor from row 1 to row 3 for the legend.
                mRow++;
                mRow = mRow + 1;
                //Pass the colors and text for the Report Legend
                mExcelView.setCellFontColor(mRow, 3, SdlReservationStatus.GetReservationStatus(0).FontColor);
                mExcelView.setCellColor(mRow, 3, SdlReservationStatus.GetReservationStatus(0).FillColor);
                mExcelView.setCellValue(mRow, 3, SdlReservationStatus.GetReservationStatus(0).Description);

                mExcelView.setCellFontColor(mRow, 4, SdlReservationStatus.GetReservationStatus(1).FontColor);
                mExcelView.setCellColor(mRow, 4, SdlReservationStatus.GetReservationStatus(1).FillColor);
                mExcelView.setCellValue(mRow, 4, SdlReservationStatus.GetReservationStatus(1).Description);

                mExcelView.setCellFontColor(mRow, 5, SdlReservationStatus.GetReservationStatus(2).FontColor);
                mExcelView.setCellColor(mRow, 5, SdlReservationStatus.GetReservationStatus(2).FillColor);
                mExcelView.setCellValue(mRow, 5, SdlReservationStatus.GetReservationStatus(2).Description);

                mExcelView.setCellFontColor(mRow, 6, SdlReservationStatus.GetReservationStatus(4).FontColor);
                mExcelView.setCellColor(mRow, 6, SdlReservationStatus.GetReservationStatus(4).FillColor);
                mExcelView.setCellValue(mRow, 6, SdlReservationStatus.GetReservationStatus(4).Description);

                mExcelView.setCellFontColor(mRow, 7, SdlReservationStatus.GetReservationStatus(3).FontColor);
                mExcelView.setCellColor(mRow, 7, SdlReservationStatus.GetReservationStatus(3).FillColor);
                mExcelView.setCellValue(mRow, 7, SdlReservationStatus.GetReservationStatus(3).Description);

                mExcelView.setCellFontColor(mRow, 8, SdlReservationStatus.GetReservationStatus(5).FontColor);
                mExcelView.setCellColor(mRow, 8, SdlReservationStatus.GetReservationStatus(5).FillColor);
                mExcelView.setCellValue(mRow, 8, SdlReservationStatus.GetReservationStatus(5).Description);
                
                // Leaves mRow on row 5, where the first section's month header starts.
                mRow++;
                mRow++;

                // PrintBookingsReportData reads these columns by position: 0 first name, 1 last
                // name, 2 arrival, 3 departure, 4 product, 5 status, 6 reservation id, 7 adults, 8
                // children, 9 group name, 10 the 24-hour flag, and 11 remarks when requested. The
                // children sum becomes 0 when any of the three child columns is NULL, because SQL
                // addition with NULL yields NULL.
                lSelectStr = "SELECT "
                                + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, "
                                + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, SdReservations.DateArrival, "
                                + "SdReservations.DateDepart, SdReservations.ProductID, SdReservations.ReservationStatusID, "
                                + "SdReservations.ReservationID ,ISNULL(Adults, 0), ISNULL((Child1 + Child2 + Child3), 0),"
                                + "SdReservations.GroupName ,SdReservations.Is24Hours ";

                // Remarks become column 11 only with this option, and PrintBookingsReportData
                // reads index 11 only under the same flag.
                if (pInclRemarks)
                {
                    lSelectStr = lSelectStr + ",SdReservations.Remarks ";
                }

                // The join to the reservation contacts gives one row per contact of a reservation.
                // PrintBookingsReportData folds these rows into one cell by listing each name.
                lSelectStr = lSelectStr +
                    "FROM SdReservations WITH (NOLOCK) " +
                    "INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ReservationID = SdReservations.ReservationID " +
                    "INNER JOIN " + BelraBex.SdlCache.GetSharedTableName("SdContacts") +
                    " WITH (NOLOCK) ON " + BelraBex.SdlCache.GetSharedTableName("SdContacts") +
                    ".ContactID = SxReservationContacts.ContactID";

                // Keeps active, not no-show, non-temporary reservations of the active venue that
                // have a product, depart after @Start and arrive on or before @End. Stays that
                // began before the week or end after it are therefore included. Ordering by
                // ReservationID keeps all contact rows of one reservation next to each other,
                // which the grouping in PrintBookingsReportData depends on.
                lSelectStr = lSelectStr 
                    + " WHERE DateArrival<=DateDepart AND SdReservations.NoShow="
                    + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsActive="+ DatabaseHandler.SQLBoolean(true) 
                    + " AND SdReservations.VenueID=" +  BelraBex.SdlCache.ActiveVenue.VenueID.ToString() 
                    + " AND TempStorage=" +  DatabaseHandler.SQLBoolean(false) +
                    " AND DateDepart>@Start AND DateArrival<=@End" + 
                    " AND ProductID IS NOT NULL ORDER BY SdReservations.ReservationID ASC";

                // The week bounds go in as typed DateTime parameters rather than as text in the
                // SQL.
                lParams = new List<DBParam>();
                lParam = new DBParam();

                lParam.Name = "@Start";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mStartDate;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@End";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mEndDate;
                lParams.Add(lParam);

                // One table holds the reservations for both sections; each section picks its rooms
                // by the 24-hour flag of the product.
                lDataSet = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSelectStr, lParams));

                //variable to remember if row is 24 hour
                for (int i = 0; i < 2; i++)
                {
                    // Pass 0 prints the 24-hour rooms section and pass 1 prints the other rooms,
                    // both reading the same table.
                    PrintBookingsReportData(lDataSet, i == 0);
                    if (i == 0)
                    {
                        // mRow was left on the first section's total row. The caption goes three
                        // rows below it, and the second section's month header starts on the row
                        // after the caption.
                        mRow = mRow + 3;
                        mExcelView.setCellValue(mRow, 1, "Non 24 Hour rooms");
                        mRow++;
                        // The day totals are cleared, so each section totals its own guests.
                        mBottomRepTotals = mBottomRepTotals.Select(t => new ReportTotal { TagID = t.TagID }).ToList();
                    }
                }

                // The start date is passed as both date arguments of the converter.
                return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Print one week of report data, starting with pStartDate
        /// </summary>
        /// <param name="pDataSet"></param>
        /// <param name="p24Hours"></param>
        private void PrintBookingsReportData(DataTable pDataSet, bool p24Hours)
        {
            // Same-day reservations found by the layout pass, for all rooms of this section in the
            // order found. The data pass uses this list to offset a booking's row within its room.
            List<RoomReservations> lDays = new List<RoomReservations>();
            // Number of rows the layout pass gave each non-24-hour room; 24-hour rooms have no
            // entry here and count as one row.
            Dictionary<int, int> lRoomRows = new Dictionary<int, int>();
            // Buffered state of the reservation being read. Its cell is written only when a row
            // with a different reservation id arrives, or after the loop for the last reservation.
            int lPreviousProduct = -1, lPreviousRes = -1;
            string lDataString = "", lAdditionalString = "", lGroupNameString = "", lPaxString = "";
            // False until the first reservation is buffered, so the first id seen flushes nothing.
            bool lFirstRead = false;
            // These initial values matter only when no reservation is read; the final flush
            // computes columns from them but writes nothing when the table is empty.
            DateTime lArrivalDate = Methods.GetCurrentDate(), lDepartDate = Methods.GetCurrentDate();
            int lCurrentStatus = -1;
            int lColStart = 0, lColEnd = 0;
            int lMaxRows;
            int currentRow;

            // Side totals, one entry per grid row in sheet order, so the total column can read
            // entry i - lMaxRows for sheet row i.
            List<ReportTotal> lRepTotals = new List<ReportTotal>();
            short lAdults = 0, lChildren = 0; ;

            // Month header row: the month name of mStartDate in column 1 and day-of-month numbers
            // in columns 3 to 9.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            //Setup heading rows - first the dates
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, mStartDate.ToString("MMMM"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mCol = 3;

            //print day numbers
            for (int y = 0; y < mReportColumns - 2; y++)
            {
                // Example: a start on the 28th of a 30-day month prints 28, 29, 30, 01, 02, 03,
                // 04.
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(y).ToString("dd"));
            }

            // Second header row with the column captions and the short day names.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            //set up grid in day mode
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);
            mCol = 1;
            //"Room Description"
            mExcelView.setCellValue(mRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            //"Name";
            mCol = 2;
            mExcelView.setCellValue(mRow, mCol, "Name");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            //print day names
            mCol = 3;
            for (int y = 0; y < mReportColumns - 2; y++)
            {
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(y).ToString("ddd"));
            }
            mRow++;

            //Need to figure out how many rows, variable inter, in the end to be the max
            //number of booking for all the days for a particular room
            lMaxRows = currentRow = mRow;

            // Layout pass: gives each room its rows and side-total entries. It walks product types
            // and products in the same order the data pass later uses to count rows down to a
            // booking.
            if (SdlCache.ProductTypes != null)
            {
                foreach (SdhProductTypeModel lCat in SdlCache.ProductTypes)
                {
                    // Only active product types of the Room kind are listed.
                    if (lCat.IsActive == false || (int)lCat.ProductTypeType != (int)ProductTypeTypes.Room)
                    {
                        continue;
                    }

                    //Gracefully continue if no products - BelraBex could return null
                    if (SdlCache.Products == null)
                    {
                        continue;
                    }

                    foreach (SdhProductModel lProd in SdlCache.Products)
                    {
                        // The height is set on currentRow before the filters run, so skipped
                        // products set it on the row that the next listed room will use.
                        mExcelView.setRowHeight(currentRow, 50);
                        if (lProd.IsActive == false || lProd.ProductTypeID != lCat.ProductTypeID)
                        {
                            continue;
                        }

                        // A product is printed in only one section: the 24-hour pass takes rooms
                        // for which SdhProduct.Is24Hours is true, and the other pass takes the
                        // rest.
                        if (p24Hours && !SdhProduct.Is24Hours(lProd.ProductID)
                                || !p24Hours && SdhProduct.Is24Hours(lProd.ProductID))
                        {
                            continue;
                        }
                        //room description
                        mCol = 1;
                        mExcelView.setCellFormat(currentRow, mCol, "@");  //Force Text in the cell
                        mExcelView.setCellValue(currentRow, mCol, lProd.Description);

                        //name of room
                        mCol = 2;
                        mExcelView.setCellFormat(currentRow, mCol, "@");  //Force Text in the cell
                        mExcelView.setCellValue(currentRow, mCol, lProd.Name + " ");
                        //to hold the largest number of reservations per room
                        //used to calculate the current row
                        int lMaxInDayReservations = 1;
                        // A 24-hour room gets exactly one row and a side total tagged with its
                        // ProductID, and it is left out of lRoomRows.
                        if (p24Hours)
                        {
                            mTot = new ReportTotal();
                            mTot.TagID = lProd.ProductID;
                            lRepTotals.Add(mTot);
                            currentRow++;
                            continue;
                        }
                        //calculates the largest number of reservations per room
                        if (pDataSet.Rows.Count > 0)
                        {
                            // For each day, counts this room's rows whose arrival and departure
                            // values both equal that day's date, adding each one to lDays. The
                            // highest daily count, at least 1, becomes the room's row count.
                            // Example: two same-day bookings on Tuesday and one on Friday give
                            // three lDays entries and two rows.
                            for (int y = 0; y < mReportColumns - 2; y++)
                            {
                                int lCount = 0;
                                foreach (DataRow lRow in pDataSet.Rows)
                                {
                                    if (DBUtils.SQLObjectGetDateTime(lRow[2]) == mStartDate.AddDays(y).Date &&
                                        DBUtils.SQLObjectGetDateTime(lRow[3]) == mStartDate.AddDays(y).Date &&
                                        Convert.ToInt32(lRow[4]) == lProd.ProductID)
                                    {
                                        RoomReservations lRoomRes = new RoomReservations();
                                        lRoomRes.ProductID = lProd.ProductID;
                                        lRoomRes.ResID = DBUtils.SQLObjectGetId(lRow[6]);
                                        lDays.Add(lRoomRes);
                                        lCount++;
                                    }
                                }
                                if (lCount > lMaxInDayReservations)
                                {
                                    lMaxInDayReservations = lCount;
                                }
                            }
                        }
                        //see if product has being found, for bottom total
                        bool lRoomAdded = false;
                        // One total per grid row of this room, tagged by its row number.
                        if (lDays != null && lDays.Count > 0)
                        {
                            // lDays also holds earlier rooms' entries, but either branch adds
                            // exactly lMaxInDayReservations entries, tagged with consecutive row
                            // numbers from currentRow. This keeps lRepTotals aligned with the
                            // sheet rows.
                            for (int j = 0; j < lMaxInDayReservations; j++)
                            {
                                mTot = new ReportTotal();
                                mTot.TagID = currentRow + j;
                                lRepTotals.Add(mTot);
                                lRoomAdded = true;
                            }
                        }
                        if (!lRoomAdded)
                        {
                            mTot = new ReportTotal();
                            mTot.TagID = currentRow;
                            lRepTotals.Add(mTot);
                        }

                        //set row height to see all the reservations
                        lRoomRows[lProd.ProductID] = lMaxInDayReservations;
                        currentRow += lMaxInDayReservations;
                    }
                }
            }

            // Last room row; when no room qualifies this is lMaxRows - 1, and the loops over room
            // rows below do nothing.
            int lLastRow = currentRow - 1;

            //Now loop thru all the data - fill in entire row range

            if (pDataSet.Rows.Count > 0)
            {
                // Data pass: rows arrive sorted by reservation id, and consecutive rows with the
                // same id are further contacts of one reservation.
                foreach (DataRow day in pDataSet.Rows)
                {
                    int lResId = DBUtils.SQLObjectGetId(day[6]);
                    // A row whose reservation id reads as -1 is skipped.
                    if (lResId == -1)
                        continue;

                    if (lResId == lPreviousRes)
                    {
                        // A further contact adds its name on a new line; the last name alone is
                        // used when the first name is empty.
                        lDataString += DBUtils.SQLObjectGetString(day[0]) == "" ? "\n" + DBUtils.SQLObjectGetString(day[1]) : "\n" + DBUtils.SQLObjectGetString(day[0]) + " " + DBUtils.SQLObjectGetString(day[1]);
                        continue;
                    }

                    // A new reservation id flushes the buffered previous reservation before this
                    // row is buffered.
                    if (lFirstRead)
                    {
                        //calculates the number of days shown and the start column by using the depart date,
                        //the arrival date and the start week date
                        if (lArrivalDate > mStartDate)
                        {
                            // lColStart gets the number of day columns the stay covers, counted
                            // from arrival. Example with the week starting on the 1st, arrival on
                            // the 3rd and departure on the 6th: 6 - 3 = 3 columns.
                            lColStart = lDepartDate.Date.Subtract(lArrivalDate.Date).Days;
                        }
                        else
                        {
                            // Arrival before the week start counts from the start instead.
                            // Example: departure on the 3rd of a week starting on the 1st covers 2
                            // columns.
                            lColStart = lDepartDate.Date.Subtract(mStartDate.Date).Days;
                        }
                        if (lArrivalDate.Date > mStartDate.Date)
                        {
                            // lColEnd gets the first day column, 3 plus the days from week start
                            // to arrival. Example: arrival on the 3rd of a week starting on the
                            // 1st gives column 5, so that stay fills columns 5 to 7.
                            lColEnd = 3 + lArrivalDate.Date.Subtract(mStartDate.Date).Days;
                        }
                        else
                        {
                            // Stays that began before the week start in column 3, the first day.
                            lColEnd = 3 + 0;
                        }
                        // The row search starts at the section's first room row.
                        currentRow = mRow;
                        //makes sure the arrival date starts in the same week as the current week
                        //and does not end after next weeks
                        if (lColEnd + lColStart > mReportColumns + 1)
                        {
                            // Shortens the span so the booking ends no later than column 9, the
                            // last day, keeping lColEnd + lColStart at most 10. Example: lColEnd 8
                            // with a five-day span becomes a span of 2, covering columns 8 and 9.
                            lColStart = mReportColumns - lColEnd + 1;
                        }
                        // Walks rooms in layout order, adding each earlier room's row count to
                        // currentRow until it reaches the booking's product.
                        if (SdlCache.ProductTypes != null)
                        {
                            foreach (SdhProductTypeModel lCat in SdlCache.ProductTypes)
                            {
                                if (lCat.IsActive == false || (int)lCat.ProductTypeType != (int)ProductTypeTypes.Room)
                                {
                                    continue;
                                }

                                //Gracefully continue if no products - BelraBex could return null
                                if (SdlCache.Products == null)
                                {
                                    continue;
                                }

                                foreach (SdhProductModel lProd in SdlCache.Products)
                                {
                                    if (lProd.IsActive == false || lProd.ProductTypeID != lCat.ProductTypeID)
                                    {
                                        continue;
                                    }

                                    if (p24Hours && !SdhProduct.Is24Hours(lProd.ProductID)
                                            || !p24Hours && SdhProduct.Is24Hours(lProd.ProductID))
                                    {
                                        continue;
                                    }
                                    //depending on whether the reservation is 24 hour room or not calculates the current Row
                                    if (lProd.ProductID == lPreviousProduct)
                                    {
                                        // Within its room, a non-24-hour booking moves down one
                                        // row for each lDays entry of that room listed before its
                                        // own entry; a booking with no entry in lDays passes all
                                        // of the room's entries.
                                        if (!(p24Hours) && lDays != null && lDays.Count > 0)
                                        {
                                            for (int i = 0; i < lDays.Count; i++)
                                            {
                                                if (lDays[i].ProductID != lPreviousProduct)
                                                    continue;
                                                if (lDays[i].ResID == lPreviousRes)
                                                {
                                                    break;
                                                }
                                                currentRow++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Moves past the rows the layout pass gave each room
                                        // that is not this reservation's.
                                        currentRow += lRoomRows.ContainsKey(lProd.ProductID) ? lRoomRows[lProd.ProductID] : 1;
                                        continue;
                                    }

                                    //row write out - upon status set font and border colour
                                    if (SdlCache.ReservationStatuses == null)
                                    {
                                        // Without statuses nothing is written for the booking,
                                        // though the product walk continues.
                                        continue;
                                    }

                                    foreach (SdlReservationStatusModel lResStat in SdlCache.ReservationStatuses)
                                    {
                                        // Only the status that matches the booking supplies its
                                        // colours, and the break after writing ends the search.
                                        if (lCurrentStatus != lResStat.ReservationStatusID) continue;
                                        mExcelView.setCellFontColor(currentRow, lColEnd, (Color)lResStat.FontColor);
                                        mExcelView.setCellColor(currentRow, lColEnd, (Color)lResStat.FillColor);
                                        if (groupNamecheckBox)
                                        {
                                            // Cell text is the contact names, then the group and
                                            // pax lines when that option is on, then the remarks
                                            // line, which stays empty unless remarks were
                                            // requested.
                                            lDataString += lGroupNameString;
                                            lDataString += lPaxString;
                                        }
                                        lDataString += lAdditionalString;
                                        mExcelView.setCellValue(currentRow, lColEnd, lDataString);
                                        // The last merged column is lColEnd + lColStart - 1,
                                        // capped at 9 and never left of lColEnd. Example: a
                                        // same-day stay has lColStart 0, which gives lColEnd - 1,
                                        // and that is raised to lColEnd.
                                        int col_end = lColEnd + (lColStart - 1) < mReportColumns ? lColEnd + (lColStart - 1) : mReportColumns;
                                        if (col_end < lColEnd)
                                        {
                                            col_end = lColEnd;
                                        }
                                        // Raised only after col_end is computed, so a same-day
                                        // stay still adds its guests once in the loop below.
                                        if (lColStart <= 0)
                                        {
                                            lColStart = 1;
                                        }
                                        mExcelView.setBordersThin(currentRow, lColEnd, currentRow, col_end, Color.Black, ClosedXML.BorderSide.All);
                                        mExcelView.mergeAndAlign(currentRow, lColEnd, currentRow, col_end, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                                        //adds the number of adults to the totals by using the days of the stay
                                        for (int i = 0; i < lColStart; i++)
                                        {
                                            // Adds the guests once per covered day, both to that
                                            // day's bottom total and to the side total, so the
                                            // side total counts guests times days. Example: 2
                                            // adults over 3 days add 2 to each of three day totals
                                            // and 6 to the row total.
                                            mBottomRepTotals = addReportTotal(lColEnd + i - 2, lAdults, lChildren, mBottomRepTotals);
                                            // Side totals match on ProductID for 24-hour rooms but
                                            // on the grid row otherwise, mirroring how lRepTotals
                                            // entries were tagged during layout.
                                            lRepTotals = addReportTotal(p24Hours ? lPreviousProduct : currentRow, lAdults, lChildren, lRepTotals);
                                        }
                                        // Ends the status search; the product loop goes on but
                                        // only adds row counts.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Buffers the new reservation: first contact name, dates, product, status, id
                    // and guest counts, read by column position.
                    lDataString = DBUtils.SQLObjectGetString(day[0]) == "" ? DBUtils.SQLObjectGetString(day[1]) : DBUtils.SQLObjectGetString(day[0]) + " " + DBUtils.SQLObjectGetString(day[1]);
                    if (checkBoxRemarks)
                    {
                        // Index 11 exists only when remarks were selected, which is controlled by
                        // the same flag.
                        lAdditionalString = "\n" + DBUtils.SQLObjectGetString(day[11]);
                    }
                    lArrivalDate = DBUtils.SQLObjectGetDateTime(day[2]);
                    lDepartDate = DBUtils.SQLObjectGetDateTime(day[3]);
                    lPreviousProduct = Convert.ToInt32(day[4]);
                    lCurrentStatus = DBUtils.SQLObjectGetId(day[5]);
                    lPreviousRes = DBUtils.SQLObjectGetId(day[6]);
                    lAdults = Convert.ToInt16(day[7]);
                    lChildren = Convert.ToInt16(day[8]);
                    if (groupNamecheckBox)
                    {
                        // The group line is added only when a group name is present; pax is adults
                        // plus children.
                        lGroupNameString = (DBUtils.SQLObjectGetString(day[9]) != "" ? "\n Group:" + DBUtils.SQLObjectGetString(day[9]) : "");
                        lPaxString = "\n Pax:" + (lAdults + lChildren).ToString();
                    }
                    lFirstRead = true;
                }
            }

            // Flushes the last buffered reservation with the same steps as inside the loop; any
            // change to one copy must also be made to the other.
            if (lArrivalDate > mStartDate)
            {
                lColStart = lDepartDate.Date.Subtract(lArrivalDate.Date).Days;
            }
            else
            {
                lColStart = lDepartDate.Date.Subtract(mStartDate.Date).Days;
            }
            if (lArrivalDate.Date > mStartDate.Date)
            {
                lColEnd = 3 + lArrivalDate.Date.Subtract(mStartDate.Date).Days;
            }
            else
            {
                lColEnd = 3 + 0;
            }
            currentRow = mRow;
            if (lColEnd + lColStart > mReportColumns + 1)
            {
                lColStart = mReportColumns - lColEnd + 1;
            }
            // Guarded by the row count, so an empty table writes no booking from the default
            // dates.
            if (pDataSet.Rows.Count > 0 && SdlCache.ProductTypes != null)
            {
                foreach (SdhProductTypeModel lCat in SdlCache.ProductTypes)
                {
                    if (lCat.IsActive == false || (int)lCat.ProductTypeType != (int)ProductTypeTypes.Room)
                    {
                        continue;
                    }

                    //Gracefully continue if no products - BelraBex could return null
                    if (SdlCache.Products == null)
                    {
                        continue;
                    }

                    foreach (SdhProductModel lProd in SdlCache.Products)
                    {
                        if (lProd.IsActive == false || lProd.ProductTypeID != lCat.ProductTypeID)
                        {
                            continue;
                        }
                        if (p24Hours && !SdhProduct.Is24Hours(lProd.ProductID)
                                   || !p24Hours && SdhProduct.Is24Hours(lProd.ProductID))
                        {
                            continue;
                        }

                        // Same row search as in the loop: earlier rooms add their row counts, and
                        // same-day bookings add their offset within the room.
                        if (lProd.ProductID == lPreviousProduct)
                        {
                            if (!(p24Hours) && lDays != null && lDays.Count > 0)
                            {
                                for (int i = 0; i < lDays.Count; i++)
                                {
                                    if (lDays[i].ProductID != lPreviousProduct)
                                        continue;
                                    if (lDays[i].ResID == lPreviousRes)
                                    {
                                        break;
                                    }
                                    currentRow++;
                                }
                            }
                        }
                        else
                        {
                            currentRow += lRoomRows.ContainsKey(lProd.ProductID) ? lRoomRows[lProd.ProductID] : 1;
                            continue;
                        }
                        //row write out - upon status set font and border colour
                        if (SdlCache.ReservationStatuses == null)
                        {
                            continue;
                        }

                        foreach (SdlReservationStatusModel lResStat in SdlCache.ReservationStatuses)
                        {
                            if (lCurrentStatus != lResStat.ReservationStatusID) continue;
                            mExcelView.setCellFontColor(currentRow, lColEnd, (Color)lResStat.FontColor);
                            mExcelView.setCellColor(currentRow, lColEnd, (Color)lResStat.FillColor);
                            if (groupNamecheckBox)
                            {
                                lDataString += lGroupNameString;
                                lDataString += lPaxString;

                            }
                            lDataString += lAdditionalString;
                            mExcelView.setCellValue(currentRow, lColEnd, lDataString);
                            int col_end = lColEnd + (lColStart - 1) < mReportColumns ? lColEnd + (lColStart - 1) : mReportColumns;
                            if (col_end < lColEnd)
                            {
                                col_end = lColEnd;
                            }
                            if (lColStart <= 0)
                            {
                                lColStart = 1;
                            }
                            mExcelView.setBordersThin(currentRow, lColEnd, currentRow, col_end, Color.Black, ClosedXML.BorderSide.All);
                            mExcelView.mergeAndAlign(currentRow, lColEnd, currentRow, col_end, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                            // Same per-day totals as in the loop, with the side total tag chosen
                            // by section.
                            for (int i = 0; i < lColStart; i++)
                            {
                                mBottomRepTotals = addReportTotal(lColEnd + i - 2, lAdults, lChildren, mBottomRepTotals);
                                lRepTotals = addReportTotal(p24Hours ? lPreviousProduct : currentRow, lAdults, lChildren, lRepTotals);
                            }
                            break;
                        }
                    }
                }
            }

            // Wraps all the text(data)
            for (int i = lMaxRows; i <= lLastRow; i++)
            {
                // Wraps text on every room row so that multi-line booking cells show all their
                // lines.
                mExcelView.setRowWrapText(i);
            }

            // Borders cover the two header rows over the day and total columns, the room and name
            // columns, the total column beside the room rows, and the total row across all ten
            // columns.
            mExcelView.setBordersThin(lMaxRows - 2, 3, lMaxRows - 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(lMaxRows - 1, 1, lLastRow, 2, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(lMaxRows, mReportColumns + 1, lLastRow, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(lLastRow + 1, 1, lLastRow + 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            
            // Create the Total Column and Row Headings
            mExcelView.setCellValue(lMaxRows - 2, mReportColumns + 1, "Total");
            mExcelView.setCellValue(lLastRow + 1, 1, "Total");


            // Writes columns 3 to 9 as "adults / children" from list indices 2 to 8, whose tags
            // are 1 to 7; indices 0 and 1 (tags -1 and 0) are not printed.
            for (int i = 2; i < mReportColumns; i++)
            {
                mExcelView.setCellFormatText(lLastRow + 1, i + 1);
                mExcelView.setCellValue(lLastRow + 1, i + 1, mBottomRepTotals[i].Adults.ToString() + " / " + mBottomRepTotals[i].Children.ToString());
            }

            short lAgrandTotalAdults = 0;
            short lAgrandTotalChildren = 0;

            // Side totals are read by position, so sheet row i uses lRepTotals[i - lMaxRows]. This
            // relies on the layout pass adding one entry per row in order. Their sums fill the
            // grand total cell.
            for (int i = lMaxRows; i <= lLastRow; i++)
            {
                lAgrandTotalAdults += lRepTotals[i - lMaxRows].Adults;
                lAgrandTotalChildren += lRepTotals[i - lMaxRows].Children;
                mExcelView.setCellFormatText(i, mReportColumns + 1);
                mExcelView.setCellValue(i, mReportColumns + 1, lRepTotals[i - lMaxRows].Adults.ToString() + " / " + lRepTotals[i - lMaxRows].Children.ToString());
            }

            mExcelView.setCellFormatText(lLastRow + 1, mReportColumns + 1);
            mExcelView.setCellValue(lLastRow + 1, mReportColumns + 1, lAgrandTotalAdults.ToString() + " / " + lAgrandTotalChildren.ToString());
            //set fonts and alignment for bottom and side totals
            mExcelView.setRowFontBold(lLastRow + 1);
            mExcelView.setColFontBold(mReportColumns + 1);
            mExcelView.setColAlignment(mReportColumns + 1, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowAlignment(lLastRow + 1, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellAlignment(lLastRow + 1, 1, XLDrawingHorizontalAlignment.Left);
                       
            //Go to next row for printing next Area
            mRow = lLastRow + 1;
        }

        /// <summary>
        /// Find the tag id in the passed pListOfTotals and add pAdults and pChildren
        /// </summary>
        /// <param name="pTagID">Tag id to be found</param>
        /// <param name="pAdults">Adults number</param>
        /// <param name="pChildren">Children number</param>
        /// <param name="pTotals">List of totals</param>
        /// <returns>List of totals</returns>
        private List<ReportTotal> addReportTotal(int pTagID, System.Int16 pAdults, System.Int16 pChildren, List<ReportTotal> pTotals)
        {
            // A null list comes back as null with nothing added.
            if (pTotals == null)
            {
                return pTotals;
            }

            // Only the first entry with a matching TagID is changed. With no match the list is
            // returned unchanged, so those guests are not counted anywhere.
            for (int i = 0; i < pTotals.Count; i++)
            {
                if (pTotals[i].TagID == pTagID)
                {
                    ReportTotal tot; tot = new ReportTotal();
                    // ReportTotal is a struct, so the entry is copied out, updated and stored
                    // back; assigning to the fields through the List indexer directly would not
                    // compile.
                    tot = pTotals[i];
                    tot.Adults += pAdults;
                    tot.Children += pChildren;
                    pTotals[i] = tot;
                    break;
                }
            }
            // Returns the same list it was given, and callers assign the result back to their
            // variable.
            return pTotals;
        }

        /// <summary>
        /// Calculates the Current week based on pSelectedDate
        /// </summary>
        /// <param name="pSelectedDate">Date</param>
        /// <returns>Current week</returns>
        private int calcWeek(DateTime pSelectedDate)
        {
            int week = 0;  //The amount of weeks to add or remove
            int firstMon = 0;  //The day of the month Monday falls on in the first  week of the year
            int day = pSelectedDate.DayOfYear;  //returns day of the year (1 = Jan 1)

            //Check to see if the first month start date is a monday (FirstMondaofYear returns 1)
            //If it is monday: start from here
            //If not monday then get next monday &  use that one instead
            //Find if the first day of the year is a monday
            firstMon = firstMondayOfYear(pSelectedDate);
            //get the number of weeks from this date to the user selected date
            if (day >= firstMon)
                week = (day - firstMon) / 7 + 1;
            // Counts full weeks from the first Monday, plus one; dates before that Monday give 0.
            // Example: if 1 January is a Wednesday the first Monday is day 5, so day 20 gives (20
            // - 5) / 7 + 1 = 3 and day 3 gives 0.
            return week;
        }

        /// <summary>
        /// return the day of the year to be a monday
        /// example: 1 if the first of January is a monday
        /// </summary>
        /// <param name="pSelectedDate">Date</param>
        /// <returns>The day of the month Monday falls on in the first  week of the year</returns>
        private int firstMondayOfYear(DateTime pSelectedDate)
        {
            int mon = 1, diff = 0;
            // Checks 1 January of the given date's year.
            DateTime chkDate = new DateTime(pSelectedDate.Year, 1, 1);
            if (chkDate.DayOfWeek != DayOfWeek.Monday)
            {
                // DayOfWeek numbers Sunday as 0 through Saturday as 6, and 8 minus that number is
                // returned as the day of the year. Example: a Wednesday (3) gives 5.
                diff = ((int)chkDate.DayOfWeek);
                mon = 8 - diff;
            }
            return mon;
        }
    }
}
