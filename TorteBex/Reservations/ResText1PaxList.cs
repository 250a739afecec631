/*
 * Builds a spreadsheet report listing, for each active market category and each day in a date
 * range, the reserved rooms, guest names and adult and child counts. The report method creates the
 * sheet, has printHeader write two header rows with a five-column block per day, and awaits
 * setReserVariable to load every qualifying reservation overlapping the range into mResers. It
 * then walks the categories and days, asking getResers for each category's guests on that day and
 * writing them down the day's block. The sheet, the reservation list and the mRow/mCol cursor are
 * instance fields shared by these methods, so the sheet must exist before printHeader runs.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    public class ResText1PaxList
    {
        ClosedXML mExcelView;
        List<ResInfo> mResers = new List<ResInfo>();
        List<int> mEmptyColumns = new List<int>();
        /// <summary>
        /// Current write position on the sheet; printHeader and the report loop both move it.
        /// </summary>
        int mCol, mRow;

        public async Task<ReportModel> ResText1PaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            // Deepest row reached by any day of the current category, so the next category starts
            // below the longest day's list.
            int mMaxRow = 0;
            int row;
            bool resFound = false;
            string header = SdlCache.ActiveVenue.ReservationText1 + " Pax List";
            description.Add("Generates a day by day overview of reservations between the user specified dates.");
            description.Add("Included are the reserved rooms, the names of the guests as well as the pax.");

            mExcelView = new ClosedXML(SdlCache.ActiveVenue.ReservationText1 + " Pax List");
            mRow = 1;
            mCol = 1;
            // Leaves mRow on the column-label row (row 2), where the venue's reservation text is
            // written next.
            printHeader(pStartDate, pEndDate);

            await setReserVariable(pStartDate, pEndDate);
            mExcelView.setColWidth(1, 25);
            mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow++, 1, SdlCache.ActiveVenue.ReservationText1);

            if (SdlCache.MarketCategories != null)
            {
                mMaxRow = 0;
                foreach (SdlMarketCategoryModel c in SdlCache.MarketCategories)
                {
                    if (c.IsActive)
                    {
                        mCol = 1;
                        // Example: a category starting at row 3 with three guests on day 0 and one
                        // on day 1 ends with mRow 4 but mMaxRow 6, so the next category starts at
                        // row 6 and does not overwrite day 0's rows.
                        if (mMaxRow > 0 && mMaxRow > mRow) { mRow = mMaxRow; }
                        row = mRow;
                        mExcelView.setCellValue(mRow, mCol++, c.Name);
                        resFound = false;
                        // Both dates are inclusive: the 1st to the 3rd gives three days. An end
                        // date before the start date writes no day columns.
                        for (int i = 0; i <= (pEndDate - pStartDate).Days; i++)
                        {
                            // Skips the day's narrow spacer column, so day 0 fills columns 3 to 6
                            // and day 1 fills 8 to 11, matching printHeader.
                            mCol++;
                            // Each day's list restarts on the category's first row, so the days
                            // sit side by side.
                            mRow = row;
                            foreach (ResInfo r in getResers(c.MarketCategoryID, pStartDate.AddDays(i)))
                            {
                                resFound = true;
                                mExcelView.setCellValue(mRow, mCol, r.Room);
                                mExcelView.setCellValue(mRow, mCol + 1, r.GuestName);
                                mExcelView.setCellValue(mRow, mCol + 2, r.Adults);
                                mExcelView.setCellValue(mRow++, mCol + 3, r.Children);
                                if (mRow > mMaxRow) { mMaxRow = mRow; }
                            }
                            mCol++;
                            mCol++;
                            mCol++;
                            mCol++;
                        }
                        // A category with no reservations still advances one row past its name
                        // line.
                        if (!resFound)
                        {
                            mRow++;
                        }
                        if (mRow > mMaxRow) { mMaxRow = mRow; }
                    }
                }
            }

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private void printHeader(DateTime pStartDate, DateTime pEndDate)
        {
            // Each day takes five columns: a narrow spacer, then Room, Guest, Ad and Ch. The date
            // sits on the current row above the Room column, and the labels sit on the row below.
            mCol = 2;
            mEmptyColumns = new List<int>();
            for (int i = 0; i <= (pEndDate - pStartDate).Days; i++)
            {
                mEmptyColumns.Add(mCol);

                mExcelView.setColWidth(mCol++, 2);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellFormat(mRow, mCol, "dd MMMM yyyy");
                mExcelView.setCellValue(mRow, mCol, pStartDate.AddDays(i).ToString("dd MMMM yyyy"));
                mExcelView.setRowFontBold(mRow + 1);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow + 1, mCol++, "Room");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow + 1, mCol++, "Guest");

                mExcelView.setColWidth(mCol, 3);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow + 1, mCol++, "Ad");

                mExcelView.setColWidth(mCol, 3);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow + 1, mCol++, "Ch");
            }
            mCol = 2;
            // The cursor moves down only one row, so the next write in the report method lands on
            // the label row.
            mRow++;
        }


        private async Task setReserVariable(DateTime pStartDate, DateTime pEndDate)
        {
            mResers = new List<ResInfo>();
            ResInfo listings;
            // Selects reservations whose stay overlaps the range (departure on or after the start,
            // arrival on or before the end) for the active venue, excluding inactive, conference,
            // no-show and temp-storage records and one status. Children is the sum of the three
            // child fields, and the guest name comes from a subquery on the shared contacts table.
            string sql = "SELECT SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3),SdReservations.ProductID,SdReservations.MarketCategoryID,(SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Is24Hours FROM SdReservations WITH (NOLOCK)  WHERE  SdReservations.DateDepart >= @DateArrival  AND SdReservations.DateArrival<= @DateDepart  AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID <> " + ((int)Infrastructure.Common.CustomEnum.ReservationStatus.SApSend).ToString();

            try
            {
                DBParam param;
                List<DBParam> paramList = new List<DBParam>();
                param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate;
                paramList.Add(param);

                param = new DBParam();
                param.Name = "@DateDepart";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                paramList.Add(param);

                // Rows are read by column position, so indexes 0 to 7 must follow the SELECT
                // list's order.
                DataSet resultData = await HelperClass.GetDataSet2(sql, paramList);
                foreach (DataRow r in HelperClass.GetDataSetTable(resultData).Rows)
                {
                    listings = new ResInfo();
                    // Where the helper returns -1 for the count, 0 is stored instead.
                    listings.Adults = (DBUtils.SQLObjectGetId(r[0]) != -1 ? Convert.ToInt16(r[0]) : 0);
                    listings.Children = (DBUtils.SQLObjectGetId(r[1]) != -1 ? Convert.ToInt16(r[1]) : 0);
                    listings.Room = SdhProduct.GetProductName(DBUtils.SQLObjectGetId(r[2]));
                    listings.MarketCategoryID = DBUtils.SQLObjectGetId(r[3]);
                    listings.GuestName = DBUtils.SQLObjectGetString(r[4]);
                    listings.Arrival = DBUtils.SQLObjectGetDateTime(r[5]);
                    listings.Departure = DBUtils.SQLObjectGetDateTime(r[6]);
                    listings.Is24Hour = DBUtils.SQLGetObjectBoolean(r[7]);

                    mResers.Add(listings);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message, keeping the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Example for a stay arriving Monday and departing Wednesday: a normal stay lists on
        /// Monday, Tuesday and Wednesday, while a 24-hour stay lists only on Monday and Tuesday.
        /// The comparisons use whole DateTime values, so time parts on either side affect the
        /// result.
        /// </summary>
        private List<ResInfo> getResers(int pMarketCategoryID, DateTime pDate)
        {
            List<ResInfo> resultList = new List<ResInfo>();
            foreach (ResInfo i in mResers)
            {
                if (i.MarketCategoryID == pMarketCategoryID)
                {
                    if (!i.Is24Hour)
                    {
                        if (i.Departure >= pDate && i.Arrival <= pDate)
                        {
                            resultList.Add(i);
                        }
                    }
                    else
                    {
                        if (i.Departure > pDate && i.Arrival <= pDate)
                        {
                            resultList.Add(i);
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Value type, so each list entry is a separate copy of the fields read from one result
        /// row.
        /// </summary>
        private struct ResInfo
        {
            public int Adults;
            public int Children;
            public int MarketCategoryID;
            public string Room;
            public string GuestName;
            public DateTime Arrival;
            public DateTime Departure;
            public bool Is24Hour;
        }


    }
}
