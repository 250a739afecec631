namespace BelraBex
{
    /// <summary>
    /// The accounts under their older name: every member is SdlAccount's.
    /// </summary>
    public class GarletorAccount : SdlAccount
    {
    }
}
