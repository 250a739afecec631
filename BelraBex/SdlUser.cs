using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The users of the program.
    /// </summary>
    public class SdlUser
    {
        private const string cSelect = "SELECT UserID,FirstName,LastName,Username FROM SdUsers WITH (NOLOCK)";

        /// <summary>
        /// The name that a user is shown by.
        /// </summary>
        public static string UserDisplayName(int pUserID)
        {
            SdlUserModel user = Load(pUserID).Result;
            return string.IsNullOrWhiteSpace(user.FullName) ? user.Name : user.FullName;
        }

        /// <summary>
        /// The first and last name of the user pUserID.
        /// </summary>
        public static string GetUserFirstLastName(int pUserID)
        {
            return Load(pUserID).Result.FullName;
        }

        /// <summary>
        /// The user pUserID from SdUsers; a model with only the ID when no row holds it.
        /// </summary>
        public static Task<SdlUserModel> Load(int pUserID)
        {
            return SdhQuery.First(cSelect + " WHERE UserID = @UserID", read, new SdlUserModel { UserID = pUserID, Firstname = "", Lastname = "", FullName = "", Name = "" }, "@UserID", pUserID);
        }

        /// <summary>
        /// The user pUserID from the cached users, or null when the cache does not hold it.
        /// </summary>
        public static SdlUserModel GetUserFromUserID(int pUserID)
        {
            return SdlCache.GetUser(pUserID);
        }

        /// <summary>
        /// Loads the venue's users.
        /// </summary>
        public static Task<List<SdlUserModel>> LoadAll()
        {
            return SdhQuery.Items(cSelect + " ORDER BY FirstName, LastName", read);
        }

        private static async Task<SdlUserModel> read(IDatabase pDB, DbDataReader pSQLdta)
        {
            SdlUserModel user = new SdlUserModel
            {
                UserID = await pDB.SQLGetId(pSQLdta, 0),
                Firstname = await pDB.SQLGetString(pSQLdta, 1),
                Lastname = await pDB.SQLGetString(pSQLdta, 2),
                Name = await pDB.SQLGetString(pSQLdta, 3)
            };
            user.FullName = (user.Firstname + " " + user.Lastname).Trim();
            return user;
        }
    }
}
