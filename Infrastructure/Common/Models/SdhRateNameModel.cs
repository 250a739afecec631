using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A rate name.
    /// </summary>
    public class SdhRateNameModel
    {
        public int RateNameID { get; set; }
        public string Name { get; set; }
        public List<int> ProductIDs { get; set; }
    }
}
