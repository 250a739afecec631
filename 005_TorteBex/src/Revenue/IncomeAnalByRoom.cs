using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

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
        public Task<ReportModel> IncomeAnalByRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse, bool pHourly, bool pTaxInclusive)
        {
            throw new NotImplementedException();
        }
    }
}
