namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The housekeeping status of a room.
    /// </summary>
    public class SdhProductStatusModel
    {
        public string ProductStatusName { get; set; }
    }
}
