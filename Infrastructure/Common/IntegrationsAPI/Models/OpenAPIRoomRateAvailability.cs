using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Availability and rates of a room type.
    /// </summary>
    public class OpenAPIRoomRateAvailability
    {
    }
}
