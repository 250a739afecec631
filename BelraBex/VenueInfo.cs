using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The active venue's settings.
    /// </summary>
    public class VenueInfo
    {
        /// <summary>
        /// The active venue's settings as the cache holds them.
        /// </summary>
        public static Task<SdlVenueInfoModel> LoadFromCache()
        {
            return Task.FromResult(SdlCache.ActiveVenue);
        }
    }
}
