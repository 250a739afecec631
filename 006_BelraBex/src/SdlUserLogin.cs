using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// The logins of users.
    /// </summary>
    public class SdlUserLogin
    {
        /// <summary>
        /// Logs the user out of the application.
        /// </summary>
        public static Task<bool> LogOut(int pCurrentUserID, ShAppTypes pAppType)
        {
            throw new NotImplementedException();
        }
    }
}
