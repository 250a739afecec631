/*
 * Builds the stay-over group pax report: one section with four sticky columns (Date, Group Name,
 * Pax, RN), filled from a single SQL batch that loops day by day over the chosen period. For each
 * day the batch returns one result set listing every group with in-house reservations that day,
 * together with the group's guest count and reservation count. The rows are then walked in date
 * order to put a date header before each day, a Totals row after it, and Grand Totals at the end.
 * The ReportBuilder made in the constructor creates every column, row and cell for both methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;

namespace TorteBex.FrontDesk
{
    public class GroupPaxList
    {
        #region Declared

        private ReportBuilder mBuilder;

        #endregion
        #region Constructor

        public GroupPaxList()
        {
            mBuilder = new ReportBuilder();
        }

        #endregion
        #region Method

        /// <summary>
        /// Generates a ClosedXML Report
        /// </summary>
        /// <returns>Returns a Report containing Columns, Rows, Formatting and Styles.</returns>
        public async Task<ReportModel> GroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            // The description list holds the title line followed by the longer explanation.
            List<string> description = new List<string>();
            description.Add("Pax List Group (StayOvers)");
            description.Add("This report generates a list of all group pax numbers associated with Stay Over Reservations, that fall within the user specified time period.");

            ReportModel report = new ReportModel("Pax List Group (StayOvers)", new List<string>(), description, pStartDate, pEndDate, false);
            // The generation timestamp is stored as preformatted text: day first, 24-hour clock,
            // to the second.
            report.DateGenerated = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");
            ReportModel.Section paxList = mBuilder.NewSection();

            // Column order here fixes cell order everywhere: every row built below adds exactly
            // four cells in this Date, Group Name, Pax, RN order. The columns differ only in width
            // and alignment.
            ReportModel.Column col = mBuilder.NewColumn("Date", true, false, "", "", 0, 0, 100, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            paxList.Columns.Add(col);
            col = mBuilder.NewColumn("Group Name", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            paxList.Columns.Add(col);
            col = mBuilder.NewColumn("Pax", true, false, "", "", 0, 0, 75, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, null);
            col.Style.Sticky = true;
            paxList.Columns.Add(col);
            col = mBuilder.NewColumn("RN", true, false, "", "", 0, 0, 75, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, null);
            col.Style.Sticky = true;
            paxList.Columns.Add(col);

            // On a database failure this receives whatever rows were built before the exception
            // was logged.
            paxList.Rows.AddRange(await GetPaxListGroupReport(pStartDate, pEndDate));

            report.AddSection(paxList);
            return report;
        }

        /// <summary>
        /// Runs the day-by-day query and turns its rows into report rows with per-day subtotals and
        /// grand totals. Returns an empty list when nothing matches, and logs rather than throws on
        /// failure.
        /// </summary>
        private async Task<List<ReportModel.Row>> GetPaxListGroupReport(DateTime pStartdate, DateTime pEndDate)
        {
            List<ReportModel.Row> rows = new List<ReportModel.Row>();
            List<groupPaxDetails> tnAllGroups = new List<groupPaxDetails>();
            groupPaxDetails tnGroupPax;

            // Holds the date of the last detail row written; a row whose date differs from it
            // opens a new day block.
            DateTime RunningDate = pStartdate;
            // Grand totals run over every day, so a guest staying three nights adds to the grand
            // pax three times. The per-day totals reset at each new day.
            int TotalGroupPax = 0;
            int TotalGroupRn = 0;
            int TotalGroupPaxPerDay = 0;
            int TotalGroupRnPerDay = 0;
            // Stays set until the first row is handled, so the first day gets a header without a
            // Totals row before it.
            bool IsFirstRow = true;

            // The batch steps @Date from @StartDate to @EndDate one day at a time and issues one
            // SELECT per day, so the DataSet holds one table per day, possibly empty. A
            // reservation counts on a day when it arrived on or before that day and departs after
            // it: one arriving on the 1st and leaving on the 3rd is counted on the 1st and 2nd
            // only. The subqueries add adults plus the three child fields and count reservations
            // per group, with the same active, conference, no-show and venue filters.
            string tnSQL = "DECLARE @Date AS DateTime " +
                "SET @Date = @StartDate; " +
                "WHILE (@Date <= @EndDate) BEGIN " +
                "SELECT @Date AS [Date],R.GroupName,(SELECT isnull(SUM(groupPax.Adults + groupPax.Child1 + groupPax.Child2 + groupPax.Child3),0) FROM SdReservations groupPax WITH (NOLOCK) WHERE groupPax.Group_ReservationID = R.Group_ReservationID AND groupPax.DateDepart > @Date AND groupPax.DateArrival <= @Date AND groupPax.Group_ReservationID = R.Group_ReservationID AND " +
                "groupPax.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND groupPax.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + ") AS GroupPax,(SELECT isnull(COUNT(groupRN.ReservationID),0) FROM SdReservations groupRN WITH (NOLOCK) WHERE groupRN.Group_ReservationID = R.Group_ReservationID AND groupRN.DateDepart > @Date AND groupRN.DateArrival <= @Date AND groupRN.Group_ReservationID = R.Group_ReservationID " +
                "AND groupRN.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND groupRN.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + ") AS GroupRN " +
                "FROM SdReservations R WITH (NOLOCK) WHERE Group_ReservationID IS NOT NULL AND R.DateDepart > @Date AND R.DateArrival<=@Date AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                " GROUP BY R.Group_ReservationID, R.GroupName " +
                "SET @Date = (DATEADD(D, 1, @Date)) END";

            try
            {
                List<DBParam> Params = new List<DBParam>();
                DBParam Param;
                Param = new DBParam();
                Param.Name = "@StartDate";
                Param.DBType = DbType.DateTime;
                // Only the date part is passed, so the loop covers whole days from the start date
                // to the end date inclusive.
                Param.Value = pStartdate.Date;
                Params.Add(Param);
                Param = new DBParam();
                Param.Name = "@EndDate";
                Param.DBType = DbType.DateTime;
                Param.Value = pEndDate.Date;
                Params.Add(Param);

                DataSet dSet = await HelperClass.GetDataSet2(tnSQL, Params);

                // Tables are read in order and their rows appended in order, so the list stays
                // grouped by date; the subtotal logic below relies on this.
                foreach (DataTable dTable in dSet.Tables)
                {
                    foreach (DataRow dRow in dTable.Rows)
                    {
                        // groupPaxDetails is a struct, so each Add stores its own copy, and
                        // overwriting these fields for the next row leaves earlier entries
                        // unchanged.
                        tnGroupPax.CurrentDate = DBUtils.SQLObjectGetDateTime(dRow[0]);
                        tnGroupPax.GroupName = DBUtils.SQLObjectGetString(dRow[1]);
                        // ISNULL in the query turns an empty sum into 0, so these conversions
                        // never receive a null.
                        tnGroupPax.Pax = Convert.ToInt32(dRow[2]);
                        tnGroupPax.RN = Convert.ToInt32(dRow[3]);
                        tnAllGroups.Add(tnGroupPax);
                    }
                }

                bool BlankNameStart = true;
                bool NewDay = false;
                int tnCount = 0;
                foreach (groupPaxDetails gp in tnAllGroups)
                {
                    // RunningDate starts as the raw start date, which may carry a time, so only
                    // its date part is compared with the midnight dates the query returns.
                    if (DateTime.Compare(gp.CurrentDate, RunningDate.Date) != 0)
                        NewDay = true;
                    if (gp.GroupName == "" && !BlankNameStart)
                        IsFirstRow = false;
                    else if (IsFirstRow)
                    {
                        //add row for the first date
                        ReportModel.Row rowPax;
                        // First day block: a header row of height 30 that carries only the date.
                        // Clearing NewDay keeps the date-change branch from also adding a Totals
                        // row before any detail.
                        rowPax = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 30);
                        rowPax.Cells.Add(mBuilder.NewCell(gp.CurrentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd\"/\"MM\"/\"yyyy"));
                        rowPax.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rowPax.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rowPax.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rows.Add(rowPax);
                        IsFirstRow = false;
                        NewDay = false;
                    }
                    else if (NewDay)
                    {
                        //need to add row for total per daterow 'Header - Pax / RoomNights'
                        ReportModel.Row rowPax;
                        // On a date change the Totals row still holds the previous day's sums,
                        // because the reset comes only after the new header. Example: day one with
                        // group A (4 pax, 2 RN) and group B (6 pax, 3 RN) produces Totals 10 and 5
                        // when the first row of day two arrives.
                        rowPax = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 30);
                        rowPax.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED));
                        rowPax.Cells.Add(mBuilder.NewCell("Totals:", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rowPax.Cells.Add(mBuilder.NewCell(TotalGroupPaxPerDay.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                        rowPax.Cells.Add(mBuilder.NewCell(TotalGroupRnPerDay.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                        rows.Add(rowPax);
                        //add blank row
                        ReportModel.Row rowBlank;
                        rowBlank = mBuilder.NewRow();
                        rowBlank.Cells.Add(mBuilder.NewCell(""));
                        rowBlank.Cells.Add(mBuilder.NewCell(""));
                        rowBlank.Cells.Add(mBuilder.NewCell(""));
                        rowBlank.Cells.Add(mBuilder.NewCell(""));
                        rows.Add(rowBlank);
                        //add row for new date 'Date Pax / Rn'
                        ReportModel.Row rowBegin;
                        rowBegin = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 30);
                        rowBegin.Cells.Add(mBuilder.NewCell(gp.CurrentDate.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd\"/\"MM\"/\"yyyy"));
                        rowBegin.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rowBegin.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rowBegin.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rows.Add(rowBegin);
                        NewDay = false;
                        TotalGroupPaxPerDay = 0;
                        TotalGroupRnPerDay = 0;
                    }

                    //add my groupname and count
                    ReportModel.Row row;
                    // Every data row, including the first of each day, gets a detail line after
                    // any header. Its figures are added to the sums after the row is written, so
                    // the next date change reports them.
                    row = mBuilder.NewRow();
                    row.Cells.Add(mBuilder.NewCell(gp.CurrentDate.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.UNDEFINED, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd\"/\"MM\"/\"yyyy"));
                    row.Cells.Add(mBuilder.NewCell(gp.GroupName, -1, ReportModel.EntityTypeEnum.UNDEFINED, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left));
                    row.Cells.Add(mBuilder.NewCell(gp.Pax.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                    row.Cells.Add(mBuilder.NewCell(gp.RN.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                    rows.Add(row);
                    RunningDate = gp.CurrentDate;
                    TotalGroupPax = TotalGroupPax + gp.Pax;
                    TotalGroupRn = TotalGroupRn + gp.RN;
                    TotalGroupPaxPerDay = TotalGroupPaxPerDay + gp.Pax;
                    TotalGroupRnPerDay = TotalGroupRnPerDay + gp.RN;
                    tnCount++;
                }

                // With no data rows nothing is appended, so an empty period gives an empty section
                // rather than a Grand Totals row of zeros.
                if (tnCount > 0)
                {
                    //need to add row for final total per daterow 'Header - Pax / RoomNights'
                    if (RunningDate <= pEndDate)
                    {
                        ReportModel.Row rowTotalAdded;
                        rowTotalAdded = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 30);
                        rowTotalAdded.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.UNDEFINED));
                        rowTotalAdded.Cells.Add(mBuilder.NewCell("Totals:", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                        rowTotalAdded.Cells.Add(mBuilder.NewCell(TotalGroupPaxPerDay.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                        rowTotalAdded.Cells.Add(mBuilder.NewCell(TotalGroupRnPerDay.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                        rows.Add(rowTotalAdded);
                    }
                    //add blank row
                    ReportModel.Row rowLastBlank;
                    rowLastBlank = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 30);
                    rowLastBlank.Cells.Add(mBuilder.NewCell(""));
                    rowLastBlank.Cells.Add(mBuilder.NewCell(""));
                    rowLastBlank.Cells.Add(mBuilder.NewCell(""));
                    rowLastBlank.Cells.Add(mBuilder.NewCell(""));
                    rows.Add(rowLastBlank);
                    //add grand totals at end
                    ReportModel.Row rowTotal;
                    // Uses the same layout as the daily Totals row, but with the sums that are
                    // never reset.
                    rowTotal = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 30);
                    rowTotal.Cells.Add(mBuilder.NewCell(""));
                    rowTotal.Cells.Add(mBuilder.NewCell("Grand Totals :", -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right));
                    rowTotal.Cells.Add(mBuilder.NewCell(TotalGroupPax.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                    rowTotal.Cells.Add(mBuilder.NewCell(TotalGroupRn.ToString(), -1, ReportModel.EntityTypeEnum.UNDEFINED, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center));
                    rows.Add(rowTotal);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the active venue and swallowed. The caller gets the
                // rows built so far, which is an empty list if the query itself failed.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.UI, "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.REPORTS);
            }

            return rows;
        }
        //struct to hold data for each group
        private struct groupPaxDetails
        {
            /// <summary>
            /// One query row: the day, the group name, and that day's pax and reservation count for
            /// the group.
            /// </summary>
            public DateTime CurrentDate;
            public String GroupName;
            public int Pax;
            public int RN;
        }

        #endregion
    }
}
