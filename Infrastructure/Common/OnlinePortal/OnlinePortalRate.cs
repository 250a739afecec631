using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// A rate shown on the online portal.
    /// </summary>
    public class OnlinePortalRate
    {
        public int RateNameID { get; set; }
    }
}
