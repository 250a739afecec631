namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation that did not arrive.
    /// </summary>
    public class NoShowReservations
    {
    }
}
