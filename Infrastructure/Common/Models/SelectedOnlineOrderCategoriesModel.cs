namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A category selected for an online ordering terminal.
    /// </summary>
    public class SelectedOnlineOrderCategoriesModel
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
