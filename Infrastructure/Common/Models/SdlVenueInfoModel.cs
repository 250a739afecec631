namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A venue's settings, as loaded from SdVenues.
    /// </summary>
    public class SdlVenueInfoModel
    {
        public int VenueID { get; set; }
        public bool IsSymDSSlave { get; set; }
    }
}
