using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A rate row chosen for upload to a channel.
    /// </summary>
    public struct RatesSetup
    {
    }
}
