using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum SpecSdlTransactionExpenseTypes
    {
        Credit08,
        TipPaidTo,
    }
}
