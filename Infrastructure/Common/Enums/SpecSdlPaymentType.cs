namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types with a fixed ID.
    /// </summary>
    public enum SpecSdlPaymentType
    {
        CreditNotePayment,
    }
}
