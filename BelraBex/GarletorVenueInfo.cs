namespace BelraBex
{
    /// <summary>
    /// The venue settings under their older name: every member is SdlVenueInfo's.
    /// </summary>
    public class GarletorVenueInfo : SdlVenueInfo
    {
    }
}
