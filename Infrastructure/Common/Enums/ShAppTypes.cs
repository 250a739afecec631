namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The applications that open a quote.
    /// </summary>
    public enum ShAppTypes
    {
        HRC_CASHIERING,
    }
}
