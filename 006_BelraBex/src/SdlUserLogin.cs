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
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UPDATE SdUserLogins SET DateLogout = @DateLogout WHERE UserID = @UserID AND AppType = @AppType AND DateLogout IS NULL");
                DB.AddParameter("@DateLogout", DbType.DateTime, Methods.GetCurrentDateTime());
                DB.AddParameter("@UserID", DbType.Int32, pCurrentUserID);
                DB.AddParameter("@AppType", DbType.Int32, (int)pAppType);
                return await DB.ExecuteNonQuery() > 0;
            }
        }
    }
}
