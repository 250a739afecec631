/*
 * Holds one rate name row for the web services as plain auto-properties. The boolean flags are
 * independent, so nothing stops IsPackageInclusive from being true while IsPackage is false.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A rate name as the web services keep it.
    /// </summary>
    public class OnlineRateNameModel
    {
        public int RateNameID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsMonthRate { get; set; }
        public bool IsInternet { get; set; }
        public bool IsPackage { get; set; }
        public bool HasChanged { get; set; }
        public bool IsActive { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public bool ConfOnlyRate { get; set; }
        public bool IsPackageInclusive { get; set; }
    }
}
