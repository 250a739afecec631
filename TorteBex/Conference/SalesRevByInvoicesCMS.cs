/*
 * Builds two worksheet reports of invoiced bookings that arrive within a date range at the active
 * venue: one of conference functions (the CMS variant) and one of ordinary reservations not linked
 * to any conference (the RES variant). Each public entry point resets the shared row and column
 * cursor. It then calls printConfDetails, which fetches the extra product columns and the
 * per-booking product links, prints the header through printConfDetailsHeader, and writes one row
 * per booking using small per-booking queries for room counts and for accommodation, conference,
 * levy and other product amounts. Each row ends with a formula that adds its money cells, and
 * after the last row come a bold totals row and an occupancy row that turns product counts into
 * percentages of the days in the range. The header and the row writer must emit columns in the
 * same order, because only the column cursor ties them together.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Conference
{
    public class SalesRevByInvoicesCMS
    {
        /// <summary>
        /// The worksheet being built; each public report call replaces it, so its contents belong
        /// to the most recent report.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared write cursor. printConfDetailsHeader writes at mRow and advances it by one, then
        /// printConfDetails writes one data row per booking and advances it again; mCol is reset at
        /// the start of each row. Both report calls reset these fields, so one instance running two
        /// reports at the same time would share a single cursor.
        /// </summary>
        private int mRow;
        private int mCol;
        /// <summary>
        /// Normalised range bounds, kept so the occupancy row can count whole days between them;
        /// the start is midnight of the first day and the end is the last second of the last day.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;
        private SdlContact mContact;

        /// <summary>
        /// One booking's values, read from the detail query and from the per-booking sums; the
        /// single local copy in printConfDetails is overwritten field by field on every row.
        /// </summary>
        private struct ConfStruct
        {
            public int ReservationID;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string GroupName;
            public int ConfPax;
            public string BookedBy;
            public string BBContact;
            public string BBWorkTel;
            public string BBEmail;
            public string RateName;
            public string ConfStatus;
            public string UserName;
            public string ConfType;
            public int NoAccRooms;
            public decimal AccValue;
            public decimal LevyValue;
            public decimal ConfValue;
        }

        /// <summary>
        /// A pair from getAccConfProdDetails that links a booking ID (mFunctionID) to the product
        /// of one reservation; the row writer counts these pairs per product to fill the product
        /// count columns.
        /// </summary>
        private struct FunctionIDProductID
        {
            public int mProductID;
            public int mFunctionID;
        }
        /// <summary>
        /// Conference report. It sets up the range and an empty sheet, fills the sheet through
        /// printConfDetails(true, ...), and passes it to Converter with the header text and
        /// description. The converter receives the caller's original dates, not the normalised
        /// ones.
        /// </summary>
        public async Task<ReportModel> SalesRevByInvoicesCMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // Moves the end to 23:59:59 on its own day, so a query with <= @EndDate includes every
            // arrival on the last day, whatever time part was passed in.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> Description = new List<string>();
            string header = "Sales Revenue by Invoices - CMS";
            Description.Add("This report generates a list of all active conference sales revenues between a user specified time period.");

            mExcelView = new ClosedXML(header);
            mRow = 1; //excel row
            mCol = 1; //excel col

            // Must run after the sheet and cursor are set, because the header is written at mRow
            // and every later row relies on the header being on row 1.
            await printConfDetails(true, mStartDate, mEndDate);

            return Converter.ConvertFromExcel(mExcelView, header, Description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Same flow as the conference report, but isConf is false. That selects ordinary
        /// reservations not linked to a conference and drops the conference-only columns
        /// (Conference Type, Rooms and Conf).
        /// </summary>
        public async Task<ReportModel> SalesRevByInvoicesRESReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> Description = new List<string>();
            string header = "Sales Revenue by Invoices - RES";
            Description.Add("This report generates a list of all active conference sales revenues between a user specified time period.");

            mExcelView = new ClosedXML(header);
            mRow = 1; //excel row
            mCol = 1; //excel col

            await printConfDetails(false, mStartDate, mEndDate);

            return Converter.ConvertFromExcel(mExcelView, header, Description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the whole report body: the header, one row per booking, then the totals. The
        /// product ID array is fetched once and passed both to the header and, on each row, to
        /// getAmounts, so the extra money columns line up with their headings in the same order.
        /// </summary>
        private async Task printConfDetails(bool isConf, DateTime pStartDate, DateTime pEndDate)
        {
            ConfStruct ConfStruct;
            int i = 0;
            // Distinct products, other than types 0 and 2, invoiced for bookings in the range;
            // each one becomes a money column after Acc. An empty array means there are no extra
            // money columns.
            int[] productIDsArray = await getDistinctNonAccConfProdIDs(isConf, pStartDate, pEndDate, true);
            // All (booking ID, product ID) pairs in the range, loaded once so each row can count
            // its products in memory instead of running another query.
            List<FunctionIDProductID> arrayList = await getAccConfProdDetails(isConf, pStartDate, pEndDate);
            FunctionIDProductID FIDPID;
            decimal[] nonAccAmountTotalsArray = new decimal[productIDsArray.Length];
            decimal TotalAccAmounts = 0;
            decimal TotalLevys = 0;
            decimal rowTotal = 0;
            int NoAccRoomsTotal = 0;
            // Data starts on row 2 because the header occupies row 1; the totals sum formulas use
            // this as their first row.
            int valuesStartRow = 2;
            // First and last product count column of a row. Both are set again on every row, and
            // because every row has the same layout, the values left by the last row position the
            // totals and occupancy formulas.
            int venueStartCol = 0;
            int venueEndCol = 0;
            string AccRef = "";
            string LevyRef = "";
            string ConfRef = "";
            string totalStr = "=(";

            // Writes row 1 and leaves mRow at 2, ready for the first booking.
            printConfDetailsHeader(isConf, productIDsArray);
            string sqlQueryDetails;
            if (isConf)
            {
                // Conference bookings: active reservations at the active venue that are flagged
                // IsConference, have a Conf_ReservationID, are not in status 5, arrive within the
                // range, and whose Conf_ReservationID appears on a non-cancelled invoice. The
                // reader below takes columns by position (0 for the ID through 14 for the e-mail),
                // so the SELECT order must not change. Column 4 is the pax sum of adults and the
                // three child counts.
                sqlQueryDetails =
                    "SELECT SdReservations.ReservationID, " +
                    "SdReservations.DateArrival, " +
                    "SdReservations.DateDepart, " +
                    "SdReservations.GroupName," +
                    "SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3, " +
                    "(SELECT " + SdlCache.GetSharedTableName("SdAccounts")  + ".Name " + 
                    "FROM " + SdlCache.GetSharedTableName("SdAccounts")  + " WITH (NOLOCK) " + 
                    "WHERE " + SdlCache.GetSharedTableName("SdAccounts")  + ".AccountID" + 
                    "=SdReservations.Other_AccountID) AS BookedBy, " +
                    "(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) " +
                    "WHERE SdlRateNames.RateNameID" +
                    "= SdReservations.RateNameID ) AS RateName, " +
                    "(SELECT SdlReservationStatuses.Description " +
                    "FROM SdlReservationStatuses WITH (NOLOCK) " +
                    "WHERE SdlReservationStatuses.ReservationStatusID" +
                    " = SdReservations.ReservationStatusID ) AS ReservationStatus, " +
                    "(SELECT SdUsers.Firstname " +
                    "FROM SdUsers WITH (NOLOCK) " +
                    "WHERE SdUsers.UserID=SdReservations.Responsible_UserID) AS UserName,  " +
                    "(SELECT SdlConferenceTypes.Name " +
                    "FROM SdlConferenceTypes WITH (NOLOCK) " +
                    "WHERE SdlConferenceTypes.ConferenceTypeID" +
                    " = SdReservations.ConferenceTypeID) AS ConfType,  " +
                    "SdReservations.Account_ContactID,  " +
                    "(SELECT SdContacts.Firstname " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID),  " +
                    "(SELECT SdContacts.Lastname " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID),  " +
                    "(SELECT SdContacts.TelNumberWork " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID),  " +
                    "(SELECT SdContacts.EmailAddress " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID)  " +
                    "FROM SdReservations WITH (NOLOCK)  " +
                    "WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate )  " +
                    "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + 
                    " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID +
                    " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(true) +
                    " AND SdReservations.Conf_ReservationID IS NOT NULL  " +
                    "AND SdReservations.ReservationStatusID <> " + 5 + // 05 Cancelled
                    " AND SdReservations.Conf_ReservationID IN (SELECT SdInvoices.ReservationID FROM SdInvoices" +
                    " WITH (NOLOCK) WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY SdReservations.DateArrival";
            }
            else
            {
                // Ordinary bookings use the same columns and range, but require IsConference
                // false, no Conf_ReservationID, and the reservation's own ID on a non-cancelled
                // invoice. The conference type subquery is still selected so the column positions
                // stay identical, although only the conference report reads it.
                sqlQueryDetails =
                    "SELECT SdReservations.ReservationID, " +
                    "SdReservations.DateArrival, " +
                    "SdReservations.DateDepart, " +
                    "SdReservations.GroupName," +
                    "SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3, " +
                    "(SELECT " + SdlCache.GetSharedTableName("SdAccounts")  + ".Name " + 
                    "FROM " + SdlCache.GetSharedTableName("SdAccounts")  + " WITH (NOLOCK) " + 
                    "WHERE " + SdlCache.GetSharedTableName("SdAccounts")  + ".AccountID" + 
                    "=SdReservations.Other_AccountID) AS BookedBy, " +
                    "(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) " +
                    "WHERE SdlRateNames.RateNameID = SdReservations. RateNameID ) AS RateName, " +
                    "(SELECT SdlReservationStatuses.Description " +
                    "FROM SdlReservationStatuses WITH (NOLOCK) " +
                    "WHERE SdlReservationStatuses.ReservationStatusID" +
                    " = SdReservations.ReservationStatusID ) AS ReservationStatus, " +
                    "(SELECT SdUsers.Firstname " +
                    "FROM SdUsers WITH (NOLOCK) " +
                    "WHERE SdUsers.UserID=SdReservations.Responsible_UserID) AS UserName,  " +
                    "(SELECT SdlConferenceTypes.Name " +
                    "FROM SdlConferenceTypes WITH (NOLOCK) " +
                    "WHERE SdlConferenceTypes.ConferenceTypeID" +
                    " = SdReservations.ConferenceTypeID) AS ConfType,  " +
                    "SdReservations.Account_ContactID,  " +
                    "(SELECT SdContacts.Firstname " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID),  " +
                    "(SELECT SdContacts.Lastname " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID),  " +
                    "(SELECT SdContacts.TelNumberWork " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID),  " +
                    "(SELECT SdContacts.EmailAddress " +
                    "FROM SdContacts WITH (NOLOCK) " +
                    "WHERE SdReservations.Account_ContactID = SdContacts.ContactID)  " +
                    "FROM SdReservations WITH (NOLOCK)  " +
                    "WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate )  " +
                    "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + 
                    " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID +
                    " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.Conf_ReservationID IS NULL  " +
                    "AND SdReservations.ReservationStatusID <> " + 5 + // 05 Cancelled
                    " AND SdReservations.ReservationID IN (SELECT SdInvoices.ReservationID FROM SdInvoices" +
                    " WITH (NOLOCK) WHERE SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY SdReservations.DateArrival";

            }
            // Only the two dates are sent as parameters; the venue ID and the flag values are
            // written into the SQL text.
            List<DBParam> DBParams = new List<DBParam>();
            DBParam mDBParam = new DBParam();
            mDBParam.Name = "@StartDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pStartDate.Date;
            DBParams.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@EndDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pEndDate;
            DBParams.Add(mDBParam);

            // Rows come back ordered by arrival, and the sheet rows follow that order.
            DataTable dataTableDetails = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlQueryDetails, DBParams));
            // Remembers the first data row; if mRow is unchanged after the loop, the query
            // returned no rows.
            int tmpRow = mRow;
            foreach (DataRow dataRowDetails in dataTableDetails.Rows)
            {
                // Resets the index into the per-product running totals for this row.
                i = 0;
                ConfStruct.ReservationID = DBUtils.SQLObjectGetId(dataRowDetails[0]);
                ConfStruct.DateArrival = DBUtils.SQLObjectGetDateTime(dataRowDetails[1]);
                ConfStruct.DateDepart = DBUtils.SQLObjectGetDateTime(dataRowDetails[2]);
                ConfStruct.GroupName = DBUtils.SQLObjectGetString(dataRowDetails[3]).Trim();
                ConfStruct.ConfPax = Convert.ToInt16(dataRowDetails[4]);
                ConfStruct.BookedBy = DBUtils.SQLObjectGetString(dataRowDetails[5]).Trim();
                // A -1 from SQLObjectGetId counts as no contact, and the contact name, phone and
                // e-mail are then left blank instead of being read from columns 11 to 14. A found
                // contact's name is the first and last name joined by one space.
                int BBContactID = DBUtils.SQLObjectGetId(dataRowDetails[10]) == -1 ? 0 : Convert.ToInt32(dataRowDetails[10]);
                if (BBContactID > 0)
                {
                    ConfStruct.BBContact = DBUtils.SQLObjectGetString(dataRowDetails[11]) + " " + DBUtils.SQLObjectGetString(dataRowDetails[12]);
                    ConfStruct.BBWorkTel = DBUtils.SQLObjectGetString(dataRowDetails[13]);
                    ConfStruct.BBEmail = DBUtils.SQLObjectGetString(dataRowDetails[14]);
                }
                else
                {
                    ConfStruct.BBContact = ConfStruct.BBWorkTel = ConfStruct.BBEmail = "";
                }
                ConfStruct.RateName = DBUtils.SQLObjectGetString(dataRowDetails[6]).Trim();
                ConfStruct.ConfStatus = DBUtils.SQLObjectGetString(dataRowDetails[7]).Trim();
                ConfStruct.UserName = DBUtils.SQLObjectGetString(dataRowDetails[8]).Trim();
                // Defaults for the residential report, which has neither a conference type nor a
                // room count.
                ConfStruct.ConfType = "";
                ConfStruct.NoAccRooms = 0;
                if (isConf)
                {
                    // An empty conference type is shown as "None"; the test is made on the
                    // untrimmed value.
                    ConfStruct.ConfType = DBUtils.SQLObjectGetString(dataRowDetails[9]) == "" ? "None" : DBUtils.SQLObjectGetString(dataRowDetails[9]).Trim();
                    // Counts the type 0 reservations linked to this conference, using one extra
                    // query per row.
                    ConfStruct.NoAccRooms = await getNoAccRooms(ConfStruct.ReservationID);
                }
                // Sums product type 0 amounts. For the conference report these come from the
                // reservations linked to this ID; otherwise they come from the reservation itself.
                ConfStruct.AccValue = await getAccValue(isConf, ConfStruct.ReservationID, false);
                if (isConf)
                {
                    // The same sum, restricted to product type 2, fills the Conf column. The
                    // residential report has no such column, so the value stays 0.
                    ConfStruct.ConfValue = await getAccValue(isConf, ConfStruct.ReservationID, true);
                }
                else
                {
                    ConfStruct.ConfValue = 0;
                }
                // Levy transactions, summed with the same link-or-own-ID rule.
                ConfStruct.LevyValue = await getLevyValue(isConf, ConfStruct.ReservationID);

                //-------------------
                //print Conf details
                //-------------------
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.DateArrival.ToString());
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.DateDepart.ToString());
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.ReservationID);

                mExcelView.setCellValue(mRow, mCol++, ConfStruct.GroupName);
                // An empty account name is shown as "<Guest>".
                mExcelView.setCellValue(mRow, mCol++, string.IsNullOrEmpty(ConfStruct.BookedBy) ? "<Guest>" : ConfStruct.BookedBy);
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.BBContact);
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.BBWorkTel);
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.BBEmail);
                if (isConf)
                {
                    mExcelView.setCellValue(mRow, mCol++, ConfStruct.ConfType);
                }
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.ConfStatus);
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.UserName);
                // Product count columns begin directly after the Co-ordinator or Employee column.
                venueStartCol = mCol;
                if (arrayList != null)
                {
                    // Walks SdlCache.Products with the same filters as the header (active and
                    // IsConference for the conference report, active and IsAccommodation
                    // otherwise), so each count lands under its product heading. For example, if
                    // three pairs carry this booking's ID and product P, P's column gets 3; a
                    // product with no matching pairs still gets a 0.
                    foreach (SdhProductModel mProduct in SdlCache.Products)
                    {
                        if (isConf)
                        {
                            if (mProduct.IsActive && BelraBex.SdhProduct.IsConference(mProduct.ProductID))
                            {

                                int counter = 0;
                                for (int j = 0; j < arrayList.Count; j++)
                                {
                                    FIDPID = arrayList[j];
                                    if ((FIDPID.mProductID == mProduct.ProductID) && (FIDPID.mFunctionID == ConfStruct.ReservationID))
                                        counter++;
                                }
                                mExcelView.setCellValue(mRow, mCol++, counter);

                            }
                        }
                        else
                        {
                            if (mProduct.IsActive && BelraBex.SdhProduct.IsAccommodation(mProduct.ProductID))
                            {
                                int counter = 0;
                                for (int j = 0; j < arrayList.Count; j++)
                                {
                                    FIDPID = arrayList[j];
                                    if ((FIDPID.mProductID == mProduct.ProductID) && (FIDPID.mFunctionID == ConfStruct.ReservationID))
                                        counter++;
                                }
                                mExcelView.setCellValue(mRow, mCol++, counter);
                            }
                        }
                    }
                }
                // With no matching products, venueEndCol is venueStartCol - 1, so the totals loop
                // still covers the Pax and Days columns that follow.
                venueEndCol = mCol - 1;
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.ConfPax);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                // Nights are counted by calendar date and ignore times: arriving on one day and
                // leaving three days later gives 3, and a same-day booking gives 0.
                mExcelView.setCellValue(mRow, mCol++, (ConfStruct.DateDepart.Date - ConfStruct.DateArrival.Date).Days);
                if (isConf)
                {
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, ConfStruct.NoAccRooms);
                }
                // Builds the row total formula as the cells are written: "=(" followed by each
                // money cell name and a "+". With Conf, Levy, Acc and two product cells named A to
                // E, it reads "=(A+B+C+D+E+" before trimming.
                totalStr = "=(";
                if (isConf)
                {
                    // Each cell name is taken before mCol advances, so it names the cell the value
                    // is written into.
                    ConfRef = mExcelView.getCellName(mRow, mCol) + "+";
                    totalStr += ConfRef;
                    mExcelView.setCellValue(mRow, mCol++, ConfStruct.ConfValue);
                }
                LevyRef = mExcelView.getCellName(mRow, mCol) + "+";
                totalStr += LevyRef;
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.LevyValue);
                AccRef = mExcelView.getCellName(mRow, mCol) + "+";
                totalStr += AccRef;
                mExcelView.setCellValue(mRow, mCol++, ConfStruct.AccValue);

                NoAccRoomsTotal += ConfStruct.NoAccRooms;
                TotalAccAmounts += ConfStruct.AccValue;
                TotalLevys += ConfStruct.LevyValue;


                rowTotal = ConfStruct.AccValue + ConfStruct.LevyValue;

                //---------------------------
                //print non-Acc product amounts
                //---------------------------

                if (productIDsArray != null && productIDsArray.Length != 0)
                {
                    // Amounts come back in the order of productIDsArray, which matches the header;
                    // this costs one query per product per row.
                    decimal[] nonAccAmountsArray = await getAmounts(ConfStruct.ReservationID.ToString(), productIDsArray);
                    for (int k = 0; k < nonAccAmountsArray.Length; k++)
                    {
                        decimal nonAccAmount = nonAccAmountsArray[k];
                        totalStr += mExcelView.getCellName(mRow, mCol) + "+";
                        mExcelView.setCellValue(mRow, mCol++, nonAccAmount);
                        rowTotal = rowTotal + nonAccAmount;
                        nonAccAmountTotalsArray[i++] += nonAccAmount;
                    }
                }

                // Drops the trailing "+" and closes the bracket. Levy and Acc are always added, so
                // there is always a "+" to drop and the "(" is never removed.
                totalStr = totalStr.Remove(totalStr.Length - 1, 1);
                totalStr += ")";
                // The formula goes in the Totals column, which is the last column the header
                // writes.
                mExcelView.setCellFormula1(mRow, mCol++, totalStr);
                mRow++;
            }
            //=============================
            //print totals of amounts
            //=============================
            if (tmpRow == mRow)
            {
                //no records found
                mCol = valuesStartRow;
                // With no data rows, the message goes in column 2 of the first row after the
                // header, and no totals or occupancy rows are written.
                mExcelView.setCellValue(mRow, mCol++, "No results were found!");
            }
            else
            {
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                // The label sits in the column just before the first product count column.
                mExcelView.setCellValue(mRow, venueStartCol - 1, "Totals");
                // Sums every product count column plus the two after it (Pax and Days), from row 2
                // down to the last data row. For example, data on rows 2 to 11 gives sums over
                // rows 2 to 11, placed in row 12.
                for (int i2 = venueStartCol; i2 <= venueEndCol+2; i2++)
                {
                    mExcelView.setCellSumFormula(mRow, i2, valuesStartRow, i2, mRow - 1, i2, 0);
                }
                mRow++;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                // The occupancy row sits directly under the totals row; its column 2 holds the
                // number of days in the range.
                mExcelView.setCellValue(mRow, mCol++, "Occupancy Days");
                mExcelView.setCellFormat(mRow, 2, "0.00");
                // Inclusive day count of the report range: a start and end on the same day gives 0
                // + 1 = 1, and a start on day 1 and end on day 30 of one month gives 29 + 1 = 30.
                mExcelView.setCellValue(mRow, 2, ((mEndDate.Date - mStartDate.Date).Days + 1));
                mCol = venueStartCol;
                mExcelView.addComments(mRow, mCol - 1, "Calculation: Totals/OccupancyDays*100");
                for (int i2 = venueStartCol; i2 <= venueEndCol; i2++)
                {
                    mExcelView.setCellFormat(mRow, i2, "0.00");
                    // Divides each product's total count by the day count and multiplies by 100: a
                    // product counted 15 times over a 30-day range gives 15 / 30 * 100 = 50.00.
                    // Only the product count columns get this formula; Pax and Days do not.
                    mExcelView.setCellFormulaR1C1(mRow, i2, "=(" + mExcelView.getCellName(mRow - 1, i2) + "/" + mExcelView.getCellName(mRow, 2) + " * 100)");
                }
            }
        }
        /// <summary>
        /// Returns the product IDs that become extra money columns. These are the distinct products
        /// of non-cancelled, positive-amount transactions at the active venue, on non-cancelled
        /// invoices whose reservation is active, not in status 5 and arrives in the range,
        /// excluding products whose type is 0 or 2. The reservation subquery requires a non-null
        /// Conf_ReservationID for the conference report and a null one otherwise. The SQL sets no
        /// order, so the caller reuses the one returned array for both the headings and the
        /// amounts.
        /// </summary>
        private async Task<int[]> getDistinctNonAccConfProdIDs(bool isConf, DateTime pStartDate, DateTime pEndDate, bool pIsActive)
        {
            List<int> prodIDArray = new List<int>();
            System.Data.DataTable dataTable = null;
            //accommodation and conference venue products are excluded
            string sqlQuery = "";
            if (isConf) //only confs
            {
                sqlQuery =
                    "SELECT DISTINCT SdTransactions.ProductID " +
                    "FROM SdTransactions WITH (NOLOCK) " +
                    "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON " +
                    "SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID" +
                    "               = SxInvoiceTransaction.InvoiceID " +
                    "WHERE  SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdInvoices.ReservationID IN " +
                    "( SELECT SdReservations.ReservationID FROM SdReservations WITH (NOLOCK)  " +
                    "WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate )  " +
                    "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    " AND SdReservations.Conf_ReservationID IS NOT NULL  AND SdReservations.ReservationStatusID <> " + 5 +  // 05 Cancelled
                    " ) " +
                    "AND SdTransactions.Cancel_TransactionID IS NULL " +
                    "AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID  +
                    " AND SdTransactions.Amount > 0 " +
                    "AND SdTransactions.ProductID NOT IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) " +
                    "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                    "WHERE  (SdlProductTypes.ProductTypeType = " + 0 + ") " +
                    "OR (SdlProductTypes.ProductTypeType = " + 2 + "))";
            }
            else
            {
                sqlQuery =
                   "SELECT DISTINCT SdTransactions.ProductID " +
                   "FROM SdTransactions WITH (NOLOCK) " +
                   "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON " +
                   "SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                   "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                   "WHERE  SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(false) +
                   " AND SdInvoices.ReservationID IN " +
                   "( SELECT SdReservations.ReservationID FROM SdReservations WITH (NOLOCK)  " +
                   "WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate )  " +
                   "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                   " AND SdReservations.Conf_ReservationID IS NULL  AND SdReservations.ReservationStatusID <> " + 5 +  // 05 Cancelled
                   " ) " +
                   "AND SdTransactions.Cancel_TransactionID IS NULL " +
                   "AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                   " AND SdTransactions.Amount > 0 " +
                   "AND SdTransactions.ProductID NOT IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) " +
                   "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                   "WHERE  (SdlProductTypes.ProductTypeType = " + 0 + ") " +
                   "OR (SdlProductTypes.ProductTypeType = " + 2 + "))";
            }
            List<DBParam> DBParams = new List<DBParam>();
            DBParam mDBParam = new DBParam();
            mDBParam.Name = "@StartDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pStartDate;
            DBParams.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@EndDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pEndDate;
            DBParams.Add(mDBParam);
            // Both dates are passed unchanged, since the caller has already normalised them.
            dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlQuery, DBParams));

            // No rows gives an empty array, which leaves the report without extra money columns.
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    prodIDArray.Add(DBUtils.SQLObjectGetId(dr[0]));
                }
            }
            return prodIDArray.ToArray();
        }
        /// <summary>
        /// Builds the (booking ID, product ID) pairs used for the product count columns. They come
        /// from active, non-conference reservations at the active venue that have a product, arrive
        /// in the range and are not in status 5. For the conference report the booking ID is the
        /// reservation's Conf_ReservationID, which links it to its conference; otherwise it is the
        /// reservation's own ID. The returned list is empty, never null, when no rows match.
        /// </summary>
        private async Task<List<FunctionIDProductID>> getAccConfProdDetails(bool isConf, DateTime pStartDate, DateTime pEndDate)
        {
            List<FunctionIDProductID> arrList = new List<FunctionIDProductID>();
            // Reused for every row. FunctionIDProductID is a struct, so Add stores a copy, and
            // later assignments do not change entries already in the list.
            FunctionIDProductID tmpFIDPID = new FunctionIDProductID();
            string sqlQuery = "";
            if (isConf)
            {
                sqlQuery =
               "SELECT SdReservations.Conf_ReservationID, SdReservations.ProductID " +
               " FROM SdReservations WITH (NOLOCK) " +
               " INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID = " +
               " SdReservations.ProductID " +
               " WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
               " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
               " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID +
               " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
               " AND SdReservations.Conf_ReservationID IS NOT NULL " +
               " AND SdReservations.ProductID IS NOT NULL " +
               " AND SdReservations.ReservationStatusID <> " + 5 + " ORDER BY SdReservations.DateArrival";
            }
            else
            {
                sqlQuery =
               "SELECT SdReservations.ReservationID, SdReservations.ProductID " +
               " FROM SdReservations WITH (NOLOCK) " +
               " INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID = " +
               " SdReservations.ProductID " +
               " WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
               " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
               " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID +
               " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
               " AND SdReservations.Conf_ReservationID IS NULL " +
               " AND SdReservations.ProductID IS NOT NULL " +
               " AND SdReservations.ReservationStatusID <> " + 5 + " ORDER BY SdReservations.DateArrival";

            }
            List<DBParam> DBParams = new List<DBParam>();
            DBParam mDBParam = new DBParam();
            mDBParam.Name = "@StartDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pStartDate.Date;
            DBParams.Add(mDBParam);
            mDBParam = new DBParam();
            mDBParam.Name = "@EndDate";
            mDBParam.DBType = DbType.DateTime;
            mDBParam.Value = pEndDate;
            DBParams.Add(mDBParam);
            DataTable dataTableDetails = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlQuery, DBParams));
            foreach (DataRow dataRowDetails in dataTableDetails.Rows)
            {
                tmpFIDPID.mFunctionID = DBUtils.SQLObjectGetId(dataRowDetails[0]);
                tmpFIDPID.mProductID = DBUtils.SQLObjectGetId(dataRowDetails[1]);
                arrList.Add(tmpFIDPID);
            }
            return arrList;
        }
        /// <summary>
        /// Writes row 1: the headings plus each column's font size, width, format, alignment and
        /// colour, advancing mCol across the row. The column order here is the contract that the
        /// row writer in printConfDetails follows, so adding or moving a heading needs the same
        /// change there. Leaves mRow on the first data row.
        /// </summary>
        private void printConfDetailsHeader(bool isConf, int[] pNonAccProductIDsArray)
        {
            Color MyLightCyan = Color.LightCyan;
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 30);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column 4 is labelled according to the report kind, but it always holds GroupName.
            if (isConf)
            {
                mExcelView.setCellValue(mRow, mCol++, "Function Name");
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "Group Name");
            }
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Booked By");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "BB Contact");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "BB Work Tel");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "BB Email");
            // The Conference Type column exists only in the conference report, matching the
            // conditional write in the row loop.
            if (isConf)
            {
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Conference Type");
            }
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Status");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            if (isConf)
            {
                mExcelView.setCellValue(mRow, mCol++, "Co-ordinator");
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "Employee");
            }
            // Adds one narrow count column per active product that passes the same conference or
            // accommodation test the row writer uses, headed with the cached product name.
            foreach (SdhProductModel mProduct in SdlCache.Products)
            {
                if (mProduct.IsActive)
                {
                    if (isConf)
                    {
                        if (BelraBex.SdhProduct.IsConference(mProduct.ProductID))
                        {

                            mExcelView.setColFontSize(mCol, 8);
                            mExcelView.setColFormat(mCol, "0");
                            mExcelView.setColWidth(mCol, 7);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, mProduct.Name);
                        }
                    }
                    else
                    {
                        if (BelraBex.SdhProduct.IsAccommodation(mProduct.ProductID))
                        {
                            mExcelView.setColFontSize(mCol, 8);
                            mExcelView.setColFormat(mCol, "0");
                            mExcelView.setColWidth(mCol, 7);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, mCol++, mProduct.Name);
                        }
                    }
                }
            }
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Pax");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Days");
            // Rooms and Conf exist only in the conference report; Levy and Acc follow in both
            // reports.
            if (isConf)
            {
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Rooms");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColColor(mCol, MyLightCyan);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Conf");
            }
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColColor(mCol, MyLightCyan);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Levy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColColor(mCol, MyLightCyan);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Acc");




            // One money column per ID, in array order; the inner loop adds a heading for each
            // cached product whose ID matches.
            foreach (int productId in pNonAccProductIDsArray)
            {
                foreach (SdhProductModel mProduct in SdlCache.Products)
                {
                    if (mProduct.ProductID == productId)
                    {
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 12);
                        mExcelView.setColColor(mCol, MyLightCyan);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, mProduct.Name);
                    }
                }
            }
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColColor(mCol, MyLightCyan);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mRow++;
        }
        /// <summary>
        /// Counts active reservations at the active venue whose Conf_ReservationID is the given ID
        /// and whose product has type 0. The outer joins act like inner joins here, because the
        /// WHERE clause tests the product type. COUNT(*) yields one row, so the loop runs once, and
        /// a -1 from SQLObjectGetId is read as 0.
        /// </summary>
        private async Task<int> getNoAccRooms(int pConfResID)
        {
            int noRooms = 0;
            DataTable dataTable;
            string sqlQueryCheck =
                " SELECT COUNT(*) " +
                " FROM SdReservations WITH (NOLOCK) " +
                " LEFT OUTER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID = SdReservations.ProductID " +
                " LEFT OUTER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID" +
                " WHERE " +
                " SdReservations.Conf_ReservationID = " + pConfResID +
                " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND SdlProductTypes.ProductTypeType = " + 0 +
                " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID;
            dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlQueryCheck, ""));
            foreach (DataRow dataRowCheck in dataTable.Rows)
            {
                noRooms = DBUtils.SQLObjectGetId(dataRowCheck[0]) == -1 ? 0 : Convert.ToInt32(dataRowCheck[0]);
            }

            return noRooms;
        }
        /// <summary>
        /// Sums transaction amounts for one booking. It counts only products of type 2 when
        /// pConfVenue is true and type 0 otherwise, with ProductID above 1, not cancelled, not
        /// transferred, at the active venue, and on reservations not in status 5. For the
        /// conference report it sums over all reservations whose Conf_ReservationID is the given
        /// ID; otherwise it sums over the reservation with that ID. The filters sit in inner join
        /// conditions, which filter rows the same way a WHERE clause would.
        /// </summary>
        private async Task<decimal> getAccValue(bool isConf, int pConfResID, bool pConfVenue)
        {

            decimal amount = 0;
            string sqlQuery = "";
            sqlQuery =
                "SELECT SUM(Amount) " +
                "FROM SdTransactions WITH (NOLOCK)  " +
                "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID " +
                " AND SdReservations.ReservationStatusID <> " + 5 +
                " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                " AND SdlProductTypes.ProductTypeType = " + (pConfVenue ? 2 : 0) +
                " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1" +
                " AND SdTransactions.Cancel_TransactionID IS NULL " +
                " AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID;

            if (isConf)
            {
                sqlQuery += " AND SdReservations.Conf_ReservationID = " + pConfResID;
            }
            else
            {
                sqlQuery += " AND SdReservations.ReservationID = " + pConfResID;
            }
            DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlQuery, ""));

            // SUM without GROUP BY returns a single row, so this adds one value to zero.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                amount = amount + DBUtils.SQLObjectGetDecimal(dataRow[0]);
            }

            return amount;
        }
        /// <summary>
        /// Sums the transactions that carry a LevyID for one booking. It uses the same link rule as
        /// getAccValue and the same cancelled, transferred and venue filters, but has no product
        /// type or reservation status filter.
        /// </summary>
        private async Task<decimal> getLevyValue(bool isConf, int pConfResID)
        {

            decimal amount = 0;
            string sqlQuery = "";
            sqlQuery =
                "SELECT SUM(Amount) " +
                "FROM SdTransactions WITH (NOLOCK)  " +
                "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID =" +
                "SdReservations.ReservationID " +
                " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.LevyID IS NOT NULL" +
                " AND SdTransactions.Cancel_TransactionID IS NULL " +
                " AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID;


            if (isConf)
            {
                sqlQuery += " AND SdReservations.Conf_ReservationID = " + pConfResID;
            }
            else
            {
                sqlQuery += " AND SdReservations.ReservationID = " + pConfResID;
            }
            DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlQuery, ""));

            foreach (DataRow dataRow in dataTable.Rows)
            {
                amount = amount + DBUtils.SQLObjectGetDecimal(dataRow[0]);
            }
            return amount;
        }
        /// <summary>
        /// Returns one amount per product ID, in the same order as the input. Each amount is the
        /// sum of non-cancelled transactions of that product at the active venue, on non-cancelled
        /// invoices of the given reservation ID. The ID arrives as text and is written into the
        /// SQL.
        /// </summary>
        private async Task<decimal[]> getAmounts(string pConf_ResID, int[] pNonAccProductIDsArray)
        {
            decimal[] AmountsArray = new decimal[pNonAccProductIDsArray.Length];
            decimal amount = 0;
            int j = 0;

            foreach (int i in pNonAccProductIDsArray)
            {
                amount = 0;
                string sqlQuery = "";
                sqlQuery =
                    "SELECT SUM(SdTransactions.Amount) " +
                    "FROM SdTransactions WITH (NOLOCK) " +
                    "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                    "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                    "WHERE SdTransactions.ProductID = " + i + " AND SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdInvoices.ReservationID = " + pConf_ResID.ToString() +
                    " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID;
                DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlQuery, ""));
                // When SUM finds no rows, the cell holds DBNull rather than null, so it passes
                // this test. Convert.ToDecimal then throws InvalidCastException, the empty catch
                // swallows it, and the amount stays 0.
                if (dataTable.Rows[0].ItemArray[0] != null)
                {
                    try
                    {
                        amount = Convert.ToDecimal(dataTable.Rows[0].ItemArray[0]);
                    }
                    catch { }
                }
                // j keeps each output position in step with the position of its product ID.
                AmountsArray[j++] = amount;
            }
            return AmountsArray;
        }

    }
}
