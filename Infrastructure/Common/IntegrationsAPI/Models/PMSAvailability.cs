using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Availability of a room type.
    /// </summary>
    public class PMSAvailability
    {
    }
}
