using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A rate of a venue on a channel.
    /// </summary>
    public struct VenueChannelRatesStruct
    {
        public int ChannelID;
        public int RateNameID;
        public string IncludedPriceText;
        public string RateName;
    }
}
