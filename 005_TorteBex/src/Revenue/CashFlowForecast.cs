using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;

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
            var excelView = new ClosedXML("Cash Flow Forecast");
            var description = new List<string>
            {
                "This report forecasts the money still to come in: for each arrival date of the period, the reservations arriving and the balances that the guests and the companies still owe on them."
            };
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT CONVERT(date, R.DateArrival), COUNT(*), SUM(ISNULL(R.BalanceGuest, 0)), SUM(ISNULL(R.BalanceCompany, 0)), SUM(ISNULL(R.BalanceGuest, 0) + ISNULL(R.BalanceCompany, 0))" +
                " FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = 1 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.DateArrival BETWEEN @StartDate AND @EndDate" +
                " GROUP BY CONVERT(date, R.DateArrival) ORDER BY CONVERT(date, R.DateArrival)";
            DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate)
            }));
            int row = 1;
            HelperClass.WriteTable(excelView, ref row, table, new[] { "Arrival Date", "Reservations", "Guest Balance", "Company Balance", "Total" }, 1, 2, 3, 4);
            return Converter.ConvertFromExcel(excelView, "Cash Flow Forecast", description, pStartDate, pEndDate);
        }
    }
}
