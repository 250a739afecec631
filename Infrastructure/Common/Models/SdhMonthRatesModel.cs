using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The rates of one rate name for one month, a value a day of the month.
    /// </summary>
    public class SdhMonthRatesModel
    {
        public List<RateValues> mRateVals { get; set; }

        /// <summary>
        /// The rates of one product type of the month, each array indexed by the day of the month
        /// less one.
        /// </summary>
        public class RateValues
        {
            public int mMonthRateID;
            public int mVenueID;
            public int mRateNameID;
            public int mProductTypeID;
            public int mProductID;
            public int mMonth;
            public int mYear;
            public int mRateType;
            public bool mIsActive;
            public bool mIsPackage;
            public int[] mQuantity;
            public decimal[] mUnit;
            public decimal[] mAdult1;
            public decimal[] mAdult2;
            public decimal[] mAdult3;
            public decimal[] mAdult4;
            public decimal[] mAdult5;
            public decimal[] mAdult6;
            public decimal[] mAdult7;
            public decimal[] mAdult8;
            public decimal[] mAdult9p;
            public decimal[] mAdultpp;
            public decimal[] mChild1;
            public decimal[] mChild2;
            public decimal[] mChild3;
            public decimal[] mChild1pp;
            public decimal[] mChild2pp;
            public decimal[] mChild3pp;
        }

        /// <summary>
        /// The rates of a rate name as the rate change manager reads and saves them.
        /// </summary>
        public class APIRateValues
        {
        }
    }
}
