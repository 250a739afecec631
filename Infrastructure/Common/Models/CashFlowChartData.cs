namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The payments received in a date range or a day end with one payment type.
    /// </summary>
    public class CashFlowChartData
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
