using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct InvoiceDetailsStruct
    {
        public decimal Charges { get; set; }
        public decimal Expenses { get; set; }
        public int InvoiceID { get; set; }
        public decimal Payments { get; set; }
        public decimal Total { get; set; }
    }
}
