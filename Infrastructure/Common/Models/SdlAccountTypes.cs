namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The account types of SdlAccountTypes.
    /// </summary>
    public class SdlAccountTypes
    {
        /// <summary>
        /// The account types that every venue has (SdAccounts.AccountTypeID): 2 the patrons', 7 the staff's.
        /// </summary>
        public enum DefaultTypeEnum
        {
            patron = 2,
            staff = 7
        }
    }
}
