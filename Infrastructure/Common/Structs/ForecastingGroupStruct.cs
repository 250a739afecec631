using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One reservation of a group, as the group forecast report lists it.
    /// </summary>
    public struct ForecastingGroupStruct
    {
        public int Folio;
        public int GroupID;
        public string GroupName;
        public string BookedBy;
        public string Paymentresposibility;
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public short Adults;
        public short children;
        public string Remarks;
        public decimal BalanceGuest;
        public decimal BalanceCompany;
        public decimal TotOutstanding;
    }
}
