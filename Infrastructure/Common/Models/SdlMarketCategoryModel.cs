namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A market category that reservations are put in.
    /// </summary>
    public class SdlMarketCategoryModel
    {
        public int MarketCategoryID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
