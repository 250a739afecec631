/*
 * Holds one date's room counts for a room type: the same counts as OpenAPIRoomRateAvailability,
 * without its rate list and with no logic.
 */
using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Availability of a room type.
    /// </summary>
    public class PMSAvailability
    {
        public DateTime Date { get; set; }
        public int Available { get; set; }
        public int OutOfService { get; set; }
        public int Total { get; set; }
        public int MaxPax { get; set; }
    }
}
