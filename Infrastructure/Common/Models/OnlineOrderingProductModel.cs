/*
 * Holds one product as online ordering offers it: its price, description, image and active flag.
 * It is tied to a terminal and placed under a category and a sub category by identifier only.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product offered by online ordering.
    /// </summary>
    public class OnlineOrderingProductModel
    {
        public int TerminalID { get; set; }
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public bool IsActive { get; set; }
        public int CategoryID { get; set; }
        public int SubCategoryID { get; set; }
        public string Image { get; set; }
    }
}
