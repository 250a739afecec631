namespace BelraBex
{
    /// <summary>
    /// The activity log under its older name: every member is SdlActivityLog's.
    /// </summary>
    public class GarletorActivityLog : SdlActivityLog
    {
    }
}
