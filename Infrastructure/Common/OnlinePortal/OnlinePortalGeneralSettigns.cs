using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// The online portal's general settings.
    /// </summary>
    public class OnlinePortalGeneralSettigns
    {
        public int OnlinePortalRateID { get; set; }
    }
}
