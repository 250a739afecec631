namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// How many reservations were checked out and how many left active out.
    /// </summary>
    public class CheckedOutPastReservationsModel
    {
        public int ActiveOut { get; set; }
        public int CheckedOut { get; set; }
        public bool Saved { get; set; }
    }
}
