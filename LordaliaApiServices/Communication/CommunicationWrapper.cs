using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Communication
{
    /// <summary>
    /// Calls one property server's web API at the address it is given, sending its custom headers
    /// (x-VenueID) with every request. Bodies and answers are JSON, as the property server writes
    /// them; an answer that is not a success throws with the server's answer as the message.
    /// </summary>
    public class CommunicationWrapper : ICommunicationWrapper
    {
        #region Fields

        private IHttpClientFactory mHttpClientFactory;
        private string mApiUrl;
        private int mVenueID;
        private Dictionary<string, string> mCustomHeaders;

        #endregion

        public CommunicationWrapper(IHttpClientFactory pHttpClientFactory, string pApiUrl, int pVenueID, Dictionary<string, string> pCustomHeaders)
        {
            mHttpClientFactory = pHttpClientFactory;
            mApiUrl = pApiUrl;
            mVenueID = pVenueID;
            mCustomHeaders = pCustomHeaders;
        }

        #region Calls

        public Task<T> WebApiCall<T>(string pRoute, Method pMethod)
        {
            return WebApiCall<T>(pRoute, null, pMethod);
        }

        public async Task<T> WebApiCall<T>(string pRoute, object pBody, Method pMethod)
        {
            using (RestClient client = new RestClient(mHttpClientFactory.CreateClient(), new RestClientOptions(mApiUrl), true))
            {
                RestRequest request = new RestRequest(pRoute, pMethod);
                if (mCustomHeaders != null)
                {
                    foreach (KeyValuePair<string, string> header in mCustomHeaders)
                    {
                        request.AddHeader(header.Key, header.Value);
                    }
                }
                if (pBody != null)
                {
                    request.AddStringBody(JsonConvert.SerializeObject(pBody), ContentType.Json);
                }

                RestResponse response = await client.ExecuteAsync(request);
                if (!response.IsSuccessful)
                {
                    throw new Exception(string.IsNullOrEmpty(response.Content) ? response.ErrorMessage ?? response.StatusCode.ToString() : response.Content, response.ErrorException);
                }
                if (string.IsNullOrEmpty(response.Content)) return default(T);
                // The server writes a string answer as plain text, everything else as JSON.
                if (typeof(T) == typeof(string) && response.ContentType != null && response.ContentType.StartsWith("text/plain")) return (T)(object)response.Content;
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
        }

        #endregion

        /// <summary>
        /// An exception as it travels in JSON: the exception filter copies a thrown exception into
        /// it and answers with it.
        /// </summary>
        public class LordaliaException
        {
            public string Message { get; set; }

            public LordaliaException InnerException { get; set; }
        }
    }
}
