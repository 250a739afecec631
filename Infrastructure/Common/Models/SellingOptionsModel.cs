namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A modifier (selling option) of an online ordering product.
    /// </summary>
    public class SellingOptionsModel
    {
    }
}
