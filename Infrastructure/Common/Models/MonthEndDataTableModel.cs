namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A month end in the month end list.
    /// </summary>
    public class MonthEndDataTableModel
    {
    }
}
