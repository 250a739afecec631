/*
 * Holds one product's data as plain settable properties with no logic of its own: price and cost,
 * up to four image IDs, a main category and subcategory plus four more of each, flags for stock,
 * recipe, tax and visibility, and lists of storage areas and selling options. Numeric IDs start at
 * 0 and both lists start as null until a caller assigns them.
 */
using System.Collections.Generic;
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product of the venue.
    /// </summary>
    public class SdhProductModel
    {
        public int MealCategoryID { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// The four image slots are separate properties rather than a list, and an unused slot
        /// stays at 0.
        /// </summary>
        public int Image1ID { get; set; }
        public int Image2ID { get; set; }
        public int Image3ID { get; set; }
        public int Image4ID { get; set; }
        public string Description { get; set; }
        public bool IsSmallProduct { get; set; }
        public int MasterProductID { get; set; }
        public int MeasurementTypeID { get; set; }
        public string Name { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public decimal SalesQuantity { get; set; }
        public int SubCategoryID { get; set; }
        public bool IsActive { get; set; }
        public bool IsRecipe { get; set; }
        public bool IsStockItem { get; set; }
        public bool IsBulkProduct { get; set; }
        public bool IsTaxable { get; set; }
        public bool NeverSold { get; set; }
        public decimal CostPrice { get; set; }
        public decimal ReOrderLevel { get; set; }
        public int SmallUnitsProductID { get; set; }
        public int CategoryID2 { get; set; }
        public int CategoryID3 { get; set; }
        public int CategoryID4 { get; set; }
        public int CategoryID5 { get; set; }
        public int SubCategoryID2 { get; set; }
        public int SubCategoryID3 { get; set; }
        public int SubCategoryID4 { get; set; }
        public int SubCategoryID5 { get; set; }
        public bool IsHidden { get; set; }
        public int DisplaySequence { get; set; }
        public string BarCode { get; set; }
        public decimal ProfitMargin { get; set; }
        /// <summary>
        /// StorageAreas holds IDs as ints and is null on a new instance, so check it before
        /// iterating.
        /// </summary>
        public List<int> StorageAreas { get; set; }
        public List<SellingOptionsModel> SellingOptions { get; set; }
    }
}
