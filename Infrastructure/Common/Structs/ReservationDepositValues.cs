using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The deposit of a reservation: its amount, percentage and due date.
    /// </summary>
    public struct ReservationDepositValues
    {
        public bool CustomDeposit { get; set; }
        public decimal DepositAmount { get; set; }
        public DateTime DepositDate { get; set; }
        public int DepositDateType { get; set; }
        public int DepositNoDays { get; set; }
        public float DepositPercentage { get; set; }
        public int ReservationID { get; set; }
        public int VenueID { get; set; }
    }
}
