using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The details of a group reservation to copy to its members; those left empty are not copied.
    /// </summary>
    public class GroupDetailsSaveData
    {
        public DateTime? DateArrival { get; set; }
        public DateTime? DateDeparture { get; set; }
        public int? RateNameID { get; set; }
        public int? AgentID { get; set; }
        public int? OtherAccID { get; set; }
        public int? MarketCatID { get; set; }
        public string Remarks { get; set; }
    }
}
