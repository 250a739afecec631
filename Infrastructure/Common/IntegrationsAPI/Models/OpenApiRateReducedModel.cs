using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// A rate of a room type on one day.
    /// </summary>
    public class OpenApiRateReducedModel
    {
    }
}
