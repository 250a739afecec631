using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A language that the web offers.
    /// </summary>
    public class OnlineLanguageModel
    {
        /// <summary>
        /// The language's fields as the web service gives them; no file here reads one, so they are
        /// handed on as they came.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
