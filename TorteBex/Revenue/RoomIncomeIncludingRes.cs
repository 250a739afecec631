/*
 * Builds the detailed room income sheet. For each cached product that is active, is accommodation
 * or conference, and has a selected type, it queries the reservations that overlap the date range.
 * It prints a room header on the first reservation, then one row per reservation with folio,
 * arrival, departure, pax and income, then a room total. After all products it appends grand
 * totals. The entry method creates the sheet and sets the cursor before AccomIncomePerProduct
 * walks the products. mRow and mCol are a shared write cursor that every printing method moves, so
 * they must run in that order. Each reservation's income comes from getAccomAmountSum.
 */
namespace TorteBex.Revenue
{
    using DatabaseHandlers;
    using global::ClosedXML.Excel;
    using Infrastructure.Common;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using BelraBex;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Data;
    using TorteBex.ReportConverter;

    /// <summary>
    /// Keeps per-report state in fields: the sheet, its write cursor, the date range, the date list
    /// built by getDates, and running totals that each printed product adds to.
    /// </summary>
    public class RoomIncomeIncludingRes
    {
        /// <summary>
        /// Replaced on every report call, so one call's rows never mix with another's; every write
        /// goes through this wrapper.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column and row of the next cell to write, both 1-based; each printing step leaves mRow
        /// on the next free row.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Inclusive day count of the range, set by getDates; -1 until getDates has run.
        /// </summary>
        private int mPeriod = -1;

        /// <summary>
        /// Reset to zero at the start of AccomIncomePerProduct, then increased by each product's
        /// total.
        /// </summary>
        private decimal mTotalAccomIncomeAmount;

        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Quoted dates joined by commas, built alongside mDateArray by getDates.
        /// </summary>
        private string mDateArrayString;
        /// <summary>
        /// Stays null until getDates builds it; while null, printAccomIncomePerProduct writes
        /// nothing for the product.
        /// </summary>
        private DateTime[] mDateArray;

        /// <summary>
        /// Reservation count and pax total added to per product by printAccomIncomePerProduct and
        /// written in the grand totals block.
        /// </summary>
        private int mNoOfRes;
        private int mTotalPax;

        /// <summary>
        /// Aggregates Accom_Rev_Including_Reservations data
        /// </summary>
        /// <param name="pStartDate">DateTime: Starting date of report</param>
        /// <param name="pEndDate">DateTime: Ending date of Report</param>
        /// <param name="pProductTypes">List of product types to display items from</param>
        public async Task<ReportModel> RoomIncomeIncludingResReport(DateTime pStartDate, DateTime pEndDate,
            List<TypeStruct> pProductTypes)
        {

            // Stored in fields because AccomIncomePerProduct reads mStartDate and mEndDate rather
            // than taking the dates as arguments.
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            // These lines go to the converter with the header, and the converter places them
            // around the sheet's data.
            List<string> description = new List<string>();
            string header = "Room Income - Detailed";

            description.Add("This report generates a list of all accommodation income only, grouped together per rooms between and inclusive of the user specified time period.");
            description.Add("The report gives an indication of arrival & departure dates of each reservation as well as the pax and income for each one.");
            description.Add("Totals per room are included.");
            description.Add("Items are ordered according to the reservations arrival dates. User is given the option of only displaying the needed product types.");

            // Starting the cursor at cell 1,1 places the first room header on the first row of the
            // new sheet.
            mExcelView = new ClosedXML("Room Income - Detailed");
            mCol = 1;
            mRow = 1;

            // Must finish before conversion, because the converter reads whatever the sheet holds
            // at that moment.
            await AccomIncomePerProduct(pProductTypes);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Constructs the Data beings added to the excel spreadsheet
        /// </summary>
        private async Task AccomIncomePerProduct(List<TypeStruct> pProductTypes)
        {

            // Only the income total is reset here; it then accumulates across every product
            // printed below.
            mTotalAccomIncomeAmount = 0;

            // Products are visited in cache order, so room blocks appear in that order, each
            // ordered internally by arrival date.
            foreach (SdhProductModel Prod in SdlCache.Products)
            {
                if (Prod.IsActive == true)
                {
                    if ((SdhProduct.IsAccommodation(Prod.ProductID) == true) || (SdhProduct.IsConference(Prod.ProductID) == true))
                    {
                        // A product is printed only when its type appears in pProductTypes with a
                        // TypeID above zero.
                        if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                        {
                            // The returned product total is discarded; the grand totals are read
                            // from the fields that the call updates.
                            await printAccomIncomePerProduct(mStartDate, mEndDate, Prod, true);
                        }
                    }
                }
            }

            // Each room block already ends with a blank row, so this adds a second gap before the
            // totals; when no product printed anything, the totals start on row 2.
            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);


            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            // Each totals label spans columns 1 and 2, so its value is written in column 3 after
            // two increments.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Totals :");

            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);


            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "No. of Reservations ");

