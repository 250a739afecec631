namespace BelraBex
{
    /// <summary>
    /// The transactions under their older name: every member is SdhTransaction's.
    /// </summary>
    public class BrameviaTransaction : SdhTransaction
    {
    }
}
