namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types, by PaymentTypeID: 25 is the refund (see FixPaymentType).
    /// </summary>
    public enum payment_types_Enum
    {
        Refund = 25
    }
}
