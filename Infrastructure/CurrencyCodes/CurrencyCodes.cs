using System;
using System.Collections.Generic;

namespace CurrencyCodes
{
    /// <summary>
    /// The currencies by their ISO 4217 number, code and symbol.
    /// </summary>
    public class CurrencyCodes
    {
        /// <summary>
        /// Every currency.
        /// </summary>
        public List<CurrencyCode> CurrCodes
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The symbol of the currency numbered pCurrencyNumber.
        /// </summary>
        public string GetSymbol(int pCurrencyNumber)
        {
            throw new NotImplementedException();
        }
    

        /// <summary>
        /// The ISO 4217 code of the currency numbered pCurrencyNumber.
        /// </summary>
        public string GetCode(int pCurrencyNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The currency of the given ISO 4217 number.
        /// </summary>
        public CurrencyCode GetCurrencyCode(int pCurrencyNumber)
        {
            throw new NotImplementedException();
        }
    }
}
