using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The rooms sold of one day out of the rooms there are, and the occupancy in percent.
    /// </summary>
    public class OccupancyAnalysisModel
    {
        public DateTime Date { get; set; }
        public int Rooms { get; set; }
        public int RoomsSold { get; set; }
        public decimal Occupancy { get; set; }
    }
}
