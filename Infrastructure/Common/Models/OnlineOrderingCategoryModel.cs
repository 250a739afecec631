namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A sales category of online ordering.
    /// </summary>
    public class OnlineOrderingCategoryModel
    {
    }
}
