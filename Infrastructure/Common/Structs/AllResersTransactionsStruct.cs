namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The reservations and their amount due by status.
    /// </summary>
    public struct AllResersTransactionsStruct
    {
        public decimal AmountDuo { get; set; }
        public int ReservationStatusID { get; set; }
        public string ReservationStatusName { get; set; }
        public int ReservationsCount { get; set; }
    }
}
