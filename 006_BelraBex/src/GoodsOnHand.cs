using System;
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
    }
}
