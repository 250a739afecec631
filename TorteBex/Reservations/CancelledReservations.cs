/*
 * Builds the cancelled reservations report. It formats a 14-column sheet and queries inactive,
 * non-conference reservations whose cancel date lies in the range. For each one it writes the
 * guest, pax, booking account, the two balances, the cancelling user and the referral. A bold
 * totals row for the two balance columns follows, and the finished sheet goes to
 * Converter.ConvertFromExcel with the title and description. Cells are addressed with the local
 * row counter and fixed column numbers.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using BelraBex;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using Infrastructure.Common.Models;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Each call to CancelledReservationsReport builds a fresh sheet in mExcelView.
    /// </summary>
    public class CancelledReservations
    {
        private ClosedXML mExcelView;
        private int mCol, mRow;

        /// <summary>
        /// Both dates bound SdReservations.CancelDate, inclusive at both ends.
        /// </summary>
        public async Task<ReportModel> CancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            string lSql = "";
            List<string> description = new List<string>();
            int row = 1;

            string header = "Cancelled Reservations";
            description.Add("Cancelled Reservations");
            description.Add("This report generates a list of all cancelled reservations where the reservation cancelation date falls between the user specified time period.");
            description.Add("Start & End dates are inclusive.");
            description.Add("All the reservations details are included in the report, such as guests name, pax, guest balance, reason for cancellation, arrival/departure dates and date reservation was cancelled on.");

            mExcelView = new ClosedXML("Cancelled Reservations");
            mCol = 1; mRow = 1; row = 1;

            // Font size 8 is applied to the first eleven columns.
            for (int i = 1; i <= 11; ++i)
                mExcelView.setColFontSize(i, 8);

            // Row 1 is the bold column header row.
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);

            //Set Col widths
            mExcelView.setColWidth(1, 8);
            mExcelView.setColWidth(2, 11); mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(3, 11); mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(4, 20);
            mExcelView.setColAlignment(5, XLDrawingHorizontalAlignment.Center); mExcelView.setColWidth(5, 8);
            mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Center); mExcelView.setColWidth(6, 10);
            mExcelView.setColWidth(7, 20);
            mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(8, 14);
            mExcelView.setColAlignment(9, XLDrawingHorizontalAlignment.Right); mExcelView.setColWidth(9, 17);
            mExcelView.setColWidth(10, 20);
            mExcelView.setColAlignment(11, XLDrawingHorizontalAlignment.Left); mExcelView.setColWidth(11, 17);
            mExcelView.setColWidth(12, 35);
            mExcelView.setColWidth(13, 13);
            mExcelView.setColWidth(14, 18);

            // Arrival, departure and cancel dates get a date format, the creation stamp a
            // date-time format, and both balance columns the currency format.
            mExcelView.setColFormat(2, "dd/MM/yyyy");
            mExcelView.setColFormat(3, "dd/MM/yyyy");
            mExcelView.setColFormat(11, "dd/MM/yyyy");
            mExcelView.setColFormat(14, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(12, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());

            //Add Header Columns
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
            mExcelView.setCellValue(row, 11, "Date Cancelled");
            mExcelView.setCellValue(row, 12, "Reason");
            mExcelView.setCellValue(row, 13, "Business Source");
            mExcelView.setCellValue(row, 14, "Date Created");

            // Data rows start on row 2.
            row++;
            // The resolved shared table name is spliced straight into the SQL text of the guest
            // subquery. The SdAccounts name is looked up inline each time it is used.
            string lSdContacts = GarletorCache.GetSharedTableName("SdContacts");

            // Select order: 0 id, 1 arrival, 2 depart, 3 guest last name, 4 adults, 5 children
            // (Child1 + Child2 + Child3), 6 booking account name, 7 guest balance, 8 company
            // balance, 9 created, 10 username, 11 referral name, 12 cancel date, 13 reason. Both
            // the last name and the guest balance are aliased "guest", which does no harm because
            // the loop reads columns by index.
            lSql = "SELECT SdReservations.ReservationID,SdReservations.DateArrival,SdReservations.DateDepart," +
                "(SELECT ISNULL(" + lSdContacts + ".Lastname,'') FROM " + lSdContacts + " WITH (NOLOCK) WHERE " + lSdContacts + ".Contactid=SdReservations.ContactID) AS guest,SdReservations.Adults," +
                "(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS account," +
                "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest," +
                "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp,SdReservations.DateCreated";

            // The INNER JOIN drops reservations that have no matching GarletorReferals row. Only
            // inactive reservations that are neither conference rooms nor conferences and that
            // have a cancel date are kept.
            lSql += ",(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS username," +
                "GarletorReferals.Name,CancelDate,CancelReason FROM SdReservations WITH (NOLOCK) INNER JOIN GarletorReferals WITH (NOLOCK) ON GarletorReferals.ReferalID=SdReservations.ReferalID WHERE " +
                "SdReservations.CancelDate>=@DateDepart AND SdReservations.CancelDate<=@DateArrival AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false) + " AND " +
                "SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.CancelDate IS NOT NULL";

            // Reservations with status id 5 are left out as well.
            lSql += " AND SdReservations.ReservationStatusID <> " + 5;

            var lParams = new List<Infrastructure.Common.Structs.DBParam>();

            Infrastructure.Common.Structs.DBParam pDepartment = new Infrastructure.Common.Structs.DBParam();
            // Despite their names, these two parameters only bound CancelDate: @DateDepart is the
            // lower bound (pStartDate) and @DateArrival the upper bound (pEndDate). Because of <=,
            // a cancellation later in the day than pEndDate's time of day is excluded.
            pDepartment.Name = "@DateDepart";
            pDepartment.DBType = System.Data.DbType.DateTime;
            pDepartment.Value = pStartDate;
            lParams.Add(pDepartment);

            Infrastructure.Common.Structs.DBParam pDepartment2 = new Infrastructure.Common.Structs.DBParam();
            pDepartment2.Name = "@DateArrival";
            pDepartment2.DBType = System.Data.DbType.DateTime;
            pDepartment2.Value = pEndDate;
            lParams.Add(pDepartment2);

            var lDs = await HelperClass.GetDataSet2(lSql, lParams);
            var table = HelperClass.GetDataSetTable(lDs);
            // Sums of the guest and company balance columns, written into the totals row.
            decimal totalGuest = 0, totalComp = 0;
            foreach (System.Data.DataRow dr in table.Rows)
            {
                mExcelView.setCellValue(row, 1, DBUtils.SQLObjectGetId(dr[0]));
                mExcelView.setCellValue(row, 2, DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                mExcelView.setCellValue(row, 3, DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                mExcelView.setCellValue(row, 4, DBUtils.SQLObjectGetString(dr[3]));
                // When the id reader returns -1 the cell shows 0; otherwise the raw value is
                // converted to Int16. The children count follows the same rule.
                if (DBUtils.SQLObjectGetId(dr[4]) == -1)
                {
                    mExcelView.setCellValue(row, 5, 0);
                }
                else
                {
                    mExcelView.setCellValue(row, 5, Convert.ToInt16(dr[4]));
                }
                mExcelView.setCellAlignment(row, 5, XLDrawingHorizontalAlignment.Center);
                if (DBUtils.SQLObjectGetId(dr[5]) == -1)
                {
                    mExcelView.setCellValue(row, 6, 0);
                }
                else
                {
                    mExcelView.setCellValue(row, 6, Convert.ToInt16(dr[5]));
                }
                mExcelView.setCellAlignment(row, 6, XLDrawingHorizontalAlignment.Center);
                // A blank or whitespace-only booking account name is shown as "Guest".
                if (DBUtils.SQLObjectGetString(dr[6]).Trim() == "")
                {
                    mExcelView.setCellValue(row, 7, "Guest");
                }
                else
                {
                    mExcelView.setCellValue(row, 7, DBUtils.SQLObjectGetString(dr[6]));
                }

                mExcelView.setCellValue(row, 8, DBUtils.SQLObjectGetDecimal(dr[7]));
                mExcelView.setCellValue(row, 9, DBUtils.SQLObjectGetDecimal(dr[8]));
                // The output order differs from the select order. Username is index 10, cancel
                // date 12, reason 13, business source is the referral name at 11, and date created
                // is 9.
                mExcelView.setCellValue(row, 10, DBUtils.SQLObjectGetString(dr[10]));
                mExcelView.setCellValue(row, 11, DBUtils.SQLObjectGetDateTime(dr[12]).ToString());
                mExcelView.setCellValue(row, 12, DBUtils.SQLObjectGetString(dr[13]));
                mExcelView.setCellValue(row, 13, DBUtils.SQLObjectGetString(dr[11]));
                mExcelView.setCellValue(row, 14, DBUtils.SQLObjectGetDateTime(dr[9]).ToString());
                row++;
                // The totals use the same decimal reader as the balance cells, so they match the
                // sums of the written values.
                totalGuest += DBUtils.SQLObjectGetDecimal(dr[7]);
                totalComp += DBUtils.SQLObjectGetDecimal(dr[8]);
            }

            // Skips one row, leaving a blank line between the data and the totals; with no data
            // the totals land on row 3.
            row++;
            mExcelView.setRowFontBold(row);
            // The label goes in column 7, beside the balance totals in columns 8 and 9.
            mExcelView.setCellValue(row, 7, "Totals:");
            mExcelView.setCellValue(row, 8, totalGuest);
            mExcelView.setCellValue(row, 9, totalComp);  

            // The converter receives the filled sheet together with the title, the description
            // lines and the date range.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);            
        }

    }
}
