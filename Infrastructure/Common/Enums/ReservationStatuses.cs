namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses, as stored in SdReservations.ReservationStatusID: the income
    /// comparison counts blocked rooms with status 5 (the product type report writes the number
    /// out in the same query).
    /// </summary>
    public enum ReservationStatuses
    {
        Block = 5,
        BLOCKED = 5
    }
}
