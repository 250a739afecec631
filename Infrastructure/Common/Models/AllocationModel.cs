namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An allocation of products to an account.
    /// </summary>
    public class AllocationModel
    {
    }
}
