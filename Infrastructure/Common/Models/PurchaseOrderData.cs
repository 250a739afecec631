using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A purchase order to save: its header and its lines.
    /// </summary>
    public class PurchaseOrderData
    {
        public string OrderNumber;
        public PurchaseOrderHeaderModel Header;
        public List<PurchaseOrderTableSaveStruct> Details;
    }
}
