namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation types, as stored in SdReservations.ReservationTypeID: 1 is complimentary (the
    /// monthly product type report leaves out type 1 where the others leave out this one).
    /// </summary>
    public enum ReservationTypes
    {
        Complimentary = 1,
        COMPLIMENTARY = 1,
        Comp = 1
    }
}
