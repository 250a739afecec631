/*
 * Builds a spreadsheet report of active contacts whose birthdays and/or anniversaries fall, by
 * month and day, inside a date range. BirthdayAnniversaryReport writes one header row for each
 * chosen section and then calls loadBirthdays or loadAnniversaries. Each loader queries the
 * contacts table and appends one row per contact below that header. The fields mRow and mExcelView
 * are shared by all three methods: every write advances mRow, so a loader must run after its
 * header is written, and the birthday block always sits above the anniversary block. The finished
 * sheet goes to Converter.ConvertFromExcel together with the description lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Contact_And_Accounts
{
    public class BirthdayAnniversary
    {
        #region Private Variables

        /// <summary>
        /// Last row written. It is 0 on a new instance, so the first header lands on row 1. Every
        /// header and data row increments it before writing.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Column cursor used only while headers are written; data rows use the fixed column
        /// numbers 1 to 4.
        /// </summary>
        private int mCol;
        private ClosedXML mExcelView;
        /// <summary>
        /// Filled in BirthdayAnniversaryReport and passed to Converter.ConvertFromExcel as the
        /// report's description lines.
        /// </summary>
        private List<string> description = new List<string>();

        #endregion

        #region Public Functions

        /// <summary>
        /// Method to firstly set up headers, set column format and set col alignment
        /// then get the datatable and put reportdata into ClosedXML which creates an
        /// excel file for the report
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pBirthday"></param>
        /// <param name="pAnniversary"></param>
        /// <returns></returns>
        public async Task<ReportModel> BirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary, int pSelectedViewOption)
        {
            // A new sheet is created on each call, but mRow is not reset here, so row numbering
            // continues from any earlier call on the same instance.
            mExcelView = new ClosedXML("Birthdays & Anniversaries Report");
            description.Add("This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period.");
            description.Add("Only those Birthdays & Anniversaries that have been entered into the system will appear on the list.");
            description.Add("The option is given for the report to only show Birthdays, only show Anniversaries or to show both.");

            if (pBirthday)
            {
                #region Headers

                // Header row for the birthday section. It is row 1 when this is the first section
                // written.
                mRow++;
                mCol = 1;

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);

                // Widths use the fixed indexes 1, 2 and 4, which line up with mCol only because
                // mCol was set to 1 just above. No width is set for column 3 here.
                mExcelView.setColWidth(1, 14);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "First Name");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(2, 10);
                // Column 2 holds the date. loadBirthdays applies this format again before it
                // writes the data rows.
                mExcelView.setColFormat(2, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Birth date");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Age");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(4, 20);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mCol++;

                #endregion
                // Data rows start on the row after this header because loadBirthdays increments
                // mRow before each write.
                await loadBirthdays(pStartDate, pEndDate);

                // These two increments plus the one at the start of the anniversary block leave
                // two empty rows. With 5 birthdays the data ends on row 6, rows 7 and 8 stay
                // blank, and the anniversary header goes on row 9.
                mRow++;
                mRow++;
            }
            if (pAnniversary)
            {
                #region Headers

                // When birthdays were not requested, mRow is still 0 and this header goes on row
                // 1.
                mRow++;
                mCol = 1;

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);

                mExcelView.setColWidth(1, 14);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "First Name");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                // Width 17 fits the longer "Anniversary Date" heading. When both sections run,
                // this call comes after the birthday block's width of 10 for the same column.
                mExcelView.setColWidth(2, 17);
                mExcelView.setColFormat(2, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Anniversary Date");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Years");
                mCol++;

                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(4, 20);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mCol++;

                #endregion
                await loadAnniversaries(pStartDate, pEndDate);
            }

            #region For Print Landscape or Print Portrait
            // Option 1 passes false to setPageOrientation. Every other value, including 0 or an
            // unknown option, passes true.
            if (pSelectedViewOption == 1)
            {
                mExcelView.setPageOrientation(false);
            }
            else
            {
                mExcelView.setPageOrientation(true);
            }
            #endregion

            // The start and end dates are passed here with their time of day intact; only the
            // query parameters in the loaders are truncated with .Date.
            var aReturnModel = Converter.ConvertFromExcel(mExcelView, "Birthdays & Anniversaries", description, pStartDate, pEndDate);
            return aReturnModel;
        }

        #endregion

        #region private Functions

        /// <summary>
        /// Get this results data from the sdcontacts table then
        /// load this data into the right headers in the excelfile
        /// </summary>
        private async Task loadBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            // A calendar-year difference that ignores month and day. A 1990-12-25 birthdate gives
            // 34 for any current date in 2024, even before 25 December. The same text, with
            // @CurrentDate replaced, supplies the year shifts below.
            string aAgeQuery = "DATEPART(Year, @CurrentDate) - DATEPART(Year, Birthdate)";
            // Moves the birthdate into the years of the range start and end so that only month and
            // day are compared with the range: 1990-12-25 becomes 2024-12-25 for a range in 2024.
            string aBirthdayStartYear = "DATEADD(Year, " + aAgeQuery.Replace("@CurrentDate", "@Start") + ", Birthdate)";
            // Shifting into the end year as well catches ranges that cross a New Year. For
            // 2024-12-20 to 2025-01-10, a 1990-01-05 birthday becomes 2024-01-05 in the start
            // year, which misses, and 2025-01-05 in the end year, which matches. A 29 February
            // birthdate shifted into a non-leap year becomes 28 February under SQL Server's
            // DATEADD.
            string aBirthdayEndYear = "DATEADD(Year, " + aAgeQuery.Replace("@CurrentDate", "@End") + ", Birthdate)";
            try
            {
                // Only contacts older than one calendar year appear, and ContactID 1 is always
                // excluded; a range that holds a whole calendar year between its start and end
                // years matches every birthday.
                string aQuery = "SELECT Firstname,Lastname,Birthdate,EmailAddress FROM " +
                                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK)" +
                                " WHERE Birthdate IS NOT NULL AND (" + aAgeQuery + " > 1) " +
                                " AND (CONVERT(DATE, " + aBirthdayStartYear + ") BETWEEN CONVERT(DATE, @Start) AND CONVERT(DATE, @End) " +
                                " OR CONVERT(DATE, " + aBirthdayEndYear + ") BETWEEN CONVERT(DATE, @Start) AND CONVERT(DATE, @End) " +
                                " OR DATEPART(Year, @End) - DATEPART(Year, @Start) > 1) " +
                                " AND IsActive =" + DatabaseHandler.SQLBoolean(true) +
                                " AND ContactID<>" + 1 +
                                " ORDER BY YEAR(Birthdate) ASC";

                List<DBParam> aParamList = new List<DBParam>();
                DBParam aParam = new DBParam();
                aParam.Name = "@Start";
                aParam.DBType = DbType.DateTime;
                // @Start and @End are cut to midnight and compared as DATE values, so both ends of
                // the range count as whole, inclusive days.
                aParam.Value = pStartDate.Date;
                aParamList.Add(aParam);

                DBParam aParam2 = new DBParam();
                aParam2.Name = "@End";
                aParam2.DBType = DbType.DateTime;
                aParam2.Value = pEndDate.Date;
                aParamList.Add(aParam2);

                DBParam aParam3 = new DBParam();
                aParam3.Name = "@CurrentDate";
                aParam3.DBType = DbType.DateTime;
                // @CurrentDate feeds only the age filter in the WHERE clause. The Age column below
                // is computed separately in C#.
                aParam3.Value = Methods.GetCurrentDate();
                aParamList.Add(aParam3);

                var aReturnedDataSet = await HelperClass.GetDataSet2(aQuery, aParamList);
                DataTable aResDataTable =  HelperClass.GetDataSetTable(aReturnedDataSet);
                mExcelView.setColFormat(2, "dd/MM/yyyy");


                // Rows arrive ordered by birth year, oldest first; the order within one year is
                // left to the database.
                foreach (DataRow lItem in aResDataTable.Rows)
                {
                    mRow++;

                    // Column 1 joins first and last name with a single space.
                    mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetString(lItem[0]) + " " + DBUtils.SQLObjectGetString(lItem[1]));
                    // The date is written as the text of DateTime.ToString(), which follows the
                    // current culture's default pattern and includes the time of day.
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDateTime(lItem[2]).ToString());
                    // The age uses the same year-only subtraction as the SQL filter, so it is the
                    // age reached during the current year: 2024 minus 1990 gives 34.
                    mExcelView.setCellValue(mRow, 3, Methods.GetCurrentDate().Year - DBUtils.SQLObjectGetDateTime(lItem[2]).Year);
                    mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetString(lItem[3]));
                }
            }
            catch (Exception ex)
            {
                // Any failure in the query or in the writes is rethrown with this message, and the
                // cause is kept as the inner exception.
                throw new Exception("Could not load the Birthdays", ex);
            }

        }

        /// <summary>
        /// Get this results data from the sdcontacts table then
        /// load this data into the right headers in the excelfile
        /// </summary>
        private async Task loadAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {

            // This is the same year shift as in loadBirthdays, but here it is used only with
            // @Start and @End. No minimum number of years is required, so anniversary dates from
            // any year can match.
            string aYearsQuery = "DATEPART(Year, @CurrentDate) - DATEPART(Year, AnniversaryDate)";
            string aAnniversaryStartYear = "DATEADD(Year, " + aYearsQuery.Replace("@CurrentDate", "@Start") + ", AnniversaryDate)";
            string aAnniversaryEndYear = "DATEADD(Year, " + aYearsQuery.Replace("@CurrentDate", "@End") + ", AnniversaryDate)";
            try
            {
                // A range whose end year is two or more past its start year returns every active
                // contact that has an anniversary date, except ContactID 1. For example,
                // 2023-06-01 to 2025-03-01 gives 2025 - 2023 = 2.
                string aQuery = "SELECT Firstname,Lastname,AnniversaryDate,EmailAddress FROM " +
                                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK)" +
                                " WHERE AnniversaryDate IS NOT NULL " +
                                " AND (CONVERT(DATE, " + aAnniversaryStartYear + ") BETWEEN CONVERT(DATE, @Start) AND CONVERT(DATE, @End) " +
                                " OR CONVERT(DATE, " + aAnniversaryEndYear + ") BETWEEN CONVERT(DATE, @Start) AND CONVERT(DATE, @End) " +
                                " OR DATEPART(Year, @End) - DATEPART(Year, @Start) > 1) " +
                                " AND IsActive =" + DatabaseHandler.SQLBoolean(true) +
                                " AND ContactID<>" + 1 +
                                " ORDER BY YEAR(AnniversaryDate) ASC";

                List<DBParam> aParamList = new List<DBParam>();
                DBParam aParam = new DBParam();
                aParam.Name = "@Start";
                aParam.DBType = DbType.DateTime;
                aParam.Value = pStartDate.Date;
                aParamList.Add(aParam);

                DBParam aParam2 = new DBParam();
                aParam2.Name = "@End";
                aParam2.DBType = DbType.DateTime;
                aParam2.Value = pEndDate.Date;
                aParamList.Add(aParam2);

                DBParam aParam3 = new DBParam();
                aParam3.Name = "@CurrentDate";
                aParam3.DBType = DbType.DateTime;
                aParam3.Value = Methods.GetCurrentDate();
                aParamList.Add(aParam3);

                var aReturnedDataSet = await HelperClass.GetDataSet2(aQuery, aParamList);
                DataTable aResDataTable = HelperClass.GetDataSetTable(aReturnedDataSet);


                // Rows are appended under the anniversary header in ascending order of anniversary
                // year.
                foreach (DataRow lItem in aResDataTable.Rows)
                {
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, DBUtils.SQLObjectGetString(lItem[0]) + " " + DBUtils.SQLObjectGetString(lItem[1]));
                    // Unlike the birthday column, the date is written as fixed dd/MM/yyyy text.
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDateTime(lItem[2]).ToString("dd/MM/yyyy"));
                    // Years is the current year minus the anniversary year, whether or not the
                    // date has passed this year: 2024 - 2010 gives 14.
                    mExcelView.setCellValue(mRow, 3, Methods.GetCurrentDate().Year - DBUtils.SQLObjectGetDateTime(lItem[2]).Year);
                    mExcelView.setCellValue(mRow, 4, DBUtils.SQLObjectGetString(lItem[3]));

                }
            }
            catch (Exception ex)
            {
                // The failure is wrapped with this message, and the cause is kept as the inner
                // exception.
                throw new Exception("Could not load the Anniversaries", ex);
            }

        }
        #endregion

    }
}
