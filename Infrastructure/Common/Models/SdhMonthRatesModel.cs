using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A rate's values for one month.
    /// </summary>
    public class SdhMonthRatesModel
    {
        public List<kRateVals> mRateVals { get; set; }
        public class kRateVals
        {
            public int mProductID { get; set; }
            public int mRateType { get; set; }
            public int mYear { get; set; }
            public int mMonth { get; set; }
        }
    }
}
