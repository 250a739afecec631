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
            throw new NotImplementedException();
        }
    }
}
