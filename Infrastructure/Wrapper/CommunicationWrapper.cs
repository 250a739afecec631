using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;

namespace Wrapper
{
    /// <summary>
    /// Calls one of the company's web services: the route is appended to the service's address,
    /// bodies are sent and answers read as JSON.
    /// </summary>
    public class CommunicationWrapper
    {
        private static readonly HttpClient mClient = new HttpClient();
        private static Dictionary<string, string> mURLs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private APIs mApi;

        public CommunicationWrapper(APIs pApi)
        {
            mApi = pApi;
        }

        /// <summary>
        /// The address of each service by its name in APIs (the host's settings WebServices:&lt;name&gt;).
        /// </summary>
        public static void Configure(IDictionary<string, string> pURLs)
        {
            mURLs = new Dictionary<string, string>(pURLs, StringComparer.OrdinalIgnoreCase);
        }

        public T Get<T>(string pRoute)
        {
            return GetAsync<T>(pRoute).GetAwaiter().GetResult();
        }

        public async Task<T> GetAsync<T>(string pRoute)
        {
            using (HttpResponseMessage vResponse = await mClient.GetAsync(url(pRoute)).ConfigureAwait(false))
            {
                return await read<T>(vResponse).ConfigureAwait(false);
            }
        }

        public T Post<T>(string pRoute, object pBody = null)
        {
            return PostAsync<T>(pRoute, pBody).GetAwaiter().GetResult();
        }

        public async Task<T> PostAsync<T>(string pRoute, object pBody = null)
        {
            using (StringContent vContent = new StringContent(pBody == null ? "" : JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage vResponse = await mClient.PostAsync(url(pRoute), vContent).ConfigureAwait(false))
            {
                return await read<T>(vResponse).ConfigureAwait(false);
            }
        }

        private string url(string pRoute)
        {
            return ServiceURL(mApi.ToString(), pRoute);
        }

        /// <summary>
        /// The address of pRoute at the service pService (a name of APIs or another service that the
        /// settings WebServices:&lt;name&gt; name, such as Everlytic).
        /// </summary>
        public static string ServiceURL(string pService, string pRoute)
        {
            string vBase;
            if (!mURLs.TryGetValue(pService, out vBase) || string.IsNullOrEmpty(vBase))
            {
                throw new InvalidOperationException("No address for the web service " + pService + ": set WebServices:" + pService + " in the settings.");
            }
            return vBase.TrimEnd('/') + "/" + pRoute.TrimStart('/');
        }

        /// <summary>
        /// Sends pRequest (its content JSON) and reads the answer as T.
        /// </summary>
        internal static async Task<T> SendAsync<T>(HttpRequestMessage pRequest)
        {
            using (HttpResponseMessage vResponse = await mClient.SendAsync(pRequest).ConfigureAwait(false))
            {
                return await read<T>(vResponse).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The answer's JSON as T; an answer with no body is T's default.
        /// </summary>
        private static async Task<T> read<T>(HttpResponseMessage pResponse)
        {
            string vBody = await pResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!pResponse.IsSuccessStatusCode)
            {
                throw new HttpRequestException(pResponse.RequestMessage.RequestUri + " : " + (int)pResponse.StatusCode + " " + pResponse.ReasonPhrase + (string.IsNullOrEmpty(vBody) ? "" : "\n" + vBody));
            }
            return string.IsNullOrEmpty(vBody) ? default(T) : JsonConvert.DeserializeObject<T>(vBody);
        }
    }
}
