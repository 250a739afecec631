namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product's goods on hand in a storage area.
    /// </summary>
    public class ProductGoodsOnHand
    {
    }
}
