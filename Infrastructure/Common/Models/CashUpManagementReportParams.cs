namespace Infrastructure.Common.Models
{
    /// <summary>
    /// What the cash-up management report covers.
    /// </summary>
    public class CashUpManagementReportParams
    {
    }
}
