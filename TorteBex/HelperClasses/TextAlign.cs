namespace TorteBex.HelperClasses
{
    /// <summary>
    /// The alignment of a value written to a cash-up report cell.
    /// </summary>
    public enum TextAlign
    {
        Left,
        Right
    }
}
