using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Housekeeping: the venue's locations and their rooms.
    /// </summary>
    public class Housekeeping
    {
        /// <summary>
        /// The venue's locations.
        /// </summary>
        public static async Task<List<Location>> GetLocations()
        {
            throw new NotImplementedException();
        }
    }
}
