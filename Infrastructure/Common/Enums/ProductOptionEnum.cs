namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// What a product is sold as (SdlProducts.ProductOption).
    /// </summary>
    public enum ProductOptionEnum
    {
        Accommodation = 1
    }
}
