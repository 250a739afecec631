/*
 * Builds a twelve-column spreadsheet of active reservations flagged NoShow, other than those with
 * ReservationStatusID 5, whose arrival time falls within a caller-given range. The sheet is passed
 * with that range to ConvertFromExcel. NoShowsReport fixes the column layout and header captions
 * on row 1. It then runs a single query that resolves guest, booking account, user and referral
 * names and sums each reservation's uncancelled transactions, and writes one spreadsheet row per
 * result. Both balance columns are accumulated and written in a bold totals row below a blank row.
 * The workbook and row counter are instance fields that each call resets.
 */
namespace TorteBex.Reservations
{
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    using static TorteBex.ReportConverter.Converter;

    public class NoShows
    {
        ClosedXML mExcelView;
        int mCol;
        int mRow;
        /// <summary>
        /// Row cursor for the sheet; the initializer value is overwritten at the start of each
        /// call, the header takes row 1 and data begins at row 2.
        /// </summary>
        int row = 1;

        /// <summary>
        /// Both bounds are compared with DateArrival inclusively and passed on to the converter
        /// unchanged.
        /// </summary>
        public async Task<ReportModel> NoShowsReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Local variable declarations
            List<string> description = new List<string>();
            // The header and these description lines travel to the converter together with the
            // finished sheet.
            string header = "No Shows";
            description.Add("New Reservations");
            description.Add("A list of no show reservations arriving between the user specified dates, along with the reservation details.");
            description.Add("Items are arranged in ascending numerical order according to the folio number of each no show.");

            // excelview
            mExcelView = new ClosedXML("No Shows");
              
            // current column and row
            mCol = 1;
            mRow = 1;
            row = 1;

