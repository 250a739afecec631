using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A tax of the venue with its percentage and the rule (such as long stay) that changes it.
    /// </summary>
    public struct TaxInfo
    {
        public int mTaxID;
        public string mName;
        public double mPercentage;
        public double mRulePercentage;
        public int mRuleRefNumber;
        public string mESDTaxCategoryCode;
        public bool mIsActive;
        public bool mRuleActive;
    }
}
