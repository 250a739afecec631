namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types, by PaymentTypeID.
    /// </summary>
    public enum payment_types_Enum
    {
        Refund = 3
    }
}
