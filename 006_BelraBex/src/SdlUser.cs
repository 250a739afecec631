using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The users of the program.
    /// </summary>
    public class SdlUser
    {
        /// <summary>
        /// The name that a user is shown by.
        /// </summary>
        public static string UserDisplayName(int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first and last name of the user pUserID.
        /// </summary>
        public static string GetUserFirstLastName(int pUserID)
        {
            throw new NotImplementedException();
        }

        public static async Task<SdlUserModel> Load(int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The user pUserID from the cached users, or null when the cache does not hold it.
        /// </summary>
        public static SdlUserModel GetUserFromUserID(int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the venue's users.
        /// </summary>
        public static async Task<List<SdlUserModel>> LoadAll()
        {
            throw new NotImplementedException();
        }
    }
}
