using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A promotion on a booking channel.
    /// </summary>
    public class BDCPromotionModel
    {
        /// <summary>
        /// The promotion's fields as the channel's service gives them; no file here reads one, so they
        /// are handed on as they came.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
