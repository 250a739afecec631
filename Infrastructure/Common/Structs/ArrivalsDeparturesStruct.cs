using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The arrivals and departures of one day on the dashboard.
    /// </summary>
    public class ArrivalsDeparturesStruct
    {
        public DateTime Date { get; set; }
        public int Arrivals { get; set; }
        public int Departures { get; set; }
    }
}
