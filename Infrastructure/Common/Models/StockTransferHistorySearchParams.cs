namespace Infrastructure.Common.Models
{
    /// <summary>
    /// What the stock transfer history is searched for.
    /// </summary>
    public class StockTransferHistorySearchParams
    {
    }
}
