namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A cancelled reservation that can be restored.
    /// </summary>
    public class CancelledReservations
    {
    }
}
