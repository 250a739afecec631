/*
 * Holds a payment type's name, description, display and refund flags, and its product type link.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A payment type of the venue.
    /// </summary>
    public class SdlPaymentTypeModel
    {
        public bool IsActive { get; set; }
        public bool DispSelection { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public int PaymentTypeID { get; set; }
        /// <summary>
        /// ID and PaymentTypeID each have their own storage, unlike SdlCountryModel.ID, which
        /// forwards to CountryID, so setting one here leaves the other unchanged.
        /// </summary>
        public int ID { get; set; }
        public bool ShowAsRefund { get; set; }
        public int ProductTypeID { get; set; }
    }
}
