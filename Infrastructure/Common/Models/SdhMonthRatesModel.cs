/*
 * Carries rate values for a month in two shapes. kRateVals keeps one list per price field, and
 * APIRateValues keeps only a unit price list. Both are nested in a wrapper that holds a Saved flag
 * and the kRateVals list.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A rate's values for one month.
    /// </summary>
    public class SdhMonthRatesModel
    {
        public bool Saved { get; set; }
        /// <summary>
        /// Each entry carries its own product, rate name, venue, year and month, so one list may
        /// mix several of them.
        /// </summary>
        public List<kRateVals> mRateVals { get; set; }
        /// <summary>
        /// Every price field is a list rather than a single value. Nothing here checks the lengths
        /// of the lists or that they match each other.
        /// </summary>
        public class kRateVals
        {
            /// <summary>
            /// The package flag sits beside both a product type and a product identifier; the class
            /// does not say which of them applies.
            /// </summary>
            public bool mIsPackage { get; set; }
            public int mProductTypeID { get; set; }
            public int mMonthRateID { get; set; }
            public int mVenueID { get; set; }
            public int mRateNameID { get; set; }
            public bool mIsActive { get; set; }
            public List<decimal> mAdult1 { get; set; }
            public List<decimal> mAdult2 { get; set; }
            public List<decimal> mAdult3 { get; set; }
            public List<decimal> mAdult4 { get; set; }
            public List<decimal> mAdult5 { get; set; }
            public List<decimal> mAdult6 { get; set; }
            public List<decimal> mAdult7 { get; set; }
            public List<decimal> mAdult8 { get; set; }
            public List<decimal> mAdult9p { get; set; }
            public List<decimal> mChild1 { get; set; }
            public List<decimal> mChild2 { get; set; }
            public List<decimal> mChild3 { get; set; }
            public List<decimal> mUnit { get; set; }
            public List<decimal> mAdultpp { get; set; }
            public List<decimal> mChild1pp { get; set; }
            public List<decimal> mChild2pp { get; set; }
            public List<decimal> mChild3pp { get; set; }
            /// <summary>
            /// These quantities are integers, unlike the decimal price lists beside them.
            /// </summary>
            public List<int> mQuantity { get; set; }
            public int mProductID { get; set; }
            /// <summary>
            /// This is a plain int, unlike the DefEnums.RateType enum that SdhCustomRateModel uses.
            /// </summary>
            public int mRateType { get; set; }
            public int mYear { get; set; }
            /// <summary>
            /// Year and month are separate ints, and nothing here checks that Month lies from 1 to
            /// 12.
            /// </summary>
            public int mMonth { get; set; }
        }

        /// <summary>
        /// The rates of a rate name as the rate change manager reads and saves them.
        /// </summary>
        public class APIRateValues
        {
            /// <summary>
            /// Names travel beside the identifiers for both the rate and the product.
            /// </summary>
            public int RateNameID { get; set; }
            public string RateName { get; set; }
            public int ProductID { get; set; }
            public string ProductName { get; set; }
            public int Month { get; set; }
            public int Year { get; set; }
            /// <summary>
            /// This is also a plain int rather than the rate type enum.
            /// </summary>
            public int RateType { get; set; }

            /// <summary>
            /// The unit price of each day of the month.
            /// </summary>
            public List<decimal> Unit { get; set; }
        }
    }
}
