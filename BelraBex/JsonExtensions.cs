using System;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    /// <summary>
    /// Reading values of JSON tokens.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// The token's value as the given type.
        /// </summary>
        public static T GetValue<T>(this JToken pToken)
        {
            return pToken.IsNullOrEmpty() ? default(T) : pToken.ToObject<T>();
        }

        /// <summary>
        /// The token as an array.
        /// </summary>
        public static JArray GetArray(this JToken pToken)
        {
            return pToken.IsNullOrEmpty() ? new JArray() : (JArray)pToken;
        }

        /// <summary>
        /// Whether the token is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken pToken)
        {
            return pToken == null || pToken.Type == JTokenType.Null || pToken.Type == JTokenType.Undefined
                || (pToken.Type == JTokenType.String && string.IsNullOrEmpty((string)pToken))
                || (pToken.HasValues == false && (pToken.Type == JTokenType.Array || pToken.Type == JTokenType.Object));
        }

        /// <summary>
        /// Whether the array is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty(this JArray pArray)
        {
            return pArray == null || pArray.Count == 0;
        }

        /// <summary>
        /// Whether the object is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty(this JObject pObject)
        {
            return pObject == null || pObject.Count == 0;
        }
    }
}
