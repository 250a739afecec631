namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The amount of a payment type put aside in a piggy bank at a cash-up.
    /// </summary>
    public class PaymentTypePiggyBank
    {
        public decimal TotalAmount { get; set; }
    }
}
