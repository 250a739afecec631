namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A deleted product or category in the list of deleted items.
    /// </summary>
    public class DeletedProductsList
    {
        public int ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// What was deleted: Product, Category, SubCategory or MainCategory.
        /// </summary>
        public string Kind { get; set; }
    }
}
