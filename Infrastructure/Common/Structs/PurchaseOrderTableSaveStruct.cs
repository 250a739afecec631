/*
 * Carries one purchase order line as public fields: product, measurement, ordered and received
 * units, price, receiving time, employee, a cancel flag, remarks and a tax exclusion flag.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One line of a purchase order (SdlPurchaseOrderDetail).
    /// </summary>
    public struct PurchaseOrderTableSaveStruct
    {
        public int GoodsID;
        public string OrderNumber;
        public int ProductID;
        public int MeasurementID;
        /// <summary>
        /// UnitsOrdered and UnitsReceived are decimal, so fractional units can be stored.
        /// </summary>
        public decimal UnitsOrdered;
        public decimal UnitsReceived;
        public decimal PriceIncl;
        public DateTime DateTimeRecieved;
        public int EmployeeID;
        public bool IsCancelled;
        public string Remarks;
        public bool ExcludeTax;
    }
}
