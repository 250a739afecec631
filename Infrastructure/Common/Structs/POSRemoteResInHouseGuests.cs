using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An in-house guest or account as the remote point of sale sees it.
    /// </summary>
    public struct POSRemoteResInHouseGuests
    {
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public int GroupReservationID { get; set; }
        public string LastName { get; set; }
        public List<ReservationProductDetails> Products { get; set; }
        public int ReservationID { get; set; }
        public string ReservationStatus { get; set; }
        public string RoomName { get; set; }
    }
}
