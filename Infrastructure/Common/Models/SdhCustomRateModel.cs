/*
 * Holds a custom rate as flat decimals. There is one price for each adult count from Adult1 to
 * Adult8, plus Adult9p and a per-person Adultpp. Child1 to Child3 each have a pp variant, and
 * there is also a Unit price and the rate type.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A custom rate of a reservation: per unit, per person or per room.
    /// </summary>
    public class SdhCustomRateModel
    {
        public decimal Adult1 { get; set; }
        public decimal Adult2 { get; set; }
        public decimal Adult3 { get; set; }
        public decimal Adult4 { get; set; }
        public decimal Adult5 { get; set; }
        public decimal Adult6 { get; set; }
        public decimal Adult7 { get; set; }
        public decimal Adult8 { get; set; }
        public decimal Adult9p { get; set; }
        public decimal Adultpp { get; set; }
        public decimal Child1 { get; set; }
        public decimal Child1pp { get; set; }
        public decimal Child2 { get; set; }
        public decimal Child2pp { get; set; }
        public decimal Child3 { get; set; }
        public decimal Child3pp { get; set; }
        /// <summary>
        /// The enum comes from DefEnums; this model does not enforce which price fields go with
        /// which rate type.
        /// </summary>
        public DefEnums.RateType RateType { get; set; }
        public decimal Unit { get; set; }
    }
}
