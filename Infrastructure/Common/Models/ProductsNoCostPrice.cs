namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock product sold since a date that has no cost price.
    /// </summary>
    public class ProductsNoCostPrice
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
