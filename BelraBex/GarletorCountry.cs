namespace BelraBex
{
    /// <summary>
    /// The countries under their older name: every member is SdlCountry's.
    /// </summary>
    public class GarletorCountry : SdlCountry
    {
    }
}
