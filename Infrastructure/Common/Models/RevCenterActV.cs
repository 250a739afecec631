namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The sales of a revenue centre's department and category in a cash-up.
    /// </summary>
    public class RevCenterActV
    {
        public string Department { get; set; }
        public string Category { get; set; }
        public decimal Qty { get; set; }
        public decimal? Sales { get; set; }
        public decimal? Discount { get; set; }
        public decimal? Tax { get; set; }
    }
}
