using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// Commission settings of a channel.
    /// </summary>
    public struct SaveCommsStruct
    {
    }
}
