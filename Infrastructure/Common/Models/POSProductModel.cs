namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product as the POS shows it.
    /// </summary>
    public class POSProductModel
    {
    }
}
