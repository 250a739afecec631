using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// One entry of the employees' activity log.
    /// </summary>
    public class ActivityDetails
    {
        public int Category { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public DateTime ActionDate { get; set; }
        public int Tag { get; set; }
        public string Description { get; set; }
    }
}
