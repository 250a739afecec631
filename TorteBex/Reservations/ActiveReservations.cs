/*
 * Builds the "Current Reservations" spreadsheet report for reservations that overlap a date range.
 * It styles and labels twelve columns, runs one SQL query that gathers each active reservation
 * with its guest, party size, booking account, balances, creating user and business source, and
 * writes one sheet row per result. A bold totals row for the two balance columns follows. The
 * sheet is then handed to Converter.ConvertFromExcel together with the title, description lines
 * and the requested dates to produce the ReportModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Each call to ActiveReservationsReport replaces the sheet held in mExcelView, so every report
    /// builds its sheet from scratch.
    /// </summary>
    public class ActiveReservations
    {
        ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        

        /// <summary>
        /// Current Reservations report
        /// </summary>
        public async Task<ReportModel> ActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            int row = 1;

            String header = "Current Reservations";
            description.Add("Current Reservations");
            description.Add("All active reservations between user selected dates (not cancelled reservations).");

            // The sheet is created before any styling, because every setCol and setCell call below
            // works on this instance.
            mExcelView = new ClosedXML("CurrentReservations");

            mCol = 1;
            mRow = 1;

            row = 1;

            // Sets the font size to 8 for columns 1 to 11 only.
            for (int X = 1; X <= 11; X++)
            {
                mExcelView.setColFontSize(X, 8);
            }

            // Row 1 is registered as the column-header range and made bold before its labels are
            // written.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);

            mExcelView.setColWidth(1, 8);
            mExcelView.setColWidth(2, 11);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(3, 11);
            mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(4, 20);

            mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(5, 8);
            mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(6, 10);
            mExcelView.setColWidth(7, 20);
            mExcelView.setColWidth(8, 14);
            mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(9, 17);
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(10, 20);
            mExcelView.setColWidth(11, 13);
            mExcelView.setColWidth(12, 18);
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Left);

            // Date formats go on Arrival, Departure and Business Source (column 11), and a
            // date-time format goes on Date Created (column 12).
            mExcelView.setColFormat(2, "dd/MM/yyyy");
            mExcelView.setColFormat(3, "dd/MM/yyyy");
            mExcelView.setColFormat(11, "dd/MM/yyyy");
            mExcelView.setColFormat(12, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Left);

            // Guest Balance and Company Balance use the sheet's currency format, which also
            // applies to the totals written in these columns.
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());

            // The label order here must match the column numbers used in the data loop below.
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

            // The contacts and accounts table names come from SdlCache and are joined into the SQL
            // text, while the dates are passed as parameters.
            string tableName = SdlCache.GetSharedTableName("SdContacts");
            // Result columns by index are 0 id, 1 arrival, 2 departure, 3 guest surname, 4 adults,
            // 5 children summed from three fields, 6 account name, 7 guest balance from
            // non-cancelled transactions with no AccountID, 8 company balance from those with an
            // AccountID, 9 creation date, 10 user name, 11 referral name. The filter keeps stays
            // that overlap the range: for a range of 1 to 5 March, a stay departing on 1 March at
            // midnight is left out, and a stay arriving on 5 March is kept. The INNER JOIN drops
            // reservations that have no matching SdlReferals row, and status 5 is excluded.
            string query = "SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart,(SELECT ISNULL(" + tableName + ".Lastname,'') FROM " + tableName + " WITH (NOLOCK) WHERE " + tableName + ".Contactid=SdReservations.ContactID) AS guest,SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") +
                           " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS account,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp,SdReservations.DateCreated"
                           + ",(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.UserID) AS username,SdlReferals.Name FROM SdReservations WITH (NOLOCK) INNER JOIN SdlReferals WITH (NOLOCK) ON SdlReferals.ReferalID=SdReservations.ReferalID" + " WHERE SdReservations.DateDepart>@DateDepart AND SdReservations.DateArrival<=@DateArrival" +
                           " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID <> " + 5.ToString();

            List<DBParam> param = new List<DBParam>();
            DBParam dbParam = new DBParam();

            // @DateDepart carries the range start and is compared with each reservation's
            // departure.
            dbParam.Name = "@DateDepart";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = pStartDate;
            param.Add(dbParam);

            dbParam = new DBParam();
            // @DateArrival carries the range end and is compared with each reservation's arrival.
            dbParam.Name = "@DateArrival";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = pEndDate;
            param.Add(dbParam);

            DataTable values = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(query, param));

            decimal totalGuestBalance = 0;
            decimal totalCompanyBalance = 0;

            // Data rows start at row 2 because the header increment above ran first.
            foreach (DataRow dr in values.Rows)
            {
                // Sheet columns do not follow query order at the end: column 10 takes index 10,
                // column 11 takes index 11, and column 12 takes index 9.
                mExcelView.setCellValue(row, 1, DBUtils.SQLObjectGetId(dr[0]));
                mExcelView.setCellValue(row, 2, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                mExcelView.setCellValue(row, 3, DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                mExcelView.setCellValue(row, 4, DBUtils.SQLObjectGetString(dr[3]));

                // When the id helper returns -1 for the adults value, 0 is written instead of
                // converting the raw value.
                if (DBUtils.SQLObjectGetId(dr[4]) == -1)
                    mExcelView.setCellValue(row, 5, 0);
                else
                    mExcelView.setCellValue(row, 5, Convert.ToInt16(dr[4]));

                if (DBUtils.SQLObjectGetId(dr[5]) == -1)
                    mExcelView.setCellValue(row, 6, 0);
                else
                    mExcelView.setCellValue(row, 6, Convert.ToInt16(dr[5]));

                // A blank or whitespace account name is shown as "Guest".
                if ((DBUtils.SQLObjectGetString(dr[6])).Trim()  == "")
                    mExcelView.setCellValue(row, 7, "Guest");
                else
                    mExcelView.setCellValue(row, 7, DBUtils.SQLObjectGetString(dr[6]));

                mExcelView.setCellValue(row, 8, DBUtils.SQLObjectGetDecimal(dr[7])); //Guest Balance
                mExcelView.setCellValue(row, 9, DBUtils.SQLObjectGetDecimal(dr[8])); //Company Balance
                mExcelView.setCellValue(row, 10, DBUtils.SQLObjectGetString(dr[10]));
                mExcelView.setCellValue(row, 11, DBUtils.SQLObjectGetString(dr[11]));
                mExcelView.setCellValue(row, 12, DBUtils.SQLObjectGetDateTime(dr[9]).ToString());
                row++;

                // Totals add up the same decimal values written to columns 8 and 9.
                totalGuestBalance += DBUtils.SQLObjectGetDecimal(dr[7]);
                totalCompanyBalance += DBUtils.SQLObjectGetDecimal(dr[8]);
            }

            // Leaves one empty row before the totals. With three reservations in rows 2 to 4, row
            // is 5 after the loop, so the totals go in row 6.
            row++;
            mExcelView.setRowFontBold(row);
            mExcelView.setCellValue(row, 7, "Totals:");
            mExcelView.setCellValue(row, 8, totalGuestBalance);
            mExcelView.setCellValue(row, 9, totalCompanyBalance);
            
            // The same start and end dates used in the query are passed on to the converted
            // report.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

    }
}
