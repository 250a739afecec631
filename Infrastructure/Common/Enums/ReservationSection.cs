namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The section of a reservation that a ledger row comes from (Section of the ledger rows).
    /// </summary>
    public enum ReservationSection
    {
        Records = 1,
        Folio = 2
    }
}
