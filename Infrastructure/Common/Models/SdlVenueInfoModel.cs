namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The settings of a venue.
    /// </summary>
    public class SdlVenueInfoModel
    {
        public ConfInvoiceSetupClass ConfInvoiceSetup;
    }
}
