/*
 * Builds a two-section spreadsheet report of reservations for a date range: a Bookings section and
 * a Cancellations section, each with a title row, a column-label row, one row per reservation and
 * a bold Totals row. The public report method resets the sheet, the row counter and the five
 * running totals, and writes the Bookings labels. It then awaits the private method, which runs
 * two parameterised SQL queries and writes both data sections, and finally passes the sheet to the
 * converter. The sheet, the row and column cursors and the totals are instance fields that every
 * method reads and advances. Because of that, the Cancellations header must be written after the
 * Bookings totals row, and the totals must be cleared between the two sections.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using BelraBex;
using DatabaseHandlers;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Holds all per-run state in fields, and a call to the report method reinitialises them. One
    /// instance therefore serves one report at a time: overlapping calls on the same instance would
    /// write into the same sheet, cursors and totals.
    /// </summary>
    public class BookingsAndCancellations
    {
        #region private member variables
        /// <summary>
        /// Spreadsheet being built. It is replaced with a new sheet at the start of each report run
        /// and handed to the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor. Each header label or data cell is written at mCol and then
        /// post-incremented, so the order of the writes fixes the column order. It is set back to 1
        /// at the start of every header block and every data row.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor for the Bookings section. It starts at 0, so the first increment puts the
        /// section title in row 1. After the bookings loop it points at the Totals row.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Row cursor for the Cancellations section. It is seeded from the Bookings totals row just
        /// before the Cancellations header is written, so that section starts directly below the
        /// Bookings section.
        /// </summary>
        private int mCancelledRow;
        /// <summary>
        /// Running sum of guest balances for the section being written, shown in column 9 of both
        /// Totals rows. It is cleared between the sections.
        /// </summary>
        private decimal mTotGuestBal;
        /// <summary>
        /// Running sum of company balances, shown in column 10 of both Totals rows.
        /// </summary>
        private decimal mTotCompanyBal;
        /// <summary>
        /// Running sum of the accommodation values actually displayed. It goes to column 14 of the
        /// Bookings totals and column 17 of the Cancellations totals.
        /// </summary>
        private decimal mTotAccVal;
        /// <summary>
        /// Running sum of conference values. It goes to column 16 of the Bookings totals and column
        /// 18 of the Cancellations totals.
        /// </summary>
        private decimal mTotConfVal;
        /// <summary>
        /// Running sum of extras values. It goes to column 17 of the Bookings totals and column 20
        /// of the Cancellations totals.
        /// </summary>
        private decimal mTotExtrasVal;
        #endregion

        #region public functions
        /// <summary>
        /// Entry point. The query parameters reduce pStartDate and pEndDate to whole days (start at
        /// midnight, end at 23:59:59). When pFilter is true, both sections select reservations by
        /// arrival date; when false, bookings are selected by created date and cancellations by
        /// cancel date. The fields survive from any earlier call on this instance, which is why
        /// they are cleared here before anything is written.
        /// </summary>
        public async Task<ReportModel> BookingsAndCancellationsReport(DateTime pStartDate,
            DateTime pEndDate,
            bool pFilter)
        {
            List<string> description = new List<string>();
            String header = "Bookings And Cancellations";

            description.Add("This report generates a list of all newly created and cancelled reservations where the reservation created or cancelled date falls between the user specified time period. Start & End dates are inclusive");

            // A fresh sheet per run, so cells from an earlier call on this instance are not
            // carried over.
            mExcelView = new ClosedXML("Bookings And Cancellations");
            // The counter starts at 0 because every header and data step increments before
            // writing. mCol and mCancelledRow are not reset here because the methods that use them
            // set them first.
            mRow = 0;
            // These zeroes cover the Bookings section only; BookingsCancellations zeroes the
            // totals again before writing the Cancellations rows.
            mTotGuestBal = 0;
            mTotCompanyBal = 0;
            mTotAccVal = 0;
            mTotConfVal = 0;
            mTotExtrasVal = 0;

            // Must run before the data method. It leaves mRow on the label row (row 2), and the
            // data method increments once more so the first booking lands in row 3.
            printBookingsHeaderInfo();

            // Both queries are run and every row and total is written before this returns, so the
            // sheet is complete when the converter receives it.
            await BookingsCancellations(pStartDate, pEndDate, pFilter);

            // Passes the finished sheet, the header text, the description and the caller's
            // original dates (not the day-rounded ones) to the converter, and returns its model.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        #endregion

        #region private functions
        /// <summary>
        /// Writes the Bookings title in row 1 and the 17 column labels in row 2, setting each
        /// column's width and, for the date columns, a date format. The label order must match the
        /// order in which the bookings loop writes its cells. It must also match the fixed column
        /// numbers used in that section's Totals row: 9, 10, 14, 16 and 17.
        /// </summary>
        private void printBookingsHeaderInfo()
        {
            mCol = 1;

            // Title row. Only column 1 gets the thin border and the text; the whole row is set
            // bold.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellBordersThin(mRow, mCol, System.Drawing.Color.Black);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Bookings");
            mExcelView.setCellAlignment(mRow, mCol);

            mRow++;
            // Registers the label row with the sheet as a column-header row. The Cancellations
            // header registers its own label row the same way.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            // The post-increment leaves the cursor on the next column, so Folio is column 1, Room
            // Description column 2, and so on up to Extras Value in column 17.
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            // The date format is set on the Arrival and Departure columns once, here in the
            // header, rather than on each data cell.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            // Adults and Children labels are centred to line up with the centred counts written in
            // the data loop.
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol, "Children");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Center);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest Balance");
            // Money labels are right-aligned to sit above right-aligned amounts. Guest Balance is
            // column 9 and Company Balance is column 10, the same positions the Totals row writes
            // to.
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Company Balance");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Username");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Business Source");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            // Date Created is column 13. The data loop also applies the same date format to each
            // of its cells individually.
            mExcelView.setCellValue(mRow, mCol, "Date Created");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            // Accommodation Value is column 14. Its value in each row is chosen from one of three
            // query columns in the data loop.
            mExcelView.setCellValue(mRow, mCol, "Accommodation Value");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            // BN is column 15. Bookings put BN before Conference Value, while the Cancellations
            // header reverses those two.
            mExcelView.setCellValue(mRow, mCol, "BN");
            mExcelView.setCellAlignment(mRow, mCol++);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            // Conference Value is column 16, the fourth Totals position for this section.
            mExcelView.setCellValue(mRow, mCol, "Conference Value");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            // Extras Value is column 17, the last Bookings column and the last Totals position for
            // this section.
            mExcelView.setCellValue(mRow, mCol, "Extras Value");
            mExcelView.setCellAlignment(mRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mCancelledRow = mRow;
        }

        /// <summary>
        /// Runs the bookings query and then the cancellations query, each with its own date
        /// parameters. It writes the Bookings rows and Totals from mRow, then the Cancellations
        /// header, rows and Totals from mCancelledRow. Both result sets are read by column
        /// position, not by name, so the SELECT lists and the index numbers used in the two loops
        /// must always change together.
        /// </summary>
        private async Task BookingsCancellations(DateTime pStartDate, 
            DateTime pEndDate, 
            bool pFilter)
        {

            // Money columns in both queries are correlated SUMs over SdTransactions for the
            // reservation. A category is matched by looking up the transaction's product type and
            // comparing its type with an SdProductTypes value converted to int. A SUM over no
            // matching rows yields NULL rather than 0.
            string vBookString = "";
            // Several sums pair two different auto-cancel texts. A transaction's ChangeReason of
            // "Reservation was Auto-canceled..." is counted when the reservation's CancelReason
            // holds the shorter "Auto-canceled..." text; a plain equality between the two columns
            // would never match them.
            string vCancellationString = "";

            // Resolved name of the shared contacts table, spliced into the SQL text as a table
            // name. The accounts table name is resolved the same way inside the query, whereas the
            // dates are bound as parameters.
            string mContactIDRemarks = GarletorCache.GetSharedTableName("SdContacts");

            // Bookings columns by position: 0 ID, 1 product description, 2 arrival, 3 departure, 4
            // guest surname, 5 adults, 6 children, 7 account name, 8 and 9 uncancelled sums
            // without and with an account, 10 booking user, 11 referral name, 12 created, 13
            // cancel date, 14 cancel reason, 15 uncancelled accommodation, 16 BN, 17
            // reason-matched cancelled accommodation, 18 IsActive, 19 all conference, 20 cancelled
            // accommodation on the linked conference reservation, 21 uncancelled extras, 22
            // cancelled extras.
            vBookString = @"SELECT SdReservations.ReservationID,
                (SELECT Description
                from GarletorProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID) as Description,
                SdReservations.DateArrival,
                SdReservations.DateDepart,
                (SELECT ISNULL(" + mContactIDRemarks + @".Lastname,'') FROM " + mContactIDRemarks + @" WITH (NOLOCK) WHERE " + mContactIDRemarks + @".Contactid=SdReservations.ContactID) AS guest,
                SdReservations.Adults,
                (SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,
                (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") +  @".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + @".AccountID=SdReservations.Other_AccountID) AS account,
                (SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest,
                (SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp,
                (SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.UserID) AS username,
                GarletorReferals.Name,
                SdReservations.DateCreated,
                CancelDate,
                CancelReason,
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND T.ReservationID = SdReservations.ReservationID
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType = " + Convert.ToInt32(SdProductTypes.Accommodation) + @")))),
                (SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3)))
                FROM SdReservations AS BNResers WITH (NOLOCK)
                WHERE BNResers.ReservationID=SdReservations.ReservationID),
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID
                AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.'))
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType = " + Convert.ToInt32(SdProductTypes.Accommodation) + @")))),
                SdReservations.IsActive ,
                (SELECT SUM(T.Amount)
                FROM SdTransactions T WITH (NOLOCK)
                WHERE T.ReservationID = SdReservations.ReservationID
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType= " + Convert.ToInt32(SdProductTypes.Conference) + @")))) ,
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = SdReservations.Conf_ReservationID AND T.ProductID = SdReservations.ProductID AND T.Cancel_TransactionID IS NOT NULL AND  SdReservations.IsConfRoom = 0 AND SdReservations.IsConference = 0 
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType= " + Convert.ToInt32(SdProductTypes.Accommodation) + @")))),
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND T.ReservationID = SdReservations.ReservationID
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType = " + Convert.ToInt32(SdProductTypes.Extra) + @")))),
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType = " + Convert.ToInt32(SdProductTypes.Extra) + @"))))
                FROM SdReservations WITH (NOLOCK) INNER JOIN GarletorReferals WITH (NOLOCK) ON GarletorReferals.ReferalID=SdReservations.ReferalID WHERE ";


            // The same flag also picks the ORDER BY column further down, so the rows come out
            // sorted by the date they were selected on.
            if (pFilter) //pFilter == true indicates Show Arrivals Only - use Arrivals filter
            {
                vBookString += "SdReservations.DateArrival>=@StartDate AND SdReservations.DateArrival<=@EndDate";
            }
            else //pFilter == false - use DateCreated filter
            {
                vBookString += "SdReservations.DateCreated>=@StartDate AND SdReservations.DateCreated<=@EndDate"; 
            }

            // Bookings exclude no-shows, conference-room reservations and the Cancelled status,
            // but do not filter on IsActive. Inactive reservations in the range therefore appear
            // here too and take the cancelled-value branches in the loop.
            vBookString += " AND SdReservations.NoShow =" + DatabaseHandler.SQLBoolean(false)+ " AND SdReservations.IsConfRoom =" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID !=" + (Convert.ToInt32(GarletorReservationStatus.Cancelled));

            if (pFilter)
            {
                vBookString += " ORDER BY SdReservations.DateArrival ASC";
            }
            else 
            {
                vBookString += " ORDER BY SdReservations.DateCreated ASC";
            }

            //get booking data for the selected time period
            List<DBParam> vBookingParameters = new List<DBParam>();
            // A new DBParam is created for each parameter because the previous instance is already
            // in the list. @StartDate is bound to the start day at midnight.
            DBParam param = new DBParam();
            param.Name = "@StartDate";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate.Date;
            vBookingParameters.Add(param);

            param = new DBParam();
            param.Name = "@EndDate";
            param.DBType = DbType.DateTime;
            // Example: an end date of the 15th at 10:30 becomes the 15th at 23:59:59, so rows
            // stamped at, say, 18:00 on the 15th still pass the <= comparison.
            param.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59); //End date should include values on the end date that were entered after midnight, hence convert to 23:59:59
            vBookingParameters.Add(param);
            
            // This query is awaited and turned into a DataTable before the cancellations query
            // runs. Both tables stay in memory until the writing loops below.
            DataTable vBookingResults = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vBookString, vBookingParameters));

            // Cancellations columns by position: 0 to 9 as in bookings, 10 the user who cancelled,
            // 11 referral, 12 created, 13 cancel date, 14 cancel reason, 15 reason-matched
            // cancelled accommodation, 16 BN, 17 cancelled conference marked Conference Cancelled
            // or auto-cancel, 18 cancelled accommodation on the linked conference reservation, 19
            // reason-matched cancelled extras, 20 cancelled extras marked Conference Cancelled or
            // auto-cancel, 21 status ID.
            vCancellationString = "";
            //get cancellations data for the selected time period
            vCancellationString = @"SELECT SdReservations.ReservationID,
                (SELECT Description
                from GarletorProducts WITH (NOLOCK) where ProductID = SdReservations.ProductID) as Description,
                SdReservations.DateArrival,
                SdReservations.DateDepart,
                (SELECT ISNULL(" + mContactIDRemarks +
                @".Lastname,'') FROM " + mContactIDRemarks +
                @" WITH (NOLOCK) WHERE " + mContactIDRemarks + 
                @".Contactid=SdReservations.ContactID) AS guest,
                SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,
                (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + 
                @".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + 
                @" WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + 
                @".AccountID=SdReservations.Other_AccountID) AS account,
                (SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest,
                (SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp,
                (SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS username,
                GarletorReferals.Name,
                SdReservations.DateCreated,CancelDate,
                CancelReason, 
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID 
                AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) 
                AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN 
                (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType =" + Convert.ToInt32(SdProductTypes.Accommodation) + @")))),
                (SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3)))
                FROM SdReservations AS BNResers WITH (NOLOCK)
                WHERE BNResers.ReservationID=SdReservations.ReservationID) ,
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) 
                WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID
                AND((T.ChangeReason = 'Conference Cancelled') OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.'))
                AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN 
                (SELECT GarletorProductTypes.ProductTypeID 
                FROM GarletorProductTypes WITH (NOLOCK) 
                WHERE GarletorProductTypes.ProductTypeType =" + Convert.ToInt32(SdProductTypes.Conference) + @")))) ,
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = SdReservations.Conf_ReservationID AND T.ProductID = SdReservations.ProductID AND T.Cancel_TransactionID IS NOT NULL AND SdReservations.IsConfRoom = 0 AND SdReservations.IsConference = 0 
                AND(((SELECT GarletorProducts.ProductTypeID
                FROM GarletorProducts WITH (NOLOCK)
                WHERE GarletorProducts.ProductID = T.ProductID) IN
                (SELECT GarletorProductTypes.ProductTypeID
                FROM GarletorProductTypes WITH (NOLOCK)
                WHERE GarletorProductTypes.ProductTypeType= " + Convert.ToInt32(SdProductTypes.Accommodation) + @")))),
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID 
                AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.'))
                AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN 
                (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType =" + Convert.ToInt32(SdProductTypes.Extra) + @")))) ,
                (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) 
                WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID 
                AND((T.ChangeReason = 'Conference Cancelled') OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) 
                AND(((SELECT GarletorProducts.ProductTypeID 
                FROM GarletorProducts WITH (NOLOCK) 
                WHERE GarletorProducts.ProductID = T.ProductID) IN 
                (SELECT GarletorProductTypes.ProductTypeID 
                FROM GarletorProductTypes WITH (NOLOCK) 
                WHERE GarletorProductTypes.ProductTypeType =" + Convert.ToInt32(SdProductTypes.Extra) + @")))),
                SdReservations.ReservationStatusID " +
                @" FROM SdReservations WITH (NOLOCK) INNER JOIN GarletorReferals WITH (NOLOCK) 
                ON GarletorReferals.ReferalID=SdReservations.ReferalID WHERE ";


            // Uses @Start and @End, names distinct from the bookings query, bound from this
            // query's own parameter list.
            if (pFilter) //pFilter == true indicates Show Arrivals Only - use Arrivals filter
            {
                vCancellationString += "SdReservations.DateArrival>=@Start AND SdReservations.DateArrival<=@End";
            }
            else //pFilter == false - use Cancellations filter
            {
                vCancellationString += "SdReservations.CancelDate>=@Start AND SdReservations.CancelDate<=@End";
            }

            // Only inactive reservations qualify here, with the same no-show, conference-room and
            // status exclusions as the bookings query.
            vCancellationString += " AND SdReservations.IsActive =" + DatabaseHandler.SQLBoolean(false)+" AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConfRoom =" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID !=" + (Convert.ToInt32(GarletorReservationStatus.Cancelled));

            if (pFilter)
            {
                vCancellationString += " ORDER BY SdReservations.DateArrival ASC";
            }
            else
            {
                // When not filtering on arrival, cancellations are listed in cancel-date order,
                // matching the range they were selected on.
                vCancellationString += " ORDER BY SdReservations.CancelDate ASC";
            }

            List<DBParam> vCancellationParameters = new List<DBParam>();
            // Same day bounds as the bookings parameters: midnight on the start date to 23:59:59
            // on the end date.
            param = new DBParam();
            param.Name = "@Start";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate.Date;
            vCancellationParameters.Add(param);

            param = new DBParam();
            param.Name = "@End";
            param.DBType = DbType.DateTime;
            param.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59); //End date should include values on the end date that were entered after midnight, hence convert to 23:59:59
            vCancellationParameters.Add(param);
            // An empty table still produces a Cancellations title, labels and a Totals row of
            // zeros.
            DataTable vCancellationResults = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vCancellationString, vCancellationParameters));

            // Moves past the label row left by printBookingsHeaderInfo, so the first booking is
            // written in row 3.
            mRow++;
            //Display the bookings
            foreach (DataRow vRow in vBookingResults.Rows)
            {
                // Each booking restarts at column 1, and the cell order below mirrors the Bookings
                // labels. Columns 1 to 13 come straight from result columns 0 to 12, with the
                // booker column falling back to Guest.
                mCol = 1;
                mExcelView.setCellAlignment(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(vRow[0]));
                mExcelView.setCellAlignment(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[1])); //room decription

                mExcelView.setCellAlignment(mRow, mCol); //arrival datetime only - no alignment needed
                // Arrival and departure are written as the DateTime's string form. Their column
                // format was set once in the header.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[2]).ToString());
                mExcelView.setCellAlignment(mRow, mCol); //depart datetime only - no alignment needed
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[3]).ToString());

                mExcelView.setCellAlignment(mRow, mCol); //contact
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[4]));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center); 
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(vRow[5]));
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center); 
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(vRow[6]));
                mExcelView.setCellAlignment(mRow, mCol); //reservation type

                // When the account-name column comes back empty, the reservation has no linked
                // account and the booker is shown as Guest.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[7]) != "" ? DBUtils.SQLObjectGetString(vRow[7]) : "Guest");

                // The currency format is applied to the column from inside the loop, so it is only
                // set when at least one booking row is written.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[8]));
                // Each amount is added to its running total at the moment it is written, so the
                // Totals row always equals the sum of the displayed cells.
                mTotGuestBal = mTotGuestBal + DBUtils.SQLObjectGetDecimal(vRow[8]);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[9]));
                mTotCompanyBal = mTotCompanyBal + DBUtils.SQLObjectGetDecimal(vRow[9]);

                mExcelView.setCellAlignment(mRow, mCol); 
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[10]));
                mExcelView.setCellAlignment(mRow, mCol); 
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(vRow[11]));
                mExcelView.setCellAlignment(mRow, mCol);
                // Date Created gets its date format cell by cell here, in addition to the column
                // formats set in the header.
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[12]).ToString());
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                // Accommodation, column 14, is chosen in order. A non-zero cancelled amount on the
                // linked conference reservation (20) is shown first; otherwise an active
                // reservation shows its uncancelled accommodation (15), and an inactive one its
                // cancelled accommodation (17). Example: active, 20 is 0 and 15 is 1200, so 1200
                // is shown; inactive, 20 is 0 and 17 is 800, so 800 is shown.
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);

                //if accommodation value is not equal to 0, then prints accommodation value
                //else the reservation has no current accommodation, check the cancelled accommodation value
                if (DBUtils.SQLObjectGetDecimal(vRow[20]) != 0) //if conference rooms is cancelled, accommodation is not cancelled
                {
                     mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[20]));
                    // Only the amount actually displayed is added to mTotAccVal, so the other two
                    // candidates never reach the total.
                    mTotAccVal = mTotAccVal + DBUtils.SQLObjectGetDecimal(vRow[20]);
                }
                else if (DBUtils.SQLGetObjectBoolean(vRow[18]) == true) //if the reservation is still active, display the current accommodation value
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[15]));
                    mTotAccVal = mTotAccVal + DBUtils.SQLObjectGetDecimal(vRow[15]);                    
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[17]));
                    mTotAccVal = mTotAccVal + DBUtils.SQLObjectGetDecimal(vRow[17]);
                }
                mExcelView.setCellAlignment(mRow, mCol); 
                // BN is the number of nights between arrival and departure multiplied by the
                // number of people, taken from the same reservation row. Example: arrival on the
                // 1st, departure on the 4th, 2 adults and 1 child give 3 × 3 = 9.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(vRow[16]));
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                // The conference value sums every conference-type transaction on the reservation,
                // cancelled or not, and is shown whether or not the reservation is active.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[19]));
                mTotConfVal = mTotConfVal + DBUtils.SQLObjectGetDecimal(vRow[19]);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                // Extras have no linked-reservation override. Column 22 counts every cancelled
                // extras transaction without matching the cancel reason.
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);

                //if the reservation is active, display the current extras value
                //else display the cancelled extras value
                if (DBUtils.SQLGetObjectBoolean(vRow[18]) == true)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[21]));
                    mTotExtrasVal = mTotExtrasVal + DBUtils.SQLObjectGetDecimal(vRow[21]);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[22]));
                    mTotExtrasVal = mTotExtrasVal + DBUtils.SQLObjectGetDecimal(vRow[22]);
                }

                // Advances once per booking, so after the loop mRow is the row just below the last
                // booking and becomes the Totals row.
                mRow++;
            }

            //Display totals
            mExcelView.setRowFontBold(mRow);
            // Totals are written at fixed column numbers that must match the Bookings labels: 9
            // guest, 10 company, 14 accommodation, 16 conference, 17 extras. With no bookings at
            // all, this is row 3 with zeros.
            mExcelView.setCellValue(mRow, 1, "Totals");
            mExcelView.setCellAlignment(mRow, 9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 9, mTotGuestBal);
            mExcelView.setCellAlignment(mRow, 10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 10, mTotCompanyBal);
            mExcelView.setCellAlignment(mRow, 14, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 14, mTotAccVal);
            mExcelView.setCellAlignment(mRow, 16, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 16, mTotConfVal);
            mExcelView.setCellAlignment(mRow, 17, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 17, mTotExtrasVal);

            //Display cancellations
            mCancelledRow = mRow;
            // Starting from the Bookings totals row, the title goes directly beneath it and the
            // labels one row further down. Example: with two bookings, data is in rows 3 and 4,
            // totals in 5, the title in 6, labels in 7, and the first cancellation in 8.
            printCancelledBookingsHeaderInfo();

            // Steps from the label row to the first cancellation data row.
            mCancelledRow++;

            // Cleared so the Cancellations Totals row holds only this section's sums, not the
            // bookings already written above.
            mTotGuestBal = 0;
            mTotCompanyBal = 0;
            mTotAccVal = 0;
            mTotConfVal = 0;
            mTotExtrasVal = 0;

            //Display the cancelled bookings
            foreach (DataRow vRow in vCancellationResults.Rows)
            {
                // Rows with an empty cancel reason are skipped without advancing mCancelledRow, so
                // they leave no blank row and add nothing to the totals.
                if (DBUtils.SQLObjectGetString(vRow[14]) != "")
                {
                    // Columns 1 to 11 follow the Bookings layout, with column 11 here being the
                    // user who cancelled. After that the order follows the Cancellations labels:
                    // Date Cancelled, Reason, Status, Business Source, Date Created.
                    mCol = 1;
                    mExcelView.setCellAlignment(mCancelledRow, mCol);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(vRow[0]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(vRow[1])); //room decription

                    mExcelView.setCellAlignment(mCancelledRow, mCol); //arrival datetime only - no alignment needed
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[2]).ToString());
                    mExcelView.setCellAlignment(mCancelledRow, mCol); //depart datetime only - no alignment needed
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[3]).ToString());

                    mExcelView.setCellAlignment(mCancelledRow, mCol); //contact
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(vRow[4]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center); 
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(vRow[5]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(vRow[6]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol); //reservation type
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(vRow[7]) != "" ? DBUtils.SQLObjectGetString(vRow[7]) : "Guest");

                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[8]));
                    mTotGuestBal = mTotGuestBal + DBUtils.SQLObjectGetDecimal(vRow[8]);

                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[9]));
                    mTotCompanyBal = mTotCompanyBal + DBUtils.SQLObjectGetDecimal(vRow[9]);

                    mExcelView.setCellAlignment(mCancelledRow, mCol); 
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(vRow[10]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol); 
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[13]).ToString());
                    mExcelView.setCellAlignment(mCancelledRow, mCol); 
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(vRow[14]));
                    // The status text is looked up by ID in the cached status list. An ID missing
                    // from the cache leaves the Status cell empty instead of failing.
                    int resStatusID = DBUtils.SQLObjectGetId(vRow[21]);
                    GarletorReservationStatusModel reservationStatus = GarletorCache.ReservationStatuses.FirstOrDefault(RS => RS.ReservationStatusID == resStatusID);
                    mExcelView.setCellAlignment(mCancelledRow, mCol); 
                    mExcelView.setCellValue(mCancelledRow, mCol++, reservationStatus == null ? "" : reservationStatus.Description);
                    mExcelView.setCellAlignment(mCancelledRow, mCol); 
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetString(vRow[11]));
                    mExcelView.setCellAlignment(mCancelledRow, mCol);
                    mExcelView.setCellFormat(mCancelledRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[12]).ToString());
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    // Accommodation, column 17: a non-zero cancelled amount on the linked
                    // conference reservation (18) takes priority; otherwise the reason-matched
                    // cancelled accommodation (15) is shown. Example: 18 is 0 and 15 is 500, so
                    // 500 is shown and added to the total.
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);

                    //if accommodation value is not equal to 0, then prints accommodation value
                    //else if reservation is active and has cancelled conference room, then prints cancelled accommodation
                    if (DBUtils.SQLObjectGetDecimal(vRow[18]) != 0)
                    {
                        mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[18]));
                        mTotAccVal = mTotAccVal + DBUtils.SQLObjectGetDecimal(vRow[18]);
                    }
                    else
                    {
                        mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[15]));
                        mTotAccVal = mTotAccVal + DBUtils.SQLObjectGetDecimal(vRow[15]);
                    }
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);
                    // Conference here, column 18, counts only cancelled conference transactions
                    // marked Conference Cancelled or auto-cancelled, unlike the Bookings
                    // conference column, which counts all of them.
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[17]));
                    mTotConfVal = mTotConfVal + DBUtils.SQLObjectGetDecimal(vRow[17]);
                    mExcelView.setCellAlignment(mCancelledRow, mCol); 
                    // BN comes after Conference in this section, in column 19.
                    mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetId(vRow[16]));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    // Extras, column 20: the cancelled extras marked Conference Cancelled or
                    // auto-cancelled (20) are shown when non-zero; otherwise the reason-matched
                    // cancelled extras (19).
                    mExcelView.setCellAlignment(mCancelledRow, mCol, XLDrawingHorizontalAlignment.Right);

                    if(DBUtils.SQLObjectGetDecimal(vRow[20]) != 0)
                    {
                        mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[20]));
                        mTotExtrasVal = mTotExtrasVal + DBUtils.SQLObjectGetDecimal(vRow[20]);
                    }
                    else
                    {
                        mExcelView.setCellValue(mCancelledRow, mCol++, DBUtils.SQLObjectGetDecimal(vRow[19]));
                        mTotExtrasVal = mTotExtrasVal + DBUtils.SQLObjectGetDecimal(vRow[19]);
                    }
                    // Advanced only for rows that were written, so after the loop it points just
                    // below the last cancellation.
                    mCancelledRow++;
                }
            }

            //Display totals
            mExcelView.setRowFontBold(mCancelledRow);
            // Fixed columns must match the Cancellations labels: 9 guest, 10 company, 17
            // accommodation, 18 conference, 20 extras.
            mExcelView.setCellValue(mCancelledRow, 1, "Totals");
            mExcelView.setCellAlignment(mCancelledRow, 9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mCancelledRow, 9, mTotGuestBal); //Guest Balance
            mExcelView.setCellAlignment(mCancelledRow, 10, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mCancelledRow, 10, mTotCompanyBal); //Company Balance
            mExcelView.setCellAlignment(mCancelledRow, 17, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mCancelledRow, 17, mTotAccVal); //Accommodation Value
            mExcelView.setCellAlignment(mCancelledRow, 18, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mCancelledRow, 18, mTotConfVal); //Confenrece Value
            mExcelView.setCellAlignment(mCancelledRow, 20, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mCancelledRow, 20, mTotExtrasVal); //Extra Value
        }

        /// <summary>
        /// Writes the Cancellations title one row below mCancelledRow and its 20 column labels on
        /// the next row, leaving mCancelledRow on the label row. Date Cancelled, Reason and Status
        /// are added after Username, which moves the later columns three places right compared with
        /// Bookings. BN and Conference Value also swap places.
        /// </summary>
        private void printCancelledBookingsHeaderInfo()
        {
            mCol = 1;
            mCancelledRow++;
            // Only column 1 of the title row gets the thin border; the whole row is set bold.
            mExcelView.setCellBordersThin(mCancelledRow, 1, System.Drawing.Color.Black);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Cancellations");
            mExcelView.setCellAlignment(mCancelledRow, mCol);

            mCancelledRow++;
            // The label row is registered with the sheet the same way as the Bookings label row.
            mExcelView.addRowToColumnHeadersRange(mCancelledRow);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Folio");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Arrival");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Departure");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Guest");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol, "Adults");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol, "Children");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Center);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Booked By");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Guest Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Company Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Username");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            // Column 12, filled from the cancel date.
            mExcelView.setCellValue(mCancelledRow, mCol, "Date Cancelled");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Reason");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Column 14, filled from the cached status description or left empty.
            mExcelView.setCellValue(mCancelledRow, mCol, "Status");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Business Source");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Date Created");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Column 17, the third Totals position for this section.
            mExcelView.setCellValue(mCancelledRow, mCol, "Accommodation Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Conference Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            // Column 19, after Conference Value, the reverse of the Bookings order.
            mExcelView.setCellValue(mCancelledRow, mCol, "BN");
            mExcelView.setCellAlignment(mCancelledRow, mCol++);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Column 20, the last column and the last Totals position for this section.
            mExcelView.setCellValue(mCancelledRow, mCol, "Extras Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, XLDrawingHorizontalAlignment.Right);
        }
        #endregion
    }
}
