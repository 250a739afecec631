// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
using System;
using System.Collections.Generic;

namespace NightsbridgePosApi.Models
{
    /// <summary>
    /// An in-house room: its booking, account and guests.
    /// </summary>
    public class HouseGuest
    {
        public int BookingID { get; set; }
        public int AccountID { get; set; }
        public int RoomID { get; set; }
        public string RoomName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public List<Client> Clients { get; set; }
    }
}
