using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product type with its main and sub categories.
    /// </summary>
    public class ProductCategories
    {
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }

        /// <summary>
        /// The further categories of the product.
        /// </summary>
        public List<SdhProductTypeModel> Categories { get; set; }
    }
}
