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
        /// The columns of SdMonthRates that hold a value a day of the month, comma-separated; the
        /// member of kRateVals of each is the name after "m".
        /// </summary>
        private static readonly string[] DayColumns = { "Adult1", "Adult2", "Adult3", "Adult4", "Adult5", "Adult6", "Adult7", "Adult8", "Adult9p", "Child1", "Child2", "Child3", "Unit", "Adultpp", "Child1pp", "Child2pp", "Child3pp", "Quantity" };

        /// <summary>
        /// Loads the month rates of the rate pRateNameID for pMonth of pYear: a row a product.
        /// </summary>
        public static async Task<SdhMonthRatesModel> Load(int pRateNameID, int pMonth, int pYear, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            SdhMonthRatesModel lModel = new SdhMonthRatesModel { mRateVals = new List<SdhMonthRatesModel.kRateVals>() };
            System.Data.DataTable lRows = await SdhQuery.Rows("SELECT MonthRateID,VenueID,RateNameID,ProductID,ProductTypeID,RateType,IsActive,IsPackage,MonthVal,YearVal," + string.Join(",", DayColumns) +
                " FROM SdMonthRates WITH (NOLOCK) WHERE RateNameID=@RateNameID AND MonthVal=@Month AND YearVal=@Year ORDER BY ProductID", pDB, pDBTran, "@RateNameID", pRateNameID, "@Month", pMonth, "@Year", pYear);
            foreach (System.Data.DataRow lRow in lRows.Rows)
            {
                SdhMonthRatesModel.kRateVals lVals = new SdhMonthRatesModel.kRateVals
                {
                    mMonthRateID = DBUtils.SQLObjectGetId(lRow[0]),
                    mVenueID = DBUtils.SQLObjectGetId(lRow[1]),
                    mRateNameID = DBUtils.SQLObjectGetId(lRow[2]),
                    mProductID = DBUtils.SQLObjectGetId(lRow[3]),
                    mProductTypeID = DBUtils.SQLObjectGetId(lRow[4]),
                    mRateType = DBUtils.SQLGetObjectZeroId(lRow[5]),
                    mIsActive = DBUtils.SQLGetObjectBoolean(lRow[6]),
                    mIsPackage = DBUtils.SQLGetObjectBoolean(lRow[7]),
                    mMonth = DBUtils.SQLGetObjectZeroId(lRow[8]),
                    mYear = DBUtils.SQLGetObjectZeroId(lRow[9])
                };
                for (int c = 0; c < DayColumns.Length; c++)
                {
                    List<decimal> lDays = ParseDays(DBUtils.SQLObjectGetString(lRow[10 + c]));
                    System.Reflection.PropertyInfo lProperty = typeof(SdhMonthRatesModel.kRateVals).GetProperty("m" + DayColumns[c]);
                    lProperty.SetValue(lVals, lProperty.PropertyType == typeof(List<int>) ? lDays.ConvertAll(D => (int)D) : lDays);
                }
                lModel.mRateVals.Add(lVals);
            }
            lModel.Saved = lModel.mRateVals.Count > 0;
            // No rows: no list, as the callers test it.
            if (!lModel.Saved) lModel.mRateVals = null;
            return lModel;
        }


        /// <summary>
        /// Fills the month rates' values that are missing for pMonth of pYear: every list gets a
        /// value (0) for each day of the month that it lacks.
        /// </summary>
        public static void CheckForEmptyRates(ref SdhMonthRatesModel pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            if (pMonthRates == null)
            {
                pMonthRates = new SdhMonthRatesModel();
            }
            pMonthRates.mRateVals ??= new List<SdhMonthRatesModel.kRateVals>();
            int lDays = DateTime.DaysInMonth(pYear, pMonth);
            foreach (SdhMonthRatesModel.kRateVals lVals in pMonthRates.mRateVals)
            {
                lVals.mRateNameID = pRateNameID;
                lVals.mMonth = pMonth;
                lVals.mYear = pYear;
                foreach (string lColumn in DayColumns)
                {
                    System.Reflection.PropertyInfo lProperty = typeof(SdhMonthRatesModel.kRateVals).GetProperty("m" + lColumn);
                    if (lProperty.PropertyType == typeof(List<int>))
                    {
                        List<int> lList = (List<int>)lProperty.GetValue(lVals) ?? new List<int>();
                        while (lList.Count < lDays) lList.Add(0);
                        lProperty.SetValue(lVals, lList);
                    }
                    else
                    {
                        List<decimal> lList = (List<decimal>)lProperty.GetValue(lVals) ?? new List<decimal>();
                        while (lList.Count < lDays) lList.Add(0m);
                        lProperty.SetValue(lVals, lList);
                    }
                }
            }
        }

        /// <summary>
        /// The months (their first days) for which accommodation rates of the rate pRateNameID are saved.
        /// </summary>
        public static async Task<List<DateTime>> GetAccomSavedDates(int pRateNameID)
        {
            return SdhQuery.Items(await SdhQuery.Rows("SELECT DISTINCT R.YearVal,R.MonthVal FROM SdMonthRates R WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID " +
                "INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID WHERE R.RateNameID=@RateNameID AND T.ProductTypeType=@Accommodation ORDER BY R.YearVal,R.MonthVal",
                "@RateNameID", pRateNameID, "@Accommodation", (int)ProductTypeTypes.Accommodation), lRow => new DateTime(DBUtils.SQLGetObjectZeroId(lRow[0]), DBUtils.SQLGetObjectZeroId(lRow[1]), 1));
        }

        /// <summary>
        /// The product categories that the month rates of the rate pRateNameID give the product pProductID.
        /// </summary>
        public static List<int> GetProductCategoriesFromMonthRate(int pProductID, int pRateNameID)
        {
            List<int> lIDs = new List<int>();
            foreach (System.Data.DataRow lRow in SdhQuery.Rows("SELECT DISTINCT ProductTypeID FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=@ProductID AND RateNameID=@RateNameID AND ProductTypeID IS NOT NULL ORDER BY ProductTypeID",
                "@ProductID", pProductID, "@RateNameID", pRateNameID).GetAwaiter().GetResult().Rows)
            {
                lIDs.Add(DBUtils.SQLObjectGetId(lRow[0]));
            }
            return lIDs;
        }

        /// <summary>
        /// The rate type of each product of the rate pRateNameID in the month of pDate, by product ID.
        /// </summary>
        public static async Task<Dictionary<int, int>> GetProductRateTypes(int pRateNameID, DateTime pDate)
        {
            Dictionary<int, int> lTypes = new Dictionary<int, int>();
            foreach (System.Data.DataRow lRow in (await SdhQuery.Rows("SELECT ProductID,RateType FROM SdMonthRates WITH (NOLOCK) WHERE RateNameID=@RateNameID AND MonthVal=@Month AND YearVal=@Year",
                "@RateNameID", pRateNameID, "@Month", pDate.Month, "@Year", pDate.Year)).Rows)
            {
                lTypes[DBUtils.SQLObjectGetId(lRow[0])] = DBUtils.SQLGetObjectZeroId(lRow[1]);
            }
            return lTypes;
        }

        /// <summary>
        /// How the rate pRateNameID charges the product type pProductTypeID in the month of pDate
        /// for the reservation pReservationID: the rate type of its month rates of products of the
        /// type; per unit where it has none.
        /// </summary>
        public static async Task<DefEnums.RateType> GetRateType(DateTime pDate, int pRateNameID, int pProductTypeID, int pReservationID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            return (DefEnums.RateType)DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT TOP 1 R.RateType FROM SdMonthRates R WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID " +
                "WHERE R.RateNameID=@RateNameID AND R.MonthVal=@Month AND R.YearVal=@Year AND (R.ProductTypeID=@TypeID OR P.ProductTypeID=@TypeID) ORDER BY R.RateType DESC", pDB, pDBTran,
                "@RateNameID", pRateNameID, "@Month", pDate.Month, "@Year", pDate.Year, "@TypeID", pProductTypeID));
        }

        /// <summary>
        /// The unit rates of the rate names for the months from pFromMonth of pFromYear to pToMonth of pToYear.
        /// </summary>
        public static async Task<List<SdhMonthRatesModel.APIRateValues>> LoadAPIRates(int pFromMonth, int pFromYear, int pToMonth, int pToYear, List<int> pRateNameIDs)
        {
            List<SdhMonthRatesModel.APIRateValues> lRates = new List<SdhMonthRatesModel.APIRateValues>();
            foreach (int lRateNameID in pRateNameIDs ?? new List<int>())
            {
                foreach (System.Data.DataRow lRow in (await SdhQuery.Rows("SELECT R.RateNameID,N.Name,R.ProductID,P.Name,R.MonthVal,R.YearVal,R.RateType,R.Unit FROM SdMonthRates R WITH (NOLOCK) " +
                    "LEFT JOIN SdlRateNames N WITH (NOLOCK) ON N.RateNameID=R.RateNameID LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID " +
                    "WHERE R.RateNameID=@RateNameID AND (R.YearVal * 12 + R.MonthVal) BETWEEN @From AND @To ORDER BY R.YearVal,R.MonthVal,P.Name",
                    "@RateNameID", lRateNameID, "@From", pFromYear * 12 + pFromMonth, "@To", pToYear * 12 + pToMonth)).Rows)
                {
                    lRates.Add(new SdhMonthRatesModel.APIRateValues
                    {
                        RateNameID = DBUtils.SQLObjectGetId(lRow[0]),
                        RateName = DBUtils.SQLObjectGetString(lRow[1]),
                        ProductID = DBUtils.SQLObjectGetId(lRow[2]),
                        ProductName = DBUtils.SQLObjectGetString(lRow[3]),
                        Month = DBUtils.SQLGetObjectZeroId(lRow[4]),
                        Year = DBUtils.SQLGetObjectZeroId(lRow[5]),
                        RateType = DBUtils.SQLGetObjectZeroId(lRow[6]),
                        Unit = ParseDays(DBUtils.SQLObjectGetString(lRow[7]))
                    });
                }
            }
            return lRates;
        }

        /// <summary>
        /// Saves the unit rates from the channel pChannelID: each product's month of its rate
        /// name, a new month rate where there is none.
        /// </summary>
        public static async Task<bool> SaveAPIRates(List<SdhMonthRatesModel.APIRateValues> pRates, int pChannelID)
        {
            foreach (SdhMonthRatesModel.APIRateValues lRate in pRates ?? new List<SdhMonthRatesModel.APIRateValues>())
            {
                string lUnit = string.Join(",", (lRate.Unit ?? new List<decimal>()).ConvertAll(D => D.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                object[] lKey = { "@RateNameID", lRate.RateNameID, "@ProductID", lRate.ProductID, "@Month", lRate.Month, "@Year", lRate.Year, "@Unit", lUnit, "@RateType", lRate.RateType };
                if (await SdhQuery.Execute("UPDATE SdMonthRates SET Unit=@Unit,RateType=@RateType WHERE RateNameID=@RateNameID AND ProductID=@ProductID AND MonthVal=@Month AND YearVal=@Year", lKey) == 0)
                {
                    List<object> lNew = new List<object>(lKey) { "@ID", await SdlSequence.GetNextValue("SdMonthRates"), "@TypeID", DBUtils.SQLSetIdParm(SdhProduct.GetProductTypeID(lRate.ProductID)) };
                    await SdhQuery.Execute("INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductID,ProductTypeID,MonthVal,YearVal,Unit,RateType,IsActive) VALUES (@ID,@RateNameID,@ProductID,@TypeID,@Month,@Year,@Unit,@RateType,1)", lNew.ToArray());
                }
            }
            return true;
        }

        /// <summary>
        /// The values of a day column: the comma-separated list, an empty value as 0.
        /// </summary>
        private static List<decimal> ParseDays(string pValue)
        {
            List<decimal> lDays = new List<decimal>();
            if (!string.IsNullOrEmpty(pValue))
            {
                foreach (string lDay in pValue.Split(','))
                {
                    decimal.TryParse(lDay, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal lValue);
                    lDays.Add(lValue);
                }
            }
            return lDays;
        }
    }
}
