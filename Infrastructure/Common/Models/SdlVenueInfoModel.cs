namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The settings of a venue.
    /// </summary>
    public class SdlVenueInfoModel
    {
        public ConfInvoiceSetupClass ConfInvoiceSetup;
        public int VenueID { get; set; }
        public bool IsSymDSSlave { get; set; }
    }
}
