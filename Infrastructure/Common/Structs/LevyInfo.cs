using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A levy of the venue: its amount, whether a percentage or a fixed amount, and whether it
    /// applies to accommodation only.
    /// </summary>
    public struct LevyInfo
    {
        public int mLevyID;
        public string mName;
        public string mDescription;
        public double mAmount;
        public LevyAmountTypes mAmountType;
        public bool mAccomOnly;
        public bool mIsActive;
        public List<TaxInfo> mTaxes;
    }
}
