/*
 * One verification line as auto-properties on a mutable struct. StatusID and Status are held
 * apart, with no check that they agree.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A line of the transaction verification list.
    /// </summary>
    public struct VerifyTransactionsStruct
    {
        /// <summary>
        /// The member keeps its name as written and holds a decimal amount.
        /// </summary>
        public decimal AmountDuo { get; set; }
        public string DebtorName { get; set; }
        public int ReservationID { get; set; }
        public string ReservationType { get; set; }
        /// <summary>
        /// Reservations is a count kept separate from ReservationID.
        /// </summary>
        public int Reservations { get; set; }
        public string Status { get; set; }
        public int StatusID { get; set; }
    }
}
