namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A point-of-sale table (tab).
    /// </summary>
    public class SdhPosTabModel
    {
        public int PosTabID { get; set; }
        public string Name { get; set; }
        public bool Closed { get; set; }
        public bool IsDeleted { get; set; }
    }
}
