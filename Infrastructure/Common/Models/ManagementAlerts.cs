namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The counts of what the dashboard warns the management about.
    /// </summary>
    public class ManagementAlerts
    {
        public int ActiveOutReservations { get; set; }
        public int UnprocessedProvisional { get; set; }
        public int ZeroAccomBalanceReservations { get; set; }
        public int ProductsNoCostPrice { get; set; }
        public int IncompleteStockTakes { get; set; }
        public int ExpiryRates { get; set; }
        public int UnAllocatedPaymentsExpenses { get; set; }
    }
}
