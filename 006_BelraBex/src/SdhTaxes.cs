using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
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

        /// <summary>
        /// The taxes of the product category pCategoryID for the reservation pReservationID.
        /// </summary>
        public static async Task<List<TaxInfo>> GetTaxInfos(int pCategoryID, int pReservationID, bool pIsMainCategory)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The taxes of the expense type pExpenseTypeID.
        /// </summary>
        public static List<TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The taxes of the levy pLevyID.
        /// </summary>
        public static async Task<List<TaxInfo>> GetLevyTaxInfos(int pLevyID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The accommodation taxes of the quote pQuoteID for the product pProductID.
        /// </summary>
        public static async Task<List<TaxInfo>> GetQuoteAccomTaxInfos(int pQuoteID, int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The percentage of the tax pTaxID for the rate pRateNameID.
        /// </summary>
        public static decimal GetTaxPercentage(int pTaxID, int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax pTaxID in pAmount on a date; pIsLongStay tells whether the long-stay rule applied and pTaxLabel gets the tax label.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, ref string pTaxLabel, decimal pQuantity, bool pForceLongStayRule, int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax pTaxID in pAmount for a stay from pDateArrival to pDateDeparture; pIsLongStay tells whether the long-stay rule applied and pTaxLabel gets the tax label.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateArrival, DateTime pDateDeparture, ref string pTaxLabel, decimal pQuantity, bool pForceLongStayRule, int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The IDs of the taxes of the product category pCategoryID.
        /// </summary>
        public static async Task<List<int>> GetTaxIDs(int pCategoryID, bool pIsMainCategory = false)
        {
            throw new NotImplementedException();
        }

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
