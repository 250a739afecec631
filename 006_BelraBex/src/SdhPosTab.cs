using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The point-of-sale tables (tabs).
    /// </summary>
    public class SdhPosTab
    {
        public static Task<SdhPosTabModel> Load(int pPosTabID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the table pPosTabID.
        /// </summary>
        public static async Task<string> GetName(int pPosTabID)
        {
            throw new NotImplementedException();
        }
    }
}
