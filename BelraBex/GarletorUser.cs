namespace BelraBex
{
    /// <summary>
    /// The users under their older name: every member is SdlUser's.
    /// </summary>
    public class GarletorUser : SdlUser
    {
    }
}
