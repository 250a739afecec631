namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A unit of measurement of a product.
    /// </summary>
    public class Measurements
    {
    }
}
