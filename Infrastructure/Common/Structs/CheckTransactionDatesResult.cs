using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Whether the transactions of a reservation fit its dates, with the messages.
    /// </summary>
    public struct CheckTransactionDatesResult
    {
        public List<string> Messages { get; set; }
        public bool Ok { get; set; }
    }
}
