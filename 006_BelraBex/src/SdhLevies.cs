using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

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
        /// The levies of the venue.
        /// </summary>
        public static Task<List<LevyInfo>> LoadAll(bool pActiveOnly)
        {
            throw new NotImplementedException();
        }
    }
}
