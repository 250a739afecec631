/*
 * Carries the same cancellation details as CancelledConference, with a room name in place of the
 * conference name. It is a set of settable properties with no logic.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A cancelled reservation that can be restored.
    /// </summary>
    public class CancelledReservations
    {
        public int ReservationID { get; set; }
        public string GuestName { get; set; }
        public string RoomName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public DateTime CancelDate { get; set; }
        public string CancelReason { get; set; }
        public decimal Balance { get; set; }
    }
}
