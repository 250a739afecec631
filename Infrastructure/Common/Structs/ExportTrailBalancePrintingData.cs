using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The trial balance of a day end with the rows below each line, as it is printed.
    /// </summary>
    public class ExportTrailBalancePrintingData
    {
        public TrailBalanceModel itemData { get; set; }
        public List<List<TrailBalanceRow>> SubItemData { get; set; }
    }
}
