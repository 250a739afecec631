using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A levy of the venue and the taxes charged on it.
    /// </summary>
    public struct LevyInfo
    {
        public int mLevyID;
        public string mName;
        public string mDescription;
        public bool mIsActive;
        public List<TaxInfo> mTaxes;
    }
}
