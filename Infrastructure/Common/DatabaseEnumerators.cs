namespace Infrastructure.Common
{
    /// <summary>
    /// Numbers that the database stores for fixed types.
    /// </summary>
    public class DatabaseEnumerators
    {
        /// <summary>
        /// The account types that are patron and employee accounts (SdAccounts.AccountTypeID).
        /// </summary>
        public enum AccountTypes
        {
            Employee = 2,
            Patron = 7
        }

        /// <summary>
        /// Fixed products (SdTransactions.ProductID): 3 is the cancellation fee.
        /// </summary>
        public enum Products
        {
            Cancellation = 3
        }
    }
}
