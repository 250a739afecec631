/*
 * Supplies country names and country records with their provinces. LoadAll reads all countries and
 * all provinces from the database and nests the provinces under their countries. GetCountryString,
 * getName and CountryGet only search the already loaded SdlCache.Countries list.
 */
using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class SdlCountry
    {
        public static string GetCountryString(int pCountryID)
        {
            // A linear search of the cached list; an unknown ID gives "" rather than null.
            Infrastructure.Common.Models.SdlCountryModel country = SdlCache.Countries.Find(pCountry => pCountry.CountryID == pCountryID);
            return country == null ? "" : country.Name;
        }

        /// <summary>
        /// The countries (SlCountries) with their divisions (GarletorProvinces).
        /// </summary>
        public static System.Collections.Generic.List<Infrastructure.Common.Models.SdlCountryModel> LoadAll()
        {
            System.Collections.Generic.List<Infrastructure.Common.Models.SdlCountryModel> countries = new System.Collections.Generic.List<Infrastructure.Common.Models.SdlCountryModel>();
            // Both queries block on .Result, so LoadAll waits for the database on the calling
            // thread.
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT CountryID,Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) ORDER BY Name", "", null).Result);
            System.Data.DataTable divisions = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT ProvinceID,Name,CountryID FROM GarletorProvinces WITH (NOLOCK) ORDER BY Name", "", null).Result);
            foreach (System.Data.DataRow row in rows.Rows)
            {
                Infrastructure.Common.Models.SdlCountryModel country = new Infrastructure.Common.Models.SdlCountryModel { CountryID = DBUtils.SQLObjectGetId(row[0]), Name = Convert.ToString(row[1]), Divisions = new System.Collections.Generic.List<Infrastructure.Common.Models.SdlDivisionModel>() };
                // Every province row is scanned for every country, so provinces keep the name
                // order of their query. Provinces whose CountryID matches no country are never
                // added.
                foreach (System.Data.DataRow division in divisions.Rows)
                {
                    if (DBUtils.SQLObjectGetId(division[2]) == country.CountryID)
                    {
                        country.Divisions.Add(new Infrastructure.Common.Models.SdlDivisionModel { ID = DBUtils.SQLObjectGetId(division[0]), Name = Convert.ToString(division[1]) });
                    }
                }
                country.HasDivisions = country.Divisions.Count > 0;
                countries.Add(country);
            }
            return countries;
        }

        /// <summary>
        /// The name of the country pCountryID.
        /// </summary>
        public static string getName(int pCountryID)
        {
            return GetCountryString(pCountryID);
        }

        /// <summary>
        /// The country whose ID is pCountryID, written as text.
        /// </summary>
        public static SdlCountryModel CountryGet(string pCountryID)
        {
            // Text that is not an integer becomes -1. An ID with no cached country gives a new
            // model with that ID and an empty name, so the result is never null: "abc" gives
            // CountryID -1 and Name "".
            int countryID = int.TryParse(pCountryID, out int id) ? id : -1;
            return SdlCache.Countries.Find(pCountry => pCountry.CountryID == countryID) ?? new SdlCountryModel { CountryID = countryID, Name = "" };
        }
    }
}
