using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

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
        public Task<ReportModel> RoomTypeHistoryForecastReport(DateTime pFrom, DateTime pTo, int pProductTypeID, bool pOption1, bool pOption2, bool pOption3)
        {
            throw new NotImplementedException();
        }
    }
}
