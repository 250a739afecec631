using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A virtual credit card sent with a channel booking.
    /// </summary>
    public struct VirtualCard
    {
        /// <summary>
        /// The card's fields as the web service gives them; no file here reads one, so they are
        /// handed on as they came.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }
}
