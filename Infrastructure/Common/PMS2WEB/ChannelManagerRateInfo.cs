using System;

namespace Infrastructure.Common.PMS2WEB
{
    /// <summary>
    /// A rate of a venue as a channel manager gets it.
    /// </summary>
    public class ChannelManagerRateInfo
    {
        public int ChannelID { get; set; }
        public int ChannelPropertyID { get; set; }
        public string CurrencySymbol { get; set; }
        public int CurrencyNumber { get; set; }
        public bool IsPackage { get; set; }
        public bool IsPackageInclusive { get; set; }
        public string RateDesc { get; set; }
        public string RateName { get; set; }
        public int RateNameID { get; set; }
        public int VenueID { get; set; }
    }
}
