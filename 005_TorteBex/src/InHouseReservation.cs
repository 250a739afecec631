using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex
{
    /// <summary>
    /// The in-house reservations report.
    /// </summary>
    public class InHouseReservation
    {
        /// <summary>
        /// The reservations in house on pStartDate.
        /// </summary>
        public Task<ReportModel> InHouseReport(DateTime pStartDate)
        {
            throw new NotImplementedException();
        }
    }
}
