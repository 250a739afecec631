/*
 * Builds a spreadsheet report of active group reservations whose stay overlaps a chosen date
 * range, printed as one block per group with subtotals and a final overall total.
 * GroupForecastReport creates the shared ClosedXML sheet and then awaits
 * generateForeCastingGroupsReport, which fills it through the mExcelView and mRow fields. The
 * filled sheet is then passed to Converter.ConvertFromExcel to produce the ReportModel. The
 * generator first loads every matching row into a list ordered by group ID. It then walks that
 * list once, writing a title and header when a new group ID appears and a totals row when a group
 * ends.
 */
namespace TorteBex.Reservations
{
    using global::ClosedXML.Excel;
    using DatabaseHandlers;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using ReportConverter;
    using BelraBex;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using static HelperClass;

    /// <summary>
    /// Holds the sheet and row cursor for one report run, so one instance should not build two
    /// reports at the same time.
    /// </summary>
    public class GroupForecast
    {
        /// <summary>
        /// Created fresh by GroupForecastReport on each call and written to by
        /// generateForeCastingGroupsReport, so the generator must only run after it is set.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// Next sheet row to write; it only moves forward, so every block is placed below the one
        /// before it.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Builds the sheet first and converts it afterwards, so any exception from the generator
        /// propagates and no ReportModel is returned.
        /// </summary>
        public async Task<ReportModel> GroupForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();

            string header = "GroupForecast";

            description.Add("This report displays all group reservations where the arrival and departure date of the reservation fall on or within the dates selected and is grouped per group reservation.");

            // Must be assigned before the generator runs, since the generator writes every cell
            // through this field.
            mExcelView = new ClosedXML("GroupForecast");

            await this.generateForeCastingGroupsReport(pStartDate, pEndDate);

            return Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Loads the matching reservations, then writes group blocks, per-group totals and red
        /// overall totals. Any failure is rethrown as a wrapping exception with the original as its
        /// inner exception.
        /// </summary>
        private async Task generateForeCastingGroupsReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<ForecastingGroupStruct> GResers = new List<ForecastingGroupStruct>();
            // One variable is refilled for every data row and added to the list each time; these
            // defaults are only what it holds before the first row is read.
            var groupRes = new ForecastingGroupStruct();
            
            groupRes.Adults = 0;
            groupRes.BalanceCompany = 0.00M;
            groupRes.BalanceGuest = 0.00M;
            groupRes.BookedBy = "";
            groupRes.children = 0;
            groupRes.DateArrival = Methods.GetCurrentDate();
            groupRes.DateDeparture = Methods.GetCurrentDate();
            groupRes.Folio = -1;
            groupRes.GroupID = -1;
            groupRes.GroupName = "";
            groupRes.Paymentresposibility = "";
            groupRes.Remarks = "";
            groupRes.TotOutstanding = 0.00M;
            try
            {
                decimal TotGuestbal = 0;
                decimal TotCompanyBal = 0;
                decimal Tot = 0;
                int TotAdults = 0;
                int TotChildren = 0;
                decimal OverAllTotGuestbal = 0;
                decimal OverAllTotCompanyBal = 0;
                decimal OverAllTot = 0;
                int OverAllTotAdults = 0;
                int OverAllTotChildren = 0;

                // Data starts at row 7, because mRow is set to 6 and then incremented; rows above
                // that are left unused.
                mRow = mCol = 1;

                // Column 1 (Folio) uses the text format "@", columns 6 and 7 use a day/month/year
                // date format, and columns 11 to 13 use the sheet's currency format.
                this.mExcelView.setColFormat(1, "@");
                this.mExcelView.setColFormat(6, "dd/MM/yyyy");
                this.mExcelView.setColFormat(7, "dd/MM/yyyy");
                this.mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
                this.mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());
                this.mExcelView.setColFormat(13, mExcelView.getCurrencyFormat());

                mRow = 6;

                mRow++;

                // This loop covers columns 1 to 9 only, so columns 10 to 13 (Remarks and the three
                // balances) keep the default font size.
                for (int i = 1; i < 10; i++)

                {
                    this.mExcelView.setColFontSize(i, 8);
                }
                // Columns are read by position below: 0 folio, 1 group ID, 2 group name, 3
                // booked-by account name, 4 agent account name, 5 and 6 dates, 7 adults, 8 sum of
                // the three child counts, 9 remarks, 10 and 11 balances, 12 their sum. Only rows
                // with Group_ReservationID above zero are returned. Sorting by group ID keeps each
                // group's rows together, and the grouping loop below relies on that.
                var query = "SELECT ReservationID,Group_ReservationID,GroupName,(SELECT Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE (AccountID = SdReservations.Other_AccountID)) AS BookedBy,(SELECT Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdAccounts") + " AS SdAccounts_1 WITH (NOLOCK) WHERE (AccountID = SdReservations.Agent_AccountID)) AS PaymentResponsibility,DateArrival,DateDepart,Adults,Child1 + Child2 + Child3 AS Children,Remarks,BalanceGuest,BalanceCompany,BalanceGuest + BalanceCompany FROM SdReservations WITH (NOLOCK) WHERE (Group_ReservationID > 0) AND (DateArrival <= @DateArrival) AND (DateDepart >= @DateDepart) AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " ORDER BY Group_ReservationID";
                List<DBParam> pars = new List<DBParam>();
                DBParam par = new DBParam();
                par.Name = "@DateArrival";
                par.DBType = DbType.DateTime;
                // The end date is bound to the arrival bound and the start date to the departure
                // bound, so a stay is kept when it overlaps the range. For example, with a range
                // of the 10th to the 12th, a stay from the 8th to the 11th is included.
                par.Value = pEndDate;
                pars.Add(par);

