/*
 * Builds a spreadsheet of sales revenue per reservation folio for the active venue, covering
 * folios that arrive inside a requested date range. SalesRevResReport stores the period and the
 * conference flag in fields, creates the sheet, awaits SalesRevenue24H and then passes the filled
 * sheet to Converter. SalesRevenue24H gets folio IDs from getFoliosFromRes and uses
 * selectDistinctIDs to find the non-accommodation products and expense types that become extra
 * columns. For each folio it queries the reservation details and asks getAmount for each product
 * and expense sum, buffering the rows in a DataSet. It then writes the rows and a grand-total row,
 * with setFormatting applying the column layout. Fields act as shared state between these steps:
 * the row and column cursors, the dates, and mNonAccomProductArraySize, which selectDistinctIDs
 * sets as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using DatabaseHandlers;
using ClosedXML.Excel;
using BelraBex;

namespace TorteBex.Conference
{
    /// <summary>
    /// Report state lives in fields rather than parameters, so the private methods depend on
    /// SalesRevResReport having set mStartDate, mEndDate, mIncludeConference and mExcelView before
    /// they run.
    /// </summary>
    public class SalesRevRes
    {
        /// <summary>
        /// Sheet being built; created anew on each report call and handed to Converter once it is
        /// filled.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Sheet cursor, 1-based for sheet cells; while data rows are assembled, mCol is also
        /// reused as a 0-based index into mDataRow.
        /// </summary>
        private int mRow, mCol;

        private DateTime mStartDate;
        /// <summary>
        /// Holds 23:59:59 on the requested end day, so the whole last day falls inside the range.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// When true, getFoliosFromRes also selects reservations on conference product types.
        /// </summary>
        private bool mIncludeConference;
        /// <summary>
        /// Count of non-accommodation product IDs. Only selectDistinctIDs writes it, for the
        /// ProductID field, and only when its query returns rows; otherwise the previous value
        /// remains.
        /// </summary>
        private int mNonAccomProductArraySize;

        /// <summary>
        /// Buffer that holds every data row so the rows can be written and summed column by column
        /// after all folios are read.
        /// </summary>
        private DataSet mDataSet;
        /// <summary>
        /// Reused row buffer: 19 fixed values plus one per product and expense column and one per
        /// group total. Rows.Add copies its values into a new row, so overwriting the buffer for
        /// the next folio leaves rows already added unchanged.
        /// </summary>
        private object[] mDataRow;

        #region Report
        /// <summary>
        /// Returns the finished report. Folio selection starts at pStartDate's date, and the end is
        /// widened to the end of pEndDate's day; Converter still receives the dates as passed in.
        /// </summary>
        public async Task<ReportModel> SalesRevResReport(DateTime pStartDate, DateTime pEndDate, bool pInclConf)
        {
            mStartDate = pStartDate;
            // Example: an end of 5 March 14:00 becomes 5 March 00:00, then 6 March 00:00, then 5
            // March 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            mIncludeConference = pInclConf;

            var description = new List<string>();
            var header = "Sales Revenue - RES";

            description.Add("This report generates a list of the sales revenue generated for a user defined period.");

            mExcelView = new ClosedXML("Sales Revenue - RES");

            // The cursor starts at row 1, but SalesRevenue24H advances it before writing headers,
            // so headers land on row 2 and data starts on row 3.
            mRow = 1;
            mCol = 1;

            // Must finish before conversion, because it is what fills mExcelView.
            await SalesRevenue24H();

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Creates the header row, collects one buffered row per folio with its fixed columns plus
        /// dynamic product and expense columns, then writes the buffer to the sheet followed by a
        /// bold totals row.
        /// </summary>
        private async Task SalesRevenue24H()
        {
            int index = 0;
            int[] tmp = null;
            // Sheet columns greater than 14, from Pax onward, are added into the grand-total row.
            int startSumCol = 14;
            int objSize = 0;
            decimal totalAccom;

            // Reset before selectDistinctIDs runs, because that method leaves the count untouched
            // when no product rows come back.
            mNonAccomProductArraySize = 0;

            // Reservation IDs as strings, ordered by arrival date; the result is an empty array
            // when nothing matches.
            var folioArray = await getFoliosFromRes(mStartDate, mEndDate, true);
            if (folioArray != null)
            {
                // Returns only IDs that SdhProduct.IsAccommodation rejects, and sets
                // mNonAccomProductArraySize to their count.
                var NonAccomProductIDArray = await selectDistinctIDs("SdTransactions", "ProductID", folioArray);
                // With no non-accommodation products, tmp stays null and the array below becomes
                // null, so neither product columns nor a Total Charges column are created.
                if (mNonAccomProductArraySize > 0)
                {
                    tmp = new int[mNonAccomProductArraySize];
                    for (int i = 0; i < NonAccomProductIDArray.Length; i++)
                    {
                        // The query already keeps only IDs greater than zero, so every entry is
                        // copied and tmp ends up completely filled.
                        if (NonAccomProductIDArray[i] > 0)
                        {
                            tmp[index] = NonAccomProductIDArray[i];
                            index++;
                        }
                    }
                }

                NonAccomProductIDArray = tmp;
                var ExpenseIDArray = await selectDistinctIDs("SdTransactions", "ExpenseTypeID", folioArray);

                // Each group adds one column per ID plus one total column. Example: 3 products and
                // 2 expense types give 4 + 3 = 7.
                if (NonAccomProductIDArray != null && NonAccomProductIDArray.Length > 0)
                    objSize += NonAccomProductIDArray.Length + 1;

                if (ExpenseIDArray != null && ExpenseIDArray.Length > 0)
                    objSize += ExpenseIDArray.Length + 1;

                #region Column Headers
                // Header row; its column order must match the order in which mDataRow is filled
                // for each folio.
                mRow++;
                mExcelView.setCellValue(mRow, mCol++, "Start Date");
                mExcelView.setCellValue(mRow, mCol++, "End Date");
                mExcelView.setCellValue(mRow, mCol++, "Folio");
                mExcelView.setCellValue(mRow, mCol++, "Product");
                mExcelView.setCellValue(mRow, mCol++, "Guest Name");
                mExcelView.setCellValue(mRow, mCol++, "Booked By(BB)");
                mExcelView.setCellValue(mRow, mCol++, "BB Person");
                mExcelView.setCellValue(mRow, mCol++, "BB Tel");
                mExcelView.setCellValue(mRow, mCol++, "BB Email");
                mExcelView.setCellValue(mRow, mCol++, "Rate");
                mExcelView.setCellValue(mRow, mCol++, "Reservation Type");
                mExcelView.setCellValue(mRow, mCol++, "Bus. Source");
                mExcelView.setCellValue(mRow, mCol++, "Res Status");
                mExcelView.setCellValue(mRow, mCol++, "Co-ordinator");

                // Pax, Nights and Rooms are sheet columns 15–17, the first ones summed. With Acc
                // and Levy, the fixed block is 19 columns, the 19 added to objSize below.
                mExcelView.setCellValue(mRow, mCol++, "Pax");
                mExcelView.setCellValue(mRow, mCol++, "Nights");
                mExcelView.setCellValue(mRow, mCol++, "Rooms");

                mExcelView.setCellValue(mRow, mCol++, "Acc");
                mExcelView.setCellValue(mRow, mCol++, "Levy");

                // Product headers follow the array order, which is the same order the data loop
                // uses, so each amount sits under its own product name.
                if (NonAccomProductIDArray != null)
                {
                    for (int i = 0; i < NonAccomProductIDArray.Length; i++)
                    {
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setCellFormatText(mRow, mCol);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductName(NonAccomProductIDArray[i]));
                    }

                    // Column for the folio's Total Charges, which is accommodation plus levy plus
                    // all product amounts.
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol, "Total Charges");
                    mExcelView.setColFontBold(mCol++);
                }

                // One currency column per expense type, followed by a Total Expenses column.
                if (ExpenseIDArray != null)
                {
                    for (int i = 0; i < ExpenseIDArray.Length; i++)
                    {
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol++, GarletorExpenseType.GetExpenseTypeName(ExpenseIDArray[i]));
                    }

                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, "Total Expenses");
                    mExcelView.setColFontBold(mCol++);
                }

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 8);
                // Data rows start on the next row.
                mRow++;
                #endregion

                // Reset to the first sheet column; after this, the data loop reuses mCol as an
                // array index.
                mCol = 1;

                mDataSet = new DataSet();
                mDataSet.Clear();
                mDataSet.Tables.Add("DataTable");
                // Example: objSize 7 gives a 26-value row buffer.
                mDataRow = new object[objSize + 19];

                // Columns added with no arguments get default names and the string data type, so
                // every buffered value is stored as text.
                for (int i = 0; i < mDataRow.Length; i++)
                {
                    mDataSet.Tables["DataTable"].Columns.Add();
                }

                // One query per folio; getAmount adds one more query per product and per expense
                // type for each folio.
                for (int fo = 0; fo < folioArray.Length; fo++)
                {
                    decimal totalExpenses, totalNonAccom, totalLevy;
                    // Reset for each folio, so Total Charges and Total Expenses cover only that
                    // folio.
                    totalExpenses = totalAccom = totalNonAccom = totalLevy = decimal.Zero; // For grand totals

                    // Reads the folio's own reservation row. Result index 0 is departure, 2–9 are
                    // looked-up names, 10 is adults plus three child counts, and 11 is arrival.
                    // Index 12 counts active 24-hour group reservations on product type 0, and 13
                    // and 14 sum uncancelled product-type-0 and levy transactions across the
                    // folio's group (or the folio alone if it has no group). Indexes 15–17 are the
                    // contact name, phone and email.
                    string sQuery = "SELECT SdReservations.DateDepart,SdReservations.ReservationID, (SELECT GarletorProducts.Name FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdReservations.ProductID) AS ProductName, (SELECT (" +
                    GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " +
                    GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " +
                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " +
                    GarletorCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest , (SELECT " +
                    GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                    GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " +
                    GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS BookedBy, (SELECT GarletorRateNames.Name FROM GarletorRateNames WITH (NOLOCK) WHERE GarletorRateNames.RateNameID = SdReservations.RateNameID ) AS RateName, (SELECT GarletorReservationTypes.Code FROM GarletorReservationTypes WITH (NOLOCK) WHERE GarletorReservationTypes.ReservationTypeID = SdReservations.ReservationTypeID ) AS ReservationType, (SELECT GarletorReferals.Name FROM GarletorReferals WITH (NOLOCK) WHERE GarletorReferals.ReferalID = SdReservations.ReferalID ) AS Referal, (SELECT GarletorReservationStatuses.Description FROM GarletorReservationStatuses WITH (NOLOCK) WHERE GarletorReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID ) AS ReservationStatus, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdReservations.UserID) AS UserName, " +
                    "( SdReservations.Adults " +
                    "+ SdReservations.Child1  " +
                    " + SdReservations.Child2  " +
                    " + SdReservations.Child3),SdReservations.DateArrival, " +
                    "( SELECT COUNT(*)" +
                    " FROM SdReservations WITH (NOLOCK)" +
                    " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK)" +
                    " ON GarletorProducts.ProductID     = SdReservations.ProductID " +
                    " LEFT OUTER JOIN GarletorProductTypes WITH (NOLOCK)" +
                    " ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID" +
                    " WHERE " +
                    " SdReservations.Group_ReservationID = " + folioArray[fo] +
                    " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                    " AND GarletorProductTypes.Is24Hours = " + DatabaseHandler.SQLBoolean(true) +
                    " AND GarletorProductTypes.ProductTypeType = " + 0 +
                    " AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID +
                    " ) AS Rooms " +
                    ", (SELECT SUM(SdTransactions.Amount) " +
                    " FROM SdTransactions WITH (NOLOCK)" +
                    " LEFT OUTER JOIN SdReservations WITH (NOLOCK)" +
                    " ON SdReservations.ReservationID  = SdTransactions.ReservationID " +
                    " LEFT OUTER JOIN GarletorProducts WITH (NOLOCK)" +
                    "    ON SdTransactions.ProductID      = GarletorProducts.ProductID " +
                    " LEFT OUTER JOIN GarletorProductTypes WITH (NOLOCK)" +
                    " ON GarletorProducts.ProductTypeID     = GarletorProductTypes.ProductTypeID " +
                    " WHERE " +
                    " GarletorProductTypes.ProductTypeType=" + 0 +
                    " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID +
                    " AND SdTransactions.ProductID IS NOT NULL AND ( (SdReservations.Group_ReservationID = " + folioArray[fo] +
                    ") OR ((SdTransactions.ReservationID  = " + folioArray[fo] +
                    ")     AND SdReservations.Group_ReservationID IS NULL)) ) AS AccomAmount, " +
                    " (SELECT SUM(SdTransactions.Amount) " +
                    " FROM SdTransactions WITH (NOLOCK)" +
                    " LEFT OUTER JOIN SdReservations WITH (NOLOCK)" +
                    " ON SdReservations.ReservationID  = SdTransactions.ReservationID " +
                    " WHERE" +
                    " SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID +
                    " AND SdTransactions.LevyID IS NOT NULL AND ( (SdReservations.Group_ReservationID = " + folioArray[fo] +
                    ") OR ((SdTransactions.ReservationID  = " + folioArray[fo] +
                    ")     AND SdReservations.Group_ReservationID IS NULL)) ) AS LevyAmount, " +
                    " (SELECT CASE WHEN SdReservations.Account_ContactID IS NOT NULL THEN (SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " +
                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdReservations.Account_ContactID) WHEN SdReservations.Account_ContactID IS NOT NULL THEN ''" +
                    "	END)" +
                    ", (SELECT CASE WHEN SdReservations.Account_ContactID IS NOT NULL THEN (SELECT TelNumberWork FROM " +
                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdReservations.Account_ContactID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NOT NULL) THEN (SELECT TelNumberWork FROM " +
                    GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NULL) THEN ''  END)" +
                    ", (SELECT CASE WHEN SdReservations.Account_ContactID IS NOT NULL THEN (SELECT EmailAddress FROM " +
                    GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = SdReservations.Account_ContactID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NOT NULL) THEN (SELECT Email FROM " +
                    GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = SdReservations.Other_AccountID) WHEN (SdReservations.Account_ContactID IS NULL AND SdReservations.Other_AccountID IS NULL) THEN '' END) FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = " + folioArray[fo];

                    List<DBParam> prms = new List<DBParam>();
                    DBParam prm = new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = mStartDate };
                    prms.Add(prm);
                    prm = new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = mEndDate };
                    prms.Add(prm);
                    // Result set
                    DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sQuery, prms));

                    // The WHERE clause matches the folio's own ReservationID, so this loop
                    // normally runs at most once per folio.
                    foreach (DataRow row in dt.Rows)
                    {
                        mCol = 0;
                        // The sheet shows arrival first although the query returns departure at
                        // index 0, so the indexes do not follow the select order.
                        mDataRow[mCol++] = DBUtils.SQLObjectGetDateTime(row[11]).ToString("dd/MM/yyyy"); // Arrival date
                        mDataRow[mCol++] = DBUtils.SQLObjectGetDateTime(row[0]).ToString("dd/MM/yyyy"); // Departure date
                        mDataRow[mCol++] = folioArray[fo]; // Folio
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[2]).Trim(); // Product
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[3]).Trim(); // Guest
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[4]).Trim(); // Booked by

                        // Phone and email come from the account contact if one is set, and
                        // otherwise from the booking account.
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[15]).Trim(); // Person
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[16]).Trim(); // Tel number
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[17]).Trim(); // Email address
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[5]).Trim(); // Rate
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[6]).Trim(); // Reservation type
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[7]).Trim(); // Bus. Source
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[8]).Trim(); // Res Status
                        mDataRow[mCol++] = DBUtils.SQLObjectGetString(row[9]).Trim(); // Co-ordinator
                        mDataRow[mCol++] = DBUtils.SQLObjectGetId(row[10]); // Pax

                        // Whole days between the date parts. Example: arriving on the 3rd and
                        // departing on the 5th gives 2.
                        mDataRow[mCol++] = (DBUtils.SQLObjectGetDateTime(row[0]).Date - DBUtils.SQLObjectGetDateTime(row[11]).Date).Days; // Nights
                        mDataRow[mCol++] = DBUtils.SQLObjectGetId(row[12]); // Rooms
                        // The assignment also keeps the value for the Total Charges sum below.
                        mDataRow[mCol++] = totalAccom = DBUtils.SQLObjectGetDecimal(row[13]); // Acc
                        mDataRow[mCol++] = totalLevy = DBUtils.SQLObjectGetDecimal(row[14]); // Levy

                        if (NonAccomProductIDArray != null && NonAccomProductIDArray.Length > 0)
                        {
                            foreach (int productID in NonAccomProductIDArray)
                            {
                                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); 
                                // Looks only at transactions whose ReservationID is the folio
                                // itself, whereas Acc and Levy include every reservation in the
                                // folio's group.
                                mDataRow[mCol] = await getAmount(folioArray[fo], "ProductID = " + productID);
                                totalNonAccom += Convert.ToDecimal(mDataRow[mCol++]);
                            }
                            // Example: Acc 1000, Levy 50 and products 200 and 30 give Total
                            // Charges of 1280.
                            mDataRow[mCol++] = totalAccom + totalLevy + totalNonAccom;
                        }

                        if (ExpenseIDArray != null && ExpenseIDArray.Length > 0)
                        {
                            foreach (int expenseID in ExpenseIDArray)
                            {
                                mDataRow[mCol] = await getAmount(folioArray[fo], "ExpenseTypeID = " + expenseID);
                                totalExpenses += Convert.ToDecimal(mDataRow[mCol++]);
                            }
                            // Total Expenses adds only the expense-type columns, not accommodation
                            // or levy.
                            mDataRow[mCol++] = totalExpenses;
                        }

                        mDataSet.Tables["DataTable"].NewRow();
                        // The values are converted to the columns' string type as they are copied
                        // into the new row.
                        mDataSet.Tables["DataTable"].Rows.Add(mDataRow);
                    }
                }
                // Applies the column layout before any data cell is written; it leaves mCol at 22,
                // and mCol is not read again here.
                setFormatting();
                // One running total per buffered column, indexed from 0.
                decimal[] sumArr = new decimal[mDataSet.Tables["DataTable"].Columns.Count];
                for (int i = 0; i < mDataSet.Tables["DataTable"].Rows.Count; i++)
                {
                    for (int j = 1; j <= mDataSet.Tables["DataTable"].Columns.Count; j++)
                    {
                        // j is the 1-based sheet column, and j - 1 is the matching buffer index.
                        mExcelView.setCellValue(mRow, j, mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1]);
                        // Summed columns hold numbers stored as text, which Convert.ToDecimal
                        // parses with the current culture. Dates and names sit in columns 14 or
                        // lower and are never parsed. Example: Pax values "2" and "3" total 5.
                        if ((j > startSumCol) && (mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1] != null))
                            sumArr[j - 1] += Convert.ToDecimal(mDataSet.Tables["DataTable"].Rows[i].ItemArray[j - 1]);
                    }
                    mExcelView.setRowFontSize(mRow, 8);
                    mRow++;
                }
                // The total row is the row after the last data row. With no folios it still
                // appears, with zeros in columns 15–19.
                for (int j = 1; j <= mDataSet.Tables["DataTable"].Columns.Count; j++)
                {
                    if (j > startSumCol)
                        mExcelView.setCellValue(mRow, j, sumArr[j - 1]);
                }

                mExcelView.setRowFontSize(mRow, 8);
                mExcelView.setRowFontBold(mRow);
            }
        }

        /// <summary>
        /// Returns the IDs of folios whose arrival falls in the range, whose status is not 5 and
        /// which belong to the active venue, in arrival order. pIsActive chooses active or inactive
        /// reservations.
        /// </summary>
        private async Task<string[]> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive)
        {
            DBParam prm;
            List<DBParam> prms;
            DataTable dt;

            // Repeating the end-of-day widening has no further effect, because .Date strips the
            // time first.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            List<string> folio = new List<string>();

            // A row qualifies if it is on a 24-hour type-0 product and has a conference link, or
            // if its ReservationID equals its Conf_ReservationID. When mIncludeConference is true,
            // type-2 products also qualify. The outer parentheses group these alternatives before
            // the status and venue conditions are added.
            string sQuery =
                "SELECT " +
                " SdReservations.ReservationID " +
                " From " +
                "SdReservations WITH (NOLOCK) " +
                "LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) " +
                "ON GarletorProducts.ProductID = SdReservations.ProductID " +
                " LEFT OUTER JOIN GarletorProductTypes WITH (NOLOCK) " +
                "ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID " +
                "WHERE " +
                " (SdReservations.DateArrival >= @DateArrivalStart " +
                "AND SdReservations.DateArrival <= @DateArrivalEnd ) " +
                " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(pIsActive) +
                " AND ((GarletorProductTypes.Is24Hours = " + DatabaseHandler.SQLBoolean(true) +
                " AND GarletorProductTypes.ProductTypeType = " + 0 +
                " AND Conf_ReservationID IS NOT NULL)" +
                (mIncludeConference == false ? "" : (" OR GarletorProductTypes.ProductTypeType = " + 2)) +
                "OR (ReservationID = Conf_ReservationID)) AND SdReservations.ReservationStatusID <> " + 5 +
                " AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID +
                " ORDER BY SdReservations.DateArrival";

            prms = new List<DBParam>();
            // Arrival is compared from midnight of the start day through 23:59:59 of the end day.
            prm = new DBParam { Name = "@DateArrivalStart", DBType = DbType.DateTime, Value = pStartDate.Date };
            prms.Add(prm);
            prm = new DBParam { Name = "@DateArrivalEnd", DBType = DbType.DateTime, Value = pEndDate };
            prms.Add(prm);
            // Result set
            dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sQuery, prms));

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // IDs are kept as strings because they are later concatenated into IN lists
                    // and WHERE clauses.
                    folio.Add(Convert.ToString(DBUtils.SQLObjectGetId(dr[0])));
                }
            }

            return folio.ToArray();
        }

        /// <summary>
        /// Returns the distinct positive values of pFieldName in uncancelled transactions for the
        /// given folios at the active venue. For ProductID, accommodation products are dropped.
        /// </summary>
        private async Task<int[]> selectDistinctIDs(string pTableName, string pFieldName, string[] pFolios)
        {
            string strFolios = "";
            List<int> IDArray = new List<int>();

            for (int i = 0; i < pFolios.Length; i++)
            {
                // Example: folios {"10","12"} build "10 ,12 ,", and the trailing comma is then
                // removed to give "10 ,12 ".
                strFolios += pFolios[i] + " ,";
            }

            // An empty folio array produces no query and returns an empty array.
            if (!string.IsNullOrEmpty(strFolios))
            {
                strFolios = strFolios.Remove(strFolios.Length - 1, 1);
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT DISTINCT " + pFieldName + " FROM " + 
                    pTableName + " WITH (NOLOCK) WHERE ReservationID IN (" + strFolios + " ) AND Cancel_TransactionID IS NULL AND VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND " + 
                    pFieldName + " > 0 AND " + pFieldName + " IS NOT NULL", ""));
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Accommodation is already reported in the Acc column, so only other
                        // products become their own columns.
                        if (pFieldName == "ProductID")
                        {
                            if (!SdhProduct.IsAccommodation(DBUtils.SQLObjectGetId(dr[0])))
                                IDArray.Add(DBUtils.SQLObjectGetId(dr[0]));
                        }
                        else
                            IDArray.Add(DBUtils.SQLObjectGetId(dr[0]));
                    }
                    // The count is set only after filtering, so it matches the returned array's
                    // length.
                    if (pFieldName == "ProductID")
                        mNonAccomProductArraySize = IDArray.Count;
                }
            }

            return IDArray.ToArray();
        }

        /// <summary>
        /// Sums uncancelled transaction amounts at the active venue for the reservation IDs in
        /// pResID that also meet the pWhere condition.
        /// </summary>
        private async Task<decimal> getAmount(string pResID, string pWhere)
        {
            decimal amount = 0;
            foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE " + pWhere + " AND ReservationID IN (" + pResID + " ) AND Cancel_TransactionID IS NULL AND VenueID=" + GarletorCache.ActiveVenue.VenueID , "")).Rows)
            {
                // SUM yields NULL when no transaction matches, in which case the amount stays 0.
                if (dr[0] != DBNull.Value)
                    amount = (decimal)dr[0];
            }
            return amount;
        }

        /// <summary>
        /// Sets formats, font size 8, alignment and widths for sheet columns 1–21, moving through
        /// them with the shared mCol cursor.
        /// </summary>
        private void setFormatting()
        {
            // Row 1, above the headers, is formatted as text.
            mExcelView.setRowFormatText(1);
            mCol = 1;
            // Columns 1 and 2 use day/month/year date format with width 9.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 9);

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 9);
            
            // Columns 3 to 13 use text format, left-aligned, with widths 5, 9, 20 and then 15.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 5);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 9);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
           
            // Columns 14–16 use a whole-number format, centred, with width 6.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol++, 6);
            
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol++, 6);
            
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol++, 6);
            
            // Columns 17–21 use the sheet's currency format, right-aligned, with width 12.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);
            
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);
            
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);
            
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);
            
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);
        }
        #endregion
    }
}
