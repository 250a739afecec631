using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A payment or expense of an account with a part not allocated to an invoice.
    /// </summary>
    public class UnAllocatedPayExp
    {
        public int TransactionID { get; set; }
        public string CompanyName { get; set; }
        public DateTime DateCreated { get; set; }
        public string Comments { get; set; }
        public decimal UnallocatedAmount { get; set; }
    }
}
