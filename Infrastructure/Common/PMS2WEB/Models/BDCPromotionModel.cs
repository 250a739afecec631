using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A promotion on a booking channel.
    /// </summary>
    public class BDCPromotionModel
    {
    }
}
