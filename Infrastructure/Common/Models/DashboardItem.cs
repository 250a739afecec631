namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An item that the dashboard can show.
    /// </summary>
    public class DashboardItem
    {
        public int DashboardItemID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
