/*
 * Describes one fee policy as text fields plus a whole-number amount.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A fee policy of the venue.
    /// </summary>
    public class SdlFeePoliciesModel
    {
        public string ChargeFrequency { get; set; }
        public string Condition { get; set; }
        public string Coverage { get; set; }
        public string PolicyType { get; set; }
        public string Reserve { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Amount is an int, so a fractional amount such as 12.50 cannot be stored here without
        /// rounding or scaling.
        /// </summary>
        public int Amount { get; set; }
    }
}
