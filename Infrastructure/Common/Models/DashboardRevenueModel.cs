using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The revenue summary of the dashboard: the revenue of each product type from StartDate to
    /// EndDate, gross (with tax) or net, and their total.
    /// </summary>
    public class DashboardRevenueModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Gross { get; set; }
        public decimal Total { get; set; }
        public List<DashboardRevenueItem> Items { get; set; } = new List<DashboardRevenueItem>();
    }

    /// <summary>
    /// The revenue of one product type in the dashboard's revenue summary.
    /// </summary>
    public class DashboardRevenueItem
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
