namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The sales of stock items in a date range or a day end, their cost and the gross profit.
    /// </summary>
    public class DashboardIncomeAnalysisStockModel
    {
        public decimal Sales { get; set; }
        public decimal CostOfSales { get; set; }
        public decimal GrossProfit { get; set; }
    }
}
