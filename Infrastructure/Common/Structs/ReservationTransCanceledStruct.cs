using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The transactions that were cancelled, with the message.
    /// </summary>
    public struct ReservationTransCanceledStruct
    {
        public bool Canceled { get; set; }
        public List<int> CanceledTransactionIDs { get; set; }
        public string Message { get; set; }
    }
}
