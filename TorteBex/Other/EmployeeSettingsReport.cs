/*
 * Builds a one-section report that lists every cached app security, with a Yes or No column
 * showing whether that security's ID is in the list passed for one employee. GetEmployeeReport
 * sets up the report header and four columns, then fills the rows from getReportDate, and both use
 * the same ReportBuilder instance.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using BelraBex;

namespace TorteBex.Other
{
    public class EmployeeSettingsReport
    {
        private ReportBuilder mBuilder;

        public EmployeeSettingsReport()
        {
            mBuilder = new ReportBuilder();
        }
        public ReportModel GetEmployeeReport(int pUserID, List<int> pSecurities)
        {
            List<string> _Description = new List<string>();
            _Description.Add("Security settings for employee : " + GarletorUser.UserDisplayName(pUserID));

            // The current date serves as both the start and the end date of the report, and,
            // formatted day-first with a 24-hour time, as its generation stamp.
            DateTime Date = Methods.GetCurrentDate();
            var reportModel = new ReportModel("Employee Security", new List<string>(), _Description, Date, Date, false)
            {
                DateGenerated = Date.ToString("dd/MM/yyyy HH:mm:ss"),
            };
            ReportModel.Section section = mBuilder.NewSection();
            section.Columns.Add(mBuilder.NewColumn("Allow", isHeader: true));
            section.Columns.Add(mBuilder.NewColumn("S-ID", isHeader: true));
            section.Columns.Add(mBuilder.NewColumn("Name", isHeader: true));
            section.Columns.Add(mBuilder.NewColumn("Description", isHeader: true));
            // Rows are added after the four header columns, so each row's cells must follow the
            // same Allow, S-ID, Name, Description order.
            section.Rows.AddRange(getReportDate(pUserID, pSecurities));
            reportModel.AddSection(section);
            return reportModel;

        }

        private List<ReportModel.Row> getReportDate(int pUserID, List<int> pSecurities)
        {
            List<ReportModel.Row> rows = new List<ReportModel.Row>();
            string checkBoxText = "";

            // Every cached security produces a row, whether granted or not, in the cache's own
            // order, so the row count equals the cache size.
            foreach (AppSecurityInfo Info in GarletorCache.AppSecurities)
            {
                var row = mBuilder.NewRow(height: 30);
                // Find returns the matching ID itself, or 0 when none matches, so only a positive
                // result is read as granted.
                if (pSecurities.Find(S => S == Info.mAppSecuretyID) > 0) checkBoxText = "Yes";
                else checkBoxText = "No";

                row.Cells.Add(mBuilder.NewCell(checkBoxText.ToString()));
                row.Cells.Add(mBuilder.NewCell(Info.mAppSecuretyID.ToString()));
                row.Cells.Add(mBuilder.NewCell(Info.mName.ToString()));
                row.Cells.Add(mBuilder.NewCell(Info.mDescription.ToString()));
                rows.Add(row);
            }
            return rows;

        }

    }
}
