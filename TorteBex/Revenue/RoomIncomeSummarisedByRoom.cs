/*
 * Builds the summarised room income sheet: one row per qualifying product with its reservation
 * count, pax and income, then a totals row. Products qualify by the same rules as in the detailed
 * report: active, accommodation or conference, with a selected type. Reservations are found the
 * same way, but are only counted and summed in memory instead of being listed. The column header
 * row is written once before any product, and every qualifying product gets a row even when it has
 * no reservations. mRow and mCol are shared across methods, and the running totals fields feed the
 * final row.
 */
namespace TorteBex.Revenue
{

    using global::ClosedXML.Excel;
    using TorteBex.ReportConverter;

    using Infrastructure.Common.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using BelraBex;
    using System;
    using Infrastructure.Common.Structs;
    using System.Data;
    using DatabaseHandlers;

    /// <summary>
    /// Holds the sheet, its write cursor, the date range, the date list from getDates, and the
    /// report-wide totals.
    /// </summary>
    public class RoomIncomeSummarisedByRoom
    {

        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        /// <summary>
        /// Inclusive day count set by getDates; -1 before the first call.
        /// </summary>
        private int mPeriod = -1;

        /// <summary>
        /// Reset at the start of AccomIncomePerProduct and increased by each product row's income.
        /// </summary>
        private decimal mTotalAccomIncomeAmount;

        private DateTime mStartDate;
        private DateTime mEndDate;

        private string mDateArrayString;
        /// <summary>
        /// Null until getDates builds it; while null, a product writes no row.
        /// </summary>
        private DateTime[] mDateArray;

        /// <summary>
        /// Reservation and pax totals added to by each product row and shown on the Totals row.
        /// </summary>
        private int mNoOfRes;
        private int mTotalPax;

        /// <summary>
        /// Aggregates Accom_Rev_Including_Reservations data
        /// </summary>
        /// <param name="pStartDate">DateTime: Starting date of report</param>
        /// <param name="pEndDate">DateTime: Ending date of Report</param>
        /// <param name="pProductTypes">List of product types to display items from</param>
        public async Task<ReportModel> RoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate,
            List<ProductTypeStruct> pProductTypes)
        {

            // Stored in fields because AccomIncomePerProduct reads mStartDate and mEndDate.
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> description = new List<string>();
            List<string> subHeaders = new List<string>();
            string header = "Room Income - Summarised";

            // The sub-header states the chosen range as day/month/year.
            subHeaders.Add($"Generated for {pStartDate:dd/MM/yyyy} to {pEndDate:dd/MM/yyyy}");
            description.Add("This report generates a summary of all accommodation income only, grouped together per room  between and inclusive of the user specified time period.");
            description.Add("User is given the option of only displaying the needed product types.");
            description.Add("The report shows the total reservations in each room between the user specified dates as well as the total pax per room and income per room.");

            // A fresh sheet per call, with the cursor at cell 1,1, so the column header lands on
            // row 1.
            mExcelView = new ClosedXML("Room Income - Summarised");
            mCol = 1;
            mRow = 1;

            await AccomIncomePerProduct(pProductTypes);
            // Passes the header, sub-headers, description and dates to the converter with an extra
            // true argument.
            return Converter.ConvertFromExcel(mExcelView, header, subHeaders, description, pStartDate, pEndDate, true);
        }

