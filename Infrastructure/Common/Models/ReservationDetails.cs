using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation of one group of the booking analysis.
    /// </summary>
    public class ReservationDetails
    {
        public int Folio { get; set; }
        public string Room { get; set; }
        public string GuestName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal Amount { get; set; }
    }
}
