namespace BelraBex
{
    /// <summary>
    /// The kinds of a product's type.
    /// </summary>
    public class ProductTypes
    {
        /// <summary>
        /// Whether a type holds products: the ProductTypeType (0) whose GL lines the exports mark
        /// as accommodation.
        /// </summary>
        public enum Type
        {
            Product = 0
        }
    }
}
