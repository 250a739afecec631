/*
 * Holds one no-show row: the reservation, guest and room names, the stay dates, the status and the
 * balance.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation that did not arrive.
    /// </summary>
    public class NoShowReservations
    {
        public int ReservationID { get; set; }
        public string GuestName { get; set; }
        public string RoomName { get; set; }
        /// <summary>
        /// This is a raw identifier only; no status name travels with it.
        /// </summary>
        public int ReservationStatusID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public decimal Balance { get; set; }
    }
}
