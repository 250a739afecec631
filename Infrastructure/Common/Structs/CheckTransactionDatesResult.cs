using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CheckTransactionDatesResult
    {
        public List<string> Messages { get; set; }
        public bool Ok { get; set; }
    }
}
