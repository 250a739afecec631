using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhProductTypeModel
    {
        public ProductTypeTypes ProductTypeType { get; set; }
    }
}
