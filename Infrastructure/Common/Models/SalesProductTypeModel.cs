using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A sales category of products.
    /// </summary>
    public class SalesProductTypeModel
    {
        public int SalesProductTypeID { get; set; }
        public string Name { get; set; }
    }
}
