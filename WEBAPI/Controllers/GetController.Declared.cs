using Microsoft.AspNetCore.Http.Extensions;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// Members of GetController that its pieces use and none of them holds.
    /// </summary>
    public partial class GetController
    {
        /// <summary>
        /// The address of the request being served, written to the log with an error.
        /// </summary>
        private string _mURL
        {
            get { return Request.GetDisplayUrl(); }
        }
    }
}
