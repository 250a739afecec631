using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The cash flow forecast report.
    /// </summary>
    public class CashFlowForecast
    {
        /// <summary>
        /// The forecast cash flow of the period.
        /// </summary>
        public async Task<ReportModel> CashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT CONVERT(date, R.DateArrival), COUNT(*), SUM(ISNULL(R.BalanceGuest, 0)), SUM(ISNULL(R.BalanceCompany, 0)), SUM(ISNULL(R.BalanceGuest, 0) + ISNULL(R.BalanceCompany, 0))" +
                " FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = 1 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.DateArrival BETWEEN @StartDate AND @EndDate" +
                " GROUP BY CONVERT(date, R.DateArrival) ORDER BY CONVERT(date, R.DateArrival)";
            return await HelperClass.TableReport("Cash Flow Forecast", new List<string>
            {
                "This report forecasts the money still to come in: for each arrival date of the period, the reservations arriving and the balances that the guests and the companies still owe on them."
            }, sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate)
            }, new[] { "Arrival Date", "Reservations", "Guest Balance", "Company Balance", "Total" }, new int[] { 1, 2, 3, 4 }, pStartDate, pEndDate);
        }
    }
}
