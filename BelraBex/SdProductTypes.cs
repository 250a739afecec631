namespace BelraBex
{
    /// <summary>
    /// The kinds of product type (SdlProductTypes.ProductTypeType), with the numbers of
    /// ProductTypeTypes.
    /// </summary>
    public enum SdProductTypes
    {
        Accommodation = 0,
        Extra = 1,
        Conference = 2
    }
}
