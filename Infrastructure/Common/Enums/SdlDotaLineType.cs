namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a line of a stock document.
    /// </summary>
    public enum SdlDotaLineType
    {
        StockItem = 1
    }
}
