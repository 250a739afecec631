namespace BelraBex.ESD.Malawi
{
    /// <summary>
    /// The buyer's invoice type for the Malawi fiscal device. The numbers match the BuyerInvoiceType
    /// stored on accounts and contacts: 2 and 3 are the tax-zero types, 1 and below the normal one.
    /// </summary>
    public enum BuyerInvoiceType
    {
        Normal = 1,
        TaxZero = 2,
        TaxZeroENotPaid = 3
    }
}
