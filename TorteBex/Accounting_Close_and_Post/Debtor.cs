namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// A debtor of an accounting export: the reservation or account and its balance.
    /// </summary>
    public class Debtor
    {
        public string Name { get; set; }
        public int ReservationID { get; set; }
        public int AccountID { get; set; }
        public decimal Balance { get; set; }
    }
}
