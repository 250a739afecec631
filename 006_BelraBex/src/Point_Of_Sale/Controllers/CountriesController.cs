using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The countries as the POS reads them.
    /// </summary>
    public class CountriesController
    {
        /// <summary>
        /// The countries.
        /// </summary>
        public static List<SdlCountryModel> GetPOSCountries()
        {
            var lCountries = new List<SdlCountryModel>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT CountryID,Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) ORDER BY Name");
                using (DbDataReader lReader = DB.ExecuteReader().Result)
                {
                    while (lReader.Read())
                    {
                        lCountries.Add(new SdlCountryModel { CountryID = DB.SQLGetId(lReader, 0).Result, Name = DB.SQLGetString(lReader, 1).Result, Divisions = new List<SdlDivisionModel>() });
                    }
                }
            }
            return lCountries;
        }
    }
}
