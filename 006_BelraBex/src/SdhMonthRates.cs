using System.Collections.Generic;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using System.Threading.Tasks;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using Infrastructure.Common;
using System.Net.Http;

namespace BelraBex
{
    public class SdhMonthRates
    {
        /// <summary>
        /// One completed rate record: a rate name ID paired with the month and year it covers.
        /// </summary>
        private struct CompletedAPIRate
        {
            public Int32 RateNameID;
            public Int32 Month;
            public Int32 Year;
        }

        /// <summary>
        /// Loads the month rates of the rate pRateNameID for pMonth of pYear.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Load(int pRateNameID, int pMonth, int pYear, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Fills the month rates' values that are missing for pMonth of pYear.
        /// </summary>
        public static void CheckForEmptyRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The months for which accommodation rates of the rate pRateNameID are saved.
        /// </summary>
        public static async Task<List<DateTime>> GetAccomSavedDates(int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The product categories that the month rates of the rate pRateNameID give the product pProductID.
        /// </summary>
        public static List<int> GetProductCategoriesFromMonthRate(int pProductID, int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The rate type of each product of the rate pRateNameID on pDate, by product ID.
        /// </summary>
        public static async Task<Dictionary<int, int>> GetProductRateTypes(int pRateNameID, DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// How the rate pRateNameID charges the product type pProductTypeID on pDate for the
        /// reservation pReservationID.
        /// </summary>
        public static async Task<DefEnums.RateType> GetRateType(DateTime pDate, int pRateNameID, int pProductTypeID, int pReservationID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The rates of the rate names for the months.
        /// </summary>
        public static Task<List<SdhMonthRatesModel.APIRateValues>> LoadAPIRates(int pFromMonth, int pFromYear, int pToMonth, int pToYear, List<int> pRateNameIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the rates from the channel.
        /// </summary>
        public static Task<bool> SaveAPIRates(List<SdhMonthRatesModel.APIRateValues> pRates, int pChannelID)
        {
            throw new NotImplementedException();
        }
    }
}
