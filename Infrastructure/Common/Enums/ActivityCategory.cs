namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The category an activity log entry is filed under. The support window (net48) links this
    /// file too, so it stays plain C# for both frameworks. The members that the activity log
    /// report names (EmployeeActivityLog.getCategoryName) carry its numbers; the others come after
    /// its last, so that it names them Unknown.
    /// </summary>
    public enum ActivityCategory
    {
        General,
        Reservation = 1,
        System = 2,
        Transaction = 3,
        Stock = 8,
        AutomatedReport = 16,
        StockAdjustment = 19,
        INVENTORY,
        Reservations,
        ReservationCategory,
        AccountCategory,
        Debtors,
        EndOfMonth,
        Finalization,
        Reports,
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
