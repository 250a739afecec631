namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID: 0 provisional,
    /// 1 confirmed, 2 in house, 3 checked out, 4 active out (departed with a balance or
    /// uninvoiced transactions).
    /// </summary>
    public enum ResStatus
    {
        Provisional = 0,
        Confirmed = 1,
        ConfirmedCharge = 1,
        InHouse = 2,
        CheckedIn = 2,
        CheckedOut = 3,
        ActiveOut = 4
    }
}
