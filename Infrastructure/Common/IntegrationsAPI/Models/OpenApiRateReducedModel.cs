/*
 * Describes one rate as plain settable properties: its ID, name and type, two flags, and decimal
 * prices by adult count, by child band, per unit and per person. It has no logic, checks or
 * derived values.
 */
using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// A rate of a room type on one day.
    /// </summary>
    public class OpenApiRateReducedModel
    {
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public string RateType { get; set; }
        public bool VenueDefault { get; set; }
        public bool IsPackage { get; set; }
        /// <summary>
        /// Adult1 to Adult8 and Adult9p are separate decimals. Nothing here derives one from
        /// another, so each is 0 until a caller sets it.
        /// </summary>
        public decimal Adult1 { get; set; }
        public decimal Adult2 { get; set; }
        public decimal Adult3 { get; set; }
        public decimal Adult4 { get; set; }
        public decimal Adult5 { get; set; }
        public decimal Adult6 { get; set; }
        public decimal Adult7 { get; set; }
        public decimal Adult8 { get; set; }
        public decimal Adult9p { get; set; }
        public decimal Child1 { get; set; }
        public decimal Child2 { get; set; }
        public decimal Child3 { get; set; }
        public decimal Unit { get; set; }
        public decimal Adultpp { get; set; }
        public decimal Child1pp { get; set; }
        public decimal Child2pp { get; set; }
        public decimal Child3pp { get; set; }
    }
}
