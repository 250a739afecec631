/*
 * Produces the employee activity log: it fetches activity records for a date range and filters,
 * builds nothing for more than 300000 records, and otherwise lays them out as one five-column
 * section. EmployeeActivityLogReport stores the dates that BuildReport later puts on the model, so
 * BuildReport called directly on a new instance gets default dates. getRows sorts by category and
 * then user, and writes a heading row each time the category changes, followed by detail rows
 * whose category text comes from getCategoryName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.SystemReports
{
    public class EmployeeActivityLog
    {
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Static, so all instances share one builder, and each constructor call replaces it.
        /// </summary>
        public static ReportBuilder mBuilder = new ReportBuilder();
        /// <summary>
        /// Limit passed to Truncate for each description cell.
        /// </summary>
        private int mMaxLength = 32766;

        public EmployeeActivityLog()
        {
            mBuilder = new ReportBuilder();
        }

        public async Task<ReportModel> EmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, bool pSearchDates, int pUserID, string pTableName)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            int resId             = -1;
            // An empty or non-numeric reservation ID, or one too large for an int, becomes -1.
            try { if (!string.IsNullOrEmpty(pResID)) { resId = Convert.ToInt32(pResID); } } catch { resId = -1; }
            List<ActivityDetails> activities = await BelraBex.GarletorActivityLog.GetActivities(pStartDate, pEndDate, resId, pTableName, pSearchDates, pSelectedCategory, pUserID, -1, false);

            // Above 300000 records the method returns a model marked Oversize, with no notes and
            // no sections, instead of building rows.
            if (activities.Count > 300000)
            {
                var model = new ReportModel("Employee Activity Log", new List<string>(), null, mStartDate, mEndDate, false)
                {
                    DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
                    Oversize      = true
                };
                return model;
            }

            return BuildReport(activities);
        }

        public ReportModel BuildReport(List<ActivityDetails> pActivities)
        {
            List<string> notes = new List<string>();
            notes.Add("Generates a log of all active employee(s) activities for user specified dates.");
            notes.Add("Log is divided into the categories: Reservation, System, Transaction, Conference & Stock.");

            var model = new ReportModel("Employee Activity Log" /*Report Name*/, new List<string> { }, notes /*2 Header rows*/, mStartDate, mEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss")
            };

            ReportModel.Section section = mBuilder.NewSection();
            List<ReportModel.Column> columns = new List<ReportModel.Column>();
            ReportModel.Column col;

            // Five sticky columns: Username, Activity Date, Reference and Category are narrow, and
            // Description is given width 1000.
            col = mBuilder.NewColumn("Username",       true, false, "", "",  0, 0, 150,  0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            columns.Add(col);
            col = mBuilder.NewColumn("Activity Date",  true, false, "", "",  0, 0, 150,  0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            columns.Add(col);
            col = mBuilder.NewColumn("Reference",      true, false, "", "",  0, 0, 150,  0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            columns.Add(col);
            col = mBuilder.NewColumn("Category",      true, false, "", "",  0, 0, 200,  0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            columns.Add(col);
            col = mBuilder.NewColumn("Description",    true, false, "", "",  0, 0, 1000, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, null);
            col.Style.Sticky = true;
            columns.Add(col);

            section.Columns.AddRange(columns);
            section.Rows.AddRange(getRows(pActivities));

            model.AddSection(section);

            return model;
        }

        public List<ReportModel.Row> getRows(List<ActivityDetails> pActivities)
        {
            List<ReportModel.Row> rows = new List<ReportModel.Row>();
            // OrderBy and ThenBy are stable, so activities with the same category and user keep
            // the order GetActivities returned.
            var sortedActivities       = pActivities.OrderBy(A => A.Category).ThenBy(A => A.UserID).ToList();
            ReportModel.Row row;
            int categoryId = -1;
            string categoryDescription = "";

            foreach (ActivityDetails activityDetails in sortedActivities)
            {
                // The first activity always gets a heading because categoryId starts at -1. After
                // that, a heading is written only when the sorted category changes.
                if (categoryId == -1 || categoryId != activityDetails.Category)
                {
                    categoryId = activityDetails.Category;
                    categoryDescription = getCategoryName(activityDetails.Category);

                    row = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum)(-1), false, false, "", "", 0, 30);
                    row.Cells.Add(mBuilder.NewCell(categoryDescription, -1, (ReportModel.EntityTypeEnum)(-1), true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    rows.Add(row);
                }
                if (categoryId < 0 && activityDetails.Category > 0)
                {
                    continue;
                }

                if (activityDetails.Category == categoryId)
                {
                    row = mBuilder.NewRow(-1, (ReportModel.EntityTypeEnum)(-1), false, false, "", "", 0, 30);
                    row.Cells.Add(mBuilder.NewCell(activityDetails.UserName                                              , -1, (ReportModel.EntityTypeEnum)(-1), false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                    // The custom format uses the current culture, so the slashes become that
                    // culture's date separator.
                    row.Cells.Add(mBuilder.NewCell(activityDetails.ActionDate.ToString("dd/MM/yyyy HH:mm:ss")           , -1, (ReportModel.EntityTypeEnum)(-1), false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd/MM/yyyy HH:mm:ss"));
                    // Tags of zero or less leave the Reference cell blank.
                    row.Cells.Add(mBuilder.NewCell(activityDetails.Tag <= 0 ? "" : activityDetails.Tag.ToString()        , -1, (ReportModel.EntityTypeEnum)(-1), false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                    row.Cells.Add(mBuilder.NewCell(categoryDescription                                                   , -1, (ReportModel.EntityTypeEnum)(-1), false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

                    // The description goes through Truncate with mMaxLength before it is placed in
                    // the cell.
                    string detail = activityDetails.Description.Truncate(mMaxLength);
                    row.Cells.Add(mBuilder.NewCell(detail                                                                , -1, (ReportModel.EntityTypeEnum)(-1), false, false, "Black", "Transparent", 0, 1, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// Maps the category IDs 1 to 18 to display names; any other ID yields "Unknown".
        /// </summary>
        private string getCategoryName(int pCategoryID)
        {
            switch (pCategoryID)
            {
                case (6): { return "POS"; }
                case (1): { return "Reservation"; }
                case (2): { return "System"; }
                case (3): { return "Transaction"; }
                case (4): { return "Contact"; }
                case (7): { return "Conference"; }
                case (8): { return "Stock"; }
                case (5): { return "Invoice"; }
                case (9): { return "Rates"; }
                case (10): { return "Accounts"; }
                case (11): { return "Reviews"; }
                case (12): { return "Housekeeping"; }
                case (13): { return "Automated Correspondence"; }
                case (14): { return "Custom Documents"; }
                case (15): { return "Products"; }
                case (16): { return "Automated Reports"; }
                case (17): { return "SMS"; }
                case (18): { return "Auto Payments"; }
                default: { return "Unknown"; }
            }
        }
    }

}
