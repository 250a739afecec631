using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A recipe: a product made from other products, with their costs.
    /// </summary>
    public struct RecipeStruct
    {
        public int RecipeID { get; set; }
        public string Name { get; set; }
        public int ProductTypeID { get; set; }
        public decimal CostPrice { get; set; }
        public List<RecipeProductDetails> Products { get; set; }
    }
}
