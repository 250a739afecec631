namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A user's cash-ups, summarised.
    /// </summary>
    public class CashUpManagementReportData
    {
    }
}
