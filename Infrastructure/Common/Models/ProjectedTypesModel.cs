using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The room nights and rate of one group of the booking analysis in one period (a day, week or month).
    /// </summary>
    public class ProjectedTypesModel
    {
        public DateTime PeriodStart { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public int RoomNights { get; set; }
        public decimal Amount { get; set; }
    }
}
