namespace BelraBex
{
    /// <summary>
    /// The kinds of a product's type.
    /// </summary>
    public class ProductTypes
    {
        /// <summary>
        /// Whether a type holds products.
        /// </summary>
        public enum Type
        {
            Product = 1
        }
    }
}
