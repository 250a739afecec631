using System;

namespace BelraBex
{
    /// <summary>
    /// The venue's foreign currencies.
    /// </summary>
    public class SdhCurrency
    {
        /// <summary>
        /// The name of the currency pCurrencyID.
        /// </summary>
        public static string GetCurrencyName(int pCurrencyID)
        {
            throw new NotImplementedException();
        }
    }
}
