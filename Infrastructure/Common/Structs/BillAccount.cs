using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct BillAccount
    {
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public string DisplayText { get; set; }
    }
}
