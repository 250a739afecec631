using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Products and what kind they are.
    /// </summary>
    public class SdhProduct
    {
        public static bool IsConference(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static bool IsAccommodation(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static bool IsNonAccommodation(int pProductID)
        {
            throw new NotImplementedException();
        }
    

        public static SdhProductModel GetProduct(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static int GetProductTypeID(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static string GetProductDescription(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The units of the product on hand in the storage area.
        /// </summary>
        public static Task<decimal> GetCurrentBalanceInStorageArea(int pProductID, int pStorageAreaID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
