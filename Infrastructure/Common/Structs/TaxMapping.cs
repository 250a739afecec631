using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A tax of the venue and the code that the accounting system knows it by.
    /// </summary>
    public struct TaxMapping
    {
        public int TaxID;
        public string Name;
        public double Percentage;
        public long InternalID;
        public string InternalCode;
        public bool IsActive;
        public bool IsAccommodation;
        public bool IsLongStay;
        public bool IsPurchases;
        public bool IsExpenses;
    }
}
