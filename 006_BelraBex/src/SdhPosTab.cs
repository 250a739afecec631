using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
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
        public static Task<string> GetName(int pPosTabID)
        {
            throw new NotImplementedException();
        }

        public static Task<SdhPosTabModel> Save(SdhPosTabModel pPosTab)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The user who holds the table pPosTabID.
        /// </summary>
        public static Task<int> GetUserIDForPosTab(int pPosTabID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The IDs of the tables that are open.
        /// </summary>
        public static Task<List<int>> GetOpenPostabIDs()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The unprocessed products of the reservation pResID, for the account or contact when given.
        /// </summary>
        public static async Task<List<ReservationProductDetails>> GetResUnProcessedProducts(int pResID, int pAccountID, int pContactID)
        {
            throw new NotImplementedException();
        }
    }
}
