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
    /// The point-of-sale tabs.
    /// </summary>
    public class SdhPosTab
    {
        /// <summary>
        /// The unprocessed products of the reservation pResID, for the account or contact when given.
        /// </summary>
        public static async Task<List<ReservationProductDetails>> GetResUnProcessedProducts(int pResID, int pAccountID, int pContactID)
        {
            throw new NotImplementedException();
        }
    }
}
