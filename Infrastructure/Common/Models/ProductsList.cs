namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product in the products list.
    /// </summary>
    public class ProductsList
    {
    }
}
