namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The type of a product type, as stored in SdlProductTypes.ProductTypeType.
    /// </summary>
    public enum ProductTypeTypes
    {
        None,
        POS,
    }
}
