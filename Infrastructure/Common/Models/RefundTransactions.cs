namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A payment that can be, or was, refunded.
    /// </summary>
    public class RefundTransactions
    {
    }
}
