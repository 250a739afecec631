using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A debtor payment or expense with the part of it not yet allocated.
    /// </summary>
    public struct DebtorsUnallocatedStruct
    {
        public int TransactionID;
        public string CompanyName;
        public DateTime BankDate;
        public DateTime DateEffective;
        public DateTime DateCreated;
        public string Comments;
        public decimal TotalAmountReceived;
        public decimal UnallocatedAmount;
    }
}
