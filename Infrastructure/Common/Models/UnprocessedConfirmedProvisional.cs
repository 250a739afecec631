using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A provisional or confirmed reservation arriving in a date range that is not checked in.
    /// </summary>
    public class UnprocessedConfirmedProvisional
    {
        public int Folio { get; set; }
        public string Room { get; set; }
        public string GuestName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public int ReservationStatusID { get; set; }
    }
}
