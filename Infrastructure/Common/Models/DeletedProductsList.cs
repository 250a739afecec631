namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A deleted product or category in the list of deleted items.
    /// </summary>
    public class DeletedProductsList
    {
    }
}
