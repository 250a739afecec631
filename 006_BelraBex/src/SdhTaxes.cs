using System;

namespace BelraBex
{
    /// <summary>
    /// The taxes and their calculation.
    /// </summary>
    public class SdhTaxes
    {
        /// <summary>
        /// The tax included in pAmount at pTaxPercentage.
        /// </summary>
        public static decimal CalcTax(decimal pAmount, decimal pTaxPercentage)
        {
            throw new NotImplementedException();
        }
    }
}
