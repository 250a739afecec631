/*
 * Holds one date's room counts for a room type, together with the rates offered on that date, as
 * settable properties with no logic of their own.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Availability and rates of a room type.
    /// </summary>
    public class OpenAPIRoomRateAvailability
    {
        public int Total { get; set; }
        public int MaxPax { get; set; }
        public int OutOfService { get; set; }
        /// <summary>
        /// Null until a caller sets it, since nothing here creates the list.
        /// </summary>
        public List<OpenApiRateReducedModel> Rate { get; set; }
        public DateTime Date { get; set; }
        public int Available { get; set; }
    }
}
