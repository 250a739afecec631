using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A special as the web services keep it.
    /// </summary>
    public class OnlineSpecialModel
    {
        public int SpecialID { get; set; }
        public string Description { get; set; }
    }
}
