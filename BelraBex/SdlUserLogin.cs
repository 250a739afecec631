using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// The logins of users.
    /// </summary>
    public class SdlUserLogin
    {
        /// <summary>
        /// Logs the user out of the application: closes the user's open logins of it (SdUserLogins);
        /// false when the user had none open.
        /// </summary>
        public static async Task<bool> LogOut(int pCurrentUserID, ShAppTypes pAppType)
        {
            return await SdhQuery.Execute("UPDATE SdUserLogins SET DateLogout = @DateLogout WHERE UserID = @UserID AND AppType = @AppType AND DateLogout IS NULL",
                "@DateLogout", Methods.GetCurrentDateTime(), "@UserID", pCurrentUserID, "@AppType", (int)pAppType) > 0;
        }
    }
}
