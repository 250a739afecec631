namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An amount that a user counted at a cash-up, by payment type.
    /// </summary>
    public class UserCashupPayments
    {
        public int PaymentTypeID { get; set; }
        public decimal Amount { get; set; }
    }
}
