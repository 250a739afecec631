namespace BelraBex
{
    /// <summary>
    /// The contacts under their older name: every member is SdlContact's.
    /// </summary>
    public class GarletorContact : SdlContact
    {
    }
}
