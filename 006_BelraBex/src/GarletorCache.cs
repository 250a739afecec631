namespace BelraBex
{
    /// <summary>
    /// The cache under its older name: every member is SdlCache's.
    /// </summary>
    public class GarletorCache : SdlCache
    {
    }
}
