namespace Infrastructure.Common.Models
{
    /// <summary>
    /// What a month end includes.
    /// </summary>
    public class MonthEndFilter
    {
    }
}
