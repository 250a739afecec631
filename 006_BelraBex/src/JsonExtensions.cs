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
            throw new NotImplementedException();
        }

        /// <summary>
        /// The token as an array.
        /// </summary>
        public static JArray GetArray(this JToken pToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the token is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken pToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the array is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty(this JArray pArray)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the object is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty(this JObject pObject)
        {
            throw new NotImplementedException();
        }
    }
}
