namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product as the POS shows it.
    /// </summary>
    public class POSProductModel
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public int ProductTypeID { get; set; }
        public bool IsActive { get; set; }
    }
}
