using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A day end with the revenue that its budget is set against.
    /// </summary>
    public class RevenueBudgetsDayEnds
    {
        public int SalesReconID { get; set; }
        public DateTime SalesReconDate { get; set; }
        public decimal TotalSales { get; set; }
        public decimal Revenue { get; set; }
    }
}
