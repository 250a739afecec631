using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReservationTransCanceledStruct
    {
        public bool Canceled { get; set; }
        public List<int> CanceledTransactionIDs { get; set; }
        public string Message { get; set; }
    }
}
