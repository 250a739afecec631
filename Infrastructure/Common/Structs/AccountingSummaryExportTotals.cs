namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The totals of the accounting summary export report, and the data behind its sales and
    /// payments.
    /// </summary>
    public class AccountingSummaryExportTotals
    {
        public decimal SalesTotal { get; set; }
        public decimal ReturnsTotal { get; set; }
        public decimal LeviesTotal { get; set; }
        public decimal ExpensesTotal { get; set; }
        public decimal CNTotal { get; set; }
        public decimal DepositsTotal { get; set; }
        public decimal PaymentsTotal { get; set; }
        public decimal PaymentsMadeTotal { get; set; }
        public decimal OtherTotal { get; set; }
        public decimal RevenueTotal { get; set; }
        public AccountingExportStruct SalesData { get; set; }
        public AccountingExportStruct PaymentData { get; set; }
    }
}
