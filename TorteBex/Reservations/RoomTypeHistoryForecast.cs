/*
 * Builds a day-by-day room table for one product type over a period. A single query loads every
 * stay that overlaps the period, and each day is then counted in memory against all of those
 * stays. Each day gets the rooms occupied that night, their guests, and the arrivals and
 * departures falling on it. It is marked History or Forecast against the current date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    /// <summary>
    /// The room type history and forecast report.
    /// </summary>
    public class RoomTypeHistoryForecast
    {
        /// <summary>
        /// The room types of the product type pProductTypeID from pFrom to pTo.
        /// </summary>
        public async Task<ReportModel> RoomTypeHistoryForecastReport(DateTime pFrom, DateTime pTo, int pProductTypeID, bool pOption1, bool pOption2, bool pOption3)
        {
            var excelView = new ClosedXML("Room Type History and Forecast");
            var description = new List<string>
            {
                "This report shows, for each day of the period, the rooms of the room type that were sold (before today) or are booked (from today on), their pax, arrivals and departures."
            };
            // Truncated so that the day loop and the date comparisons below work on whole days.
            pFrom = pFrom.Date;
            pTo = pTo.Date;
            // The stays of the room type (every room type when none is chosen) that overlap the period.
            string sql = "SELECT R.DateArrival, R.DateDepart, ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0)" +
                " FROM SdReservations R WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID" +
                " WHERE R.IsActive = 1 AND R.IsConference = 0 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.DateArrival <= @To AND R.DateDepart > @From" +
                " AND (@ProductTypeID <= 0 OR P.ProductTypeID = @ProductTypeID)";
            // Stays are loaded once and scanned again for every day, so the work grows with the
            // number of days times the number of stays.
            DataTable stays = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, new List<DBParam>
            {
                HelperClass.Param("@From", DbType.DateTime, pFrom),
                HelperClass.Param("@To", DbType.DateTime, pTo),
                HelperClass.Param("@ProductTypeID", DbType.Int32, pProductTypeID)
            }));
            var days = new DataTable();
            days.Columns.Add("Date", typeof(DateTime));
            days.Columns.Add("Period", typeof(string));
            foreach (var column in new[] { "Rooms", "Pax", "Arrivals", "Departures" })
            {
                days.Columns.Add(column, typeof(decimal));
            }
            // Days before this date are History; this date and later days are Forecast.
            DateTime today = Methods.GetCurrentDate().Date;
            // Both ends are included: a period from the 1st to the 3rd gives three rows.
            for (DateTime day = pFrom; day <= pTo; day = day.AddDays(1))
            {
                decimal rooms = 0, pax = 0, arrivals = 0, departures = 0;
                foreach (DataRow stay in stays.Rows)
                {
                    DateTime arrival = Convert.ToDateTime(stay[0]).Date;
                    DateTime departure = Convert.ToDateTime(stay[1]).Date;
                    // A stay occupies the nights from its arrival up to the day before its
                    // departure. Arriving on the 3rd and leaving on the 5th, it counts on the 3rd
                    // and the 4th, and it adds its adults and children to Pax on each of those
                    // days.
                    if (arrival <= day && departure > day)
                    {
                        rooms++;
                        pax += Convert.ToDecimal(stay[2]);
                    }
                    // Arrivals and departures are counted apart from occupancy, so a departure
                    // counts on its day even though the room no longer counts as occupied then.
                    arrivals += arrival == day ? 1 : 0;
                    departures += departure == day ? 1 : 0;
                }
                days.Rows.Add(day, day < today ? "History" : "Forecast", rooms, pax, arrivals, departures);
            }
            int row = 1;
            // Indexes 2 to 5 are the four counts; Date and Period are left out.
            HelperClass.WriteTable(excelView, ref row, days, new[] { "Date", "Period", "Rooms", "Pax", "Arrivals", "Departures" }, 2, 3, 4, 5);
            return Converter.ConvertFromExcel(excelView, "Room Type History and Forecast", description, pFrom, pTo);
        }
    }
}
