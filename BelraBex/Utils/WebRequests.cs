using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Logging;

namespace BelraBex.Utils
{
    /// <summary>
    /// Web requests to outside services.
    /// </summary>
    public class WebRequests
    {
        /// <summary>
        /// A header sent with a request besides the usual ones.
        /// </summary>
        public struct ExtraHeader
        {
            public string Name;
            public string Value;
        }

        /// <summary>
        /// What a request sends and how: its address, method, credentials, content types and
        /// headers, and the log type that its failures are logged under.
        /// </summary>
        public struct RequestStruct
        {
            public string URL;
            public string Method;
            public bool AuthorizeHeader;
            public string UserName;
            public string Password;
            public string ContentType;
            public string Accept;
            public LordaliaLogType LogType;
            public List<ExtraHeader> ExtraHeaders;
        }

        /// <summary>
        /// Sends the request and answers the response's text. A failed request answers the text of
        /// the error (the service's answer, else the fault's message), logged under the request's
        /// log type when pLogErrors.
        /// </summary>
        public static string DoWebRequest(RequestStruct pRequest, bool pLogErrors)
        {
            try
            {
                using (HttpRequestMessage vRequest = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(pRequest.Method) ? "GET" : pRequest.Method), pRequest.URL))
                {
                    if (pRequest.AuthorizeHeader)
                    {
                        vRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(pRequest.UserName + ":" + pRequest.Password)));
                    }
                    if (!string.IsNullOrEmpty(pRequest.Accept))
                    {
                        vRequest.Headers.Accept.ParseAdd(pRequest.Accept);
                    }
                    if (!string.IsNullOrEmpty(pRequest.ContentType))
                    {
                        vRequest.Content = new StringContent("", Encoding.UTF8);
                        vRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(pRequest.ContentType);
                    }
                    foreach (ExtraHeader vHeader in pRequest.ExtraHeaders ?? new List<ExtraHeader>())
                    {
                        vRequest.Headers.TryAddWithoutValidation(vHeader.Name, vHeader.Value);
                    }

                    using (HttpResponseMessage vResponse = mClient.Send(vRequest))
                    {
                        string vText = vResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (!vResponse.IsSuccessStatusCode && pLogErrors)
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue?.VenueID ?? -1, pRequest.LogType, pRequest.Method + " " + pRequest.URL + " : " + (int)vResponse.StatusCode + " " + vResponse.ReasonPhrase + " " + vText);
                        }
                        return vResponse.IsSuccessStatusCode || !string.IsNullOrEmpty(vText) ? vText : (int)vResponse.StatusCode + " " + vResponse.ReasonPhrase;
                    }
                }
            }
            catch (Exception vError) when (vError is HttpRequestException || vError is TaskCanceledException || vError is UriFormatException)
            {
                if (pLogErrors)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue?.VenueID ?? -1, pRequest.LogType, pRequest.Method + " " + pRequest.URL, vError);
                }
                return vError.Message;
            }
        }

        private static readonly HttpClient mClient = new HttpClient();
    }
}
