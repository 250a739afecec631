namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product offered by online ordering.
    /// </summary>
    public class OnlineOrderingProductModel
    {
    }
}
