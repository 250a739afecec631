using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The taxes of the venue: their settings and the tax in an amount.
    /// </summary>
    public static class SdhTaxes
    {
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

        /// <summary>
        /// The tax included in an amount at the given percentage.
        /// </summary>
        public static decimal CalcTax(decimal pAmount, decimal pTaxPercentage)
        {
            throw new NotImplementedException();
        }
    }
}
