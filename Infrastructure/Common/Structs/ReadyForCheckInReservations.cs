/*
 * Holds one reservation row for a check-in list: guest names, group, room, housekeeping status,
 * remarks, stay dates, product and contact IDs, and pre-check-in times.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A reservation that is ready to check in.
    /// </summary>
    public struct ReadyForCheckInReservations
    {
        public DateTime ArrivalDate { get; set; }
        public int ContactID { get; set; }
        public DateTime DepartureDate { get; set; }
        public string FirstName { get; set; }
        public string GroupName { get; set; }
        public string HousekeepingStatus { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// PreCheckIn and PreCheckInSent are non-nullable DateTime, so an unset value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime PreCheckIn { get; set; }
        public DateTime PreCheckInSent { get; set; }
        public int ProductID { get; set; }
        public string Remarks { get; set; }
        public int ReservationID { get; set; }
        public string RoomName { get; set; }
    }
}
