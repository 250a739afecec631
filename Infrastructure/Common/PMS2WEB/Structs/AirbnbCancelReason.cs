using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A cancellation reason and its sub reasons.
    /// </summary>
    public struct AirbnbCancelReason
    {
        public string Reason;
        public List<string> SubReasons;
    }
}
