namespace BelraBex
{
    /// <summary>
    /// The terminals under their older name: every member is SdhTerminal's.
    /// </summary>
    public class BrameviaTerminal : SdhTerminal
    {
    }
}
