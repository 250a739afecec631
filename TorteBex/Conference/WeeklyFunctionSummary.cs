using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Conference
{
    public class WeeklyFunctionSummary
    {
        // Record to hold the details of each venue and it's booking
        private struct venDetail
        {
            public int prodID;
            public int resID;
            public string name;
            public string pax;
            public string user;
            public DateTime date;
            public string startTime;
            public string endTime;
        }

        private ClosedXML mExcelView;
        private int mRow;
        private int mCol;
        private DateTime mStartDate;
        private bool mInclOutOfService;

        public async Task<ReportModel> WeeklyFunctionSummaryReport(DateTime pStartDate, bool pInclOutOfService)
        {
            mInclOutOfService = pInclOutOfService;

            // Populate the report header and description
            mStartDate = pStartDate.Date;
            System.Collections.Generic.List<string> description = new System.Collections.Generic.List<string>();
            string header = "Weekly Function Summary";
            description.Add("This report gives an overview of all conference reservations in the user specified week (7 days).");
            description.Add("It shows the conference venues, on which days there is an existing reservation as well as the name of the bookings and the pax.");

            // Create the new report
            mExcelView = new ClosedXML("Weekly Function Summary");
            mRow = 1; mCol = 1;

            await Func();


            // Save Report
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }

        private async Task Func()
        {
            int lReservationID = -1;
            int lConfTypeID = -1;
            string lPax = "";
            int lDiffDate = 0;

            // List to hold all the venue bookings found within the user specified start and end date
            List<venDetail> venueBookings = new List<venDetail>();

            // Query to get the all the venue bookings for the user specified start date until the 7th day after that.
            string lSql = "SELECT ProductID,Conf_ReservationID,Adults," +
                          "(SELECT TOP 1 Responsible_UserID FROM SdReservations Rb WITH (NOLOCK) " +
                          "WHERE Rb.Conf_ReservationID=Ra.Conf_ReservationID " +
                          "AND Rb.IsConference=" +
                          DatabaseHandler.SQLBoolean(true) +
                          " AND Rb.IsConfRoom <>" +
                          DatabaseHandler.SQLBoolean(true) +
                          " AND Rb.ReservationStatusID<>" +
                          (int)DefaultReservationStatus.OutOfService + ")," +
                          "DateArrival,DateDepart," +
                          "(select ConferenceTypeID from sdreservations WITH (NOLOCK) where reservationID=Ra.Conf_ReservationID),Ra.ReservationStatusID,StartTime,EndTime FROM SdReservations Ra WITH (NOLOCK) " +
                          "WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) +
                          " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(true) +
                          (!mInclOutOfService ? " AND Ra.ReservationStatusID <> " + (int)DefaultReservationStatus.OutOfService : "") +
                          " AND DateDepart>=@DateArrivalStart AND DateArrival<=@DateArrivalEnd";

            List<DBParam> lParams = new List<DBParam>();
            DBParam lParam;

            // Set the start and end dates for the reservation...between start date and 7 days from the start date is inclusive
            lParam = new DBParam();
            lParam.Name = "@DateArrivalStart";
            lParam.DBType = DbType.DateTime;
            lParam.Value = (object)mStartDate.Date;
            lParams.Add(lParam);

            lParam = new DBParam();
            lParam.Name = "@DateArrivalEnd";
            lParam.DBType = DbType.DateTime;
            // The end is the sixth day after the start, so the week is seven inclusive days, e.g.
            // a start on the 1st covers the 1st to the 7th.
            lParam.Value = (object)mStartDate.Date.AddDays(6);
            lParams.Add(lParam);

            DataTable lDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSql, lParams));

            // One struct is reused for every row; because venDetail is a value type, each Add
            // below stores a separate copy, so changing it to a class would make every entry share
            // the last values.
            venDetail ven = new venDetail();

            foreach (DataRow row in lDataTable.Rows)
            {
                ven.prodID = DBUtils.SQLObjectGetId(row[0]);
                lReservationID = DBUtils.SQLObjectGetId(row[1]);
                lConfTypeID = DBUtils.SQLObjectGetId(row[6]);

                // Out-of-service rows carry -1 as the reference so the grid prints an empty cell
                // instead of "Ref No - ", and their name is the fixed text "Out of Service".
                ven.resID = DBUtils.SQLObjectGetId(row[7]) == (int)DefaultReservationStatus.OutOfService ? -1 : lReservationID;
                ven.name = DBUtils.SQLObjectGetId(row[7]) == (int)DefaultReservationStatus.OutOfService ? "Out of Service" : await SdhReservation.GetConferenceName(lReservationID);
                ven.pax = "";
                ven.startTime = DBUtils.SQLObjectGetString(row[8]);
                ven.endTime = DBUtils.SQLObjectGetString(row[9]);

                // Pax and conference type are filled only for real bookings; out-of-service rows
                // keep the empty pax set just above.
                if (DBUtils.SQLObjectGetId(row[7]) != (int)DefaultReservationStatus.OutOfService)
                {
                    // A null adult count leaves the pax empty; the check below decides
                    // whether the conference type name is appended to the count.
                    lPax = DBUtils.SQLObjectGetString(row[2]) != null ? Convert.ToInt16(row[2]).ToString() : "";
                    if (DBUtils.SQLObjectGetString(row[2]) != null)
                    {
                        lPax = lPax + " - " + SdlConferenceType.GetConferenceTypeNameFromID(lConfTypeID);
                    }

                    ven.pax = lPax;
                }

                // A null responsible user shows as "Unknown"; otherwise the id is turned into a
                // first and last name.
                ven.user = DBUtils.SQLObjectGetString(row[3]) == null ? "Unknown" : SdlUser.GetUserFirstLastName(DBUtils.SQLObjectGetId(row[3]));

                // Get the difference between the reservation start date and end date
                lDiffDate = (DBUtils.SQLObjectGetDateTime(row[5]).Date - DBUtils.SQLObjectGetDateTime(row[4]).Date).Days;

                // Loop over each date from the reservation start date until the reservation end date
                for (int x = 0; x <= lDiffDate; x++)
                {
                    // A booking spanning several days is expanded into one entry per day, e.g.
                    // arrival on the 3rd and departure on the 5th gives entries for the 3rd, 4th
                    // and 5th, each later clipped to the week.
                    ven.date = DBUtils.SQLObjectGetDateTime(row[4]).AddDays(x).Date;

                    // Add venue booking to the list if date is between the user specified start date and 7 days from the specified start date
                    if (ven.date >= mStartDate && ven.date <= mStartDate.AddDays(6))
                        venueBookings.Add(ven);
                }
            }

            if (venueBookings.Count > 0)
            {
                mExcelView.setPageOrientation(true);

                // List to hold only the venues or products
                List<SdhProductModel> confProducts = SdlCache.Products.Where(P => (P.IsActive && SdhProduct.IsConference(P.ProductID))).ToList();

                // Variable that will represent each day in our report, starting from the user specified date
                DateTime currentDate = Convert.ToDateTime(mStartDate);

                // Add the report headers
                int j;
                // The loop runs from -1, but only the j == -1 pass writes anything, so this builds
                // just the single header row.
                for (j = -1; j < confProducts.Count; j++)
                {
                    for (int k = 1; k < 9; k++)
                    {
                        mCol = k;

                        // Check if we are building the header
                        if (j == -1)
                        {
                            // Check if we are building the venue column
                            if (k == 1)
                            {
                                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                                mExcelView.setColWidth(mCol, 18);
                                mExcelView.setCellValue(mRow, mCol, "Venue / Date");
                                mExcelView.setBorderOutside(mRow, mCol, mRow, mCol, Color.Black);
                                mExcelView.addRowToColumnHeadersRange(mRow);
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setColFontBold(mCol);
                            }
                            else
                            {
                                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                                // Columns 2 to 8 hold the seven days, so k - 2 gives offsets 0 to
                                // 6 from the start date.
                                mExcelView.setCellValue(mRow, mCol, currentDate.AddDays(k - 2).ToString());
                                mExcelView.setBorderOutside(mRow, mCol, mRow, mCol, Color.Black);
                                mExcelView.setColWidth(mCol, 18);
                            }
                        }
                    }
                }

                // Body rows start directly below the header row.
                mRow++;

                int rowCnt = mRow;                  // Represents the first row used by the current venue
                int highestMaxRowCnt = 0;           // Represents the row after the last row used so far

                // Building the body of the report
                for (j = 0; j < confProducts.Count; j++)
                {
                    // Go back to the same date so as to go thru the first row of each venue
                    currentDate = Convert.ToDateTime(mStartDate);

                    // Start the current venue below the rows used by the previous venues
                    if (highestMaxRowCnt > 0)
                        rowCnt = highestMaxRowCnt;

                    // Go thru the venue column and the 7 dates for each venue
                    for (int m = 1; m < 9; m++)
                    {
                        mCol = m;
                        mRow = rowCnt;
                        
                        // Building the products / venue
                        if (mCol == 1)
                        {
                            mExcelView.setCellValue(mRow, mCol, confProducts[j].Description);
                        }
                        else
                        {
                            // Get the bookings for the current venue based on the specified date
                            List<venDetail> venueBooks = venueBookings.Where(B => (B.prodID == confProducts[j].ProductID && B.date.Date == currentDate.Date)).OrderBy(B => Convert.ToDateTime(B.startTime)).ToList();

                            // Check if there is any venue booking
                            if (venueBooks.Count > 0)
                            {
                                // Each booking takes five rows: reference, name, pax, user and
                                // times.
                                for (int k = 0; k < venueBooks.Count; k++)
                                {
                                    ven = venueBooks[k];


                                    int stRow = mRow;

                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, ven.resID < 0 ? "" : "Ref No - " + ven.resID.ToString());
                                    mRow++;

                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellFormatText(mRow, mCol);
                                    mExcelView.setCellValue(mRow, mCol, ven.name);
                                    mRow++;

                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, ven.pax);
                                    mRow++;

                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, ven.user);
                                    mRow++;

                                    mExcelView.setRowWrapText(mRow);
                                    mExcelView.setCellValue(mRow, mCol, ven.startTime + " - " + ven.endTime);

                                    // The first booking of a day gets no inner box; its outline
                                    // comes from the venue border drawn after the loop.
                                    if (k != 0 && k < venueBooks.Count)
                                        mExcelView.setBorderOutside(stRow, mCol, mRow, mCol, Color.Black);

                                    mRow++;
                                }
                            }
                            else
                            {
                                // An empty day still reserves five rows, so every venue is at
                                // least one booking tall.
                                mRow = mRow + 5;
                            }

                            if (mRow > highestMaxRowCnt)
                                highestMaxRowCnt = mRow;

                            currentDate = currentDate.AddDays(1);
                        }
                    }

                    // Draw the borders around the rows used by the current venue
                    if (highestMaxRowCnt > rowCnt)
                    {
                        // Borders are drawn for columns 1 to 9, one column past the seven date
                        // columns.
                        for (int k = 1; k < 10; k++)
                        {
                            mExcelView.setBorderOutside(rowCnt, k, highestMaxRowCnt - 1, k, Color.Black);
                        }
                    }
                }
            }
        }
    }
}
