/*
 * Describes a rate's stay rule in two shapes. The outer class types the rule kind as
 * SPMSRateRuleType and names the amount Value. The nested Rule carries the same facts with
 * RuleType as a raw int, RuleValue, and a DateCreated stamp. Neither class converts to the other.
 */
using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// The stay rules of a rate on the web.
    /// </summary>
    public class OnlineRateRuleModel
    {
        public int CompanyRateID { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        /// <summary>
        /// Type is an enum, and a cast can still store a value outside its defined members.
        /// Rule.RuleType has no typing at all, so any int fits.
        /// </summary>
        public SPMSRateRuleType Type { get; set; }
        public string OffsetType { get; set; }
        public int Value { get; set; }
        public bool IsActive { get; set; }
        public bool Updated { get; set; }
        public int RateRuleID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ProductTypeID { get; set; }
        public int PublicRateID { get; set; }
        /// <summary>
        /// Guid reads Guid.Empty until it is set.
        /// </summary>
        public Guid Guid { get; set; }
        public class Rule
        {
            public int ProductTypeID { get; set; }
            public Guid Guid { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public int RuleType { get; set; }
            public int RateRuleID { get; set; }
            public int RuleValue { get; set; }
            public string OffsetType { get; set; }
            public DateTime DateCreated { get; set; }
            public int PublicRateID { get; set; }
            public int CompanyRateID { get; set; }
            public bool IsActive { get; set; }
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            public bool Updated { get; set; }
        }
    }
}
