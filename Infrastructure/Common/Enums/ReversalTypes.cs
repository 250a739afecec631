namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Which reversed transactions a day-end report lists.
    /// </summary>
    public enum ReversalTypes
    {
        All,
        Charges,
        Levies,
        Expenses
    }
}
