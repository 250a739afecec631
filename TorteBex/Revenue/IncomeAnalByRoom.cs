/*
 * Builds the income-by-room report for the calendar month of a date. Room types are first filtered
 * in memory by the ghost and hourly options. One query then sums each room's charged transactions
 * in the month, and only rooms of the allowed types are kept before the table is written to the
 * sheet and converted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The income analysis by room report.
    /// </summary>
    public class IncomeAnalByRoom
    {
        /// <summary>
        /// The income of each room.
        /// </summary>
        public async Task<ReportModel> IncomeAnalByRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse, bool pHourly, bool pTaxInclusive)
        {
            var excelView = new ClosedXML("Income Analysis by Room");
            var description = new List<string>
            {
                "This report shows the income of each room in the month: the reservations that were charged and what they were charged, " + (pTaxInclusive ? "tax included." : "tax excluded."),
                "Complimentary stays, ghost (house) rooms and hourly rooms are shown only when they are chosen."
            };
            // Any day of a month gives the whole month: 17 March gives 1 March up to the end of
            // March, as returned by ToEndOfMonth.
            DateTime monthStart = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            DateTime monthEnd = monthStart.ToEndOfMonth();

            // The room types that the options let through.
            var roomTypes = new HashSet<int>();
            foreach (SdhProductTypeModel type in await SdhProductType.LoadAll())
            {
                // Conference types never pass. Ghost rooms pass only with pGhostHouse, and rooms
                // that are not 24-hour pass only with pHourly.
                if (type.ProductTypeType == ProductTypeTypes.Room && !type.IsConference && !type.IsConferenceRoom
                    && (pGhostHouse || !type.IsGhostRoom) && (pHourly || type.Is24Hours))
                {
                    roomTypes.Add(type.ProductTypeID);
                }
            }

            // Complimentary stays are reservation type 1.
            string sql = "SELECT P.ProductTypeID, P.Name, COUNT(DISTINCT T.ReservationID), SUM(T.Amount) - (CASE WHEN @TaxInclusive = 1 THEN 0 ELSE SUM(ISNULL(T.Tax, 0)) END)" +
                " FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID" +
                " WHERE T.ProductID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.DateEffective BETWEEN @StartDate AND @EndDate" +
                " AND (@Complimentary = 1 OR ISNULL(R.ReservationTypeID, 0) <> 1)" +
                " GROUP BY P.ProductTypeID, R.ProductID, P.Name ORDER BY P.Name";
            // Each row is one room, meaning the reservation's product. Its type ID comes first,
            // for the filter below, followed by the number of different reservations charged and
            // the sum of their product transactions that have an empty Cancel_TransactionID.
            // Without pTaxInclusive, the tax is taken off, with a missing tax counted as zero.
            // Transactions count when their effective date falls in the month.
            DataTable rooms = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, monthStart),
                HelperClass.Param("@EndDate", DbType.DateTime, monthEnd),
                HelperClass.Param("@TaxInclusive", DbType.Boolean, pTaxInclusive),
                HelperClass.Param("@Complimentary", DbType.Boolean, pComplimentary)
            }));
            // Clone copies the columns but no rows, so shown starts empty with the query's layout.
            DataTable shown = rooms.Clone();
            foreach (DataRow room in rooms.Rows)
            {
                if (roomTypes.Contains(DBUtils.SQLObjectGetId(room[0])))
                {
                    shown.ImportRow(room);
                }
            }
            // The type ID is dropped once filtering is done, leaving Room, Reservations and Income
            // for the three headers.
            shown.Columns.RemoveAt(0);
            int row = 1;
            // Indexes 1 and 2 are Reservations and Income once the type column is removed.
            HelperClass.WriteTable(excelView, ref row, shown, new[] { "Room", "Reservations", "Income" }, 1, 2);
            return Converter.ConvertFromExcel(excelView, "Income Analysis by Room", description, monthStart, monthEnd);
        }
    }
}
