namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The cost prices of a product's stock in a storage area.
    /// </summary>
    public class ProductCostPrices
    {
        public decimal AverageCostPrice { get; set; }
        public decimal TotalCostPrice { get; set; }
    }
}
