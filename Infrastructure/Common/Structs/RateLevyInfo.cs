using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A levy of a rate, with its taxes.
    /// </summary>
    public struct RateLevyInfo
    {
        public LevyInfo mLevyInfo { get; set; }
        public int mLevyRateType { get; set; }
        public List<TaxInfo> mTaxes { get; set; }
    }
}
