namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The type of a product type, as stored in SdlProductTypes.ProductTypeType: 0 accommodation, 1 extras
    /// (stock items among them), 2 conference.
    /// </summary>
    public enum ProductType
    {
        Accommodation = 0,
        Extra = 1,
        Inventory = 1
    }
}
