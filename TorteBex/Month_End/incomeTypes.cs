namespace TorteBex.Month_End
{
    /// <summary>
    /// The kinds of income that the month-end income analysis reads in turn.
    /// </summary>
    public enum incomeTypes
    {
        Charges,
        Levies,
        Expenses,
        Reversals
    }
}
