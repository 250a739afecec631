using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation in a date range that has no accommodation charged.
    /// </summary>
    public class zeroAccomReservations
    {
        public int Folio { get; set; }
        public string Room { get; set; }
        public string GuestName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
    }
}
