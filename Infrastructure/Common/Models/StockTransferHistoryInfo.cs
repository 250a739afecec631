namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock transfer in the transfer history.
    /// </summary>
    public class StockTransferHistoryInfo
    {
    }
}
