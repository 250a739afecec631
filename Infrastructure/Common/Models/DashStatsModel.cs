namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The figures of a date range or a day end at the top of the dashboard.
    /// </summary>
    public class DashStatsModel
    {
        public int Arrivals { get; set; }
        public int Departures { get; set; }
        public int InHouse { get; set; }
        public decimal Occupancy { get; set; }
        public decimal Revenue { get; set; }
        public decimal ADR { get; set; }
        public decimal RevPAR { get; set; }
    }
}
