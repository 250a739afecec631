namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The account types of SdlAccountTypes.
    /// </summary>
    public class SdlAccountTypes
    {
        /// <summary>
        /// The account types that every venue has (SdAccounts.AccountTypeID): 2 the staff's, 7 the patrons'.
        /// </summary>
        public enum DefaultTypeEnum
        {
            staff = 2,
            patron = 7
        }
    }
}
