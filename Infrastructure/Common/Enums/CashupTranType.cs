namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a cash-up line, carried in its tag.
    /// </summary>
    public enum CashupTranType
    {
        Sales,
        Expense,
        Return,
        Payment,
        Reversal
    }
}
