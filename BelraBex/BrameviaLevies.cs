namespace BelraBex
{
    /// <summary>
    /// The levies under their older name: every member is SdhLevies's.
    /// </summary>
    public class BrameviaLevies : SdhLevies
    {
    }
}
