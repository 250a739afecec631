namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A debtor account (company, agent, tour operator, ...) as the cache lists it.
    /// </summary>
    public struct AccountsStruct
    {
        public int mAccountID;
        public int mAccountTypeID;
        public string mName;
        public bool mIsActive;
    }
}
