using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One reservation summary of an agent account: its count and amount.
    /// </summary>
    public struct Function
    {
        public decimal mAmount { get; set; }
        public int mCount { get; set; }
        public string mDescription { get; set; }
        public functions mFunction { get; set; }
    }
}
