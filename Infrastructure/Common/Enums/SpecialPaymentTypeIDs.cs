using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Enums
{
    public enum SpecialPaymentTypeIDs
    {
        NegativePayment_OnlyInternally,
        RetainedCredit,
        RoomingList,
    }
}
