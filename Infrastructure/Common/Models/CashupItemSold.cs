namespace Infrastructure.Common.Models
{
    /// <summary>
    /// Items sold in a cash-up: Origin 2 the hotel's sales, 3 the revenue centres'.
    /// </summary>
    public class CashupItemSold
    {
        public decimal Qty { get; set; }
        public int Origin { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
    }
}
