using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct TransactionsVerifyStruct
    {
        public DateTime pEndDate { get; set; }
        public object pExpenses { get; set; }
        public object pPayments { get; set; }
        public DateTime pStartDate { get; set; }
        public object pVerifyZeroValueAccom { get; set; }
    }
}
