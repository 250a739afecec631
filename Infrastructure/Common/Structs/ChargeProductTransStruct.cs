/*
 * Carries one product charge as a plain value type with no behaviour: party counts, amounts, buyer
 * identity, dates, and the category, levy, reservation, payment and tip links. Each assignment or
 * argument pass copies it, so changing a copy leaves the source unchanged. Setting a property on
 * an element read from a List indexer does not compile. Unset numbers are zero, strings null and
 * EffectiveDate DateTime.MinValue.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product charged at the point of sale, with its buyer details.
    /// </summary>
    public struct ChargeProductTransStruct
    {
        /// <summary>
        /// Adults and the three Child counts are short, so each holds at most 32767.
        /// </summary>
        public short Adults { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Nothing here derives AmountInclLevies from Amount or LevyID, so whoever fills the struct
        /// sets both.
        /// </summary>
        public decimal AmountInclLevies { get; set; }
        public string BuyerAddress { get; set; }
        public string BuyerCertificateNumber { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string BuyerLPONumber { get; set; }
        public string BuyerProjectName { get; set; }
        public string BuyerRegName { get; set; }
        public string BuyerTPIN { get; set; }
        public string BuyerTPINSource { get; set; }
        public string BuyerTaxAccName { get; set; }
        public int BuyerType { get; set; }
        public int CategoryID { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public string Comments { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int ExpenseTypeID { get; set; }
        public bool IsMainCategory { get; set; }
        public bool IsMiniBarProduct { get; set; }
        public int LevyID { get; set; }
        public int OriginalReservationID { get; set; }
        public decimal OwnerCommissionPerc { get; set; }
        public int PackageID { get; set; }
        public int PaymentTypeID { get; set; }
        public int ProductID { get; set; }
        public int Quantity { get; set; }
        public int QuoteID { get; set; }
        public int RateNameID { get; set; }
        public int ReservationID { get; set; }
        public int StorageAreaID { get; set; }
        public int SubCategoryID { get; set; }
        /// <summary>
        /// Tip_AccountID and Tip_UserID are plain ints and read zero when not set.
        /// </summary>
        public int Tip_AccountID { get; set; }
        public int Tip_UserID { get; set; }
    }
}