            // setup header row
            for (int i = 1; i <= 11; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }
            // Row 1 is registered as the header row and made bold before the captions are written.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);
            // Layout is set by literal column number: 2 and 3 arrival and departure, 5 and 6
            // centred counts, 8 and 9 right-aligned currency, 12 a date-time. The caption and data
            // cells further down rely on these same numbers.
            mExcelView.setColWidth(1, 8);
            mExcelView.setColWidth(2, 11);
            mExcelView.setColAlignment(2, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(3, 11);
            mExcelView.setColAlignment(3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(4, 20);
            mExcelView.setColAlignment(5, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(5, 8);
            mExcelView.setColAlignment(6, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(6, 10);
            mExcelView.setColWidth(7, 20);
            mExcelView.setColWidth(8, 14);
            mExcelView.setColAlignment(8, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(9, 17);
            mExcelView.setColAlignment(9, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(10, 20);
            mExcelView.setColWidth(11, 13);
            mExcelView.setColWidth(12, 18);
            mExcelView.setColAlignment(12, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(2, "dd/MM/yyyy");
            mExcelView.setColFormat(3, "dd/MM/yyyy");
            mExcelView.setColFormat(11, "dd/MM/yyyy");
            mExcelView.setColFormat(12, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(12, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 1, "Folio");
            mExcelView.setCellValue(row, 2, "Arrival");
            mExcelView.setCellValue(row, 3, "Departure");
            mExcelView.setCellValue(row, 4, "Guest");
            mExcelView.setCellValue(row, 5, "Adults");
            mExcelView.setCellValue(row, 6, "Children");
            mExcelView.setCellValue(row, 7, "Booked By");
            mExcelView.setCellValue(row, 8, "Guest Balance");
            mExcelView.setCellValue(row, 9, "Company Balance");
            mExcelView.setCellValue(row, 10, "Username");
            mExcelView.setCellValue(row, 11, "Business Source");
            mExcelView.setCellValue(row, 12, "Date Created");
            row++;

            // get sql query
            string guestharing = BelraBex.GarletorCache.GetSharedTableName("SdContacts");
            // Results are read by index: 0 folio, 1 arrival, 2 departure, 3 guest last name, 4
            // adults, 5 summed children, 6 account name, 7 guest sum, 8 company sum, 9 date
            // created, 10 user name, 11 referral name. A transaction counts toward the guest sum
            // when its AccountID is NULL and toward the company sum otherwise. Transactions with a
            // Cancel_TransactionID are left out. Only reservations with a matching
            // GarletorReferals row appear, because of the inner join. The NoShow and IsActive
            // flags are compared with literals produced by SQLBoolean.
            string sql = "SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart," +
                "(SELECT ISNULL(" + guestharing + ".Lastname,'') FROM " + guestharing + " WITH (NOLOCK) WHERE " + guestharing + ".Contactid=SdReservations.ContactID) AS guest," +
                                "SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children," +
                                "(SELECT " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS account," +
                                "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest," +
                                "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp," +
                                "SdReservations.DateCreated" +
                                ",(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.UserID) AS username" +
                                ",GarletorReferals.Name" +
                                " FROM SdReservations WITH (NOLOCK) INNER JOIN GarletorReferals WITH (NOLOCK) ON GarletorReferals.ReferalID=SdReservations.ReferalID " +
                "WHERE SdReservations.DateArrival>=@DateDepart AND SdReservations.DateArrival<=@DateArrival AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID <> 5";

            List<DBParam> parameters = new List<DBParam>();
            DBParam param = new DBParam();
            // @DateDepart is bound to pStartDate and @DateArrival to pEndDate; both limit
            // DateArrival.
            param.Name = "@DateDepart";
            param.DBType = DbType.DateTime;
            param.Value = pStartDate;
            parameters.Add(param);
            param = new DBParam();
            param.Name = "@DateArrival";
            param.DBType = DbType.DateTime;
            // The end bound is used as given, with no day added: if pEndDate is midnight at the
            // start of a day, an arrival at 14:00 that day falls outside the range.
            param.Value = pEndDate;
            parameters.Add(param);

            DataTable rs = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));

            decimal guestBalance = 0;
            decimal companyBalance = 0;
            foreach (DataRow dr in rs.Rows)
            {
                mExcelView.setCellValue(row, 1, BelraBex.DBUtils.SQLObjectGetId(dr[0])); // Folio
                mExcelView.setCellValue(row, 2, BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                mExcelView.setCellValue(row, 3, BelraBex.DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                mExcelView.setCellValue(row, 4, BelraBex.DBUtils.SQLObjectGetString(dr[3]));
                // An adults value for which SQLObjectGetId gives -1 is written as 0, and any other
                // value goes through Convert.ToInt16. Children are handled the same way, and their
                // SQL sum is NULL when any of the three child counts is NULL.
                if (BelraBex.DBUtils.SQLObjectGetId(dr[4]) == -1) // adults
                {
                    mExcelView.setCellValue(row, 5, 0);
                }
                else
                {
                    mExcelView.setCellValue(row, 5, Convert.ToInt16(dr[4]));
                }
                if (BelraBex.DBUtils.SQLObjectGetId(dr[5]) == -1) // children
                {
                    mExcelView.setCellValue(row, 6, 0);
                }
                else
                {
                    mExcelView.setCellValue(row, 6, Convert.ToInt16(dr[5]));
                }
                // With no linked account the account name comes back empty, so "Guest" is shown as
                // the booker instead.
                if (BelraBex.DBUtils.SQLObjectGetString(dr[6]).Trim() == "")
                {
                    mExcelView.setCellValue(row, 7, "Guest"); // account
                }
                else
                {
                    mExcelView.setCellValue(row, 7, BelraBex.DBUtils.SQLObjectGetString(dr[6]));
                }
                mExcelView.setCellValue(row, 8, BelraBex.DBUtils.SQLObjectGetDecimal(dr[7])); // guest
                mExcelView.setCellValue(row, 9, BelraBex.DBUtils.SQLObjectGetDecimal(dr[8])); // comp
                // Columns 10 to 12 draw from dr[10], dr[11] and dr[9], so the creation date moves
                // to the last column although the query returns it before the user name.
                mExcelView.setCellValue(row, 10, BelraBex.DBUtils.SQLObjectGetString(dr[10]));
                mExcelView.setCellValue(row, 11, BelraBex.DBUtils.SQLObjectGetString(dr[11]));
                mExcelView.setCellValue(row, 12, BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]).ToString());
                row++;
                // The totals reuse the decimals just written to columns 8 and 9, so sheet and
                // totals agree.
                guestBalance += BelraBex.DBUtils.SQLObjectGetDecimal(dr[7]);
                companyBalance += BelraBex.DBUtils.SQLObjectGetDecimal(dr[8]);
            }
            // Stepping once more after the loop leaves a blank row: two no-shows occupy rows 2 and
            // 3, row 4 is empty and "Totals:" lands on row 5 under the Booked By column.
            row++;
            mExcelView.setRowFontBold(row);
            mExcelView.setCellValue(row, 7, "Totals:");
            mExcelView.setCellValue(row, 8, guestBalance);
            mExcelView.setCellValue(row, 9, companyBalance);

            // convert to pdf and insert generation text
            return ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }
    }
}
