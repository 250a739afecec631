using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The active venue's settings and lookup lists, kept in memory.
    /// </summary>
    public class SdlCache
    {
        public static SdlVenueInfoModel ActiveVenue { get; set; }
        public static SdlInterfacesModel Interfaces { get; set; }
        public static List<SdlReservationStatusModel> ReservationStatuses { get; set; }
        public static SdlLookupList LuLookupTitles { get; set; }
        public static SdlLookupList LuLookupPOSRevenueIDs { get; set; }
        public static LordaliaConfig Config { get; set; }

        /// <summary>
        /// The name under which a table shared between venues is reached.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether this server is a replication slave of another.
        /// </summary>
        public static bool IsSymDSSlave()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The amounts that CalculateAmountsFromPriceIncl works out from a selling price.
        /// </summary>
        public struct CalculationType
        {
            public decimal mPriceExcl;
            public decimal mGpAmount;
            public decimal mGpPercentage;
        }

        public static List<SdhProductModel> Products { get; set; }

        /// <summary>
        /// The venue's market categories (its ReservationText1 values).
        /// </summary>
        public static List<SdlMarketCategoryModel> MarketCategories { get; set; }

        /// <summary>
        /// The venue's ReservationText3 values.
        /// </summary>
        public static List<SdlReservationText3Model> ReservationText3s { get; set; }

        /// <summary>
        /// The countries, with their divisions (provinces or states).
        /// </summary>
        public static List<SdlCountryModel> Countries { get; set; }

        /// <summary>
        /// The venue's conference types.
        /// </summary>
        public static List<SdlConferenceTypeModel> ConferenceTypes { get; set; }

        /// <summary>
        /// The venue's reservation reasons.
        /// </summary>
        public static List<SdlReservationReasonModel> ReservationReasons { get; set; }

        public static List<AccountsStruct> Accounts { get; set; }
        public static List<SdhCurrencyModel> Currencies { get; set; }
        public static List<AppSecurityInfo> AppSecurities { get; set; }

        public static bool ListIsNullOrEmpty<T>(IList<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        public static T DeepCopy<T>(T pObject)
        {
            return pObject == null ? default : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(pObject));
        }

        /// <summary>
        /// Works out the price excluding tax and the gross profit of a selling price that includes tax.
        /// </summary>
        public static CalculationType CalculateAmountsFromPriceIncl(decimal pPriceIncl, decimal pCostPrice, decimal pTaxPercentage = 0, bool pTaxable = false)
        {
            // A taxable price includes pTaxPercentage of tax; the gross profit is on the price excluding it.
            CalculationType lAmounts = new CalculationType();
            lAmounts.mPriceExcl = pTaxable ? pPriceIncl - BelraBex.SdhTaxes.CalcTax(pPriceIncl, pTaxPercentage) : pPriceIncl;
            lAmounts.mGpAmount = lAmounts.mPriceExcl - pCostPrice;
            lAmounts.mGpPercentage = lAmounts.mPriceExcl == 0m ? 0m : lAmounts.mGpAmount / lAmounts.mPriceExcl * 100m;
            return lAmounts;
        }

        /// <summary>
        /// The currency codes and symbols.
        /// </summary>
        public static global::CurrencyCodes.CurrencyCodes CurrencyCodes { get; set; }

        /// <summary>
        /// The users of the venue.
        /// </summary>
        public static List<SdlUserModel> Users { get; set; }

        /// <summary>
        /// Whether pAmount is zero within the rounding of the venue's amounts.
        /// </summary>
        public static bool IsZero(decimal pAmount)
        {
            return Math.Round(pAmount, 2, MidpointRounding.AwayFromZero) == 0m;
        }

        /// <summary>
        /// The active venue's settings read again from the database.
        /// </summary>
        public static SdlVenueInfoModel ActiveVenueFromDB { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Whether the channel pChannelID is an online channel rather than the venue's own website.
        /// </summary>
        public static bool IsOnlineChannel(int pChannelID)
        {
            return pChannelID != (int)Channels.eWeb;
        }

        /// The venue's payment types.
        /// </summary>
        public static List<SdlPaymentTypeModel> PaymentTypes { get; set; }

        /// <summary>
        /// The venue's expense types.
        /// </summary>
        public static List<SdlExpenseTypeModel> ExpenseTypes { get; set; }

        /// <summary>
        /// The venue's levies.
        /// </summary>
        public static List<LevyInfo> Levies { get; set; }

        /// <summary>
        /// The venue's product types (categories).
        /// </summary>
        public static List<SdhProductTypeModel> ProductTypes { get; set; }

        /// <summary>
        /// The venue's sales product types.
        /// </summary>
        public static List<SalesProductTypeModel> SalesProductTypes { get; set; }

        /// <summary>
        /// The venue's rate names.
        /// </summary>
        public static List<SdhRateNameModel> RateNames { get; set; }

        /// <summary>
        /// The venue's reservation types.
        /// </summary>
        public static List<SdlReservationTypeModel> ResTypes { get; set; }

        /// <summary>
        /// The venue's referrals (business sources).
        /// </summary>
        public static List<SdlReferalModel> Referals { get; set; }

        /// <summary>
        /// The venue's stock storage areas.
        /// </summary>
        public static List<StorageAreaModel> StorageAreas { get; set; }

        /// <summary>
        /// The venue's selling options (modifier comments).
        /// </summary>
        public static List<SellingOptionsModel> SellingOptions { get; set; }

        /// <summary>
        /// The venue's products by their ID.
        /// </summary>
        public static Dictionary<int, SdhProductModel> ProductsDict { get; set; }

        /// <summary>
        /// The venue's taxes.
        /// </summary>
        public static List<TaxInfo> Taxes { get; set; }

        /// <summary>
        /// The volumes that products are sold in.
        /// </summary>
        public static List<GarletorProductVolumeModel> ProductVolumes { get; set; }

        /// <summary>
        /// The weights that products are sold in.
        /// </summary>
        public static List<GarletorProductWeightModel> ProductWeights { get; set; }

        /// <summary>
        /// The dates of a stay from pDateArrival to pDateDeparture, one a night; a group booking's stay as the group's.
        /// </summary>
        public static List<DateTime> GetDates(DateTime pDateArrival, DateTime pDateDeparture, bool pIsGroupBooking)
        {
            // A night a date up to the departure; a group (conference) booking has the day of
            // departure too, and a stay that begins and ends on one day has that day.
            List<DateTime> lDates = new List<DateTime>();
            for (DateTime lDate = pDateArrival.Date; lDate < pDateDeparture.Date || (pIsGroupBooking && lDate == pDateDeparture.Date); lDate = lDate.AddDays(1))
            {
                lDates.Add(lDate);
            }
            if (lDates.Count == 0)
            {
                lDates.Add(pDateArrival.Date);
            }
            return lDates;
        }

        public static List<SdlMealCategoryModel> MealCategories { get; set; }

        /// <summary>
        /// The Zapper sites whose payments are being fetched.
        /// </summary>
        public static List<long> ActiveZapperSites { get; set; }

        /// <summary>
        /// Whether pList is null or holds nothing.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        /// <summary>
        /// Whether a Guid is null or empty.
        /// </summary>
        public static bool GuidIsNullOrEmpty(Guid? pGuid)
        {
            return pGuid == null || pGuid.Value == Guid.Empty;
        }

        /// <summary>
        /// The cached user of the given ID, or null.
        /// </summary>
        public static SdlUserModel GetUser(int pUserID)
        {
            return Users?.Find(U => U.UserID == pUserID);
        }

        /// <summary>
        /// The name of a point of sale transaction type.
        /// </summary>
        public static string GetTransactionTypeName(int pTransactionType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of a point of sale sale type.
        /// </summary>
        public static string GetSaleTypeName(int pSaleType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fixed payment types (SdTransactions.PaymentTypeID): 3 is the credit note (refund).
        /// </summary>
        public enum TransactionPaymentType
        {
            CREDITNOTE = 3
        }

        /// <summary>
        /// Fixed products (SdTransactions.ProductID): 3 is the cancellation fee.
        /// </summary>
        public enum TransactionProduct
        {
            ENTERTAINMENT = 3
        }

        /// <summary>
        /// Fixed expense types (SdTransactions.ExpenseTypeID): 24 applies a deposit.
        /// </summary>
        public enum ExpenseType
        {
            LetAccommodation = 24
        }

        /// <summary>
        /// The invoice layout of the venue.
        /// </summary>
        public static SdhInvoiceLayoutModel InvoiceLayout { get; set; }

        /// <summary>
        /// The contact types of the lookup list.
        /// </summary>
        public static List<SdlContactTypeModel> LuContactTypes { get; set; }

        /// <summary>
        /// The cache of the survey data for the web, loaded on first use.
        /// </summary>
        public static object SHD2WebCache { get { throw new NotImplementedException(); } }

        /// <summary>
        /// The rows that pSQL selects.
        /// </summary>
        public static Task<System.Data.DataSet> GetDataSet(string pSQL, string pSharedDBName, List<DBParam> pParams)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first table of pDataSet.
        /// </summary>
        public static System.Data.DataTable GetDataTable(System.Data.DataSet pDataSet)
        {
            return pDataSet != null && pDataSet.Tables.Count > 0 ? pDataSet.Tables[0] : null;
        }

        /// <summary>
        /// The name of the application pProd.
        /// </summary>
        public static string GetAppName(ShAppTypes pProd, bool pShortName)
        {
            throw new NotImplementedException();
        }
    }
}
