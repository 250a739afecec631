using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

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

        /// <summary>
        /// The ID of the venue's default tax.
        /// </summary>
        public static int GetDefaultTaxID()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax of the given ID.
        /// </summary>
        public static TaxInfo GetTaxInfo(int pTaxID)
        {
            throw new NotImplementedException();
        }
    }
}
