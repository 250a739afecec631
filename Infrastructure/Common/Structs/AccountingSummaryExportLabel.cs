namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The heading figures of the accounting summary export report.
    /// </summary>
    public class AccountingSummaryExportLabel
    {
        public string OpenBalanceLabel { get; set; }
        public string CloseBalanceLabel { get; set; }
        public string CloseDateLabel { get; set; }
        public string FromDateLabel { get; set; }
        public string CloseNoLabel { get; set; }
    }
}
