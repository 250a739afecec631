using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The users' favourite reports.
    /// </summary>
    public class SdlReportFavorites
    {
        /// <summary>
        /// The favourite reports of the user.
        /// </summary>
        public static Task<SdlReportFavoritesModel> LoadAll(int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the favourite reports of the user.
        /// </summary>
        public static Task<SdlReportFavoritesModel> SaveAll(SdlReportFavoritesModel pFavorites, int pUserID)
        {
            throw new NotImplementedException();
        }
    }
}
