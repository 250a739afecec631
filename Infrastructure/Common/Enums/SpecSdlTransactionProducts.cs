namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Products with a fixed ID.
    /// </summary>
    public enum SpecSdlTransactionProducts
    {
        TipPaidTo,
    }
}
