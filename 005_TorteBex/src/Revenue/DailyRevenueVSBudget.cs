using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The daily revenue against budget report of a day-end.
    /// </summary>
    public class DailyRevenueVSBudget
    {
        /// <summary>
        /// The revenue of the day-end pDetails.ReconID against the budget, with the options of
        /// pDetails.
        /// </summary>
        public Task<ReportModel> printRevenueVSBudget(DailyRevenueDetails pDetails)
        {
            throw new NotImplementedException();
        }
    }
}
