namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types that the program itself books, by PaymentTypeID: 31 is the deposit account.
    /// </summary>
    public enum PaymentTypeClass
    {
        Deposit = 31
    }
}
