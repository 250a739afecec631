/*
 * Builds a monthly reservation grid in a spreadsheet and returns it as a ReportModel.
 * ReservationMonthlyReport writes a colour legend, loads every reservation that overlaps 31 days
 * from the start date, and calls PrintBookingsReportData twice: first for 24-hour rooms, then for
 * the other rooms. Each call draws one block with two header rows, a row per room, orange
 * separator rows between product types, the reservations painted over their day columns, and a
 * totals row and column. Inside a block, a layout walk over the cached product types and products
 * assigns rows, and painting walks repeat the same loops to find each reservation's row. The
 * methods share state through fields: mRow carries the block position from one call to the next,
 * and mBottomRepTotals holds the current block's per-day guest sums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Threading.Tasks;

using TorteBex.Reservations;

//components
using ClosedXML.Excel;
using System.Drawing;

//infrastructure
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;

//databasehandlers
using DatabaseHandlers;

//belrabex
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Keeps the sheet, the row cursor and the running totals in fields. ReservationMonthlyReport
    /// sets them up before each PrintBookingsReportData call reads and moves them.
    /// </summary>
    public class ReservationMonthly
    {
        //the reports referenced objects
        private ClosedXML mExcelView;

        //Properties to use
        private int mCol = 1;
        /// <summary>
        /// Row cursor. Inside PrintBookingsReportData it stays on the first room row while the
        /// block is drawn, and only moves to the block's totals row at the end, where the next
        /// block is placed from.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Scratch value used to build a ReportTotal before it is added to a list. It is a struct,
        /// so Add stores a copy, and reusing mTot leaves the stored entries unchanged.
        /// </summary>
        private ReportTotal mTot;
        /// <summary>
        /// First day of the grid. Day column c (3 to 33) shows mStartDate plus c - 3 days.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Per-day guest sums for the block being drawn. Entry i has TagID i - 1, so day column c
        /// is summed under tag c - 2, which is stored at index c - 1. For example, column 3 (the
        /// first day) uses tag 1 at index 2.
        /// </summary>
        List<ReportTotal> mBottomRepTotals;
        /// <summary>
        /// Last day column. Columns 3 to 33 hold the 31 days, and column 34 (mReportColumns + 1)
        /// holds each row's total.
        /// </summary>
        int mReportColumns;

        /// <summary>
        /// Start of the reservations report definition
        /// </summary>
        public async Task<ReportModel> ReservationMonthlyReport(DateTime pStartDate)
        {
            mStartDate = pStartDate;
            // The grid always spans 31 days whatever the month length. In a 30-day month, a start
            // on the month's first day ends the grid on the next month's first day.
            mEndDate = mStartDate.AddDays(30);

            calcWeek(mStartDate);
            // Must be set before the totals loop below and before both PrintBookingsReportData
            // calls, because every column loop and border range is sized from it.
            mReportColumns = 33;
            mBottomRepTotals = new List<ReportTotal>();

            //pass the file handling, file name, title and description to a helper function
            List<string> Description = new List<string>();
            const string Header = "Reservations Monthly";
            // Only the start month's name is shown, even when the 31 days run into the next month.
            Description.Add("Month of " + pStartDate.ToString("MMMM"));
            Description.Add(
                "This report shows all reservations that fall in the user specified month in a calendar like fashion." +
                "A list of all rooms is shown as well as the reservations created in each one. The Reservation status for " +
                "each reservation is marked by using a colour key.");
            mExcelView = new ClosedXML("Reservations Monthly");

            //set the values
            mRow = 1;
            mCol = 1;
            // Column 1 holds the room description and column 2 the room name. The day columns get
            // width 5 in the loop below.
            mExcelView.setColWidth(1, 25);
            mExcelView.setColWidth(2, 15);

            //set the reservation totals
            for (var i = 1; i <= mReportColumns; i++)
            {
                // Creates 33 entries tagged -1 to 31. Tags 1 to 31 are the day columns. The
                // entries tagged -1 and 0 sit under the room columns and are never written out.
                mTot = new ReportTotal();
                mTot.TagID = i - 2;
                mBottomRepTotals.Add(mTot);
                if (i >= 3)
                {
                    mExcelView.setColWidth(i, 5);
                    // Sets the legend row's height. The same call repeats for each day column on
                    // the same row.
                    mExcelView.setRowHeight(mRow, 11.25);
                }
            }

            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setPageOrientation(true);

            //legend
            mExcelView.setCellFontColor(mRow, 3, BelraBex.GarletorReservationStatus.GetReservationStatus(0).FontColor);
            // The legend row shows each status in its own font and fill colour, merged over three
            // columns starting at column 3.
            mExcelView.setCellColor(mRow, 3, BelraBex.GarletorReservationStatus.GetReservationStatus(0).FillColor);
            mExcelView.setCellValue(mRow, 3, BelraBex.GarletorReservationStatus.GetReservationStatus(0).Description);
            mExcelView.mergeAndAlign(mRow, 3, mRow, 5, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 6, BelraBex.GarletorReservationStatus.GetReservationStatus(1).FontColor);
            mExcelView.setCellColor(mRow, 6, BelraBex.GarletorReservationStatus.GetReservationStatus(1).FillColor);
            mExcelView.setCellValue(mRow, 6, BelraBex.GarletorReservationStatus.GetReservationStatus(1).Description);
            mExcelView.mergeAndAlign(mRow, 6, mRow, 8, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 9, BelraBex.GarletorReservationStatus.GetReservationStatus(2).FontColor);
            mExcelView.setCellColor(mRow, 9, BelraBex.GarletorReservationStatus.GetReservationStatus(2).FillColor);
            mExcelView.setCellValue(mRow, 9, BelraBex.GarletorReservationStatus.GetReservationStatus(2).Description);
            mExcelView.mergeAndAlign(mRow, 9, mRow, 11, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            
            // Status 4 is placed before status 3, so the legend order here differs from the id
            // order.
            mExcelView.setCellFontColor(mRow, 12, BelraBex.GarletorReservationStatus.GetReservationStatus(4).FontColor);
            mExcelView.setCellColor(mRow, 12, BelraBex.GarletorReservationStatus.GetReservationStatus(4).FillColor);
            mExcelView.setCellValue(mRow, 12, BelraBex.GarletorReservationStatus.GetReservationStatus(4).Description);
            mExcelView.mergeAndAlign(mRow, 12, mRow, 14, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 15, BelraBex.GarletorReservationStatus.GetReservationStatus(3).FontColor);
            mExcelView.setCellColor(mRow, 15, BelraBex.GarletorReservationStatus.GetReservationStatus(3).FillColor);
            mExcelView.setCellValue(mRow, 15, BelraBex.GarletorReservationStatus.GetReservationStatus(3).Description);
            mExcelView.mergeAndAlign(mRow, 15, mRow, 17, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);

            mExcelView.setCellFontColor(mRow, 18, BelraBex.GarletorReservationStatus.GetReservationStatus(5).FontColor);
            mExcelView.setCellColor(mRow, 18, BelraBex.GarletorReservationStatus.GetReservationStatus(5).FillColor);
            mExcelView.setCellValue(mRow, 18, BelraBex.GarletorReservationStatus.GetReservationStatus(5).Description);
            mExcelView.mergeAndAlign(mRow, 18, mRow, 20, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
            
            // Leaves one empty row after the legend, so the first block's header starts on row 3.
            mRow = mRow + 2;

            string sql;
            List<DBParam> listPars;
            DBParam par;
            DataTable dsReservations;

            sql = "";
            // Column positions in this SELECT are read by index (dr[0] to dr[7]) further down, so
            // the order must not change. A NULL child column counts as 0, so the other child
            // columns are still added.
            sql = "SELECT ISNULL(Adults, 0), (ISNULL(Child1, 0) + ISNULL(Child2, 0) + ISNULL(Child3, 0)), DateArrival, DateDepart, ProductID, ReservationStatusID, ReservationID, Is24Hours FROM SdReservations WITH (NOLOCK) ";
            // Loads reservations that overlap the grid: departing after the start and arriving no
            // later than the end, excluding no-shows, inactive and temp-storage rows, and rows
            // without a room. Both room kinds are loaded in this one query. Each pass only paints
            // rows whose ProductID matches a room of its own kind. Ordering by ReservationID keeps
            // repeated rows of one reservation next to each other, which the buffering in
            // PrintBookingsReportData relies on.
            sql = sql + " WHERE DateArrival<=DateDepart AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateDepart>@Start AND DateArrival<=@End AND ProductID IS NOT NULL ORDER BY SdReservations.ReservationID ASC";

            listPars = new List<DBParam>();
            par = new DBParam();
            par.Name = "@Start";
            par.DBType = DbType.DateTime;
            // Both bounds are bound as DateTime parameters, so the time of day in mStartDate and
            // mEndDate takes part in the comparison.
            par.Value = mStartDate;
            listPars.Add(par);
            par = new DBParam();
            par.Name = "@End";
            par.DBType = DbType.DateTime;
            par.Value = mEndDate;
            listPars.Add(par);

            DataSet Res24HoursDS = await HelperClass.GetDataSet2(sql, listPars);
            // Both passes below read this one table; it is not reloaded between them.
            dsReservations = HelperClass.GetDataSetTable(Res24HoursDS);

            // Pass 0 draws the 24-hour rooms and pass 1 draws the other rooms. The day totals are
            // cleared between them, so each section totals its own guests.
            for (short loop = 0; loop < 2; loop++)
            {
                // PrintBookingsReportData starts its header at mRow and leaves mRow on the block's
                // totals row.
                PrintBookingsReportData(dsReservations, loop == 0);

                //set the Roomdescription bit
                if (loop == 0)
                {
                    // Leaves two empty rows after the first block's totals row, writes the label
                    // on the third, and starts the second block's header on the row after the
                    // label.
                    mRow = mRow + 3;
                    mExcelView.setCellValue(mRow, 1, "Non 24 Hour rooms");
                    mRow++;
                    // Rebuilding the list with the same tags and zero counts keeps the
                    // index-to-column mapping that PrintBookingsReportData relies on.
                    mBottomRepTotals = mBottomRepTotals.Select(t => new ReportTotal { TagID = t.TagID }).ToList();
                }
            }

            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, Header, Description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Draws one block for either 24-hour rooms or the other rooms: header rows at mRow, room
        /// rows laid out from the product cache, reservations painted over their days, then row and
        /// day totals. It needs mStartDate, mReportColumns and a zeroed mBottomRepTotals from the
        /// caller, and it moves mRow to the block's totals row.
        /// </summary>
        private void PrintBookingsReportData(DataTable pDataSet, bool p24Hours)
        {
            // Rows used as orange separators. The painting walks skip them so their row count
            // stays in step with the layout.
            List<int> blankRow = new List<int>();
            // Product id (dr[4]) of the buffered reservation. It is -1 until a row is buffered,
            // and no room matches that value.
            int thisRes = -1;
            // Reservation id (dr[6]) of the buffered reservation. A data row with the same id does
            // not start a new buffer.
            int lastRes = -1;
            string strResID = "";
            // Set once a reservation is buffered, so the first reservation read does not paint an
            // empty buffer.
            bool first = false;
            // Arrival and departure start at Methods.GetCurrentDate() and are replaced when the
            // first row is buffered.
            DateTime arrival = Methods.GetCurrentDate();
            DateTime departure = Methods.GetCurrentDate();
            int resStatID = -1;
            // Number of day columns, and first day column, of the buffered stay. Both are worked
            // out just before it is painted.
            int roomLength = 0;
            int roomStart = 0;
            int resID;
            // One entry per room row, in row order from neededRow, including separator rows tagged
            // -1. The right-hand totals read entry row - neededRow, so every row the layout adds
            // must also add exactly one entry.
            List<ReportTotal> btmTotals = new List<ReportTotal>();
            // Same-day bookings of part-day rooms found during layout, one entry each, added room
            // by room in layout order. The painting walks and partDayRowTag use it to find a
            // booking's row and its total tag.
            List<RoomReservations> extraRoomProd = new List<RoomReservations>();
            // Guest counts of the buffered reservation. dr[0] already has NULL adults as 0, and
            // dr[1] is the sum of the three child columns.
            short Adult = 0;
            short children = 0;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);

            mCol = 1;
            // First header row: the month name in column 1 and the day-of-month numbers over the
            // day columns.
            mExcelView.setCellValue(mRow, mCol, mStartDate.ToString("MMMM"));
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mCol = 3;
            // mReportColumns - 2 gives 31 iterations, one per day column from 3 to 33.
            for (int i = 0; i < mReportColumns - 2; i++)
            {
                //write header week days
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(i).ToString("dd"));
            }

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowAlignment(mRow, XLDrawingHorizontalAlignment.Center);

            mCol = 1;
            // Second header row: the column captions, then abbreviated weekday names over the same
            // day columns.
            mExcelView.setCellValue(mRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            mCol = 2;
            mExcelView.setCellValue(mRow, mCol, "Name");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);

            mCol = 3;
            for (var i = 0; i < mReportColumns - 2; i++)
            {
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(i).ToString("ddd"));
            }

            mRow++;

            // startRow is the layout cursor. neededRow stays on the first room row and anchors the
            // borders, the text wrap and the btmTotals index.
            int startRow = mRow;
            int neededRow = mRow;
            bool addBlankRow = false;

            //get all enabled products
            if (GarletorCache.ProductTypes != null)
            {
                // Layout walk. The two painting walks below repeat these loops and filters, so
                // they visit rooms in the same order and count the same rows. A change to one walk
                // must be made to the others.
                foreach (SdhProductTypeModel pt in GarletorCache.ProductTypes)
                {
                    //check if product type is garletor accommodation
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.SDLACCOMMODATION)
                    {

                        if (GarletorCache.Products != null)
                        {
                            foreach (SdhProductModel pr in GarletorCache.Products)
                            {
                                // Runs for every product visited, drawn or not, on the current
                                // layout row.
                                mExcelView.setRowHeight(startRow, 11.25);

                                if (pr.IsActive && pr.ProductTypeID == pt.ProductTypeID)
                                {
                                    //only if 24 hour rooms for now
                                    if ((p24Hours && BelraBex.SdhProduct.Is24Hours(pr.ProductID)) || (!p24Hours && !BelraBex.SdhProduct.Is24Hours(pr.ProductID)))
                                    {
                                        //set the background of the rows
                                        if (addBlankRow)
                                        {
                                            mExcelView.setRowHeight(startRow, 11.25);
                                            // A separator row goes in before the first drawn room
                                            // after a product type that has already placed rows.
                                            // Its fill covers columns 1 to 34.
                                            for (int col = 0; col <= mReportColumns; col++)
                                            {
                                                mExcelView.setCellColor(startRow, col + 1, System.Drawing.Color.FromArgb(228, 109, 10));
                                            }
                                            blankRow.Add(startRow);
                                            addBlankRow = false;
                                            // The -1 tagged entry keeps btmTotals one-to-one with
                                            // rows. No painted stay uses tag -1, so the
                                            // separator's total shows 0 | 0.
                                            mTot = new ReportTotal();
                                            mTot.TagID = -1;
                                            btmTotals.Add(mTot);
                                            startRow++;
                                        }

                                        mCol = 1;
                                        // The "@" format makes the description and name text
                                        // cells.
                                        mExcelView.setCellFormat(startRow, mCol, "@");
                                        mExcelView.setCellValue(startRow, mCol, pr.Description);

                                        mCol = 2;
                                        mExcelView.setCellFormat(startRow, mCol, "@");
                                        mExcelView.setCellValue(startRow, mCol, (pr.Name) + " ");
                                        // Rows this room takes. It stays 1 for 24-hour rooms and
                                        // for part-day rooms with no same-day booking.
                                        int recCount = 1;

                                        //show all if product is 24 hour, otherwise
                                        //add rows for 12 hour rooms that have more than one booking in the period
                                        if (p24Hours)
                                        {
                                            // A 24-hour room gets one row with a total tagged by
                                            // its product id, which is the tag the painting walks
                                            // pass for these rooms.
                                            mTot = new ReportTotal();
                                            mTot.TagID = pr.ProductID;
                                            btmTotals.Add(mTot);
                                            startRow++;
                                        }
                                        else
                                        {
                                            //find whether to add extra row for every event in month and product on same day
                                            if (pDataSet.Rows.Count > 0)
                                            {
                                                // A part-day room gets one row for each same-day
                                                // booking in the month. For example,
                                                // three same-day bookings on the 4th and one on the
                                                // 9th give 4 rows. If there are none, it still gets
                                                // 1 row.
                                                for (int loop = 0; loop < mReportColumns - 2; loop++)
                                                {
                                                    int tmpRecCount = 0;
                                                    foreach (DataRow dr in pDataSet.Rows)
                                                    {
                                                        DateTime tmpDate = DBUtils.SQLObjectGetDateTime(dr[2]);
                                                        // mStartDate.AddDays(loop).Date is that day at
                                                        // midnight, so arrival and departure must each equal
                                                        // it exactly. A stay ending on a later day is not
                                                        // counted here.
                                                        if (tmpDate == mStartDate.AddDays(loop).Date)
                                                        {
                                                            if (DBUtils.SQLObjectGetDateTime(dr[3]) == mStartDate.AddDays(loop).Date)
                                                            {
                                                                if (Convert.ToInt32(dr[4]) == pr.ProductID)
                                                                {
                                                                    RoomReservations tmpRes = new RoomReservations();
                                                                    tmpRes.ProductID = pr.ProductID;
                                                                    tmpRes.ResID = DBUtils.SQLObjectGetId(dr[6]);
                                                                    extraRoomProd.Add(tmpRes);
                                                                    tmpRecCount++;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (tmpRecCount > 0)
                                                    {
                                                        // Recounted after every day that has matches, so
                                                        // after the last such day it equals all of this
                                                        // room's entries.
                                                        recCount = extraRoomProd.Count(r => r.ProductID == pr.ProductID);
                                                    }
                                                }
                                            }

                                            //set the totals
                                            bool add = false;
                                            // Each same-day booking gets a total entry tagged by
                                            // its reservation id, in the order found, one per row.
                                            // A room with none gets a single entry tagged by its
                                            // product id.
                                            if (extraRoomProd != null && extraRoomProd.Count > 0)
                                            {
                                                for (int i = 0; i < extraRoomProd.Count; i++)
                                                {
                                                    if (extraRoomProd[i].ProductID == pr.ProductID)
                                                    {
                                                        mTot = new ReportTotal();
                                                        mTot.TagID = extraRoomProd[i].ResID;
                                                        btmTotals.Add(mTot);
                                                        add = true;
                                                    }
                                                }
                                            }

                                            if (!add)
                                            {
                                                mTot = new ReportTotal();
                                                mTot.TagID = pr.ProductID;
                                                btmTotals.Add(mTot);
                                            }

                                            // Moves past this room's rows: one per same-day
                                            // booking, or one.
                                            startRow = startRow + recCount;
                                        }
                                    }
                                }
                            }
                        }

                        // Set after each accommodation product type once any room row exists. So
                        // every later type that draws a room is preceded by one separator, and no
                        // separator follows the last drawn room.
                        if (startRow != neededRow)
                        {
                            addBlankRow = true;
                        }
                    }
                }
            }

            // Last room row of the block. If no room was drawn, endRow is neededRow - 1 and the
            // row loops below do nothing.
            int endRow = startRow - 1;

            //write the values
            if (pDataSet.Rows.Count > 0)
            {
                // Write walk. A row with a new reservation id first paints the reservation
                // buffered before it, then buffers itself. Painting therefore runs one reservation
                // behind, and the last one is painted after the loop.
                foreach (DataRow dr in pDataSet.Rows)
                {
                    resID = DBUtils.SQLObjectGetId(dr[6]);

                    if (resID != -1)
                    {
                        // A row repeating the buffered id starts no new buffer, so that
                        // reservation is painted once, with the counts from its first row.
                        if (resID == lastRes)
                        {
                            strResID = strResID + ((DBUtils.SQLObjectGetString(dr[0]) == "") ? "\n" + DBUtils.SQLObjectGetString(dr[1]) : "\n" + DBUtils.SQLObjectGetString(dr[0]) + " " + DBUtils.SQLObjectGetString(dr[1]));
                        }
                        else
                        {
                            //buffer
                            if (first)
                            {
                                //work out time, minimum of 1 day
                                if (arrival > mStartDate)
                                {
                                    // Number of day columns from the later of arrival and grid
                                    // start to departure, by date. For example, arrival on the
                                    // grid's 3rd day and departure on its 6th gives 3. A same-day
                                    // stay gives 0 and is raised to 1 when painted.
                                    roomLength = (departure.Date - arrival.Date).Days;
                                }
                                else
                                {
                                    // The stay began before the grid, so it is counted from the
                                    // grid's first day.
                                    roomLength = (departure.Date - mStartDate.Date).Days;
                                }

                                //set the correct period
                                if (arrival.Date > mStartDate.Date)
                                {
                                    // Column 3 is the grid's first day, so an arrival on its 3rd
                                    // day gives column 5. Arrivals on or before the first day
                                    // start at column 3.
                                    roomStart = 3 + ((arrival.Date - mStartDate.Date).Days);
                                }
                                else
                                {
                                    roomStart = 3;
                                }

                                //set the row
                                startRow = mRow;

                                // Clips the stay at the last day column. With roomStart 32 and
                                // roomLength 5, 37 > 34, so roomLength becomes 34 - 32 = 2 and
                                // columns 32 and 33 are painted.
                                if ((roomStart + roomLength) > mReportColumns + 1)
                                {
                                    roomLength = (mReportColumns - roomStart) + 1;
                                }

                                // Painting walk. It uses the same loops and filters as the layout
                                // and counts rows from mRow (the first room row) to reach the
                                // buffered reservation's room.
                                if (GarletorCache.ProductTypes != null)
                                {
                                    foreach (SdhProductTypeModel pt in GarletorCache.ProductTypes)
                                    {
                                        //check if product type is garletor accommodation
                                        if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.SDLACCOMMODATION)
                                        {
                                            if (GarletorCache.Products != null)
                                            {
                                                foreach (SdhProductModel pr in GarletorCache.Products)
                                                {
                                                    if (pr.IsActive && pr.ProductTypeID == pt.ProductTypeID)
                                                    {
                                                        //only if 24 hour rooms for now
                                                        if ((p24Hours && BelraBex.SdhProduct.Is24Hours(pr.ProductID)) || (!p24Hours && !BelraBex.SdhProduct.Is24Hours(pr.ProductID)))
                                                        {
                                                            // Separators sit right before a room's first row, so
                                                            // one check per room keeps the count in step.
                                                            if (blankRow.Contains(startRow))
                                                            {
                                                                startRow++;
                                                            }

                                                            // Only the room that owns the buffered reservation
                                                            // is painted. Every other room moves the row down by
                                                            // the number of rows it takes.
                                                            if (pr.ProductID == thisRes)
                                                            {
                                                                //set the running down row
                                                                if (!p24Hours)
                                                                {
                                                                    //work out the correct line
                                                                    if (extraRoomProd != null && extraRoomProd.Count > 0)
                                                                    {
                                                                        // Moves down one row for each of this room's entries
                                                                        // listed before the one whose reservation id is
                                                                        // lastRes. A same-day booking therefore lands on the
                                                                        // row whose total was tagged with its id.
                                                                        for (int i = 0; i < extraRoomProd.Count; i++)
                                                                        {
                                                                            if (extraRoomProd[i].ProductID == thisRes)
                                                                            {
                                                                                if (extraRoomProd[i].ResID == lastRes)
                                                                                {
                                                                                    break;
                                                                                }
                                                                                else
                                                                                {
                                                                                    startRow++;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                if (GarletorCache.ReservationStatuses != null)
                                                                {
                                                                    // Colours come from the cached status whose id
                                                                    // matches the reservation's. If none matches, the
                                                                    // stay is not painted and no totals are added.
                                                                    foreach (GarletorReservationStatusModel rs in GarletorCache.ReservationStatuses)
                                                                    {
                                                                        if (resStatID == rs.ReservationStatusID)
                                                                        {
                                                                            if (roomLength <= 0)
                                                                            {
                                                                                // A same-day stay, or one departing on the grid's
                                                                                // first date, still paints one cell.
                                                                                roomLength = 1;
                                                                            }

                                                                            // Each day cell shows the adult count, or "adults |
                                                                            // children" when there are children; for example, 2
                                                                            // adults and 1 child give "2 | 1".
                                                                            for (int loop = 0; loop < roomLength; loop++)
                                                                            {
                                                                                mExcelView.setCellFontColor(startRow, roomStart + loop, rs.FontColor);
                                                                                mExcelView.setCellColor(startRow, roomStart + loop, rs.FillColor);
                                                                                strResID = Adult.ToString();
                                                                                if (children > 0)
                                                                                {
                                                                                    strResID = strResID + " | " + children.ToString();
                                                                                }
                                                                                mExcelView.setCellFormatText(startRow, roomStart + loop);
                                                                                mExcelView.setCellValue(startRow, roomStart + loop, strResID);
                                                                                mExcelView.setCellBordersThin(startRow, roomStart + loop, System.Drawing.Color.Black);
                                                                                mExcelView.setCellAlignment(startRow, roomStart + loop, XLDrawingHorizontalAlignment.Center);
                                                                                // Adds the guests once per painted day to that day's
                                                                                // column total (column c uses tag c - 2). Row totals
                                                                                // likewise add per day, so a row holding only 2
                                                                                // adults and 1 child over 3 days shows "6 | 3".
                                                                                mBottomRepTotals = addReportTotal(roomStart + loop - 2, Adult, children, mBottomRepTotals);
                                                                                // The row total is tagged by product id for 24-hour
                                                                                // rooms and by reservation id for same-day part-day
                                                                                // bookings; other part-day stays use the room's first
                                                                                // row tag, matching the layout. If no tag
                                                                                // matches, nothing is added.
                                                                                btmTotals = addReportTotal((p24Hours ? thisRes : partDayRowTag(thisRes, lastRes, extraRoomProd)), Adult, children, btmTotals);
                                                                            }
                                                                            // Stops at the first matching status. The product
                                                                            // walk carries on, but for the remaining rooms it
                                                                            // only moves startRow.
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Other rooms skip the rows the layout gave them:
                                                                // one for a 24-hour room, otherwise its same-day
                                                                // entry count or 1, which matches recCount.
                                                                startRow += p24Hours ? 1 : Math.Max(1, extraRoomProd.Count(r => r.ProductID == pr.ProductID));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            //new res
                            Adult = Convert.ToInt16(dr[0]);
                            // ISNULL in the query keeps dr[0] and dr[1] from being NULL, so these
                            // Int16 conversions only fail on counts outside the short range.
                            children = Convert.ToInt16(dr[1]);
                            arrival = DBUtils.SQLObjectGetDateTime(dr[2]);
                            departure = DBUtils.SQLObjectGetDateTime(dr[3]);
                            // thisRes takes the product id, which the painting walk compares
                            // against each room.
                            thisRes = Convert.ToInt32(dr[4]);
                            resStatID = DBUtils.SQLObjectGetId(dr[5]);
                            lastRes = DBUtils.SQLObjectGetId(dr[6]);
                            // From here on, the next new reservation id paints this buffer first.
                            first = true;
                        }
                    }
                }
            }

            //buffer
            //work out time, minimum of 1 day
            if (arrival > mStartDate)
            {
                // Same length, start column and clipping rules as inside the loop, now for the
                // last buffered reservation.
                roomLength = (departure.Date - arrival.Date).Days;
            }
            else
            {
                roomLength = (departure.Date - mStartDate.Date).Days;
            }

            //set the correct period
            if (arrival.Date > mStartDate.Date)
            {
                roomStart = 3 + ((arrival.Date - mStartDate.Date).Days);
            }
            else
            {
                roomStart = 3;
            }

            //set the row
            startRow = mRow;

            if ((roomStart + roomLength) > mReportColumns + 1)
            {
                roomLength = (mReportColumns - roomStart) + 1;
            }

            // With no data rows, nothing was buffered and nothing is painted.
            if (pDataSet.Rows.Count > 0)
            {
                if (GarletorCache.ProductTypes != null)
                {
                    foreach (SdhProductTypeModel pt in GarletorCache.ProductTypes)
                    {
                        //check if product type is garletor accommodation
                        if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.SDLACCOMMODATION)
                        {
                            if (GarletorCache.Products != null)
                            {
                                foreach (SdhProductModel pr in GarletorCache.Products)
                                {
                                    if (pr.IsActive && pr.ProductTypeID == pt.ProductTypeID)
                                    {
                                        //only if 24 hour rooms for now
                                        if ((p24Hours && BelraBex.SdhProduct.Is24Hours(pr.ProductID)) || (!p24Hours && !BelraBex.SdhProduct.Is24Hours(pr.ProductID)))
                                        {
                                            // Same separator skip as in the loop's painting walk.
                                            if (blankRow.Contains(startRow))
                                            {
                                                startRow++;
                                            }

                                            if (pr.ProductID == thisRes)
                                            {
                                                //set the running down row
                                                if (!p24Hours)
                                                {
                                                    //work out the correct line
                                                    if (extraRoomProd != null && extraRoomProd.Count > 0)
                                                    {
                                                        // Same row search as in the loop: one row down per
                                                        // earlier same-day entry of this room.
                                                        for (int i = 0; i < extraRoomProd.Count; i++)
                                                        {
                                                            if (extraRoomProd[i].ProductID == thisRes)
                                                            {
                                                                if (extraRoomProd[i].ResID == lastRes)
                                                                {
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    startRow++;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                if (GarletorCache.ReservationStatuses != null)
                                                {
                                                    foreach (GarletorReservationStatusModel rs in GarletorCache.ReservationStatuses)
                                                    {
                                                        if (resStatID == rs.ReservationStatusID)
                                                        {
                                                            if (roomLength <= 0)
                                                            {
                                                                roomLength = 1;
                                                            }

                                                            for (int loop = 0; loop < roomLength; loop++)
                                                            {
                                                                mExcelView.setCellFontColor(startRow, roomStart + loop, rs.FontColor);
                                                                mExcelView.setCellColor(startRow, roomStart + loop, rs.FillColor);
                                                                strResID = Adult.ToString();
                                                                if (children > 0)
                                                                {
                                                                    strResID = strResID + " | " + children.ToString();
                                                                }
                                                                mExcelView.setCellFormatText(startRow, roomStart + loop);
                                                                mExcelView.setCellValue(startRow, roomStart + loop, strResID);
                                                                mExcelView.setCellBordersThin(startRow, roomStart + loop, System.Drawing.Color.Black);
                                                                mExcelView.setCellAlignment(startRow, roomStart + loop, XLDrawingHorizontalAlignment.Center);
                                                                mBottomRepTotals = addReportTotal(roomStart + loop - 2, Adult, children, mBottomRepTotals);
                                                                // Same tag choice as in the loop: the product id for
                                                                // 24-hour rooms, and partDayRowTag for the others.
                                                                btmTotals = addReportTotal((p24Hours ? thisRes : partDayRowTag(thisRes, lastRes, extraRoomProd)), Adult, children, btmTotals);
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Same row skip for other rooms as in the loop,
                                                // matching the layout's recCount.
                                                startRow += p24Hours ? 1 : Math.Max(1, extraRoomProd.Count(r => r.ProductID == pr.ProductID));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Wraps text on every room row of the block, separators included.
            for (int loop = neededRow; loop <= endRow; loop++)
            {
                mExcelView.setRowWrapText(loop);
            }

            // Borders: the two header rows over the day and totals columns, the two room columns
            // from the second header row down, the totals column beside the room rows, and the
            // whole totals row.
            mExcelView.setBordersThin(neededRow - 2, 3, neededRow - 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(neededRow - 1, 1, endRow, 2, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(neededRow, mReportColumns + 1, endRow, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            mExcelView.setBordersThin(endRow + 1, 1, endRow + 1, mReportColumns + 1, Color.Black, ClosedXML.BorderSide.All);
            // "Total" heads the totals column on the first header row and labels column 1 of the
            // totals row.
            mExcelView.setCellValue(neededRow - 2, mReportColumns + 1, "Total");
            mExcelView.setCellValue(endRow + 1, 1, "Total");

            //write bottom totals
            for (int loop = 2; loop < mReportColumns; loop++)
            {
                // Index loop is written to column loop + 1, so index 2 (tag 1) fills column 3, the
                // first day, and index 32 fills column 33.
                mExcelView.setCellFormatText(endRow + 1, loop + 1);
                mExcelView.setCellValue(endRow + 1, loop + 1, mBottomRepTotals[loop].Adults.ToString() + " | " + mBottomRepTotals[loop].Children.ToString());
            }

            //the totals
            short TotAdults = 0;
            // The grand totals are summed from the per-row entries.
            short TotChildren = 0;

            //calc the right column totals
            for (int loop = neededRow; loop <= endRow; loop++)
            {
                // btmTotals[loop - neededRow] is the entry for that row. This relies on the layout
                // adding exactly one entry per row.
                TotAdults = (short)(TotAdults + btmTotals[loop - neededRow].Adults);
                TotChildren = (short)(TotChildren + btmTotals[loop - neededRow].Children);

                mExcelView.setCellFormatText(loop, mReportColumns + 1);
                mExcelView.setCellValue(loop, mReportColumns + 1, btmTotals[loop - neededRow].Adults.ToString() + " | " + btmTotals[loop - neededRow].Children.ToString());
            }

            //write
            mExcelView.setCellFormatText(endRow + 1, mReportColumns + 1);
            // The grand total goes in the totals column of the totals row.
            mExcelView.setCellValue(endRow + 1, mReportColumns + 1, TotAdults.ToString() + " | " + TotChildren.ToString());
            mExcelView.setRowFontBold(endRow + 1);
            // The whole totals column is made bold and centred, header and separator rows
            // included.
            mExcelView.setColFontBold(mReportColumns + 1);
            mExcelView.setColAlignment(mReportColumns + 1, XLDrawingHorizontalAlignment.Center);
            mExcelView.setRowAlignment(endRow + 1, XLDrawingHorizontalAlignment.Center);
            // Puts the "Total" label back to the left after the row was centred.
            mExcelView.setCellAlignment(endRow + 1, 1, XLDrawingHorizontalAlignment.Left);

            // Leaves mRow on the totals row. The caller moves on from there.
            mRow = endRow + 1;

        }

        /// <summary>
        /// Adds the guests to the first entry whose TagID equals pTagID and returns the same list.
        /// A null list comes back as null. If no tag matches, or for entries after the first
        /// duplicate tag, nothing changes.
        /// </summary>
        private List<ReportTotal> addReportTotal(int pTagID, short pAdults, short pChildren, List<ReportTotal> pTotals)
        {
            //do checks
            if (pTotals == null)
            {
                return pTotals;
            }

            //cycle through totals
            for (int loop = 0; loop < pTotals.Count; loop++)
            {
                if (pTotals[loop].TagID == pTagID)
                {
                    ReportTotal tmpTotal = new ReportTotal();
                    // The List indexer returns a copy of the struct, so the entry is read, changed
                    // and stored back. Changing the copy alone would not reach the list.
                    tmpTotal = pTotals[loop];
                    tmpTotal.Adults += pAdults;
                    tmpTotal.Children += pChildren;
                    pTotals[loop] = tmpTotal;
                    break;
                }
            }

            return pTotals;
        }

        /// <summary>
        /// Returns the row-total tag of a part-day stay. A same-day booking has its own entry,
        /// and any other stay sits on the room's first row.
        /// </summary>
        private int partDayRowTag(int pProductID, int pResID, List<RoomReservations> pExtra)
        {
            int firstTag = pProductID;
            // Scans from the end, so after the loop firstTag holds this room's earliest entry. For
            // a room 7 with entries for ids 40 and 52: id 52 returns 52, id 60 returns 40, and a
            // room with no entries returns 7. These are the tags the layout gave that room's rows.
            for (int i = pExtra.Count - 1; i >= 0; i--)
            {
                if (pExtra[i].ProductID == pProductID)
                {
                    if (pExtra[i].ResID == pResID)
                    {
                        return pResID;
                    }
                    firstTag = pExtra[i].ResID;
                }
            }
            return firstTag;
        }

        /// <summary>
        /// Returns the count of weeks in the year up to the selected date
        /// </summary>
        /// <param name="pSelectedDate"></param>
        /// <returns></returns>
        private int calcWeek(DateTime pSelectedDate)
        {
            int FirstMonYear = 0;
            int WeekCount = 0;

            int DayOfYear = pSelectedDate.DayOfYear;
            FirstMonYear = firstMondayOfYear(pSelectedDate);
            // Days before the first Monday give 0.
            if (DayOfYear >= FirstMonYear)
            {
                // Integer division. For a year whose first day is a Wednesday, firstMondayOfYear
                // returns 5, so day 40 gives (40 + 5) / 7 = 6.
                WeekCount = (DayOfYear + FirstMonYear) / 7;
            }

            return WeekCount;
        }

        /// <summary>
        /// Find the First Monday in the Year
        /// </summary>
        /// <param name="pSelectedDate"></param>
        /// <returns></returns>
        private int firstMondayOfYear(DateTime pSelectedDate)
        {
            // Day-of-year number of the first Monday, or 1 when the year starts on a Monday.
            int FirstMonday = 1;
            DateTime tmpDate = new DateTime(pSelectedDate.Year, 1, 1);

            if (tmpDate.DayOfWeek != DayOfWeek.Monday)
            {
                // DayOfWeek counts Monday as 1, so a year starting on a Wednesday (3) gives 8 - 3
                // = 5.
                FirstMonday = (8 - (int)tmpDate.DayOfWeek);
            }

            return FirstMonday;
        }

        /// <summary>
        /// Guest sums for one tag. In mBottomRepTotals the tag is a day column number minus 2. In
        /// the per-row list it is a product id, a reservation id, or -1 for a separator.
        /// </summary>
        private struct ReportTotal
        {
            public int TagID;
            public short Adults;
            public short Children;
        }

        /// <summary>
        /// One same-day booking of a part-day room: the room's product id, and the reservation id
        /// that tags its row total.
        /// </summary>
        private struct RoomReservations
        {
            public int ProductID;
            public int ResID;
        }
    }
}
