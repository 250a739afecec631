namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Where a transaction was made.
    /// </summary>
    public enum TransactionSource
    {
        NONE = 0
    }
}
