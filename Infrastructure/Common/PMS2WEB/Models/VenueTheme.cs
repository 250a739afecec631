using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// The colours and fonts of a venue's booking pages.
    /// </summary>
    public class VenueTheme
    {
    }
}
