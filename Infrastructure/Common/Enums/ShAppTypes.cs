using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum ShAppTypes
    {
        HRC_CASHIERING,
    }
}
