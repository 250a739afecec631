using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A transaction of a point of sale day end, as listed for the day end and its VAT Z figures.
    /// </summary>
    public class DayEndTransactionModel
    {
        public int No;
        public DateTime Date;
        public string Description;
        public decimal Total;
        public string PaymentRef;
        public int WaiterID;
        public string Waiter;
        public string Type;
        public string SaleType;
        public string TransactionType;
        public bool ViewAudit;
        public int TransactionID;
        public DateTime Created;
        public string Code;
        public DateTime Effective;
        public int VenueID;
        public int ReservationID;
        public int GuestID;
        public string Currency;
        public decimal AmountExcl;
        public decimal Tax;
        public decimal Amount;
        public string PaymentType;
        public string ProductName;
    }
}
