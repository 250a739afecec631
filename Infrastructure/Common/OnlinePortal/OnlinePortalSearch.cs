using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// A search of the online portal.
    /// </summary>
    public class OnlinePortalSearch
    {
    }
}
