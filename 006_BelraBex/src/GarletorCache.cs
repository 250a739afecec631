using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The active venue's settings and lookup lists, kept in memory.
    /// </summary>
    public static class GarletorCache
    {
        public static GarletorVenueInfoModel ActiveVenue { get; set; }

        /// <summary>
        /// The name under which a table shared between venues is reached.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            throw new NotImplementedException();
        }
    }
}
