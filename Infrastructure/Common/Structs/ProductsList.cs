namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A product as the product list shows it: its category names and what it may be used for.
    /// </summary>
    public struct ProductsList
    {
        public int ProductID { get; set; }
        public int MasterProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CategoryName { get; set; }
        public string SubCategoryName { get; set; }
        public bool Sell { get; set; }
        public bool Purchase { get; set; }
        public bool Issue { get; set; }
        public bool Stock { get; set; }
        public bool Bulk { get; set; }
        public bool Recipe { get; set; }
        public bool IsSmallProduct { get; set; }
        public bool IsActive { get; set; }
    }
}
