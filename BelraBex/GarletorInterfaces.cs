namespace BelraBex
{
    /// <summary>
    /// The interfaces under their older name: every member is SdlInterfaces's.
    /// </summary>
    public class GarletorInterfaces : SdlInterfaces
    {
    }
}
