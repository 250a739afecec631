using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DebtorCommTrans
    {
        public decimal mAmount { get; set; }
        public DateTime mDate { get; set; }
        public DateTime mDatePaid { get; set; }
        public string mDescription { get; set; }
        public bool mIsPaid { get; set; }
    }
}
