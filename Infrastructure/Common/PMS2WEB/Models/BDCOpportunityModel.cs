using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// An opportunity that a booking channel offers a property.
    /// </summary>
    public class BDCOpportunityModel
    {
        /// <summary>
        /// The opportunity's fields as the channel's service gives them; no file here reads one, so
        /// they are handed on as they came.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
