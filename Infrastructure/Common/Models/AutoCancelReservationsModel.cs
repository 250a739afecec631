namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The venue's rules for cancelling unconfirmed reservations.
    /// </summary>
    public class AutoCancelReservationsModel
    {
        public bool ByCreatedDate { get; set; }
        public int CancelDays { get; set; }
    }
}
