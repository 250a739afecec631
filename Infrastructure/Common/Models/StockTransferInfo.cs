namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock transfer to save.
    /// </summary>
    public class StockTransferInfo
    {
        public int ProductID { get; set; }
        public int FromStorageAreaID { get; set; }
        public int ToStorageAreaID { get; set; }
        public decimal Units { get; set; }
        public int UserID { get; set; }
    }
}
