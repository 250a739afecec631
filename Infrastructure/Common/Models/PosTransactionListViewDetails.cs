namespace Infrastructure.Common.Models
{
    /// <summary>
    /// One line of a point-of-sale order as the till lists it.
    /// </summary>
    public class PosTransactionListViewDetails
    {
    }
}
