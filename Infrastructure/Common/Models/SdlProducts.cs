namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The products of SdlProducts.
    /// </summary>
    public class SdlProducts
    {
        /// <summary>
        /// Fixed products (SdTransactions.ProductID): 2 is the deposit.
        /// </summary>
        public enum SdlProductsEnum
        {
            Deposit = 2
        }
    }
}
