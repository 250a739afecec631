namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product type with its main and sub categories.
    /// </summary>
    public class ProductCategories
    {
    }
}
