using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Sends e-mail through the venue's mail server.
    /// </summary>
    public class SdlMapiEmail
    {
        /// <summary>
        /// Sends pEmail; false when it could not be sent.
        /// </summary>
        public static async Task<bool> SendServer(Email pEmail)
        {
            throw new NotImplementedException();
        }
    }
}
