using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct TaxInfo
    {
        public string mESDTaxCategoryCode { get; set; }
        public bool mIsActive { get; set; }
        public double mPercentage { get; set; }
        public double mRulePercentage { get; set; }
        public int mTaxID { get; set; }
    }
}
