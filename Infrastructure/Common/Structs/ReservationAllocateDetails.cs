using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// What a payment of a reservation can be allocated to.
    /// </summary>
    public struct ReservationAllocateDetails
    {
        public List<DebtorCommTrans> DebtorCommisionsPaid { get; set; }
        public List<DebtorTrans> DebtorExpenses { get; set; }
        public List<DebtorInvoice> DebtorInvoices { get; set; }
        public List<DebtorTrans> DebtorPayments { get; set; }
        public bool IsStatement { get; set; }
        public List<DebtorTrans> PaymentAllocations { get; set; }
    }
}
