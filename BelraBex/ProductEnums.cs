namespace BelraBex
{
    /// <summary>
    /// Product enumerations.
    /// </summary>
    public static class ProductEnums
    {
        /// <summary>
        /// The type of a product type, as stored in SdlProductTypes.ProductTypeType (see ProductType).
        /// </summary>
        public enum TypeType
        {
            AccomProduct = 0
        }
    }
}
