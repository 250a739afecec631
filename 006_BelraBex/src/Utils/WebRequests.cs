using System;
using Infrastructure.Common.Enums;

namespace BelraBex.Utils
{
    /// <summary>
    /// Web requests to outside services.
    /// </summary>
    public class WebRequests
    {
        /// <summary>
        /// A request: its method, address, credentials and the log type that its errors go to.
        /// </summary>
        public struct RequestStruct
        {
            public string Method;
            public string URL;
            public bool AuthorizeHeader;
            public string UserName;
            public string Password;
            public LordaliaLogType LogType;
        }

        /// <summary>
        /// Sends the request and returns the response's body.
        /// </summary>
        public static string DoWebRequest(RequestStruct pRequest, bool pLogErrors)
        {
            throw new NotImplementedException();
        }
    }
}
