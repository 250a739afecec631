using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The active venue's settings and lookup lists, kept in memory.
    /// </summary>
    public class SdlCache
    {
        public static SdlVenueInfoModel ActiveVenue { get; set; }
        public static SdlInterfacesModel Interfaces { get; set; }
        public static List<SdlReservationStatusModel> ReservationStatuses { get; set; }
        public static SdlLookupList LuLookupTitles { get; set; }

        /// <summary>
        /// The name under which a table shared between venues is reached.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether this server is a replication slave of another.
        /// </summary>
        public static bool IsSymDSSlave()
        {
            throw new NotImplementedException();
        }
    }
}
