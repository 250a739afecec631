namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A selling option (modifier comment) that a product can be sold with.
    /// </summary>
    public class SellingOptionsModel
    {
        public int CommentID { get; set; }
        public string Comment { get; set; }
        public int ProductID { get; set; }
    }
}
