/*
 * Holds one reservation row for a check-out list. It has account, contact and reservation IDs, the
 * guest name, group and room, stay dates, and Balance as a decimal.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A reservation that is ready to check out.
    /// </summary>
    public struct ReadyForCheckOutReservations
    {
        public int AccountID { get; set; }
        public DateTime ArrivalDate { get; set; }
        public decimal Balance { get; set; }
        public int ContactID { get; set; }
        public DateTime DepartureDate { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public int ReservationID { get; set; }
        public string Room { get; set; }
    }
}
