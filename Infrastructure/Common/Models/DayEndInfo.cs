using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A day end.
    /// </summary>
    public class DayEndInfo
    {
        public int DayEndID { get; set; }
        public DateTime DayEndDate { get; set; }
    }
}
