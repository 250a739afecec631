using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A room in-house at the NightsBridge property, to which a table can be posted.
    /// </summary>
    public class POSNightsBridgeInHouseRoom
    {
        public int BookingID { get; set; }
        public int AccountID { get; set; }
        public int RoomID { get; set; }
        public string RoomName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public List<POSNightsBridgeClient> Clients { get; set; }
    }
}
