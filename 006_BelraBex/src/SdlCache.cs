using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Cached lookups of the active venue.
    /// </summary>
    public static class SdlCache
    {
        /// <summary>
        /// The settings of the active venue.
        /// </summary>
        public static SdlVenueInfoModel ActiveVenue
        {
            get { throw new NotImplementedException(); }
        }
    }
}
