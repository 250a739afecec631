/*
 * Holds one product row for the web services as plain auto-properties. It carries both ProductID
 * and PMSProductID, and both ProductTypeID and the Type text, and nothing keeps either pair in
 * step.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A product as the web services keep it.
    /// </summary>
    public class OnlineProductModel
    {
        public int ProductTypeID { get; set; }
        public int PMSProductID { get; set; }
        public int ProductID { get; set; }
        public bool ChargeOnArrival { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public bool DisplayOnWeb { get; set; }
        public int MaxQuantity { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Price is a decimal with no range check.
        /// </summary>
        public decimal Price { get; set; }
        public int SalesCategoryID { get; set; }
        public int SalesSubCategoryID { get; set; }
        /// <summary>
        /// ImagesLoaded stays null unless it is assigned.
        /// </summary>
        public List<int> ImagesLoaded { get; set; }
    }
}
