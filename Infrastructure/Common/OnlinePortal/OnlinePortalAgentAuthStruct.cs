using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// An agent's sign-in to the online portal.
    /// </summary>
    public struct OnlinePortalAgentAuthStruct
    {
    }
}
