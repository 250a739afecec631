namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A cancelled conference that can be restored.
    /// </summary>
    public class CancelledConference
    {
    }
}
