namespace BelraBex
{
    /// <summary>
    /// The product types of the venue (SdlProductTypes).
    /// </summary>
    public class SdlProductTypes
    {
        /// <summary>
        /// The kind of a product type, as SdlProductTypes.ProductTypeType stores it: 1 the
        /// extras, whose stock items are counted (see ProductTypeTypes).
        /// </summary>
        public enum ProductType
        {
            Inventory = 1
        }
    }
}
