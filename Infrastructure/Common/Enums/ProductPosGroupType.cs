namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How the POS groups products, as SdlProductTypes.ProductTypeType stores it: a category is a
    /// product type of the POS kind (ProductTypeTypes.POS).
    /// </summary>
    public enum ProductPosGroupType
    {
        Category = (int)ProductTypeTypes.POS
    }
}
