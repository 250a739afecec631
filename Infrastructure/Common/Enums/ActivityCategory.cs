namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The category an activity log entry is filed under. The support window (net48) links this
    /// file too, so it stays plain C# for both frameworks.
    /// </summary>
    public enum ActivityCategory
    {
        General,
        System,
        Stock,
        StockAdjustment,
        INVENTORY,
        Reservation,
        Reservations,
        ReservationCategory,
        AccountCategory,
        Transaction,
        Debtors,
        EndOfMonth,
        Finalization,
        Reports,
        AutomatedReport,
        Event,
        CommunicationEvent,
        Connect,
        Channel_Manager,
        ChannelManagement,
        Configuration,
        VenueSettings,
        Other
    }
}
