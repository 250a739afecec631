namespace TorteBex.HelperClasses
{
    /// <summary>
    /// The background colours of the cash-up report's cells.
    /// </summary>
    public enum BackgroundColor
    {
        ThorPearl
    }
}
