using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A lookup list of the venue, by its code (such as "FACP"), and its entries.
    /// </summary>
    public class GarletorLookup
    {
        public List<SdlLookupElement> Items { get; set; }
    }
}
