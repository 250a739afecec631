/*
 * Builds the Top Tour Operators workbook. One SQL query pulls active reservations in the date
 * range, each with its booking company, pax, non-restaurant revenue and bed nights, ordered by
 * company. A single pass folds consecutive rows into one total per company. That list is then
 * re-sorted three times, and each order is written to its own ranked sheet through the ClosedXML
 * wrapper held in mExcelView, with mRow and mCol as the shared write cursor. Each sheet gets a
 * header row, one row per company, a sum row and an average yield row, and the workbook is then
 * handed to the converter with the description and dates.
 */
namespace TorteBex.Companies
{
    #region Usings
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;

    using ReportConverter;

    using BelraBex;
    using DatabaseHandlers;
    #endregion

    /// <summary>
    /// class Top Tour Operators contribution report.
    /// </summary>
    public class TopTourOperators
    {
        /// <summary>
        /// Represents top tour operator data structure.
        /// </summary>
        struct TopTourOperatorStruct
        {
            /// <summary>
            /// Booking company, the account joined through Other_AccountID. Totals are grouped on
            /// this value.
            /// </summary>
            public string CompanyName;
            public string AgentName;
            /// <summary>
            /// Sum of adults and the three child counts over the company's reservations.
            /// </summary>
            public int Pax;
            /// <summary>
            /// Bed nights: for each reservation, pax times the nights from arrival to departure,
            /// summed over the company.
            /// </summary>
            public int Beds;
            /// <summary>
            /// Number of reservation rows returned for the company, one per reservation.
            /// </summary>
            public int Rooms;
            /// <summary>
            /// Sum of transaction amounts that are not cancelled and whose product type is not
            /// Restaurant.
            /// </summary>
            public decimal Revenue;
            /// <summary>
            /// Revenue divided by Beds, or 0 when Beds is 0.
            /// </summary>
            public decimal Yield;
        }

        /// <summary>
        /// The current excel sheet column.
        /// </summary>
        private int mCol = 1;

        /// <summary>
        /// The current excel sheet row.
        /// </summary>
        private int mRow = 1;

        /// <summary>
        /// The m excel view
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Top tour operators contribution excel sheet report.
        /// </summary>
        /// <param name="pIncludeCompTypes">The p include comp types.</param>
        /// <param name="pStartDate">The start date of the report.</param>
        /// <param name="pEndDate">The end date of the report.</param>
        /// <param name="pProductTypes">The products types that will be included in the report.</param>
        /// <returns>Top tour operators report <see cref="ReportModel"/>.</returns>
        public async Task<ReportModel> GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            // Each call starts a new workbook in the shared field, so every sheet write below and
            // printReportName act on this instance. It is passed to the converter even when the
            // query returns nothing.
            mExcelView = new ClosedXML("Top Tour Operators");  
            // Passed unchanged to the converter as the report's explanatory text.
            var description = new List<string>
                                    {
                                        "This report displays a total of all accommodation income for a selected period for selected criteria based on the Booked By company",
                                        " and works out the contribution of each company’s value to the total.",
                                        "As an example, you can now measure the effect a certain Booked By company has on your overall income over a period of time."
                                    };         

            // Per-company totals. The query below returns, for each reservation: company name,
            // agent name, pax, revenue, and pax times nights, in that column order.
            var data = new List<TopTourOperatorStruct>();

            // SQL text.
            var somSql = new StringBuilder(
                "SELECT A.Name,(case when (A.ContactID > 0) then "
                + " (SELECT ISNULL("
                + GarletorCache.GetSharedTableName("SdContacts")
                + ".Firstname,'') + ' ' + ISNULL("
                + GarletorCache.GetSharedTableName("SdContacts")
                + ".Lastname,'') from " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID=A.ContactID) else "
                + "(SELECT ISNULL(" + GarletorCache.GetSharedTableName("SdContacts")
                + ".Firstname,'') + ' ' + ISNULL("
                + GarletorCache.GetSharedTableName("SdContacts")
                + ".Lastname,'') from "  + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE "  + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID=" 
                + "(SELECT TOP 1 (ContactID) FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID = R.ReservationID ))"
                + " end) AS Agent,"
                + "(R.Adults + R.Child1 + R.Child2 + R.Child3) ,"
                + "(SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL AND T.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType <> " + ((int)ProductTypeType.Restaurant).ToString() + "))),"
                + "((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(DAY,R.DateArrival,R.DateDepart)) "
                + "FROM SdReservations R WITH (NOLOCK) "
                + "INNER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) on A.AccountID = R.Other_AccountID "
                + "WHERE R.DateArrival <= @EndDate AND R.DateDepart > @StartDate AND R.IsActive = " + DatabaseHandler.SQLBoolean(true));

