/*
 * Holds one stock-loss record as plain auto-properties with no checks, so any ID left unset reads
 * 0 and Reason reads null.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// Stock lost on a cancelled sale.
    /// </summary>
    public class StockLossModel
    {
        public int PosTabID { get; set; }
        public int ProductID { get; set; }
        public decimal Quantity { get; set; }
        public string Reason { get; set; }
        public int SalesDepartmentID { get; set; }
        public int StorageAreaID { get; set; }
        public int TransactionID { get; set; }
    }
}
