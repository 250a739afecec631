namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock storage area of the venue.
    /// </summary>
    public class StorageAreaModel
    {
        public int AreaID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
