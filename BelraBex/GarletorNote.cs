namespace BelraBex
{
    /// <summary>
    /// The notes under their older name: every member is SdlNote's.
    /// </summary>
    public class GarletorNote : SdlNote
    {
    }
}
