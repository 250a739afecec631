namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product subcategory of the venue.
    /// </summary>
    public class SubCategoryModel
    {
        public int SubCategoryID { get; set; }
        public string Name { get; set; }
    }
}
