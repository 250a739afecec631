using RestSharp;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Communication
{
    /// <summary>
    /// Calls a route of one property server's web API and hands back its answer.
    /// </summary>
    public interface ICommunicationWrapper
    {
        /// <summary>
        /// Sends pRoute, relative to the server's address, with no body.
        /// </summary>
        Task<T> WebApiCall<T>(string pRoute, Method pMethod);

        /// <summary>
        /// Sends pRoute, relative to the server's address, with pBody as its JSON body.
        /// </summary>
        Task<T> WebApiCall<T>(string pRoute, object pBody, Method pMethod);
    }
}
