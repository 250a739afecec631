/*
 * Builds a spreadsheet report that compares reservation figures for three consecutive months and
 * for a full calendar year, each against the same period one year later. ThreeMonthForecastReport
 * turns a zero-based month and a year into the first and last day of the start month. It stores
 * them, with a new ClosedXML sheet, in instance fields, then awaits doThreeMonthForecast and
 * passes the sheet to Converter.ConvertFromExcel. doThreeMonthForecast writes three heading rows
 * and then runs one SQL query per period column. For each active reservation type it writes RN,
 * REV and ADR rows, followed by a block of totals and occupancy percentages. Both methods move the
 * shared row and column cursors mRow and mCol.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Data.SqlClient;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using ClosedXML.Excel;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Holds the sheet, cursors and start-month dates for one report run; doThreeMonthForecast
    /// relies on ThreeMonthForecastReport having set mExcelView, mStartDate and mEndDate first.
    /// </summary>
    public class ThreeMonthForecast
    {

        #region Class Fields

        /// <summary>
        /// Created fresh by ThreeMonthForecastReport for each run; every cell write in
        /// doThreeMonthForecast goes through it.
        /// </summary>
        private ClosedXML mExcelView = null;

        /// <summary>
        /// 1-based column cursor; the data loop uses its value to choose which period column
        /// receives values and whether the label columns are written.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// 1-based row cursor; it advances through the headings and each three-row block per
        /// reservation type, and is reset to the first data row for every period column.
        /// </summary>
        private int mRow = 1;

        /// <summary>
        /// First day of the first forecast month; the per-column query dates and the month and year
        /// headings are all offsets from it.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Last day of the start month; shifted by months and years for the monthly columns and
        /// then snapped back to a month end.
        /// </summary>
        private DateTime mEndDate;

        #endregion

        #region Methods

        /***************************************************************
        * Public Methods                                               *
        ***************************************************************/
        public async Task<ReportModel> ThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
        {
            // The incoming month is zero-based, so 0 becomes January; after the increment it must
            // be 1 to 12 for the DateTime constructor, and any value of 0 or below falls back to
            // the current month.
            pMonthID++;
            int mThreeMonthForcastYear =  pYear;
            this.mStartDate = pMonthID > 0 ? new DateTime(mThreeMonthForcastYear, pMonthID, 1) : new DateTime(Methods.GetCurrentDate().Year, Methods.GetCurrentDate().Month, 1);
            // DaysInMonth gives the last calendar day, e.g. February 2024 gives 29, so mEndDate is
            // 29 Feb 2024.
            this.mEndDate = new DateTime(this.mStartDate.Year, this.mStartDate.Month, DateTime.DaysInMonth(this.mStartDate.Year, this.mStartDate.Month));

            List<string> description = new List<string>();
            string header = "Three Month Forecast";
            description.Add("Three Month Forecast");
            description.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
            description.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
            description.Add("Include " + (pPackage ? "Package Rate" : "Net Room Rate"));

            // Must exist before doThreeMonthForecast runs, because that method writes straight
            // into this field.
            this.mExcelView = new ClosedXML("Three Month Forecast");

            await doThreeMonthForecast(pPackage, mThreeMonthForcastYear);

            // The range handed over runs from the start date to the first day of the third month,
            // e.g. 1 Mar to 1 May.
            return Converter.ConvertFromExcel(mExcelView, header, description, this.mStartDate, this.mStartDate.AddMonths(2));
        }

        /***************************************************************
        * doThreeMonthForecast                                         *
        ***************************************************************/
        private async Task doThreeMonthForecast(bool pPackage, int mThreeMonthForcastYear)
        {
            // Any failure is rethrown as a new Exception carrying the same message, with the
            // original as its inner exception.
            try
            {
                //page and margin configuration
                mExcelView.setPageOrientation(true);
                mExcelView.SetMargins(0.3, 0.3, 0.3, 0.3);

                //column alignment
                mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(4, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(10, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(13, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(15, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColAlignment(16, XLDrawingHorizontalAlignment.Right);

                //set data center
                mExcelView.setCellAlignment(1, 6, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellAlignment(3, 6, XLDrawingHorizontalAlignment.Center);

                //Months headings
                int monthRow = mRow;
                //months
                mExcelView.setRowHeight(mRow, 15);
                // Each month name spans three columns (3–5, 6–8, 9–11): two data columns plus a
                // spacer column, which later gets a right border.
                mExcelView.mergeAndAlign(mRow, 3, mRow, 5, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 3, this.mStartDate.ToString("MMMM"));
                mExcelView.setCellValue(mRow, 5, " ");
                mExcelView.mergeAndAlign(mRow, 6, mRow, 8, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 6, this.mStartDate.AddMonths(1).ToString("MMMM"));
                mExcelView.setCellValue(mRow, 8, " ");
                mExcelView.mergeAndAlign(mRow, 9, mRow, 11, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                mExcelView.setCellValue(mRow, 9, this.mStartDate.AddMonths(2).ToString("MMMM"));
                mExcelView.setCellValue(mRow, 11, " ");
                mExcelView.mergeAndAlign(mRow, 12, mRow, 13, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                // The year block spans only columns 12–13 because no spacer follows the last data
                // pair.
                mExcelView.setCellValue(mRow, 12, "Year");

                //years
                mRow++;
                mExcelView.setRowFontBold(mRow);
                // Each month block has a base-year column and a next-year column, matching the
                // inner loop in which inx2 = 1 adds one year to the query dates.
                mExcelView.setCellValue(mRow, 3, mThreeMonthForcastYear.ToString());
                mExcelView.setCellValue(mRow, 4, (mThreeMonthForcastYear + 1).ToString());
                mExcelView.setCellValue(mRow, 6, this.mStartDate.AddMonths(1).Year.ToString());
                mExcelView.setCellValue(mRow, 7, this.mStartDate.AddMonths(1).AddYears(1).Year.ToString());
                mExcelView.setCellValue(mRow, 9, this.mStartDate.AddMonths(2).Year.ToString());
                mExcelView.setCellValue(mRow, 10, this.mStartDate.AddMonths(2).AddYears(1).Year.ToString());
                mExcelView.setCellValue(mRow, 12, mThreeMonthForcastYear.ToString());
                mExcelView.setCellValue(mRow, 13, (mThreeMonthForcastYear + 1).ToString());

                //Columns
                mRow++;
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColFormatText(mCol);
                mExcelView.setRowHeight(mRow, 15);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Market Group");

                // The post-increment leaves mCol at 2, but it is set back to 1 before the data
                // loop.
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setCellValue(mRow, 3, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 4, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, 6, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 7, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, 9, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 10, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);

                mExcelView.setCellValue(mRow, 12, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, 13, "Actual");
                mExcelView.setCellAlignment(mRow, 4, XLDrawingHorizontalAlignment.Center);

                // Underlines the heading rows across columns 1–15 so that the data starts on the
                // next row.
                mExcelView.setBordersThin(mRow, 1, mRow, 15, Color.Black, ClosedXML.BorderSide.Bottom);
                mRow++;

                //set marketGroup text once
                Boolean marketGroupTextSet = false;

                // The first data row; every period column starts writing from here, so all columns
                // line up row for row.
                int startRow = mRow;

                mCol = 1;

                // inx 0–2 are the three months and inx 3 is the whole calendar year; inx2 0 is the
                // base year and 1 is the following year, giving eight period columns in all
                // (3,4,6,7,9,10,12,13).
                for (int inx = 0; inx < 4; inx++)
                {
                    for (int inx2 = 0; inx2 < 2; inx2++)
                    {
                        List<DBParam> parameterList = new List<DBParam>();
                        DBParam dbParam;
                        decimal revenue = 0;
                        // Every counter is reset for each period column, so the totals in the
                        // statistics rows cover that single period only.
                        int numberOfRooms = 0;
                        decimal totalRevenue = 0;
                        int totalRoomNights = 0;
                        int complimentary = 0;
                        int guests = 0;
                        int nonDedRooms = 0;
                        int rooms = 0;
                        int dblOcc = 0;
                        DateTime tStartDate;
                        DateTime tEndDate;

                        if (inx < 3)
                        {
                            tStartDate = this.mStartDate.AddYears(inx2).AddMonths(inx);
                            tEndDate = this.mEndDate.AddYears(inx2).AddMonths(inx);
                            // The end date is snapped to a month end because shifting 30 Apr by
                            // one month gives 30 May; this recomputes it as 31 May. A February in
                            // a leap year is handled the same way.
                            tEndDate = new DateTime(tEndDate.Year, tEndDate.Month, DateTime.DaysInMonth(tEndDate.Year, tEndDate.Month));
                        }
                        else
                        {
                            // For the year column the range is 1 Jan to 31 Dec of the start
                            // month's year, moved one year forward when inx2 is 1.
                            tStartDate = new DateTime(this.mStartDate.Year, 1, 1).AddYears(inx2);
                            tEndDate = new DateTime(this.mStartDate.Year, 12, 31).AddYears(inx2);
                        }

                        dbParam = new DBParam();
                        dbParam.Name = "@StartDate";
                        dbParam.DBType = System.Data.DbType.DateTime;
                        dbParam.Value = tStartDate;
                        parameterList.Add(dbParam);

                        dbParam = new DBParam();
                        dbParam.Name = "@EndDate";
                        dbParam.DBType = System.Data.DbType.DateTime;
                        dbParam.Value = tEndDate;
                        parameterList.Add(dbParam);

                        // complimentary is inside rev
                        string roomsSold = " AND NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID <> 5 AND IsConference=" + DatabaseHandler.SQLBoolean(false);
                                    
                        StringBuilder sqlQuerySb = new StringBuilder();
                        sqlQuerySb.Append("SELECT SR.Description,");
                        // Revenue adds up the transactions for this reservation type on product
                        // type 0, with ProductID above 1, not cancelled, for the active venue, and
                        // with DateEffective inside the period. When pPackage is true, only rows
                        // with a package rate name are counted.
                        sqlQuerySb.Append("(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID = SdReservations.ReservationID INNER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID INNER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID " +
                                    "WHERE GarletorProductTypes.ProductTypeType = 0 AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID > 1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID <> 5 " +
                                    "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate " + (pPackage ? "AND SdTransactions.Package_RateNameID IS NOT NULL" : "") + " AND SdReservations.IsConference= " + DatabaseHandler.SQLBoolean(false) + " AND ReservationTypeID = SR.ReservationTypeID) AS 'Revenue',");
                        // Room nights clip each stay to the period. Example: for 1–31 Mar,
                        // arriving 28 Feb and leaving 3 Mar counts 2 nights (from 1 Mar); arriving
                        // 30 Mar and leaving 2 Apr is capped at 1 Apr and also counts 2. ISNULL
                        // turns an empty result into 0.
                        sqlQuerySb.Append("(SELECT ISNULL(SUM((DATEDIFF(DAY,(CASE WHEN (DateArrival < @StartDate) THEN (@StartDate) ELSE (DateArrival) END),(CASE WHEN (DateDepart > DATEADD(DAY,1,@EndDate)) THEN (DATEADD(DAY,1,@EndDate)) ELSE (DateDepart) END)))),0) FROM SdReservations WITH (NOLOCK) WHERE DateArrival <= @EndDate AND DateDepart >= @StartDate AND ReservationTypeID = " + "SR.ReservationTypeID" + roomsSold + ") AS 'Room Nights',");
                        // Multiplies adults plus the three child counts by the clipped nights and
                        // skips products whose type is ProductTypeType 2. The result is read as
                        // the guest figure.
                        sqlQuerySb.Append("(SELECT ISNULL(SUM((Adults + Child1 + Child2 + Child3) * (DATEDIFF(DAY,(CASE WHEN (DateArrival < @StartDate) THEN (@StartDate) ELSE (DateArrival) END),(CASE WHEN (DateDepart > DATEADD(DAY,1,@EndDate)) THEN (DATEADD(DAY,1,@EndDate)) ELSE (DateDepart) END)))),0) FROM SdReservations WITH (NOLOCK) WHERE DateArrival <= @EndDate AND DateDepart >= @StartDate" + roomsSold + " AND ReservationTypeID = " + "SR.ReservationTypeID " + "AND ProductID NOT IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType = 2))) AS 'total children', ");
                        // Non-deduct rooms use their own filter, status ID 0, not the roomsSold
                        // filter, so conference reservations are not excluded here.
                        sqlQuerySb.Append("(SELECT ISNULL(SUM((DATEDIFF(DAY,(CASE WHEN (DateArrival < @StartDate) THEN (@StartDate) ELSE (DateArrival) END),(CASE WHEN (DateDepart > DATEADD(DAY,1,@EndDate)) THEN (DATEADD(DAY,1,@EndDate)) ELSE (DateDepart) END)))),0) FROM SdReservations WITH (NOLOCK) WHERE DateArrival <= @EndDate AND DateDepart >= @StartDate AND ReservationStatusID = 0 AND NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND ReservationTypeID = " + "SR.ReservationTypeID " + "AND ProductID NOT IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType = 2))) AS 'non-ded rooms',");
                        // Counts active products of ProductTypeType 0. It does not depend on the
                        // dates or the reservation type, so every row carries the same value.
                        sqlQuerySb.Append("(SELECT COUNT(*) FROM sdlproducts WITH (NOLOCK) WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND producttypeid in (SELECT Producttypeid FROM sdlproducttypes WITH (NOLOCK) WHERE sdlproducts.producttypeid = sdlproducttypes.producttypeid AND sdlproducttypes.ProductTypeType = 0)) AS 'total Rooms',");
                        // Clipped nights for reservations with more than one occupant; this feeds
                        // the double-occupancy percentage.
                        sqlQuerySb.Append("(SELECT ISNULL(SUM((DATEDIFF(DAY,(CASE WHEN (DateArrival < @StartDate) THEN (@StartDate) ELSE (DateArrival) END),(CASE WHEN (DateDepart > DATEADD(DAY,1,@EndDate)) THEN (DATEADD(DAY,1,@EndDate)) ELSE (DateDepart) END)))),0) FROM SdReservations WITH (NOLOCK) WHERE DateArrival <= @EndDate AND DateDepart >= @StartDate AND ((Adults + Child1 + Child2 + Child3) > 1) AND ReservationTypeID = " + "SR.ReservationTypeID" + roomsSold + ") AS 'dbl OCC'");

                        sqlQuerySb.Append(" FROM GarletorReservationTypes SR WITH (NOLOCK)");
                        sqlQuerySb.Append("WHERE SR.IsActive = " + DatabaseHandler.SQLBoolean(true));
                        // Rows come back sorted by description, and this order is what keeps each
                        // reservation type on the same sheet rows in all eight columns.
                        sqlQuerySb.Append("ORDER BY SR.Description");

                        // The two date parameters carry the period bounds into every
                        // @StartDate/@EndDate reference in the subqueries.
                        DataSet dataSet = await HelperClass.GetDataSet2(sqlQuerySb.ToString(), parameterList);

                        if (dataSet != null)
                        {
                            foreach (DataTable dt in dataSet.Tables)
                            {
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        var dr = dt.Rows[i];

                                        // mCol is 1 only on the first column pass and becomes 3
                                        // after the labels are written, so the name and the
                                        // RN/REV/ADR labels are written for each type in the first
                                        // column only. Later columns start at 4 or more and skip
                                        // this block.
                                        if ((mCol == 3) || mCol == 1)
                                        {
                                            mCol = 1;
                                            mExcelView.setCellFontBold(mRow, mCol);
                                            mExcelView.setCellValue(mRow, mCol, BelraBex.DBUtils.SQLObjectGetString(dr[0]));
                                            mCol++;

                                            mExcelView.setCellFontBold(mRow, mCol);
                                            mExcelView.setCellFontBold(mRow + 1, mCol);
                                            mExcelView.setCellFontBold(mRow + 2, mCol);

                                            mExcelView.setCellValue(mRow, mCol, "RN");
                                            // Rows mRow+1 and mRow+2 hold revenue and average
                                            // rate, so they get a two-decimal format.
                                            mExcelView.setRowFormat(mRow + 1, "0.00");
                                            mExcelView.setCellValue(mRow + 1, mCol, "REV");
                                            mExcelView.setRowFormat(mRow + 2, "0.00");
                                            mExcelView.setCellValue(mRow + 2, mCol, "ADR");
                                            mCol++;
                                        }

                                        revenue = BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                                        // Column order follows the SELECT list: 1 revenue, 2 room
                                        // nights, 3 guests, 4 non-deduct, 5 total rooms, 6 double
                                        // occupancy.
                                        numberOfRooms = BelraBex.DBUtils.SQLGetObjectZeroId(dr[2]);

                                        totalRevenue += revenue;
                                        totalRoomNights += numberOfRooms;

                                        // Complimentary takes the room nights of the type whose
                                        // description is exactly "Complimentary"; if no such type
                                        // exists it stays 0.
                                        if (BelraBex.DBUtils.SQLObjectGetString(dr[0]) == "Complimentary")
                                        {
                                            complimentary = numberOfRooms;
                                        }

                                        guests += BelraBex.DBUtils.SQLGetObjectZeroId(dr[3]);
                                        nonDedRooms += BelraBex.DBUtils.SQLGetObjectZeroId(dr[4]);
                                        // Assigned rather than summed, because every row carries
                                        // the same room count.
                                        rooms = BelraBex.DBUtils.SQLGetObjectZeroId(dr[5]);
                                        dblOcc += BelraBex.DBUtils.SQLGetObjectZeroId(dr[6]);

                                        // Each type uses three rows: nights, revenue and average
                                        // rate. mRow ends three rows lower, ready for the next
                                        // type.
                                        mExcelView.setCellValue(mRow++, mCol, numberOfRooms);
                                        mExcelView.setCellValue(mRow++, mCol, revenue);
                                        // Example: revenue 1200 over 8 nights gives "150.00"; zero
                                        // nights gives "0.00" instead of dividing.
                                        mExcelView.setCellValue(mRow++, mCol, numberOfRooms > 0 ? (revenue / numberOfRooms).ToString("0.00") : "0.00");
                                    }
                                }
                            }
                        }

                        // Steps back onto the last ADR row written. With no rows returned, this
                        // lands one row above startRow.
                        mRow--;

                        int tempRow = mRow;

                        // The statistics labels and the separator border are written only once,
                        // during the first column pass. Their rows are tempRow+1 (heading) to
                        // tempRow+9.
                        if (!marketGroupTextSet)
                        {
                            mCol = 1;
                            mExcelView.setBordersThin(mRow, mCol, mRow, 15, Color.Black, ClosedXML.BorderSide.Bottom);
                            //Statistics
                            mRow++;
                            mExcelView.setRowHeight(mRow, 15);
                            mExcelView.setCellFontBold(mRow, mCol);
                            mExcelView.setCellValue(mRow++, mCol, "STATISTICS");
                            mExcelView.setCellValue(mRow++, mCol, "Total Occ. Rooms");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Total Room Revenue");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Average Rate");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Occupancy %");
                            mExcelView.setCellValue(mRow++, mCol, "No. of Guests");
                            mExcelView.setRowFormat(mRow, "0.00");
                            mExcelView.setCellValue(mRow++, mCol, "Dbl. Occupancy %");
                            mExcelView.setCellValue(mRow++, mCol, "Complimentary Rooms");
                            mExcelView.setCellValue(mRow++, mCol, "Non-Deduct Rooms");
                            // Restores the column for the first period's statistics values after
                            // the labels were written in column 1.
                            mCol = 3;
                            marketGroupTextSet = true;
                        }
                        // Skips the border row and the STATISTICS heading so that the values line
                        // up with the labels starting at tempRow+2.
                        mRow = tempRow + 2;

                        mExcelView.setCellValue(mRow++, mCol, totalRoomNights);
                        mExcelView.setCellValue(mRow++, mCol, totalRevenue.ToString("0.00"));
                        // Average rate is total revenue over total room nights, e.g. 45000 / 300 =
                        // "150.00"; it is "0.00" when there are no nights.
                        mExcelView.setCellValue(mRow++, mCol, System.Convert.ToDecimal(totalRoomNights) > 0 ? (System.Convert.ToDecimal(totalRevenue) / System.Convert.ToDecimal(totalRoomNights)).ToString("0.00") : "0.00");

                        decimal occ_dayled;
                        decimal doccDayled;

                        if (inx < 3)
                        {
                            // Occupancy % is room nights × 100 over rooms × days in the month.
                            // Example: 775 nights, 50 rooms, 31 days → 77500 / 1550 = 50.00. Both
                            // percentages are 0 when no rooms are counted.
                            occ_dayled = rooms > 0 ? (System.Convert.ToDecimal(totalRoomNights) * 100) / (System.Convert.ToDecimal(rooms) * System.Convert.ToDecimal(DateTime.DaysInMonth(tStartDate.Year, tStartDate.Month))) : 0;
                            doccDayled = rooms > 0 ? (System.Convert.ToDecimal(dblOcc) * 100) / (System.Convert.ToDecimal(rooms) * System.Convert.ToDecimal(DateTime.DaysInMonth(tStartDate.Year, tStartDate.Month))) : 0;
                        }
                        else
                        {
                            // The year column divides by 366 or 365 according to whether the
                            // period's year is a leap year.
                            if (DateTime.IsLeapYear(tStartDate.Year))
                            {
                                occ_dayled = rooms > 0 ? (System.Convert.ToDecimal(totalRoomNights) * 100) / (System.Convert.ToDecimal(rooms) * System.Convert.ToDecimal(366)) : 0;
                                doccDayled = rooms > 0 ? (System.Convert.ToDecimal(dblOcc) * 100) / (System.Convert.ToDecimal(rooms) * System.Convert.ToDecimal(366)) : 0;
                            }
                            else
                            {
                                occ_dayled = rooms > 0 ? (System.Convert.ToDecimal(totalRoomNights) * 100) / (System.Convert.ToDecimal(rooms) * System.Convert.ToDecimal(365)) : 0;
                                doccDayled = rooms > 0 ? (System.Convert.ToDecimal(dblOcc) * 100) / (System.Convert.ToDecimal(rooms) * System.Convert.ToDecimal(365)) : 0;
                            }
                        }

                        mExcelView.setCellValue(mRow++, mCol, occ_dayled.ToString("0.00"));
                        mExcelView.setCellValue(mRow++, mCol, guests);
                        mExcelView.setCellValue(mRow++, mCol, doccDayled.ToString("0.00"));
                        mExcelView.setCellValue(mRow++, mCol, complimentary);
                        // The last value leaves mRow unchanged, so mRow stays on the final
                        // statistics row for the border below.
                        mExcelView.setCellValue(mRow, mCol, nonDedRooms);

                        // Advances to the next period column. The spacer columns 5, 8 and 11 are
                        // caught below.
                        mCol++;

                        if (mCol == 5 || mCol == 8 || mCol == 11)
                        {
                            // A right border on the spacer column runs from the month heading row
                            // to the last statistics row and separates the month blocks.
                            mExcelView.setBordersThin(monthRow, mCol, mRow, mCol, Color.Black, ClosedXML.BorderSide.Right);

                            mCol++;
                        }

                        // Each period column writes again from the first data row, so all columns
                        // share the same row layout.
                        mRow = startRow;
                    }
                }

                // Leaves the column cursor at 1 once the loops end.
                mCol = 1;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
        #endregion

    }
}
