namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// What a product is sold as, as its type's SdlProductTypes.ProductTypeType stores it: 0
    /// accommodation (the sales recon splits products by it; see ProductTypeTypes).
    /// </summary>
    public enum ProductOptionEnum
    {
        Accommodation = 0
    }
}
