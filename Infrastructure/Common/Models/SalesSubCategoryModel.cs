using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A sales sub category of products.
    /// </summary>
    public class SalesSubCategoryModel
    {
        public int SalesSubCategoryID { get; set; }
        public string Name { get; set; }
    }
}
