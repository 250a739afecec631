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
        private const string TaxColumns = "T.TaxID,T.Name,T.Percentage,T.IsActive,T.RuleActive,T.RulePercentage,T.RuleRefNumber,T.ESDTaxCategoryCode";

        /// <summary>
        /// The number of nights after which the long-stay rule of a tax applies to accommodation.
        /// </summary>
        private const int LongStayNights = 28;

        /// <summary>
        /// The tax included in pAmount at pTaxPercentage.
        /// </summary>
        public static decimal CalcTax(decimal pAmount, decimal pTaxPercentage)
        {
            return (100m + pTaxPercentage) == 0m ? 0m : pAmount * pTaxPercentage / (100m + pTaxPercentage);
        }

        /// <summary>
        /// The taxes of the product category pCategoryID for the reservation pReservationID.
        /// </summary>
        public static async Task<List<TaxInfo>> GetTaxInfos(int pCategoryID, int pReservationID, bool pIsMainCategory)
        {
            return ToTaxInfos(await SdhQuery.Rows("SELECT " + TaxColumns + " FROM SdlTaxes T WITH (NOLOCK) INNER JOIN SxProductTypeTax X WITH (NOLOCK) ON X.TaxID=T.TaxID " +
                "WHERE X.ProductTypeID=@CategoryID AND ISNULL(X.IsMainCategory,0)=@IsMain ORDER BY T.TaxID", "@CategoryID", pCategoryID, "@IsMain", pIsMainCategory));
        }

        /// <summary>
        /// The taxes of the expense type pExpenseTypeID.
        /// </summary>
        public static List<TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            return ToTaxInfos(SdhQuery.Rows("SELECT " + TaxColumns + " FROM SdlTaxes T WITH (NOLOCK) INNER JOIN SxExpenseTypeTax X WITH (NOLOCK) ON X.TaxID=T.TaxID " +
                "WHERE X.ExpenseTypeID=@ExpenseTypeID ORDER BY T.TaxID", "@ExpenseTypeID", pExpenseTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The taxes of the levy pLevyID.
        /// </summary>
        public static async Task<List<TaxInfo>> GetLevyTaxInfos(int pLevyID)
        {
            return ToTaxInfos(await SdhQuery.Rows("SELECT " + TaxColumns + " FROM SdlTaxes T WITH (NOLOCK) INNER JOIN SxLevyTax X WITH (NOLOCK) ON X.TaxID=T.TaxID " +
                "WHERE X.LevyID=@LevyID ORDER BY T.TaxID", "@LevyID", pLevyID));
        }

        /// <summary>
        /// The accommodation taxes of the quote pQuoteID for the product pProductID: those of
        /// the product's category.
        /// </summary>
        public static async Task<List<TaxInfo>> GetQuoteAccomTaxInfos(int pQuoteID, int pProductID)
        {
            return await GetTaxInfos(SdhProduct.GetProductTypeID(pProductID), -1, false);
        }

        /// <summary>
        /// The percentage of the tax pTaxID for the rate pRateNameID.
        /// </summary>
        public static decimal GetTaxPercentage(int pTaxID, int pRateNameID)
        {
            return (decimal)GetTaxInfo(pTaxID).mPercentage;
        }

        /// <summary>
        /// The tax pTaxID in pAmount on a date; pIsLongStay tells whether the long-stay rule applied and pTaxLabel gets the tax label.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, ref string pTaxLabel, decimal pQuantity, bool pForceLongStayRule, int pRateNameID)
        {
            return CalculateTax(out pIsLongStay, pAmount, pTaxID, pProductID, pDateEffective, pDateEffective, ref pTaxLabel, pQuantity, pForceLongStayRule, pRateNameID);
        }

        /// <summary>
        /// The tax pTaxID in pAmount for a stay from pDateArrival to pDateDeparture; pIsLongStay tells whether the long-stay rule applied and pTaxLabel gets the tax label.
        /// The long-stay rule (the tax's rule percentage) applies to accommodation when the tax's
        /// rule is active and the stay is longer than LongStayNights or the rule is forced.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateArrival, DateTime pDateDeparture, ref string pTaxLabel, decimal pQuantity, bool pForceLongStayRule, int pRateNameID)
        {
            pIsLongStay = false;
            TaxInfo lTax = GetTaxInfo(pTaxID);
            if (lTax.mTaxID <= 0 || !lTax.mIsActive)
            {
                return 0m;
            }
            if (!string.IsNullOrEmpty(lTax.mESDTaxCategoryCode))
            {
                pTaxLabel = lTax.mESDTaxCategoryCode;
            }
            decimal lPercentage = (decimal)lTax.mPercentage;
            if (lTax.mRuleActive && (pForceLongStayRule || (pDateDeparture.Date - pDateArrival.Date).TotalDays > LongStayNights) && SdhProduct.IsAccommodation(pProductID))
            {
                pIsLongStay = true;
                lPercentage = (decimal)lTax.mRulePercentage;
            }
            return Math.Round(CalcTax(pAmount, lPercentage), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The IDs of the taxes of the product category pCategoryID.
        /// </summary>
        public static async Task<List<int>> GetTaxIDs(int pCategoryID, bool pIsMainCategory = false)
        {
            List<int> lIDs = new List<int>();
            foreach (TaxInfo lTax in await GetTaxInfos(pCategoryID, -1, pIsMainCategory))
            {
                lIDs.Add(lTax.mTaxID);
            }
            return lIDs;
        }

        /// <summary>
        /// The ID of the venue's default tax: the active tax marked IsDefault, else the first
        /// active one; -1 when there is none.
        /// </summary>
        public static int GetDefaultTaxID()
        {
            return DBUtils.SQLObjectGetId(SdhQuery.Scalar("SELECT TOP 1 TaxID FROM SdlTaxes WITH (NOLOCK) WHERE IsActive=@Active ORDER BY ISNULL(IsDefault,0) DESC,TaxID", "@Active", true).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The tax of the given ID; an empty one (mTaxID 0) when there is none.
        /// </summary>
        public static TaxInfo GetTaxInfo(int pTaxID)
        {
            List<TaxInfo> lTaxes = ToTaxInfos(SdhQuery.Rows("SELECT " + TaxColumns + " FROM SdlTaxes T WITH (NOLOCK) WHERE T.TaxID=@TaxID", "@TaxID", pTaxID).GetAwaiter().GetResult());
            return lTaxes.Count > 0 ? lTaxes[0] : new TaxInfo();
        }

        /// <summary>
        /// Every tax, active or not.
        /// </summary>
        public static List<TaxInfo> GetAllTaxInfos()
        {
            return ToTaxInfos(SdhQuery.Rows("SELECT " + TaxColumns + " FROM SdlTaxes T WITH (NOLOCK) ORDER BY T.TaxID").GetAwaiter().GetResult());
        }

        private static List<TaxInfo> ToTaxInfos(System.Data.DataTable pRows)
        {
            return SdhQuery.Items(pRows, lRow => new TaxInfo
            {
                mTaxID = DBUtils.SQLObjectGetId(lRow[0]),
                mName = DBUtils.SQLObjectGetString(lRow[1]),
                mPercentage = (double)DBUtils.SQLObjectGetDecimal(lRow[2]),
                mIsActive = DBUtils.SQLGetObjectBoolean(lRow[3]),
                mRuleActive = DBUtils.SQLGetObjectBoolean(lRow[4]),
                mRulePercentage = (double)DBUtils.SQLObjectGetDecimal(lRow[5]),
                mRuleRefNumber = DBUtils.SQLGetObjectZeroId(lRow[6]),
                mESDTaxCategoryCode = DBUtils.SQLObjectGetString(lRow[7])
            });
        }
    }
}
