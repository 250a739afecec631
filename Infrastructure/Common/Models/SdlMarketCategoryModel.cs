namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A market category of reservations (the venue's ReservationText1).
    /// </summary>
    public class SdlMarketCategoryModel
    {
        public int MarketCategoryID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
