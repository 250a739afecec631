using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex.ESD.Malawi
{
    /// <summary>
    /// The rules of the Malawi electronic signature device that transactions follow.
    /// </summary>
    public static class MalawiESD
    {
        /// <summary>
        /// The buyer invoice type of the account, contact, reservation or tab of a transaction,
        /// looked up once per key in pCache.
        /// </summary>
        public static async Task<BuyerInvoiceType> ResolveBuyerInvoiceTypeCached(Dictionary<string, BuyerInvoiceType> pCache, int pAccountID, int pContactID, int pReservationID, int pPosTabID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether no levy lines are raised for a buyer of pType.
        /// </summary>
        public static bool ShouldSuppressLevies(BuyerInvoiceType pType)
        {
            throw new NotImplementedException();
        }
    }
}
