namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A day end with its revenue budget.
    /// </summary>
    public class RevenueBudgetsDayEnds
    {
    }
}
