namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Moves the transactions of a reservation from one account to another.
    /// </summary>
    public struct TransferAccTransStruct
    {
        public int ResID;
        public int OldAccountID;
        public int NewAccountID;
        public int ActiveUserID;
    }
}
