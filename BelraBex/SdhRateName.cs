/*
 * Answers questions about rate names and custom-rate packages with single-value queries on
 * SdlRateNames and SdCustomRates, and builds full SdhRateNameModel lists. The single-column
 * getters share RateValue, which blocks on the async scalar query, while IsConfOnlyRate and
 * IsValidChannelPackage stay async. The private Load reads the selected rate rows ordered by name,
 * then runs one more query per rate to attach the distinct product IDs found in its month rates.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using System;

namespace BelraBex
{
    /// <summary>
    /// Rate names and packages.
    /// </summary>
    public class SdhRateName
    {
        /// <summary>
        /// Whether pPackageID is a package (a custom rate).
        /// </summary>
        public static bool IsPackage(int pPackageID)
        {
            // An ID of zero or less returns false without touching the database; otherwise any row
            // with that CustomRateID makes it a package.
            return pPackageID > 0 && SdhQuery.Scalar("SELECT CustomRateID FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID=@ID", "@ID", pPackageID).GetAwaiter().GetResult() != null;
        }

        /// <summary>
        /// The description of the rate name pRateNameID.
        /// </summary>
        public static string GetRateDescription(int pRateNameID)
        {
            return DBUtils.SQLObjectGetString(RateValue("Description", pRateNameID));
        }

        /// <summary>
        /// Reads the IsPackage flag of SdlRateNames itself, whereas IsPackage looks in
        /// SdCustomRates.
        /// </summary>
        public static bool GetRateIsPackage(int pRateNameID)
        {
            return DBUtils.SQLGetObjectBoolean(RateValue("IsPackage", pRateNameID));
        }

        public static string GetRateName(int pRateNameID)
        {
            return DBUtils.SQLObjectGetString(RateValue("Name", pRateNameID));
        }

        public static async Task<bool> IsConfOnlyRate(int pRateNameID)
        {
            return DBUtils.SQLGetObjectBoolean(await SdhQuery.Scalar("SELECT ConfOnlyRate FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID=@ID", "@ID", pRateNameID));
        }

        public static bool IsPackageInclusive(int pRateNameID)
        {
            return DBUtils.SQLGetObjectBoolean(RateValue("IsPackageInclusive", pRateNameID));
        }

        /// <summary>
        /// Whether the package rate pRateNameID may be offered on a channel, the own website or another.
        /// </summary>
        public static async Task<bool> IsValidChannelPackage(int pRateNameID, bool pOwnWebsiteChannel)
        {
            // pOwnWebsiteChannel picks the column tested, OwnWebsite when true and OtherChannels
            // when false. The query yields 1 only when the rate is a package, is active and is
            // open to that channel, and 0 otherwise.
            return DBUtils.SQLGetObjectBoolean(await SdhQuery.Scalar("SELECT CASE WHEN IsPackage=@True AND IsActive=@True AND " + (pOwnWebsiteChannel ? "OwnWebsite" : "OtherChannels") + "=@True THEN 1 ELSE 0 END " +
                "FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID=@ID", "@True", true, "@ID", pRateNameID));
        }

        public static Task<List<SdhRateNameModel>> LoadAll(bool pActiveOnly)
        {
            // With pActiveOnly false the WHERE part is empty, so every rate is returned; the
            // @Active parameter is passed either way.
            return Load(pActiveOnly ? "WHERE IsActive=@Active" : string.Empty, "@Active", true);
        }

        /// <summary>
        /// The rate name pRateNameID, null when there is none.
        /// </summary>
        public static SdhRateNameModel LoadRateName(int pRateNameID)
        {
            // Find with a predicate that is always true returns the first row, or null when the ID
            // matches nothing.
            return Load("WHERE RateNameID=@ID", "@ID", pRateNameID).GetAwaiter().GetResult().Find(R => true);
        }

        /// <summary>
        /// pColumn goes into the SQL text as it stands, so callers pass only the fixed column names
        /// used above; the call blocks on the async query.
        /// </summary>
        private static object RateValue(string pColumn, int pRateNameID)
        {
            return SdhQuery.Scalar("SELECT " + pColumn + " FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID=@ID", "@ID", pRateNameID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The rate names that pWhere selects, each with the products of its month rates.
        /// </summary>
        private static async Task<List<SdhRateNameModel>> Load(string pWhere, params object[] pParams)
        {
            List<SdhRateNameModel> lRates = new List<SdhRateNameModel>();
            foreach (System.Data.DataRow lRow in (await SdhQuery.Rows("SELECT RateNameID,Name,Description,IsActive,IsChargeMonthlyRate,LastDate,IsPackage,ConfOnlyRate FROM SdlRateNames WITH (NOLOCK) " + pWhere + " ORDER BY Name", pParams)).Rows)
            {
                SdhRateNameModel lRate = new SdhRateNameModel
                {
                    RateNameID = DBUtils.SQLObjectGetId(lRow[0]),
                    Name = DBUtils.SQLObjectGetString(lRow[1]),
                    Description = DBUtils.SQLObjectGetString(lRow[2]),
                    IsActive = DBUtils.SQLGetObjectBoolean(lRow[3]),
                    IsChargeMonthlyRate = DBUtils.SQLGetObjectBoolean(lRow[4]),
                    LastDate = DBUtils.SQLObjectGetDateTime(lRow[5]),
                    IsPackage = DBUtils.SQLGetObjectBoolean(lRow[6]),
                    ConfOnlyRate = DBUtils.SQLGetObjectBoolean(lRow[7]),
                    ProductIDs = new List<int>()
                };
                // One extra query per rate. NULL product IDs are dropped, and DISTINCT lists a
                // product once even when many month rates use it.
                foreach (System.Data.DataRow lProduct in (await SdhQuery.Rows("SELECT DISTINCT ProductID FROM SdMonthRates WITH (NOLOCK) WHERE RateNameID=@ID AND ProductID IS NOT NULL ORDER BY ProductID", "@ID", lRate.RateNameID)).Rows)
                {
                    lRate.ProductIDs.Add(DBUtils.SQLObjectGetId(lProduct[0]));
                }
                lRates.Add(lRate);
            }
            return lRates;
        }
    }
}
