namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The type of a product type, as stored in SdlProductTypes.ProductTypeType: 0 accommodation.
    /// </summary>
    public enum ProductType
    {
        Accommodation = 0,
        Extra,
        Inventory
    }
}
