namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product's goods on hand in a storage area.
    /// </summary>
    public class ProductGoodsOnHand
    {
        public int ProductID { get; set; }
        public int MasterProductID { get; set; }
        public string Name { get; set; }
        public int StorageAreaID { get; set; }
        public decimal BalanceAvail { get; set; }
        public decimal AverageCostPrice { get; set; }
    }
}