            // Comp reservations are left out unless the caller asks for them.
            if (!pIncludeCompTypes)
            {
                // Build exclude comp types sql text extension 
                somSql.Append(" AND R.ReservationTypeID <>" + ((int)ReservationType.Comp).ToString());
            }

            // Restricts reservations to products whose product type is in the caller's list. The
            // list is written into the SQL as literal integer IDs.
            somSql.Append(" AND R.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (");
            
            // Build product types sql text extension
            if (!GarletorCache.ListIsNullOrEmpty(pProductTypes))
            {
                // Joins the IDs with commas; for example, IDs 3 and 7 produce "IN (3 , 7 ))".
                for (var i = 0; i < pProductTypes.Count; i++)
                {
                    if (i != 0)
                    {
                        somSql.Append(" , ");
                    }
                    somSql.Append(pProductTypes[i].TypeID.ToString());
                }
            }
            else
            {
                // Keeps the IN clause valid when no product types are given. Only a product type
                // with ID 0 can then match.
                somSql.Append(" 0");
            }
            somSql.Append(" ))");            
            // Sorting by company puts each company's rows next to each other. The aggregation loop
            // relies on this to detect where one company ends.
            somSql.Append(" ORDER BY A.Name,Agent");

            var loParams = new List<DBParam>();
            DBParam loParam = default(DBParam);

            // Only the date part is passed, so the filter compares whole days. A reservation
            // counts when it arrives on or before EndDate and departs after StartDate, so any
            // overlap is enough. Its bed nights still cover the whole stay: 3 pax staying 4 nights
            // count 12 even if only one night falls in the range.
            loParam.Name = "@StartDate";
            loParam.DBType = System.Data.DbType.DateTime;
            loParam.Value = pStartDate.Date;
            loParams.Add(loParam);

            loParam = default(DBParam);
            loParam.Name = "@EndDate";
            loParam.DBType = System.Data.DbType.DateTime;
            loParam.Value = pEndDate.Date;
            loParams.Add(loParam);

