/*
 * Runs one SQL query that pairs each day of a date range with the active, non-no-show reservations
 * staying that night for the chosen product types, then turns the rows into a workbook with one
 * sheet per day. The query returns rows sorted by day and then by product type, and the single
 * loop relies on that order: a change of day starts a new sheet with a title row and column
 * headers, a change of type inserts a bold heading, and every other row writes one reservation
 * line. The row and column cursors and the running guest total carry over between loop passes. The
 * finished workbook goes to a converter together with the report title and description lines.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common.Models;
using System.Data;
using DatabaseHandlers;
using Infrastructure.Common.Structs;
using ClosedXML.Excel;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Builds one worksheet per day in the range, with rooms grouped by product type and a total
    /// guest count at the top of each sheet.
    /// </summary>
    public class ActivitySchedule
    {
        /// <summary>
        /// Workbook being built, plus the row and column cursors every write uses; the cursors are
        /// reset at each new sheet and at the start of each data row.
        /// </summary>
        ClosedXML mExcelView;
        private int mCol;
        private int mRow;

        /// <summary>
        /// Activity Schedule report
        /// </summary>
        public async Task<ReportModel> ActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            // These lines, with the header, are passed to the converter at the end alongside the
            // workbook.
            List<string> description = new List<string>();

            string header = "Activity Schedule";
            description.Add("Activity Schedule");
            // Both dates are inclusive: the date series below runs from @StartDate up to and
            // including @EndDate.
            description.Add("This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.");
            description.Add("There will be a separate spread sheet for each day the report is generated for. Reservations will not display on their date of departure.");
            description.Add("Example: If a reservation arrives on 01-04-2020 and departs on the 04-06-2020, then the reservation will not show on the spreadsheet for 04-06-2020.");

            mExcelView = new ClosedXML("Activity Schedule");
            try
            {
                // Only the two dates go in as parameters; the shared table names and the product
                // type ids are built into the query text.
                List<DBParam> param = new List<DBParam>();
                DBParam dbParam = new DBParam();

                dbParam.Name = "@StartDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pStartDate;
                param.Add(dbParam);

                //this is to restrict how many results are returned and reduce query time
                if (pEndDate > pStartDate.AddDays(255).Date)
                    pEndDate = pStartDate.AddDays(255);
                // The end date written here may have been clamped above, and the same clamped
                // value reaches the converter at the end.
                dbParam = new DBParam();
                dbParam.Name = "@EndDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pEndDate;   
                param.Add(dbParam);

                // The contact and account table names come from the cache at run time and are
                // spliced into the query text wherever those tables are referenced.
                string tableName = SdlCache.GetSharedTableName("SdContacts");
                string tableName1 = SdlCache.GetSharedTableName("SdAccounts");

                // The recursive CTE yields one row per day from @StartDate to @EndDate. SQL Server
                // stops recursion at 100 levels by default, so a range of more than 101 days can
                // fail without a MAXRECURSION hint.
                string query = " WITH mycte AS (" +
                        "	SELECT CAST(@StartDate AS DATETIME) DateValue" +
                        "	UNION ALL" +
                        "	SELECT DATEADD(DAY,1,DateValue)" +
                        "	FROM mycte   " +
                        "	WHERE DATEADD(DAY,1,DateValue) <= @EndDate" +
                        ") " + 
                        " SELECT (SELECT P.Name FROM SdlProductTypes P WITH (NOLOCK) WHERE P.ProductTypeID=(SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)), (SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)," +
                        "(SELECT '\n' + ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + tableName + " WITH (NOLOCK) INNER JOIN SxReservationContacts X WITH (NOLOCK) ON " + tableName + ".ContactID=X.ContactID WHERE X.ReservationID=R.ReservationID ORDER BY X.ContactID FOR XML PATH (''))" +
                        ",(SELECT " + tableName1 + ".Name FROM " + tableName1 + " WITH (NOLOCK) WHERE " + tableName1 + ".AccountID=R.Other_AccountID), R.DateArrival, R.DateDepart, R.UserField1, R.Remarks," +
                        "(SELECT SdlReservationText3s.Name FROM SdlReservationText3s WITH (NOLOCK) WHERE SdlReservationText3s.ReservationText3ID=R.ReservationText3ID),(SELECT '\n' + SlCountries.Name FROM SlCountries WITH (NOLOCK) INNER JOIN " + tableName + " WITH (NOLOCK) ON SlCountries.CountryID = " + tableName + ".CountryID INNER JOIN SxReservationContacts X WITH (NOLOCK) ON " + tableName + ".ContactID=X.ContactID WHERE X.ReservationID=R.ReservationID ORDER BY X.ContactID FOR XML PATH ('')) ";

                // The loop reads result columns by position: 0 type name, 1 product name, 2 guest
                // names, 3 agent account name, 4 arrival, 5 departure, 6 UserField1, 7 Remarks, 8
                // text3 name, 9 nationalities, 10 day, 11 guest count, 12 UserField3. Adding or
                // reordering a selected column shifts every index below. Column 11 repeats the
                // join condition, so joined rows get Adults plus the three child counts, e.g. 2
                // adults and 1 child give 3.
                query = query +
                        ",DateValue,(CASE WHEN ((R.DateArrival <= DateValue) AND (R.DateDepart > DateValue)) THEN (SELECT (R.Adults + R.Child1 + R.Child2 + R.Child3)) ELSE (SELECT 0) END),R.UserField3 " + //Adds a date to the query with the date + 1 day. Then we can iterate through that and grab reservation data
                        " FROM mycte LEFT OUTER JOIN SdReservations R WITH (NOLOCK)" +
                        " ON R.DateArrival <= DateValue AND R.DateDepart > DateValue" +
                        " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                        " AND (SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)" +
                        " IN (";

                // An empty or null type list leaves "IN ()", which SQL Server rejects. Type ids
                // are put straight into the text.
                if (!SdlCache.ListIsNullOrEmpty(pProductTypes))
                {
                    for (int i = 0; i < pProductTypes.Count; i++)
                    {
                        // A separator goes before every id except the first, so ids 3 and 7
                        // produce "IN (3 , 7)".
                        if (i > 0)
                            query += " , ";

                        query += pProductTypes[i].TypeID;
                    }
                }
                query += ")";

                // Rows come ordered by day and then by product type. The sheet breaks and the type
                // headings below depend on that order.
                query += " ORDER BY DateValue,(SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)";
                // A limit of 0 removes the recursion cap, so the date series can reach the full
                // clamped range of up to 256 days.
                query += " OPTION (MAXRECURSION 0)";

                // Returns one table whose rows drive the whole workbook.
                DataTable values = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, param));

                // Starts empty so the first type on a sheet is always compared against a set
                // value.
                string lastProductType = "";
                // Starts at the minimum date, so the first row, whose day comes from the date
                // series, always opens sheet one.
                DateTime prevDate = DateTime.MinValue;
                int sheets = 0;
                int totalPaxRowRef = 0;
                // Guest total for the current sheet only; it is reset when a new sheet begins.
                int paxCounter = 0;

                foreach (DataRow dr in values.Rows)
                { 
                    mCol = 1;

                    //Add a new sheet
                    if (prevDate != DBUtils.SQLObjectGetDateTime(dr[10]))
                    {
                        sheets++;

                        // The first day renames the workbook's existing sheet. Later days first
                        // write the finished count for the previous sheet, then add and switch to
                        // a new sheet numbered by the running count.
                        if (sheets == 1)
                        {
                            mExcelView.setActiveSheetName(DBUtils.SQLObjectGetDateTime(dr[10]).ToString("dd/MM/yyyy"));
                        }
                        else
                        {
                            // This write still targets the previous sheet, because the switch to
                            // the new sheet happens two steps later; moving it after the switch
                            // would put the old total on the new sheet.
                            mExcelView.setCellValue(totalPaxRowRef, 2, paxCounter);
                            paxCounter = 0;
                            mExcelView.setCellAlignment(totalPaxRowRef, 2, XLDrawingHorizontalAlignment.Center);

                            mExcelView.addSheet(DBUtils.SQLObjectGetDateTime(dr[10]).ToString("dd/MM/yyyy"));
                            mExcelView.setActiveSheet(sheets);
                        }

                            // Set here so the first row of the sheet is not treated as a type
                            // change.
                            lastProductType = DBUtils.SQLObjectGetString(dr[0]);

                            mRow = 1;
                            mCol = 1;

                            mExcelView.setRowFontBold(mRow);

                            // Widths and alignments are set per column before its header is
                            // written; after each header mCol moves on, so each setColWidth call
                            // sizes the column whose header comes next.
                            mExcelView.setColWidth(mCol, 19.71);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol, "TOTAL PAX IN-HOUSE"); 

                            // Row 1 keeps the total guest count in column 2, written after each
                            // data row.
                            totalPaxRowRef = mRow;

                            // Two steps leave row 2 blank: title in row 1, headers in row 3, first
                            // type heading in row 4, first data row in row 5.
                            mRow++;
                            mRow++;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, "Tent #");
                            mExcelView.setColWidth(mCol, 16);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Guest Name");
                            mExcelView.setColWidth(mCol, 23);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Agent");
                            mExcelView.setColWidth(mCol, 9);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            // The Date In and Date Out columns get a date format here; each data
                            // cell also gets the same format when written.
                            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                            mExcelView.setCellValue(mRow, mCol++, "Date In");
                            mExcelView.setColWidth(mCol, 9);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                            mExcelView.setCellValue(mRow, mCol++, "Date Out");
                            mExcelView.setColWidth(mCol, 5);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                            mExcelView.setCellValue(mRow, mCol++, "Nights");
                            mExcelView.setColWidth(mCol, 20);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            // Some header texts come from the active venue's settings, so these
                            // labels vary by venue while their data columns stay fixed.
                            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText2); //User field 1 name
                            mExcelView.setColWidth(mCol, 25);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Notes");
                            mExcelView.setColWidth(mCol, 5);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Pickup");
                            mExcelView.setColWidth(mCol, 15);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText3);
                            mExcelView.setColWidth(mCol, 16);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Nationality");
                            mExcelView.setColWidth(mCol, 5);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Menu");
                            mExcelView.setColWidth(mCol, 5);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Waiter");
                            mExcelView.setColWidth(mCol, 5);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Lunch");
                            mExcelView.setColWidth(mCol, 8);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Game Drive");
                            mExcelView.setColWidth(mCol, 8);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Boat Cruise");
                            mExcelView.setColWidth(mCol, 8);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, "Game Walk");
                            mExcelView.setColWidth(mCol, 8);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                            // The header row has 19 columns, and each data row below writes the
                            // same 19 cells in the same order.
                            mExcelView.setCellValue(mRow, mCol++, "PAX");
                            mExcelView.setColWidth(mCol, 8);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.ReservationText4);

                            mRow++;
                            mCol = 1;

                            mExcelView.setRowFontBold(mRow);
                            // Each sheet starts with the heading of the first product type.
                            mExcelView.setCellValue(mRow++, mCol, DBUtils.SQLObjectGetString(dr[0]));
                    }
                    else if (lastProductType != DBUtils.SQLObjectGetString(dr[0]))
                    {
                        // Skipping a row leaves a blank line between the previous type's rows and
                        // the new heading; the heading write then moves the cursor to the data
                        // row.
                        mRow++;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow++, mCol, DBUtils.SQLObjectGetString(dr[0]));
                    }
                    
                    mCol = 1;

                    // Kept in step on every row, so only a real change of type adds a heading.
                    lastProductType = DBUtils.SQLObjectGetString(dr[0]);

                    string productDescription = DBUtils.SQLObjectGetString(dr[1]);
                    // Rows without a product name still advance the row below but get no cells,
                    // and their count is not added.
                    if (!String.IsNullOrEmpty(productDescription))
                    {
                        // The room or product name fills the Tent # column.
                        mExcelView.setCellValue(mRow, mCol++, productDescription);

                        mExcelView.setCellWrapText(mRow, mCol);
                        string guestNames = DBUtils.SQLObjectGetString(dr[2]);
                        // The subquery puts a line break before every name, so dropping the first
                        // character leaves one name per line, e.g. "\nAnn Lee\nBob Roe" becomes
                        // "Ann Lee\nBob Roe".
                        mExcelView.setCellValue(mRow, mCol++, String.IsNullOrEmpty(guestNames) ? "" : guestNames.Substring(1));

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]));
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[4]));
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[5]));
                        // Nights is the number of whole days between departure and arrival, so 1st
                        // to 4th gives 3.
                        mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[5]) - DBUtils.SQLObjectGetDateTime(dr[4])).Days);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]));

                        mExcelView.setCellWrapText(mRow, mCol);
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]));

                        mExcelView.setCellValue(mRow, mCol++, ""); //pickup time

                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8])); //reservationtext3

                        mExcelView.setCellWrapText(mRow, mCol);
                        string nationalities = DBUtils.SQLObjectGetString(dr[9]);
                        // Same trimming as the guest names, then the XML escapes that FOR XML PATH
                        // gives < and > are turned back into the plain characters.
                        mExcelView.setCellValue(mRow, mCol++, String.IsNullOrEmpty(nationalities) ? "" : nationalities.Substring(1).Replace("&lt;", "<").Replace("&gt;", ">"));

                        // The day is remembered only on rows that are written, and it is the value
                        // the next row is compared against to decide on a new sheet.
                        prevDate = DBUtils.SQLObjectGetDateTime(dr[10]);

                        // Guest count for this night, added to the sheet total further down.
                        int paxCount = DBUtils.SQLGetObjectZeroId(dr[11]);

                        mExcelView.setCellValue(mRow, mCol++, ""); //menu
                        mExcelView.setCellValue(mRow, mCol++, ""); //waiter
                        mExcelView.setCellValue(mRow, mCol++, ""); //lunch
                        mExcelView.setCellValue(mRow, mCol++, ""); //gamedrive
                        mExcelView.setCellValue(mRow, mCol++, ""); //boatcruise
                        mExcelView.setCellValue(mRow, mCol++, ""); //gamewalk

                        // The count is written as text, so the sheet stores it as a string, not a
                        // number.
                        mExcelView.setCellValue(mRow, mCol++, paxCount.ToString());
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12])); //user field 3
                    
                        // The running sum for the sheet, e.g. rows of 3 and 2 guests give 5 in row
                        // 1, column 2.
                        paxCounter += paxCount;
                    }

                    //set the total pax at the top of the sheet
                    mExcelView.setCellValue(totalPaxRowRef, 2, paxCounter);
                    // Rewritten after every row, so the top cell always shows the sum of the rows
                    // written so far on this sheet.
                    mExcelView.setCellAlignment(totalPaxRowRef, 2, XLDrawingHorizontalAlignment.Center);
                        
                    // Moves to the next row even when no cells were written for this one.
                    mRow++;                    
                }                
            }
            catch (Exception ex)
            {
                // The message and inner exception are kept, but the original exception type is
                // lost to callers.
                throw new Exception(ex.Message,ex); 
            }
            // Receives the original start date and the end date after any clamping, so the
            // report's stated period matches the sheets built.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
    }
}
