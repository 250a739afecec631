using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product type (category).
    /// </summary>
    public class SdhProductTypeModel
    {
        public ProductTypeTypes ProductTypeType { get; set; }
    }
}