            // SQL execution
            var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(somSql.ToString(), loParams));
            // With no rows, data stays empty and no sheet content is written.
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                // Sum all the data
                string lastCompany = string.Empty;
                string lsAgent = string.Empty;
                // Running totals for the company currently being read; rooms counts its
                // reservation rows.
                int rooms = 0;
                int beds = 0;
                int pax = 0;
                decimal revenue = 0;

                // loop through all rows
                foreach (DataRow dr in dt.Rows)
                {
                    // when the company is changing insert the data
                    if ((!string.IsNullOrEmpty(lastCompany)) && lastCompany != DBUtils.SQLObjectGetString(dr[0]))
                    {
                        // The first row never flushes because lastCompany is still empty. Yield
                        // example: revenue 1200 over 8 bed nights gives 150; a company with 0 bed
                        // nights gets 0, which avoids dividing by zero.
                        data.Add(new TopTourOperatorStruct
                        {
                            CompanyName = lastCompany,
                            Pax = pax,
                            Beds = beds,
                            Rooms = rooms,
                            Revenue = revenue,
                            Yield = beds == 0 ? beds : revenue / beds
                        });

                        // Reset counters
                        rooms = pax = beds = 0;
                        // Counters restart so the current row, added just below, opens the next
                        // company's totals.
                        revenue = 0;
                    }

                    // Sum all the data
                    beds += DBUtils.SQLObjectGetId(dr[4]);
                    // Updated only after the change test, so the test always compares the new row
                    // against the previous one.
                    lastCompany = DBUtils.SQLObjectGetString(dr[0]);
                    lsAgent = DBUtils.SQLObjectGetString(dr[1]);
                    pax += DBUtils.SQLObjectGetId(dr[2]);
                    revenue += DBUtils.SQLObjectGetDecimal(dr[3]);
                    // Each returned row is one reservation, so this counts reservations per
                    // company.
                    rooms++;
                }

                // Add last row
                if (rooms != 0)
                {
                    // The final company has no following row to trigger the flush above. It is
                    // added here whatever its bed nights and revenue.
                    data.Add(new TopTourOperatorStruct
                    {
                        AgentName = lsAgent,
                        CompanyName = lastCompany,
                        Pax = pax,
                        Beds = beds,
                        Rooms = rooms,
                        Revenue = revenue,
                        Yield = beds == 0 ? beds : revenue / beds
                    }); 
                }
            }
            #region Excel sheet generation
            // An empty list skips all sheet building; the converter still receives the workbook
            // created at the start.
            if (!GarletorCache.ListIsNullOrEmpty(data))
            {
                // Build excel sheets
                for (int iSheet = 0; iSheet < 3; iSheet++)
                {
                    // Default only. The data loop runs at least once here and sets this to the
                    // revenue column, 5.
                    int totalCol = 7;

                    switch (iSheet)
                    {
                        // The first sheet reuses and renames the workbook's current active sheet
                        // instead of adding one.
                        case 0:
                            // order the list by bednights Desc
                            data = data.OrderByDescending(D => D.Beds).ToList();

                            mExcelView.setActiveSheetName("TOP BEDNIGHT PERFORMING");
                            break;
                        case 1:
                            // order the list by revenue Desc
                            data = data.OrderByDescending(D => D.Revenue).ToList();

                            mExcelView.addSheet("TOP REVENUE PERFORMING");
                            // The 2 and 3 passed to setActiveSheet are the positions of the sheets
                            // as they are added, so each add must come before its activate.
                            mExcelView.setActiveSheet(2);
                            break;
                        case 2:
                            // order the list by yield Desc
                            data = data.OrderByDescending(D => D.Yield).ToList();

                            mExcelView.addSheet("TOP YIELD PERFORMING");
                            mExcelView.setActiveSheet(3);
                            break;
                    }

                    // Each sheet is written from row 1, column 1, so the shared cursor is reset
                    // for every sheet.
                    mRow = 1;
                    mCol = 1;

                    // Headers
                    mCol = 1;
                    // Header row: six captions in columns 1 to 6, each setting its column's width
                    // and alignment. Columns 5 and 6 also get the currency format.
                    mExcelView.addRowToColumnHeadersRange(mRow); // Column headers
                    mExcelView.setRowFontSize(mRow, 12);
                    mExcelView.setRowHeight(mRow, 30);
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 40);
                    mExcelView.setCellValue(mRow, mCol, "BOOKING COMPANY");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellValue(mRow, mCol, "PAX");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setCellValue(mRow, mCol, "BEDS SOLD");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setCellValue(mRow, mCol, "ROOMS SOLD");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 28);
                    mExcelView.setCellValue(mRow, mCol, "TOTAL REVENUE");
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 28);
                    mExcelView.setCellValue(mRow, mCol, "YIELD / ACHIEVED RATE PER PERSON");
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellWrapText(mRow, mCol);
                    // Grey fill and borders cover header columns 1 through 6.
                    mExcelView.setRangeRowColor(mRow, 1, mCol, System.Drawing.Color.FromArgb(216, 216, 216));
                    mExcelView.setBordersThin(mRow, 1, mRow, mCol, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, 1, mRow, mCol, System.Drawing.Color.Black);
                    mCol++;

                    // Data starts on row 2, directly under the header.
                    int iFirstRow = mRow + 1;

                    // Data
                    for (int index = 0; index < data.Count; index++)
                    {
                        mRow++;
                        mCol = 1;

                        mExcelView.setRowHeight(mRow, 15.75);
                        mExcelView.setRowFontSize(mRow, 12);
                        mExcelView.setCellValue(mRow, mCol++, data[index].CompanyName);
                        mExcelView.setCellValue(mRow, mCol++, data[index].Pax);
                        mExcelView.setCellValue(mRow, mCol++, data[index].Beds);
                        mExcelView.setCellValue(mRow, mCol++, data[index].Rooms);
                        // Records the revenue column. The average row below places its label here
                        // and its formula one column to the right, in yield.
                        totalCol = mCol;
                        mExcelView.setCellValue(mRow, mCol++, data[index].Revenue);
                        // Row 0 is the top performer under this sheet's sort. After the revenue
                        // write, mCol is 6, so columns 2 to 6 of that row are filled green.
                        if(index == 0)
                        {
                            mExcelView.setRangeRowColor(mRow, 2, mCol, System.Drawing.Color.FromArgb(197, 224, 178));    
                        }
                        mExcelView.setCellValue(mRow, mCol++, data[index].Yield);
                    }

                    int iLastRow = mRow;

                    // mCol - 1 is 6, so the border frames all six data columns from the first to
                    // the last company row.
                    mExcelView.setBordersThin(iFirstRow, 1, iLastRow, mCol - 1, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(iFirstRow, 1, iLastRow, mCol - 1, System.Drawing.Color.Black);

                    // Highlight the ranking column
                    switch (iSheet)
                    {
                        // Colours the column each sheet is ranked by: 3 for bed nights, 5 for
                        // revenue, 6 for yield, matching the sort chosen above.
                        case 0:
                            mExcelView.setRangeColColor(3, iFirstRow, iLastRow, System.Drawing.Color.FromArgb(197, 224, 178));    
                            break;
                        case 1:
                            mExcelView.setRangeColColor(5, iFirstRow, iLastRow, System.Drawing.Color.FromArgb(197, 224, 178));
                            break;
                        case 2:
                            mExcelView.setRangeColColor(6, iFirstRow, iLastRow, System.Drawing.Color.FromArgb(197, 224, 178));
                            break;
                    }

                    // Total row
                    mRow++;
                    // The total row sums pax, beds, rooms and revenue, columns 2 to 5, over the
                    // data rows. The name and yield columns get no sum.
                    mCol = 2;
                    mExcelView.setRowHeight(mRow, 15.75);
                    mExcelView.setRowFontSize(mRow, 12);
                    mExcelView.getCellName(mRow, mCol);
                    mExcelView.setCellSumFormula(mRow, mCol, iFirstRow, mCol, iLastRow, mCol, 0);
                    mCol++;
                    mExcelView.setCellSumFormula(mRow, mCol, iFirstRow, mCol, iLastRow, mCol, 0);
                    mCol++;
                    mExcelView.setCellSumFormula(mRow, mCol, iFirstRow, mCol, iLastRow, mCol, 0);
                    mCol++;
                    mExcelView.setCellSumFormula(mRow, mCol, iFirstRow, mCol, iLastRow, mCol, 0);
                    mCol++;
                    mExcelView.setBordersThin(mRow, 2, mRow, mCol - 1, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, 2, mRow, mCol - 1, System.Drawing.Color.Black);

                    // output the rate p/p
                    mRow++;
                    // The second increment leaves one blank row between the totals and the average
                    // row.
                    mRow++;
                    mExcelView.setRowHeight(mRow, 15.75);
                    mExcelView.setRowFontSize(mRow, 12);
                    mExcelView.setCellFontBold(mRow, totalCol);
                    mExcelView.setCellValue(mRow, totalCol, "Average Rate p/p");
                    // The average is taken over the per-company yield cells, so it is unweighted.
                    // Two companies with yields 100 and 200 average 150 whatever their bed nights,
                    // which differs from total revenue divided by total beds.
                    string ratesStart = mExcelView.getCellName(iFirstRow, totalCol + 1);
                    string ratesLast = mExcelView.getCellName(iLastRow, totalCol + 1);
                    mExcelView.setCellFormula1(mRow, totalCol + 1, "=AVERAGE(" + ratesStart + ":" + ratesLast + ")");
                    mExcelView.setBordersThin(mRow, totalCol, mRow, totalCol + 1, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, totalCol, mRow, totalCol + 1, System.Drawing.Color.Black);
                }
            }
            #endregion Excel sheet generation

            // Convert and return report
            return Converter.ConvertFromExcel(this.mExcelView, "Top Tour Operators", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Prints the report header
        /// </summary>
        /// <param name="pReportString">The p report string.</param>
        private void printReportName(string pReportString)
        {
            // Writes the name on the current row and a timestamp on the next, then skips a row, so
            // mRow ends three rows further down. The caller must set mRow before calling.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pReportString);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));
            mRow++;
        }
    }
}
