using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A property's details on a booking channel.
    /// </summary>
    public struct PropertyInfoStruct
    {
    }
}
