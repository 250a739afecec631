using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct RecipeProductDetails
    {
        public decimal CostPrice { get; set; }
        public int ProductId { get; set; }
        public decimal Qty { get; set; }
    }
}