        /// <summary>
        /// Constructs the Data beings added to the excel spreadsheet
        /// </summary>
        private async Task AccomIncomePerProduct(List<ProductTypeStruct> pProductTypes)
        {

            mTotalAccomIncomeAmount = 0;
            // Writes the single header row first, leaving mRow on row 2 for the first product.
            printAccomIncomeSumHeader();

            // Products come in cache order, which sets the row order of the summary.
            foreach (SdhProductModel Prod in SdlCache.Products)
            {
                if (Prod.IsActive == true)
                {
                    if ((SdhProduct.IsAccommodation(Prod.ProductID) == true) || (SdhProduct.IsConference(Prod.ProductID) == true))
                    {
                        // Only products whose type is in pProductTypes with a TypeID above zero
                        // get a row.
                        if (pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID > 0)
                        {
                            // The per-product total that is returned is not used; the fields
                            // updated inside the call feed the Totals row.
                            await printAccomIncomePerProduct(mStartDate, mEndDate, Prod, true);
                        }
                    }
                }
            }
            // The Totals row follows directly after the last product row, with no blank row
            // between.
            mExcelView.setRowFontBold(mRow);
            mCol = 1;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            // Column 2 is left blank so the totals fall under the Resers., Pax and Income headings
            // in columns 3 to 5.
            mCol = 3;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, mNoOfRes);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, mTotalPax);
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right); 
            // The Income column already carries the currency format set in
            // printAccomIncomeSumHeader.
            mExcelView.setCellValue(mRow, mCol++, mTotalAccomIncomeAmount);
        }

        /// <summary>
        /// Constructs report view before being added to the Excel spreadsheet
        /// </summary>
        /// <param name="pStartDate">DateTime: Start date of report</param>
        /// <param name="pEndDate">DateTime: End date of report</param>
        /// <param name="pProduct">Product to print income for</param>
        /// <param name="pIsActive">Only include confirmed reservations or not</param>
        /// <returns>Total amount of Income</returns>
        private async Task<decimal> printAccomIncomePerProduct(DateTime pStartDate,
            DateTime pEndDate, SdhProductModel pProduct, bool pIsActive)
        {

            string lStr = "";
            decimal totalAmount = 0;
            decimal lAmount = 0;

            // Left at -1 if the query returns no rows.
            int resID = -1;
            int totalPax = 0;
            int noOfReservations = 0;

            // Rebuilt for every product from the same fields.
            getDates(mStartDate, mEndDate);


            // mDateArray exists only when the end is no earlier than the day before the start.
            if (mDateArray != null)
            {

                mCol = 1;
                try
                {
                    // Reservations for this venue and product with the given active flag and
                    // status not 5 are included. They must depart after the start and arrive by
                    // the end, or arrive and depart on the start day. A stay from the 8th to the
                    // 10th is outside a range from the 10th to the 12th, while a same-day stay on
                    // the 10th is inside.
                    string lSQLStr = @"SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart,( SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 +SdReservations.Child3) " +
                    "FROM SdReservations  WITH (NOLOCK) " +
                    "WHERE  SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " " +
                    "AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ProductID= " + pProduct.ProductID.ToString() + " " +
                    @"AND ((DateDepart > @DateArrival AND DateArrival <= @DateDepart ) OR (DateDepart  = @DateArrival AND DateArrival = @DateArrival )) " +
                    "ORDER BY SdReservations.DateArrival, SdReservations.DateDepart ";

                    List<DBParam> parameters = new List<DBParam>();
                    DBParam param = new DBParam();

                    // The @DateArrival placeholder binds the start date and @DateDepart binds the
                    // end date, both with the time stripped.
                    param.Name = "@DateArrival";
                    param.DBType = DbType.DateTime;
                    param.Value = pStartDate.Date;
                    parameters.Add(param);

                    param = new DBParam();
                    param.Name = "@DateDepart";
                    param.DBType = DbType.DateTime;
                    param.Value = pEndDate.Date;
                    parameters.Add(param);

                    DataTable DTab = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr,parameters));
                    foreach (DataRow D in DTab.Rows)
                    {
                        resID = DBUtils.SQLObjectGetId(D[0]);
                        // Selects this reservation's own untransferred transactions plus those
                        // transferred from it, limited to this product. The leading " AND" lets
                        // getAccomAmountSumSQLStr append it.
                        lStr = " AND ((SdTransactions.ReservationID IN (" + resID.ToString() + ") AND SdTransactions.TransferedFrom_ReservationID IS NULL) OR (SdTransactions.TransferedFrom_ReservationID IN (" +
                        resID.ToString() + ") AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL)) AND SdTransactions.ProductID=" + pProduct.ProductID.ToString();

                        // Only transactions with an effective date inside the report range are
                        // summed, so a stay crossing a boundary counts only its in-range amounts.
                        lAmount = await getAccomAmountSum(mStartDate, mEndDate, lStr, true);

                        noOfReservations++;
                        // D[3] is adults plus the three child columns and must be a non-null value
                        // that fits in a short.
                        totalPax += Convert.ToInt16(D[3]);
                        totalAmount += lAmount;
                    }

                    // The row is written even when no reservation matched, which shows the product
                    // with zeros.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, pProduct.Name);
                    mExcelView.setCellValue(mRow, mCol++, pProduct.Description);
                    // Sets whole-column alignment for columns 3 and 4, which repeats for every
                    // product row.
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, noOfReservations);
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, totalPax);
                    // The post-increment leaves mRow on the next product's row.
                    mExcelView.setCellValue(mRow++, mCol, totalAmount);

                    // Zero counts from empty products leave these totals unchanged.
                    mNoOfRes += noOfReservations;
                    mTotalAccomIncomeAmount += totalAmount;
                    mTotalPax += totalPax;
                }
                catch (Exception ex)
                {
                    // Rethrows with the original message, keeping the cause as the inner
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

            // Clears the string from any earlier call; mDateArray is only replaced when the range
            // is valid.
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // Inclusive day count: a start on the 1st and an end on the 5th gives the 5th minus
            // the last day of the previous month, which is 5 days.
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;

            if (mPeriod >= 0)
            {
                // Reached only when the end is the day before the start; the array then holds the
                // start date alone.
                if (mPeriod == 0)
                {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    // Fills mPeriod consecutive dates beginning with the start date.
                    mDateArray = new DateTime[mPeriod];
                    for (int i = 0; i < mPeriod; i++)
                    {
                        mDateArray[i] = mStartDate.AddDays(i).Date;
                        // Dates use the current culture's short format and are quoted, each
                        // followed by a comma.
                        mDateArrayString = mDateArrayString + "'" + mDateArray[i].ToShortDateString() + "',";
                    }
                }
            }
            // Removes the last character, which after the loop is the trailing comma.
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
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

            // Remains zero if the query returns no row.
            decimal amount = 0;

            // Splices the caller's " AND" clause into the fixed query; the dates travel as
            // parameters.
            string lSQLStr = getAccomAmountSumSQLStr(pStartDate, pEndDate, pWhereStr, pEffectiveDate);

            try
            {
                List<DBParam> parameters = new List<DBParam>();
                DBParam param = new DBParam();

                param = new DBParam();
                // This name and @EndDate below must match the placeholders in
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

                DataTable DTab = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(lSQLStr,parameters));
                // The aggregate query yields one row, so this adds a single SUM value.
                foreach (DataRow D in DTab.Rows)
                {
                    amount += DBUtils.SQLObjectGetDecimal(D[0]);
                }
            }
            catch (Exception ex)
            {
                // Keeps the original exception as the inner exception under the same message.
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
            // must belong to the active venue. pWhereStr is inserted as raw SQL and must begin
            // with " AND". Both DateEffective bounds are inclusive.
            return @"SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON ISNULL(SdTransactions.TransferedFrom_ReservationID, SdTransactions.ReservationID) =SdReservations.ReservationID " +
            " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
            "WHERE SdlProductTypes.ProductTypeType <> " + ((int)Infrastructure.Common.Enums.ProductTypeTypes.EXTRAS).ToString() + " " +
            "AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL " +
            "AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " " +
            pWhereStr + " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

        }

        /// <summary>
        /// Table headers for sql data
        /// </summary>
        private void printAccomIncomeSumHeader()
        {

            mCol = 1;
            // Adds this row to the sheet's column header range; at this point mRow is still 1.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);


            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            // "@" formats the name and description columns as text.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Name");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product Description");

            mExcelView.setColWidth(mCol, 9);
            mExcelView.setColFontSize(mCol, 8);
            // Whole-number format for the reservation count and, below, the pax count.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Resers.");

            mExcelView.setColWidth(mCol, 5);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Pax");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            // Gives the Income column the sheet's currency format, which product rows and the
            // Totals row inherit.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Income");

            // Leaves the cursor on the row for the first product.
            mRow++;
        }
    }
}
