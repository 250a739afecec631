using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A detail line of a goods received or returned voucher.
    /// </summary>
    public struct DetailsStruct
    {
        public int GoodsID;
        public string OrderNumber;
        public int ProductID;
        public int MeasurementID;
        public decimal UnitPrice;
        public decimal UnitsReceived;
        public decimal UnitsReturned;
        public decimal Discount;
        public double TaxPercentage;
        public decimal TotalGoodsOnHand;
        public int TotalUnits;
        public DateTime DateTimeRecieved;
        public bool IsGeneralExpense;
    }
}
