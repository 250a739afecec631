/*
 * Auto-properties with names prefixed by m. The tax's own percentage and active flag sit beside a
 * rule's percentage, reference number and active flag, and the struct keeps the two sets unlinked.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A tax of the venue.
    /// </summary>
    public struct TaxInfo
    {
        public string mESDTaxCategoryCode { get; set; }
        public bool mIsActive { get; set; }
        public double mPercentage { get; set; }
        public double mRulePercentage { get; set; }
        public int mTaxID { get; set; }
        public string mName { get; set; }
        public int mRuleRefNumber { get; set; }
        public bool mRuleActive { get; set; }
    }
}
