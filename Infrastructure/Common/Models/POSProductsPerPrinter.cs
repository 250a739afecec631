namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The products of an order that one printer prints.
    /// </summary>
    public class POSProductsPerPrinter
    {
    }
}
