/*
 * A mutable struct of auto-properties that holds the filter values. In a default instance the IDs
 * are 0, the flags false, both dates DateTime.MinValue and SearchQuery null, so callers set every
 * value they rely on.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The filter of the reservation management list.
    /// </summary>
    public struct ReservationManagementFilterStruct
    {
        public int AccountID { get; set; }
        public bool ByArrival { get; set; }
        public int ChannelID { get; set; }
        public bool ConferenceOnly { get; set; }
        /// <summary>
        /// Nothing here checks that EndDate falls on or after StartDate.
        /// </summary>
        public DateTime EndDate { get; set; }
        public bool ExcludeCanceledReservations { get; set; }
        public int ReservationStatusID { get; set; }
        public string SearchQuery { get; set; }
        public DateTime StartDate { get; set; }
    }
}
