namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock transfer to save.
    /// </summary>
    public class StockTransferInfo
    {
    }
}
