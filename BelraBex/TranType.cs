namespace BelraBex
{
    /// <summary>
    /// Which transactions a cash-up selects: the active ones, the reversals, or both.
    /// </summary>
    public enum TranType
    {
        Active,
        Reversals,
        Both,
        All
    }
}
