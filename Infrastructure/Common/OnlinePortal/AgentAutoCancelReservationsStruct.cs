using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// A reservation that an agent's auto-cancel applies to.
    /// </summary>
    public struct AgentAutoCancelReservationsStruct
    {
    }
}
