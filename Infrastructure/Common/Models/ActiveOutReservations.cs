using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation that is checked out with a balance still open (active out).
    /// </summary>
    public class ActiveOutReservations
    {
        public int Folio { get; set; }
        public string Room { get; set; }
        public string GuestName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal Amount { get; set; }
    }
}
