namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The accounting summary of an export, as it is printed.
    /// </summary>
    public class AccountingSummaryExportPrintingData
    {
        public AccountingSummaryExportModel itemData { get; set; } = new AccountingSummaryExportModel();
    }
}
