using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The venue's restaurant.
    /// </summary>
    public class SdlRestaurantModel
    {
    }
}
