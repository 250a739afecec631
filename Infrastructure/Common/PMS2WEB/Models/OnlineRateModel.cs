/*
 * Holds rate values exchanged with the web services as an array of RateValues rows. Each row is
 * keyed by month, year, rate name, product and venue, and carries one decimal array per price
 * column plus an int array of quantities.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A rate's values for a month on the web.
    /// </summary>
    public class OnlineRateModel
    {
        /// <summary>
        /// RateVals starts as null, so code that reads it must handle a null array as well as an
        /// empty one.
        /// </summary>
        public OnlineRateModel.RateValues[] RateVals { get; set; }
        public class RateValues
        {
            public int mMonthRateID { get; set; }
            public int mProductID { get; set; }
            public int mProductTypeID { get; set; }
            public int mVenueID { get; set; }
            /// <summary>
            /// mMonth and mYear are plain ints, so nothing limits mMonth to a valid month.
            /// </summary>
            public int mMonth { get; set; }
            public int mYear { get; set; }
            public int mRateType { get; set; }
            public int mRateNameID { get; set; }
            public bool mIsActive { get; set; }
            public bool mIsPackage { get; set; }
            /// <summary>
            /// Each price array is set on its own, so the arrays may differ in length or be null.
            /// No rule ties their lengths to each other or to mQuantity.
            /// </summary>
            public decimal[] mSingle { get; set; }
            public decimal[] mSharing { get; set; }
            public decimal[] mExtraAdult { get; set; }
            public decimal[] mAdult4 { get; set; }
            public decimal[] mAdult5 { get; set; }
            public decimal[] mAdult6 { get; set; }
            public decimal[] mAdult7 { get; set; }
            public decimal[] mAdult8 { get; set; }
            public decimal[] mAdult9p { get; set; }
            public decimal[] mChild1 { get; set; }
            public decimal[] mChild2 { get; set; }
            public decimal[] mChild3 { get; set; }
            public decimal[] mUnit { get; set; }
            public decimal[] mAdultpp { get; set; }
            public decimal[] mChild1pp { get; set; }
            public decimal[] mChild2pp { get; set; }
            public decimal[] mChild3pp { get; set; }
            public int[] mQuantity { get; set; }
        }
    }
}
