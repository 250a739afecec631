using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// The colours and fonts of a venue's booking pages.
    /// </summary>
    public class VenueTheme
    {
        /// <summary>
        /// The theme's fields as the web service gives them; no file here reads one, so they are
        /// handed on as they came.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
