using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A commission line of a debtor's statement.
    /// </summary>
    public struct DebtorCommTrans
    {
        public decimal mAmount { get; set; }
        public DateTime mDate { get; set; }
        public DateTime mDatePaid { get; set; }
        public string mDescription { get; set; }
        public bool mIsPaid { get; set; }
    }
}
