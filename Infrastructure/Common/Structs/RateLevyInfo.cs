using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct RateLevyInfo
    {
        public LevyInfo mLevyInfo { get; set; }
        public int mLevyRateType { get; set; }
        public List<TaxInfo> mTaxes { get; set; }
    }
}
