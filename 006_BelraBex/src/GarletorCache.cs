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
    }
}
