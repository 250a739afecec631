namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A location (area) of the venue that rooms belong to.
    /// </summary>
    public class Location
    {
        public int LocationID { get; set; }
        public string Name { get; set; }
    }
}
