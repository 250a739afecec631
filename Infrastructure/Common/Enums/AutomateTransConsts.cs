namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How the venue raises its transactions: automatically, at the day end or not at all, and the
    /// answer that a deposit is to be raised.
    /// </summary>
    public enum AutomateTransConsts
    {
        NoAutomate,
        Automate,
        AutomateAtDayEnd,
        Deposit
    }
}
