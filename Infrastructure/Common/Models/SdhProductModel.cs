using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhProductModel
    {
        public string Description { get; set; }
        public bool IsSmallProduct { get; set; }
        public int MasterProductID { get; set; }
        public int MeasurementTypeID { get; set; }
        public string Name { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public decimal SalesQuantity { get; set; }
        public int SubCategoryID { get; set; }
    }
}
