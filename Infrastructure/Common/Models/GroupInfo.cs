/*
 * Carries one group reservation's summary: its name, stay dates, room and adult counts, and a
 * tentative flag, with no behaviour of its own.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A group reservation arriving on a date.
    /// </summary>
    public class GroupInfo
    {
        public int GroupReservationID { get; set; }
        public string GroupName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public int Rooms { get; set; }
        public int Adults { get; set; }
        public bool IsTentative { get; set; }
    }
}
