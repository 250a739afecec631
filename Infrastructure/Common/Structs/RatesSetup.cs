using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A rate row chosen for upload to a channel.
    /// </summary>
    public struct RatesSetup
    {
        public int RateNameID;
        public int PublictRateID;
        public string RateName;
        public string IncludedPriceText;
        public string PublicRateName;
    }
}
