using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct TransactionsVerifyStruct
    {
        public DateTime pEndDate { get; set; }
        public bool pExpenses { get; set; }
        public bool pPayments { get; set; }
        public DateTime pStartDate { get; set; }
        public bool pVerifyZeroValueAccom { get; set; }
    }
}
