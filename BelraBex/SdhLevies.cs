/*
 * Reads levies from SdlLevies into LevyInfo models: all of them, or only those linked to a rate
 * name through SxRateNameLevy or to a package through SxPackageLevy. Every query selects
 * LevyColumns first so ToLevy can read a levy by position, and the linked queries append
 * LevyRateType as an eighth column for ToRateLevies. Each levy then loads its taxes through
 * SdhTaxes, one more query per row.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Data;

namespace BelraBex
{
    /// <summary>
    /// The levies charged on products.
    /// </summary>
    public class SdhLevies
    {
        /// <summary>
        /// The column order is fixed: ToLevy reads positions 0 to 6 in this order, so adding or
        /// moving a column means changing the indexes there.
        /// </summary>
        private const string LevyColumns = "L.LevyID,L.Name,L.Description,L.Amount,L.AmountType,L.AccomOnly,L.IsActive";

        public static string GetLevyName(int pLevyID)
        {
            // Blocks on the async scalar query.
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID=@LevyID", "@LevyID", pLevyID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The levies of the rate pRateNameID.
        /// </summary>
        public static async Task<List<RateLevyInfo>> GetLevies(int pRateNameID)
        {
            // Sorted by LevyID, so a rate's levies always come back in the same order.
            return await ToRateLevies(await SdhQuery.Rows("SELECT " + LevyColumns + ",X.LevyRateType FROM SxRateNameLevy X WITH (NOLOCK) INNER JOIN SdlLevies L WITH (NOLOCK) ON L.LevyID=X.LevyID " +
                "WHERE X.RateNameID=@RateNameID ORDER BY L.LevyID", "@RateNameID", pRateNameID));
        }

        /// <summary>
        /// The levies of the package pPackageID, inside pDBTran when one is given.
        /// </summary>
        public static async Task<List<RateLevyInfo>> GetLevies(int pPackageID, IDatabase pDB, DbTransaction pDBTran)
        {
            // Same shape as the rate query, but run on pDB and pDBTran so that links written in
            // the caller's transaction are seen.
            return await ToRateLevies(await SdhQuery.Rows("SELECT " + LevyColumns + ",X.LevyRateType FROM SxPackageLevy X WITH (NOLOCK) INNER JOIN SdlLevies L WITH (NOLOCK) ON L.LevyID=X.LevyID " +
                "WHERE X.PackageID=@PackageID ORDER BY L.LevyID", pDB, pDBTran, "@PackageID", pPackageID));
        }

        /// <summary>
        /// The levies of the venue.
        /// </summary>
        public static async Task<List<LevyInfo>> LoadAll(bool pActiveOnly)
        {
            List<LevyInfo> lLevies = new List<LevyInfo>();
            // @Active is always passed but only used when pActiveOnly adds the filter; the results
            // are sorted by name.
            foreach (DataRow lRow in (await SdhQuery.Rows("SELECT " + LevyColumns + " FROM SdlLevies L WITH (NOLOCK)" + (pActiveOnly ? " WHERE L.IsActive=@Active" : "") + " ORDER BY L.Name", "@Active", true)).Rows)
            {
                lLevies.Add(await ToLevy(lRow));
            }
            return lLevies;
        }

        /// <summary>
        /// The description of the levy pLevyID.
        /// </summary>
        public static string GetLevyDescription(int pLevyID)
        {
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT Description FROM SdlLevies WITH (NOLOCK) WHERE LevyID=@LevyID", "@LevyID", pLevyID).GetAwaiter().GetResult());
        }

        private static async Task<LevyInfo> ToLevy(DataRow pRow)
        {
            // Amount is read as decimal and narrowed to double for the model; the amount type is
            // cast straight from its stored integer.
            LevyInfo lLevy = new LevyInfo
            {
                mLevyID = DBUtils.SQLObjectGetId(pRow[0]),
                mName = DBUtils.SQLObjectGetString(pRow[1]),
                mDescription = DBUtils.SQLObjectGetString(pRow[2]),
                mAmount = (double)DBUtils.SQLObjectGetDecimal(pRow[3]),
                mAmountType = (LevyAmountTypes)DBUtils.SQLGetObjectZeroId(pRow[4]),
                mAccomOnly = DBUtils.SQLGetObjectBoolean(pRow[5]),
                mIsActive = DBUtils.SQLGetObjectBoolean(pRow[6])
            };
            // Runs once per levy, so a list of n levies costs n more queries.
            lLevy.mTaxes = await SdhTaxes.GetLevyTaxInfos(lLevy.mLevyID);
            return lLevy;
        }

        private static async Task<List<RateLevyInfo>> ToRateLevies(DataTable pRows)
        {
            List<RateLevyInfo> lLevies = new List<RateLevyInfo>();
            foreach (DataRow lRow in pRows.Rows)
            {
                LevyInfo lLevy = await ToLevy(lRow);
                // Position 7 is the LevyRateType appended after LevyColumns; the rate entry shares
                // the same tax list object as its LevyInfo.
                lLevies.Add(new RateLevyInfo { mLevyInfo = lLevy, mLevyRateType = DBUtils.SQLGetObjectZeroId(lRow[7]), mTaxes = lLevy.mTaxes });
            }
            return lLevies;
        }
    }
}
