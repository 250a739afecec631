using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models.SdlReportModels
{
    /// <summary>
    /// The options that the user chose for a revenue report.
    /// </summary>
    public class ReportParams
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<TypeStruct> ProductTypes { get; set; }
        public bool InclGhostRooms { get; set; }
        public bool InclComplimentaryTypes { get; set; }
        public bool InclHourlyRooms { get; set; }
        public bool ShowAmountsVatIncl { get; set; }
    }
}
