using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The rights of the users.
    /// </summary>
    public class SdhUserSecurity
    {
        /// <summary>
        /// Whether the user pUserID may run the function pFunctionID.
        /// </summary>
        public static async Task<bool> UserMayExecute(int pUserID, int pFunctionID)
        {
            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM SxUserAppSecurity WITH (NOLOCK) WHERE UserID = @UserID AND AppSecurityID = @AppSecurityID", DB, null,
                    "@UserID", pUserID, "@AppSecurityID", pFunctionID)) > 0;
            }
        }
    }
}
