using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Stock on hand and its cost.
    /// </summary>
    public class GoodsOnHand
    {
        /// <summary>
        /// The unit cost and unit price of the product in the storage area.
        /// </summary>
        public static void GetCostPricesForProductInStorageArea(SdhProductModel pProduct, int pStorageAreaID, ref decimal pUnitCost, ref decimal pUnitPrice)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cost prices of the products' stock in the storage area, by product.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, int pStorageAreaID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cost prices of the given units of the products' stock in the storage area, by product.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, List<decimal> pUnits, int pStorageAreaID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The stock transfers that match the search.
        /// </summary>
        public static Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The goods on hand of the products in the storage area.
        /// </summary>
        public static Task<List<ProductGoodsOnHand>> GetProductOnHandData(int pStorageAreaID, List<int> pMasterProductIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the stock transfer on pDate.
        /// </summary>
        public static Task<bool> SaveStockTransferInfo(StockTransferInfo pTransferInfo, DateTime pDate)
        {
            throw new NotImplementedException();
        }
    }
}
