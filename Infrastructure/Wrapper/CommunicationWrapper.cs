using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

namespace Wrapper
{
    /// <summary>
    /// Calls one of the company's web services: the route is appended to the service's address,
    /// bodies are sent and answers read as JSON.
    /// </summary>
    public class CommunicationWrapper
    {
        private APIs mApi;

        public CommunicationWrapper(APIs pApi)
        {
            mApi = pApi;
        }

        public T Get<T>(string pRoute)
        {
            throw new NotImplementedException();
        }

        public Task<T> GetAsync<T>(string pRoute)
        {
            throw new NotImplementedException();
        }

        public T Post<T>(string pRoute, object pBody = null)
        {
            throw new NotImplementedException();
        }

        public Task<T> PostAsync<T>(string pRoute, object pBody = null)
        {
            throw new NotImplementedException();
        }
    }
}
