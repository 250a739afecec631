using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum LevyRateTypes
    {
        DepartureLevy,
        Levy,
        TaxIncluded,
    }
}
