using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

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
        /// Sends the request and answers the response's text.
        /// </summary>
        public static string DoWebRequest(RequestStruct pRequest, bool pLogErrors)
        {
            throw new NotImplementedException();
        }
    }
}
