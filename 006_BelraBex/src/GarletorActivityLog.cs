using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The activity log under its older name, with the reading of entries for the reports.
    /// </summary>
    public class GarletorActivityLog : SdlActivityLog
    {
        /// <summary>
        /// The entries logged between the dates, filtered by reservation, table, category and user.
        /// </summary>
        public static async Task<List<ActivityDetails>> GetActivities(DateTime pStartDate, DateTime pEndDate, int pReservationID, string pTableName, bool pSearchDates, int pCategory, int pUserID, int pID, bool pLatestOnly)
        {
            throw new NotImplementedException();
        }
    }
}
