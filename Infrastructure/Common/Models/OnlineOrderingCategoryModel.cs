namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A sales category of online ordering.
    /// </summary>
    public class OnlineOrderingCategoryModel
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
        public int ParentCategoryID { get; set; }
        public int DisplaySequence { get; set; }
        public bool IsActive { get; set; }
    }
}
