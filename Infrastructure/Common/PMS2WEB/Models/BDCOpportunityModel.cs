using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// An opportunity that a booking channel offers a property.
    /// </summary>
    public class BDCOpportunityModel
    {
    }
}