            // Moves from column 1 past the merged label cell to column 3.
            mCol++;
            mCol++;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // The "0" format shows the count as a whole number.
            mExcelView.setCellFormat(mRow, mCol, "0");
            mExcelView.setCellValue(mRow, mCol, mNoOfRes);

            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);


            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Total Pax");

            mCol++;
            mCol++;


            mExcelView.setCellFormat(mRow, mCol, "0");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, mTotalPax);


            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);


            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Total Income");
            mCol++;
            mCol++;

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // Uses the sheet's own currency format so the grand total matches the Income column
            // set in the room headers.
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, mTotalAccomIncomeAmount);

        }

        /// <summary>
        /// Constructs report view before being added to Excel spreadsheet
        /// </summary>
        /// <param name="pStartDate">DateTime: Start Date of report</param>
        /// <param name="pEndDate">DateTime: End Date of report</param>
        /// <param name="pProduct">Product to calculate income</param>
        /// <param name="pIsActive">Only include confirmed reservations or not</param>
        /// <returns>Total amount of Income</returns>
        private async Task<decimal> printAccomIncomePerProduct(DateTime pStartDate,
            DateTime pEndDate, SdhProductModel pProduct, bool pIsActive)
        {

            string lStr = "";
            decimal totalAmount = 0;
            decimal lAmount = 0;

            // Stays -1 only when the query returns no rows.
            int resID = -1;
            int totalPax = 0;
            int noOfReservations = 0;

            // hasPrintedHeader lets the header print once, on the first returned row. A product
            // with no overlapping reservations therefore writes nothing and, with
            // haveToPrintTotals still false, gets no total row.
            bool hasPrintedHeader = false;
            bool haveToPrintTotals = false;


            // Runs again for every product with the same dates, rebuilding mDateArray and
            // mDateArrayString each time.
            getDates(mStartDate, mEndDate);

            // mDateArray is only built when mPeriod is zero or more, i.e. when the end date is no
            // earlier than the day before the start date.
            if (mDateArray != null)
            {
                mCol = 1;
                try
                {
                    // Selects reservations for this venue and product whose active flag equals
                    // pIsActive and whose status is not 5. A reservation overlaps if it departs
                    // after the start and arrives on or before the end, or if it arrives and
                    // departs on the start day. For a range from the 10th to the 12th, a stay from
                    // the 8th to the 10th is excluded, a stay from the 12th to the 14th is
                    // included, and a same-day stay on the 10th is included. Rows are ordered by
                    // arrival, then departure.
                    string lSQLStr = @"SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart,( SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 +SdReservations.Child3) " +
                    "FROM SdReservations  WITH (NOLOCK) " +
                    "WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " " +
                    "AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ProductID= " + pProduct.ProductID.ToString() + " " +
                    @"AND ((DateDepart > @DateArrival AND DateArrival <= @DateDepart ) OR (DateDepart  = @DateArrival AND DateArrival = @DateArrival )) " +
                    "ORDER BY SdReservations.DateArrival, SdReservations.DateDepart ";

                    // The two date parameters hold date parts only, since .Date drops any time of
                    // day.
                    List<DBParam> parameters = new List<DBParam>();
                    DBParam param = new DBParam();
                    param.Name = "@DateArrival";
                    param.DBType = DbType.DateTime;
                    param.Value = pStartDate.Date;
                    parameters.Add(param);

                    param = new DBParam();
                    param.Name = "@DateDepart";
                    param.DBType = DbType.DateTime;
                    param.Value = pEndDate.Date;
                    parameters.Add(param);

                    DataTable DTab = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr, parameters));
                    foreach (DataRow D in DTab.Rows)
                    {
                        // Printing the header lazily, here, keeps empty rooms out of the sheet.
                        if (!hasPrintedHeader)
                        {
                            printAccomIncomeHeader(pProduct.Name, pProduct.Description);
                            hasPrintedHeader = true;
                            haveToPrintTotals = true;
                            // The header leaves mCol past its last title, so the cursor is
                            // returned to column 1 for the first data row.
                            mCol = 1;
                        }
                        resID = DBUtils.SQLObjectGetId(D[0]);
                        // Matches transactions made on this reservation that were not transferred,
                        // plus transactions transferred from it, limited to this product. The
                        // clause starts with " AND" because getAccomAmountSumSQLStr appends it
                        // after its own conditions.
                        lStr = " AND ((SdTransactions.ReservationID IN (" + resID.ToString() + ") AND SdTransactions.TransferedFrom_ReservationID IS NULL) OR (SdTransactions.TransferedFrom_ReservationID IN (" +
                        resID.ToString() + ") AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL)) AND SdTransactions.ProductID=" + pProduct.ProductID.ToString();

                        // Only transactions whose effective date falls within the report range
                        // count. A reservation that spans a range boundary contributes only the
                        // amounts dated inside the range.
                        lAmount = await getAccomAmountSum(mStartDate, mEndDate, lStr, true);
                        // Writes the five columns in header order (folio, arrival, departure, pax,
                        // income), moving mCol right after each cell.
                        mExcelView.setCellValue(mRow, mCol++, resID);
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[1]).ToString());
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(D[2]).ToString());
                        // D[3] is the sum of adults and the three child columns. Convert.ToInt16
                        // needs a non-null value that fits in a short.
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt16(D[3]));
                        // The post-increment moves the cursor to the next row after the income
                        // cell is written.
                        mExcelView.setCellValue(mRow++, mCol, lAmount);
                        mCol = 1;
                        noOfReservations++;
                        totalPax += Convert.ToInt16(D[3]);
                        totalAmount += lAmount;
                    }

                    // Only true once a header has been printed, so room totals appear only under a
                    // room block.
                    if (haveToPrintTotals)
                    {
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);

                        mExcelView.setCellValue(mRow, mCol, "Total Amount");
                        // Column 5 puts the room total under the Income heading.
                        mCol = 5;
                        mExcelView.setCellValue(mRow, mCol, totalAmount);
                        // The two increments leave one blank row between this room and the next
                        // block.
                        mRow++;
                        mRow++;
                    }
                    // These fields are updated for every product that reaches this point, and a
                    // product with no reservations adds zero.
                    mNoOfRes += noOfReservations;
                    mTotalAccomIncomeAmount += totalAmount;
                    mTotalPax += totalPax;
                }
                catch (Exception ex)
                {
                    // Rethrows with the same message and keeps the original exception as the inner
                    // exception.
                    throw new System.Exception(ex.Message, ex);
                }

            }
            // Zero when the product was skipped or had no reservations.
            return totalAmount;
        }

        /// <summary>
        /// Creates an array of dates and a date string with calculated period
        /// </summary>
        /// <param name="pStartDate">DateTime: Start date of report</param>
        /// <param name="pEndDate">DateTime: End date of report</param>
        private void getDates(DateTime pStartDate, DateTime pEndDate)
        {

            // Resets the string so dates from an earlier call do not carry over; mDateArray itself
            // is only replaced when mPeriod is zero or more.
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            // Counts the days inclusively. For a start on the 10th and an end on the 12th, this is
            // the 12th minus the 9th, which is 3 days.
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;

            if (mPeriod >= 0)
            {
                // mPeriod is 0 only when the end is the day before the start; the array then holds
                // just the start date.
                if (mPeriod == 0)
                {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    // Holds mPeriod consecutive dates from the start. With the example above, that
                    // is the 10th, 11th and 12th.
                    mDateArray = new DateTime[mPeriod];
                    for (int i = 0; i < mPeriod; i++)
                    {
                        mDateArray[i] = mStartDate.AddDays(i).Date;
                        // Each date is quoted with a trailing comma, using the current culture's
                        // short date format.
                        mDateArrayString = mDateArrayString + "'" + mDateArray[i].ToShortDateString() + "',";
                    }
                }
            }
            // Drops the last character; in the loop case, that is the trailing comma after the
            // final date.
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }

        /// <summary>
        /// Table headers for sql data
        /// </summary>
        /// <param name="pProductName">Name of Product</param>
        /// <param name="pProductDescription">Description of the Product (Room name)</param>
        private void printAccomIncomeHeader(string pProductName, string pProductDescription)
        {

            // Prints two rows: the room title, then the column titles. Column widths, fonts,
            // formats and alignment apply to whole columns and are set again for every room
            // header.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Room : " + pProductName);
            mExcelView.setCellValue(mRow, mCol++, pProductDescription);
            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFontSize(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Whole-number format for the folio (reservation id) column.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 18);
            // The date columns get a day/month/year format at column level.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Pax");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            // The Income column takes the sheet's currency format, which the room total and grand
            // total cells below it also use.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Income");

            // Leaves mRow on the row where the first reservation is written.
            mRow++;

        }

        /// <summary>
        /// Executes the SQL string
        /// </summary>
        /// <param name="pStartDate">DateTime: Start date of report</param>
        /// <param name="pEndDate">DateTime: End date of report</param>
        /// <param name="pWhereStr">SQL where string</param>
        /// <param name="pEffectiveDate">Unused; the effective date of transactions is always used</param>
        public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {

            // Stays zero when the query returns no rows.
            decimal amount = 0;

            // The caller's clause is spliced into the SQL text; the dates are bound separately as
            // parameters.
            string lSQLStr = getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);

            try
            {

                List<DBParam> parameters = new List<DBParam>();
                DBParam param = new DBParam();

                param = new DBParam();
                // Names must match the @StartDate and @EndDate placeholders in
                // getAccomAmountSumSQLStr.
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                parameters.Add(param);

                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate.Date;
                parameters.Add(param);

                DataTable DTab = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr, parameters));
                // The query is an aggregate SUM without GROUP BY, so the loop adds a single value.
                foreach (DataRow D in DTab.Rows)
                {
                    amount += DBUtils.SQLObjectGetDecimal(D[0]);
                }

            }
            catch (Exception ex)
            {
                // Wraps any failure with its message and keeps the original as the inner
                // exception.
                throw new System.Exception(ex.Message, ex);
            }

            return amount;
        }

        /// <summary>
        /// Builds the SQL string used to collect data from database for given dates
        /// </summary>
        /// <param name="pStartDate">DateTime: Start Date of report</param>
        /// <param name="pEndDate">DateTime: End Date of reports</param>
        /// <param name="pWhereStr">Where SQL string</param>
        /// <param name="pEffectiveDate">Unused; the effective date of transactions is always used</param>
        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            // Transactions are matched to their transfer-from reservation, or to their own
            // reservation when not transferred. They must have a product id above 1, and
            // must not be cancelled. Their product type must not have ProductTypeType 1, and they
            // must belong to the active venue. pWhereStr is inserted as raw SQL, so it must begin
            // with " AND". The DateEffective bounds include both ends.
            return @"SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON ISNULL(SdTransactions.TransferedFrom_ReservationID, SdTransactions.ReservationID) =SdReservations.ReservationID " +
            " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
            "WHERE SdlProductTypes.ProductTypeType <> " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.EXTRAS).ToString() + " " +
            "AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL " +
            "AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " " +
            pWhereStr + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

        }
    }
}
