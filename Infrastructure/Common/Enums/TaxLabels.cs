using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum TaxLabels
    {
        A,
        ExemptZeroRate,
        T,
        X,
    }
}
