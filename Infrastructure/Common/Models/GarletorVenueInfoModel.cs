namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A venue's settings.
    /// </summary>
    public class GarletorVenueInfoModel
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string CurrencySymbol { get; set; }
    }
}
