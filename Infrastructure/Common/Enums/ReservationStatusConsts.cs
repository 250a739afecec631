namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses as the reservation management filter sends them.
    /// </summary>
    public enum ReservationStatusConsts
    {
    }
}