                par = new DBParam();
                par.Name = "@DateDepart";
                par.DBType = DbType.DateTime;
                par.Value = pStartDate;
                pars.Add(par);

                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, pars));

                foreach (DataRow r in dt.Rows)
                {
                    groupRes.Folio = Convert.ToInt32(r[0]);

                    groupRes.GroupID = Convert.ToInt32(r[1]);

                    // Empty group, booker or payer names are replaced with readable placeholders
                    // so these cells are never blank.
                    groupRes.GroupName = DBUtils.SQLObjectGetString(r[2]) == "" ? "Not specified" : DBUtils.SQLObjectGetString(r[2]);

                    groupRes.BookedBy = DBUtils.SQLObjectGetString(r[3]) == "" ? "<Guest>" : DBUtils.SQLObjectGetString(r[3]);

                    groupRes.Paymentresposibility = DBUtils.SQLObjectGetString(r[4]) == "" ? "<Guest>" : DBUtils.SQLObjectGetString(r[4]);

                    groupRes.DateArrival = DBUtils.SQLObjectGetDateTime(r[5]);

                    groupRes.DateDeparture = DBUtils.SQLObjectGetDateTime(r[6]);

                    // Convert.ToInt16 throws on a DBNull value; such an exception ends up wrapped
                    // by the catch block below.
                    groupRes.Adults = Convert.ToInt16(r[7]);

                    groupRes.children = Convert.ToInt16(r[8]);

                    groupRes.Remarks = DBUtils.SQLObjectGetString(r[9]);

                    // A zero balance is replaced with 0.00M so that it carries two decimal places,
                    // the same as the literal used in the defaults.
                    groupRes.BalanceGuest = DBUtils.SQLObjectGetDecimal(r[10]) == 0 ? 0.00M : DBUtils.SQLObjectGetDecimal(r[10]);

                    groupRes.BalanceCompany = DBUtils.SQLObjectGetDecimal(r[11]) == 0 ? 0.00M : DBUtils.SQLObjectGetDecimal(r[11]);

                    groupRes.TotOutstanding = DBUtils.SQLObjectGetDecimal(r[12]) == 0 ? 0.00M : DBUtils.SQLObjectGetDecimal(r[12]);

                    GResers.Add(groupRes);
                }
                // Records each group ID that has already been given a header. Because rows arrive
                // sorted by group ID, a new ID here means the previous group has ended.
                List<int> GIDurrentlyAdded = new List<int>();

                foreach (ForecastingGroupStruct gres in GResers)
                {
                    if (!GIDurrentlyAdded.Contains(gres.GroupID))
                    {
                        // No totals row is written before the first group, since no group has been
                        // printed yet.
                        if (GIDurrentlyAdded.Count > 0)
                        {
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Totals:");
                            mExcelView.setCellValue(mRow, 8, TotAdults);
                            mExcelView.setCellValue(mRow, 9, TotChildren);
                            mExcelView.setCellValue(mRow, 11, TotGuestbal);
                            mExcelView.setCellValue(mRow, 12, TotCompanyBal);
                            mExcelView.setCellValue(mRow, 13, Tot);
                            mRow++;
                        }

                        GIDurrentlyAdded.Add(gres.GroupID);
                        // The per-group sums are reset here, while the overall sums keep growing
                        // across all groups.
                        TotCompanyBal = 0;
                        TotGuestbal = 0;
                        Tot = 0;
                        TotAdults = 0;
                        TotChildren = 0;
                        // This increment leaves a blank row between blocks. For the first group,
                        // the title goes on row 8, the header on row 9 and the data from row 10.
                        mRow++;

                        this.mExcelView.setRowFontBold(mRow);
                        this.mExcelView.setRowFontSize(mRow, 10);
                        this.mExcelView.setCellValue(mRow, 1, "Group name: " + gres.GroupName);
                        // The group title is merged across columns 1 to 4, so a long name does not
                        // push into the other columns.
                        this.mExcelView.mergeAndAlign(mRow, 1, mRow, 4, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                        mRow++;

                        // The column header row is repeated for every group. Widths and alignments
                        // are set again each time with the same values.
                        this.mExcelView.addRowToColumnHeadersRange(mRow);
                        this.mExcelView.setRowFontBold(mRow);

                        this.mExcelView.setColWidth(1, 15);
                        this.mExcelView.setCellValue(mRow, 1, "Folio");

                        this.mExcelView.setColWidth(2, 8);
                        this.mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
                        this.mExcelView.setCellValue(mRow, 2, "GroupID");

                        this.mExcelView.setColWidth(3, 20);
                        this.mExcelView.setCellValue(mRow, 3, "GroupName");
                        this.mExcelView.setColWidth(4, 20);
                        this.mExcelView.setCellValue(mRow, 4, "Booked By");
                        this.mExcelView.setColWidth(5, 16);
                        this.mExcelView.setCellValue(mRow, 5, "Payment Responsibility");

                        this.mExcelView.setColWidth(6, 16);
                        this.mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Left);
                        this.mExcelView.setCellValue(mRow, 6, "Date Arrival");

                        this.mExcelView.setColWidth(7, 16);
                        this.mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Left);
                        this.mExcelView.setCellValue(mRow, 7, "Date Departure");

                        this.mExcelView.setColWidth(8, 6);
                        this.mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Center);
                        this.mExcelView.setCellValue(mRow, 8, "Adults");

                        this.mExcelView.setColWidth(9, 7);
                        this.mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Center);
                        this.mExcelView.setCellValue(mRow, 9, "Children");

                        this.mExcelView.setColWidth(10, 16);
                        this.mExcelView.setCellValue(mRow, 10, "Remarks");
                        this.mExcelView.setColWidth(11, 16);
                        this.mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(mRow, 11, "Balance Guest");
                        this.mExcelView.setColWidth(12, 16);
                        this.mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(mRow, 12, "Balance Company");
                        this.mExcelView.setColWidth(13, 16);
                        this.mExcelView.setColAlignment(13, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(mRow, 13, "Total");
                        mRow++;
                    }

                    mExcelView.setCellValue(mRow, 1, gres.Folio);
                    mExcelView.setCellValue(mRow, 2, gres.GroupID);
                    mExcelView.setCellValue(mRow, 3, gres.GroupName);
                    mExcelView.setCellValue(mRow, 4, gres.BookedBy);
                    mExcelView.setCellValue(mRow, 5, gres.Paymentresposibility);
                    // Dates are written as strings made by DateTime.ToString rather than as date
                    // values.
                    mExcelView.setCellValue(mRow, 6, gres.DateArrival.ToString());
                    mExcelView.setCellValue(mRow, 7, gres.DateDeparture.ToString());
                    mExcelView.setCellValue(mRow, 8, gres.Adults);
                    mExcelView.setCellValue(mRow, 9, gres.children);
                    mExcelView.setCellValue(mRow, 10, gres.Remarks);
                    mExcelView.setCellValue(mRow, 11, gres.BalanceGuest);
                    mExcelView.setCellValue(mRow, 12, gres.BalanceCompany);
                    mExcelView.setCellValue(mRow, 13, gres.TotOutstanding);
                    // Every data row adds to both the current group's sums and the overall sums.
                    TotGuestbal += gres.BalanceGuest;
                    TotCompanyBal += gres.BalanceCompany;
                    Tot += gres.TotOutstanding;
                    TotAdults += gres.Adults;
                    TotChildren += gres.children;
                    OverAllTotGuestbal += gres.BalanceGuest;
                    OverAllTotCompanyBal += gres.BalanceCompany;
                    OverAllTot += gres.TotOutstanding;
                    OverAllTotAdults += gres.Adults;
                    OverAllTotChildren += gres.children;
                    mRow++;
                }
                // Closes the last group. This row is written even when the query returned nothing,
                // in which case every sum is zero.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Totals:");
                mExcelView.setCellValue(mRow, 8, TotAdults);
                mExcelView.setCellValue(mRow, 9, TotChildren);
                mExcelView.setCellValue(mRow, 11, TotGuestbal);
                mExcelView.setCellValue(mRow, 12, TotCompanyBal);
                mExcelView.setCellValue(mRow, 13, Tot);
                // Skips one row so that the red overall line stands apart from the last group's
                // totals.
                mRow += 2;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontColor(mRow, Color.Red);
                mExcelView.setCellValue(mRow, 1, "Overall Totals:");
                mExcelView.setCellValue(mRow, 8, OverAllTotAdults);
                mExcelView.setCellValue(mRow, 9, OverAllTotChildren);
                mExcelView.setCellValue(mRow, 11, OverAllTotGuestbal);
                mExcelView.setCellValue(mRow, 12, OverAllTotCompanyBal);
                mExcelView.setCellValue(mRow, 13, OverAllTot);
            }
            catch (Exception ex)
            {
                // Wraps any failure from the query, conversion or cell writing, keeping the
                // original as the inner exception.
                throw new Exception("Could not Generate Report", ex);
            }
        }
    }
}
