namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product of a recipe, with its quantity and cost.
    /// </summary>
    public struct RecipeProductDetails
    {
        public decimal CostPrice { get; set; }
        public int ProductId { get; set; }
        public decimal Qty { get; set; }
        public decimal Units { get; set; }
    }
}
