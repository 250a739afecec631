/*
 * Builds the income projections. One query groups the reservations arriving in the twelve months
 * from a date by year and month of arrival, and sums their accommodation and rate totals. The
 * shared table report helper lays out the rows.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The revenue projections report.
    /// </summary>
    public class IncomeProjections
    {
        /// <summary>
        /// The projected revenue from pStartDate.
        /// </summary>
        public async Task<ReportModel> IncomeProjectionsReport(DateTime pStartDate)
        {
            pStartDate = pStartDate.Date;
            // The window runs from the start date up to, but not including, the same day twelve
            // months later. From 15 March it covers arrivals up to 14 March of the next year,
            // which spreads over up to thirteen calendar-month rows.
            string sql = "SELECT YEAR(R.DateArrival), MONTH(R.DateArrival), COUNT(*), SUM(ISNULL(R.AccomodationTotal, 0)), SUM(ISNULL(R.RateTotal, 0))" +
                " FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = 1 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.DateArrival >= @StartDate AND R.DateArrival < @EndDate" +
                " GROUP BY YEAR(R.DateArrival), MONTH(R.DateArrival) ORDER BY YEAR(R.DateArrival), MONTH(R.DateArrival)";
            // Indexes 2 to 4 pick out the count and the two totals; Year and Month are left out.
            return await HelperClass.TableReport("Income Projections", new[] { "This report projects the accommodation revenue of the reservations arriving from the date on, by month of arrival, for the twelve months that follow." }, sql,
                new[] { "Year", "Month", "Reservations", "Accommodation", "Rate Total" }, new[] { 2, 3, 4 }, pStartDate, pStartDate.AddMonths(12), HelperClass.Param("@StartDate", DbType.DateTime, pStartDate), HelperClass.Param("@EndDate", DbType.DateTime, pStartDate.AddMonths(12)));
        }
    }
}
