using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The report of what users posted to reservations.
    /// </summary>
    public class PostedToReservations
    {
        /// <summary>
        /// What the user posted to reservations in the period.
        /// </summary>
        public Task<ReportModel> GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            throw new NotImplementedException();
        }
    }
}
