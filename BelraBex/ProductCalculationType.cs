using System;

namespace BelraBex
{
    /// <summary>
    /// The amounts of a sale worked out from its price.
    /// </summary>
    public class ProductCalculationType
    {
        /// <summary>
        /// The amounts of a sale from its price excluding tax pPriceExcl and cost price pCostPrice.
        /// </summary>
        public static SdlCache.CalculationType CalculateAmountsFromPriceExcl(decimal pPriceExcl, decimal pCostPrice, decimal pTaxPercentage = 0, bool pTaxable = false)
        {
            // A price that excludes tax has no tax to take out: the gross profit is worked on it as it is.
            return SdlCache.CalculateAmountsFromPriceIncl(pPriceExcl, pCostPrice, 0, false);
        }
    }
}
