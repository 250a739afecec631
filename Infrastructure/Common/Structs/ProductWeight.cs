using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ProductWeight
    {
        public int WeightID { get; set; }
        public int AmountInMG { get; set; }
    }
}
