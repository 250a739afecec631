namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a line on a debtor's statement.
    /// </summary>
    public enum TransType
    {
        Charge,
        Pay,
        Payment,
        Expense,
        Deposit,
        payment,
        expense
    }
}
