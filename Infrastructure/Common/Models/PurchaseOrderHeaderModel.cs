/*
 * Holds a purchase order header as public fields rather than properties. It covers the order
 * numbers, the capture and delivery times, tax, and the discount and delivery cost with their
 * tax-inclusion flags. It also holds the supplier and contact details, the totals and the storage
 * area.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The header of a purchase order (SdlPurchaseOrderHeader).
    /// </summary>
    public class PurchaseOrderHeaderModel
    {
        public string OrderNumber;
        public string InternalOrderNumber;
        public DateTime CaptureDateTime;
        public DateTime DeliveryDateTime;
        public decimal TaxPercentage;
        public decimal DiscountAmount;
        public bool DiscountInclTax;
        public decimal DeliveryCost;
        public bool DeliveryCostInclTax;
        public string VenueAccountName;
        public int SupplierID;
        public int SupplierContactID;
        public string SupplierContacTelNo;
        public string SupplierContacCellNo;
        public int UserID;
        /// <summary>
        /// This is an int, not a bool, and the class gives no meaning to its values.
        /// </summary>
        public int CompletedIndicator;
        public decimal TotalAmount;
        public decimal TotalTax;
        public int StorageAreaID;
        public decimal TotalOrderAmount;
    }
}
