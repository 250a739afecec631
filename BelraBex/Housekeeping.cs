/*
 * Reads every housekeeping location, sorted by name, into Location models that callers can list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Housekeeping of the rooms.
    /// </summary>
    public class Housekeeping
    {
        /// <summary>
        /// Every location of the venue.
        /// </summary>
        public static async Task<List<Location>> GetLocations()
        {
            // The query takes no parameters, so null is passed for them.
            System.Data.DataTable rows = SdlCache.GetDataTable(await SdlCache.GetDataSet("SELECT LocationID,Name FROM SdlHousekeepingLocations WITH (NOLOCK) ORDER BY Name", "", null));
            // Column 0 becomes LocationID and column 1 becomes Name.
            return SdhQuery.Items(rows, row => new Location { LocationID = DBUtils.SQLObjectGetId(row[0]), Name = Convert.ToString(row[1]) });
        }
    }
}
