using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// An agent's account on the online portal.
    /// </summary>
    public class AgentAccount
    {
    }
}
