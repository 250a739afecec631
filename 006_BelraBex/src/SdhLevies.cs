using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;

namespace BelraBex
{
    /// <summary>
    /// The levies charged on products.
    /// </summary>
    public class SdhLevies
    {
        public static string GetLevyName(int pLevyID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The levies of the rate pRateNameID.
        /// </summary>
        public static async Task<List<RateLevyInfo>> GetLevies(int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The levies of the package pPackageID, inside pDBTran when one is given.
        /// </summary>
        public static async Task<List<RateLevyInfo>> GetLevies(int pPackageID, IDatabase pDB, DbTransaction pDBTran)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The levies of the venue.
        /// </summary>
        public static Task<List<LevyInfo>> LoadAll(bool pActiveOnly)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the levy pLevyID.
        /// </summary>
        public static string GetLevyDescription(int pLevyID)
        {
            throw new NotImplementedException();
        }
    }
}
