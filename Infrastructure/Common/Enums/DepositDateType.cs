using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum DepositDateType
    {
        ArrivalDate,
        CreateDate,
        FirstAccomEntry,
    }
}
