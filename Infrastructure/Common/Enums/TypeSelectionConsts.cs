namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Which kind of transaction a report section selects.
    /// </summary>
    public enum TypeSelectionConsts
    {
        Products,
        Levies,
        Payments,
        Expenses
    }
}
