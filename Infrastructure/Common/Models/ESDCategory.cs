namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A category of the ESD (fiscal device) interface: a product category and the device's
    /// category that it is linked to.
    /// </summary>
    public class ESDCategory
    {
        public int CategoryID { get; set; }
        public int ESDCategoryID { get; set; }
        public string Description { get; set; }
    }
}
