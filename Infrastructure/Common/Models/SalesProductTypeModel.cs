using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A sales product type (sales category) of the venue.
    /// </summary>
    public class SalesProductTypeModel
    {
        public int SalesProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
    }
}
