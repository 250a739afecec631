namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A category selected for an online ordering terminal.
    /// </summary>
    public class SelectedOnlineOrderCategoriesModel
    {
    }
}
