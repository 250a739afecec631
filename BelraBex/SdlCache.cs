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
        private static SdlVenueInfoModel mActiveVenue;
        private static readonly System.Threading.AsyncLocal<int> mLoadingVenueID = new System.Threading.AsyncLocal<int>();

        /// <summary>
        /// The active venue's settings, loaded from the database on first use and again after it
        /// is set to null. While they load, a read in the same flow gets only the venue's ID.
        /// </summary>
        public static SdlVenueInfoModel ActiveVenue
        {
            get
            {
                SdlVenueInfoModel lVenue = mActiveVenue;
                if (lVenue != null) return lVenue;
                if (mLoadingVenueID.Value != 0) return new SdlVenueInfoModel() { VenueID = mLoadingVenueID.Value };
                lVenue = ActiveVenueFromDB;
                // With no venue in the database nothing is kept, so that one saved later is found.
                if (lVenue.VenueID > 0) mActiveVenue = lVenue;
                return lVenue;
            }
            set { mActiveVenue = value; }
        }
        private static SdlInterfacesModel mInterfaces;

        /// <summary>
        /// The venue's interfaces, loaded on first use.
        /// </summary>
        public static SdlInterfacesModel Interfaces
        {
            get { return mInterfaces ?? (mInterfaces = SdlInterfaces.Load()); }
            set { mInterfaces = value; }
        }
        private static List<SdlReservationStatusModel> mReservationStatuses;
        private static List<SdlReservationTypeModel> mResTypes;
        private static List<SdlReferalModel> mReferals;
        private static List<SdhRateNameModel> mRateNames;

        /// <summary>
        /// The reservation statuses, loaded on first use.
        /// </summary>
        public static List<SdlReservationStatusModel> ReservationStatuses
        {
            get { return mReservationStatuses ?? (mReservationStatuses = SdlReservationStatus.LoadAll()); }
            set { mReservationStatuses = value; }
        }
        private static SdlLookupList mLuLookupTitles;
        private static SdlLookupList mLuLookupPOSRevenueIDs;

        /// <summary>
        /// The titles of contacts (SdlTitles), loaded on first use.
        /// </summary>
        public static SdlLookupList LuLookupTitles
        {
            get { return mLuLookupTitles ?? (mLuLookupTitles = SdlLookupList.Load("SELECT TitleID,Name FROM SdlTitles WITH (NOLOCK) ORDER BY TitleID")); }
            set { mLuLookupTitles = value; }
        }

        /// <summary>
        /// The point of sale revenue centres (SdlPOSRevenueCentres), loaded on first use.
        /// </summary>
        public static SdlLookupList LuLookupPOSRevenueIDs
        {
            get { return mLuLookupPOSRevenueIDs ?? (mLuLookupPOSRevenueIDs = SdlLookupList.Load("SELECT POSRevenueID,Name FROM SdlPOSRevenueCentres WITH (NOLOCK) ORDER BY POSRevenueID")); }
            set { mLuLookupPOSRevenueIDs = value; }
        }
        public static LordaliaConfig Config { get; set; }

        /// <summary>
        /// The name under which a table shared between venues is reached.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            string lDatabase = mLoadingVenueID.Value != 0 ? null : ActiveVenue.ContactDatabaseName;
            if (SdlVenueInfo.ShareContactDatabase(lDatabase))
            {
                return "[" + lDatabase + "].dbo." + pTableName;
            }
            return pTableName;
        }

        /// <summary>
        /// Whether this server is a replication slave of another.
        /// </summary>
        public static bool IsSymDSSlave()
        {
            return DBScripts.IsSymDSSlave();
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

        private static List<SdhProductModel> mProducts;
        private static Dictionary<int, SdhProductModel> mProductsDict;
        private static List<SdlMarketCategoryModel> mMarketCategories;
        private static List<SdlReservationText3Model> mReservationText3s;
        private static List<SdlConferenceTypeModel> mConferenceTypes;
        private static List<SdlReservationReasonModel> mReservationReasons;
        private static List<AccountsStruct> mAccounts;

        /// <summary>
        /// The venue's products, active or not, loaded on first use; setting them sets ProductsDict aside too.
        /// </summary>
        public static List<SdhProductModel> Products
        {
            get { return mProducts ?? (mProducts = SdhProduct.LoadProducts("", null, null).GetAwaiter().GetResult()); }
            set { mProducts = value; mProductsDict = null; }
        }

        /// <summary>
        /// The venue's market categories (its ReservationText1 values), loaded on first use.
        /// </summary>
        public static List<SdlMarketCategoryModel> MarketCategories
        {
            get
            {
                return mMarketCategories ?? (mMarketCategories = LoadList("SELECT MarketCategoryID,Name,IsActive FROM SdlMarketCategories WITH (NOLOCK) ORDER BY Name",
                    R => new SdlMarketCategoryModel { MarketCategoryID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), IsActive = DBUtils.SQLGetObjectBoolean(R[2]) }));
            }
            set { mMarketCategories = value; }
        }

        /// <summary>
        /// The venue's ReservationText3 values, loaded on first use.
        /// </summary>
        public static List<SdlReservationText3Model> ReservationText3s
        {
            get
            {
                return mReservationText3s ?? (mReservationText3s = LoadList("SELECT ReservationText3ID,Name FROM SdlReservationText3s WITH (NOLOCK) ORDER BY Name",
                    R => new SdlReservationText3Model { ReservationText3ID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]) }));
            }
            set { mReservationText3s = value; }
        }

        /// <summary>
        /// The countries, with their divisions (provinces or states).
        /// </summary>
        public static List<SdlCountryModel> Countries
        {
            get { return mCountries ?? (mCountries = SdlCountry.LoadAll()); }
            set { mCountries = value; }
        }

        private static List<SdlCountryModel> mCountries;
        private static List<SdhCurrencyModel> mCurrencies;

        /// <summary>
        /// The venue's conference types, loaded on first use.
        /// </summary>
        public static List<SdlConferenceTypeModel> ConferenceTypes
        {
            get
            {
                return mConferenceTypes ?? (mConferenceTypes = LoadList("SELECT ConferenceTypeID,Name,IsActive FROM SdlConferenceTypes WITH (NOLOCK) ORDER BY Name",
                    R => new SdlConferenceTypeModel { ConferenceTypeID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), IsActive = DBUtils.SQLGetObjectBoolean(R[2]) }));
            }
            set { mConferenceTypes = value; }
        }

        /// <summary>
        /// The venue's reservation reasons, loaded on first use.
        /// </summary>
        public static List<SdlReservationReasonModel> ReservationReasons
        {
            get
            {
                return mReservationReasons ?? (mReservationReasons = LoadList("SELECT ReservationReasonID,Description FROM SdlReservationReasons WITH (NOLOCK) ORDER BY ReservationReasonID",
                    R => new SdlReservationReasonModel { ReservationReasonID = DBUtils.SQLObjectGetId(R[0]), Description = DBUtils.SQLObjectGetString(R[1]) }));
            }
            set { mReservationReasons = value; }
        }

        /// <summary>
        /// The accounts (companies, agents, patrons), loaded on first use.
        /// </summary>
        public static List<AccountsStruct> Accounts
        {
            get
            {
                return mAccounts ?? (mAccounts = LoadList("SELECT AccountID,AccountTypeID,Name,IsActive FROM " + GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ORDER BY Name",
                    R => new AccountsStruct { mAccountID = DBUtils.SQLObjectGetId(R[0]), mAccountTypeID = DBUtils.SQLGetObjectZeroId(R[1]), mName = DBUtils.SQLObjectGetString(R[2]), mIsActive = DBUtils.SQLGetObjectBoolean(R[3]) }));
            }
            set { mAccounts = value; }
        }

        /// <summary>
        /// The rows that pSQL selects, each made into an item by pItem.
        /// </summary>
        private static List<T> LoadList<T>(string pSQL, Func<System.Data.DataRow, T> pItem)
        {
            return SdhQuery.Items(SdhQuery.Rows(pSQL).GetAwaiter().GetResult(), pItem);
        }
        /// <summary>
        /// The venue's foreign currencies, loaded on first use.
        /// </summary>
        public static List<SdhCurrencyModel> Currencies
        {
            get { return mCurrencies ?? (mCurrencies = SdhCurrency.LoadAll()); }
            set { mCurrencies = value; }
        }
        private static List<AppSecurityInfo> mAppSecurities;

        /// <summary>
        /// The permissions that users can be given (SdlAppSecurities), loaded on first use.
        /// </summary>
        public static List<AppSecurityInfo> AppSecurities
        {
            get
            {
                if (mAppSecurities == null)
                {
                    List<AppSecurityInfo> securities = new List<AppSecurityInfo>();
                    System.Data.DataTable rows = GetDataTable(GetDataSet("SELECT AppSecurityID,Name,Description FROM SdlAppSecurities WITH (NOLOCK) ORDER BY AppSecurityID", "", null).Result);
                    foreach (System.Data.DataRow row in rows.Rows)
                    {
                        securities.Add(new AppSecurityInfo { mAppSecuretyID = Convert.ToInt32(row[0]), mName = Convert.ToString(row[1]), mDescription = Convert.ToString(row[2]) });
                    }
                    mAppSecurities = securities;
                }
                return mAppSecurities;
            }
            set { mAppSecurities = value; }
        }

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
        public static global::CurrencyCodes.CurrencyCodes CurrencyCodes { get; set; } = new global::CurrencyCodes.CurrencyCodes();

        private static List<SdlUserModel> mUsers;

        /// <summary>
        /// The users of the venue, loaded on first use and again after they are set to null.
        /// </summary>
        public static List<SdlUserModel> Users
        {
            get { return mUsers ?? (mUsers = SdlUser.LoadAll().Result); }
            set { mUsers = value; }
        }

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
        public static SdlVenueInfoModel ActiveVenueFromDB
        {
            get
            {
                int lVenueID = SdlVenueInfo.GetVenueID().Result;
                mLoadingVenueID.Value = lVenueID;
                try
                {
                    return SdlVenueInfo.Load(lVenueID).Result;
                }
                finally
                {
                    mLoadingVenueID.Value = 0;
                }
            }
        }

        /// <summary>
        /// Whether the channel pChannelID is an online channel rather than the venue's own website.
        /// </summary>
        public static bool IsOnlineChannel(int pChannelID)
        {
            return pChannelID != (int)Channels.eWeb;
        }

        private static List<SdlPaymentTypeModel> mPaymentTypes;
        private static List<SdlExpenseTypeModel> mExpenseTypes;
        private static List<LevyInfo> mLevies;
        private static List<SdhProductTypeModel> mProductTypes;
        private static List<SalesProductTypeModel> mSalesProductTypes;

        /// <summary>
        /// The venue's payment types, active or not, loaded on first use.
        /// </summary>
        public static List<SdlPaymentTypeModel> PaymentTypes
        {
            get { return mPaymentTypes ?? (mPaymentTypes = SdlPaymentType.LoadAll(false).GetAwaiter().GetResult()); }
            set { mPaymentTypes = value; }
        }

        /// <summary>
        /// The venue's expense types, active or not, loaded on first use.
        /// </summary>
        public static List<SdlExpenseTypeModel> ExpenseTypes
        {
            get { return mExpenseTypes ?? (mExpenseTypes = SdlExpenseType.LoadAll(false).GetAwaiter().GetResult()); }
            set { mExpenseTypes = value; }
        }

        /// <summary>
        /// The venue's levies, active or not, loaded on first use.
        /// </summary>
        public static List<LevyInfo> Levies
        {
            get { return mLevies ?? (mLevies = SdhLevies.LoadAll(false).GetAwaiter().GetResult()); }
            set { mLevies = value; }
        }

        /// <summary>
        /// The venue's product types (categories), loaded on first use.
        /// </summary>
        public static List<SdhProductTypeModel> ProductTypes
        {
            get { return mProductTypes ?? (mProductTypes = SdhProductType.LoadAll().GetAwaiter().GetResult()); }
            set { mProductTypes = value; }
        }

        /// <summary>
        /// The venue's sales product types, loaded on first use.
        /// </summary>
        public static List<SalesProductTypeModel> SalesProductTypes
        {
            get
            {
                return mSalesProductTypes ?? (mSalesProductTypes = LoadList("SELECT SalesProductTypeID,Name,Description,IsActive FROM SdlSalesProductTypes WITH (NOLOCK) ORDER BY Name",
                    R => new SalesProductTypeModel { SalesProductTypeID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), Description = DBUtils.SQLObjectGetString(R[2]), IsActive = DBUtils.SQLGetObjectBoolean(R[3]) }));
            }
            set { mSalesProductTypes = value; }
        }

        /// <summary>
        /// The venue's rate names, loaded on first use.
        /// </summary>
        public static List<SdhRateNameModel> RateNames
        {
            get { return mRateNames ?? (mRateNames = SdhRateName.LoadAll(false).GetAwaiter().GetResult()); }
            set { mRateNames = value; }
        }

        /// <summary>
        /// The venue's reservation types.
        /// </summary>
        public static List<SdlReservationTypeModel> ResTypes
        {
            get { return mResTypes ?? (mResTypes = SdlReservationType.LoadAll()); }
            set { mResTypes = value; }
        }

        /// <summary>
        /// The venue's referrals (business sources).
        /// </summary>
        public static List<SdlReferalModel> Referals
        {
            get { return mReferals ?? (mReferals = SdlReferal.LoadAll()); }
            set { mReferals = value; }
        }

        private static List<StorageAreaModel> mStorageAreas;
        private static List<SellingOptionsModel> mSellingOptions;
        private static List<TaxInfo> mTaxes;
        private static List<GarletorProductVolumeModel> mProductVolumes;
        private static List<GarletorProductWeightModel> mProductWeights;
        private static List<SdlMealCategoryModel> mMealCategories;
        private static List<SdlContactTypeModel> mLuContactTypes;

        /// <summary>
        /// The venue's stock storage areas, loaded on first use.
        /// </summary>
        public static List<StorageAreaModel> StorageAreas
        {
            get { return mStorageAreas ?? (mStorageAreas = Point_Of_Sale.Controllers.StorageAreasController.GetPOSStorageAreas()); }
            set { mStorageAreas = value; }
        }

        /// <summary>
        /// The venue's selling options (modifier comments), loaded on first use.
        /// </summary>
        public static List<SellingOptionsModel> SellingOptions
        {
            get
            {
                return mSellingOptions ?? (mSellingOptions = LoadList("SELECT CommentID,Comment,ProductID FROM OnlineOrderingModifiers WITH (NOLOCK) ORDER BY CommentID",
                    R => new SellingOptionsModel { CommentID = DBUtils.SQLObjectGetId(R[0]), Comment = DBUtils.SQLObjectGetString(R[1]), ProductID = DBUtils.SQLObjectGetId(R[2]) }));
            }
            set { mSellingOptions = value; }
        }

        /// <summary>
        /// The venue's products by their ID, made from Products on first use.
        /// </summary>
        public static Dictionary<int, SdhProductModel> ProductsDict
        {
            get
            {
                Dictionary<int, SdhProductModel> lDict = mProductsDict;
                if (lDict == null)
                {
                    lDict = new Dictionary<int, SdhProductModel>();
                    foreach (SdhProductModel lProduct in Products)
                    {
                        lDict[lProduct.ProductID] = lProduct;
                    }
                    mProductsDict = lDict;
                }
                return lDict;
            }
            set { mProductsDict = value; }
        }

        /// <summary>
        /// The venue's taxes, active or not, loaded on first use.
        /// </summary>
        public static List<TaxInfo> Taxes
        {
            get
            {
                return mTaxes ?? (mTaxes = SdhTaxes.GetAllTaxInfos());
            }
            set { mTaxes = value; }
        }

        /// <summary>
        /// The volumes that products are sold in, loaded on first use.
        /// </summary>
        public static List<GarletorProductVolumeModel> ProductVolumes
        {
            get
            {
                return mProductVolumes ?? (mProductVolumes = LoadList("SELECT VolumeID,AmountInML,Name FROM SdlProductVolumes WITH (NOLOCK) ORDER BY AmountInML",
                    R => new GarletorProductVolumeModel { VolumeID = DBUtils.SQLObjectGetId(R[0]), AmountInML = DBUtils.SQLGetObjectZeroId(R[1]), Name = DBUtils.SQLObjectGetString(R[2]) }));
            }
            set { mProductVolumes = value; }
        }

        /// <summary>
        /// The weights that products are sold in, loaded on first use.
        /// </summary>
        public static List<GarletorProductWeightModel> ProductWeights
        {
            get
            {
                return mProductWeights ?? (mProductWeights = LoadList("SELECT WeightID,AmountInMG,Name FROM SdlProductWeights WITH (NOLOCK) ORDER BY AmountInMG",
                    R => new GarletorProductWeightModel { WeightID = DBUtils.SQLObjectGetId(R[0]), AmountInMG = DBUtils.SQLGetObjectZeroId(R[1]), Name = DBUtils.SQLObjectGetString(R[2]) }));
            }
            set { mProductWeights = value; }
        }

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

        /// <summary>
        /// The meal categories of products (SdlMealCategories), loaded on first use.
        /// </summary>
        public static List<SdlMealCategoryModel> MealCategories
        {
            get
            {
                return mMealCategories ?? (mMealCategories = LoadList("SELECT MealCategoryID,ChargeOnArrival FROM SdlMealCategories WITH (NOLOCK) ORDER BY MealCategoryID",
                    R => new SdlMealCategoryModel { MealCategoryID = DBUtils.SQLObjectGetId(R[0]), ChargeOnArrival = DBUtils.SQLGetObjectBoolean(R[1]) }));
            }
            set { mMealCategories = value; }
        }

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
            return System.Enum.IsDefined(typeof(TransactionTypes), pTransactionType) ? ((TransactionTypes)pTransactionType).ToString() : pTransactionType.ToString();
        }

        /// <summary>
        /// The name of a point of sale sale type.
        /// </summary>
        public static string GetSaleTypeName(int pSaleType)
        {
            return System.Enum.IsDefined(typeof(PosTableType), pSaleType) ? ((PosTableType)pSaleType).ToString() : pSaleType.ToString();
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
        /// The invoice layout of the venue, loaded on first use.
        /// </summary>
        public static SdhInvoiceLayoutModel InvoiceLayout
        {
            get { return mInvoiceLayout ?? (mInvoiceLayout = SdhInvoiceLayout.Load()); }
            set { mInvoiceLayout = value; }
        }
        private static SdhInvoiceLayoutModel mInvoiceLayout;

        /// <summary>
        /// The contact types of the lookup list, loaded on first use.
        /// </summary>
        public static List<SdlContactTypeModel> LuContactTypes
        {
            get
            {
                return mLuContactTypes ?? (mLuContactTypes = LoadList("SELECT ContactTypeID,Name FROM " + GetSharedTableName("SdlContactTypes") + " WITH (NOLOCK) ORDER BY Name",
                    R => new SdlContactTypeModel { ContactTypeID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]) }));
            }
            set { mLuContactTypes = value; }
        }

        /// <summary>
        /// The cache loaded anew: every member held (its field m...) is set aside, so that it is
        /// loaded again from the database on its next use.
        /// </summary>
        public static object SHD2WebCache
        {
            get
            {
                foreach (System.Reflection.FieldInfo lField in typeof(SdlCache).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
                {
                    if (lField.Name.StartsWith("m") && !lField.IsInitOnly) lField.SetValue(null, null);
                }
                return Interfaces;
            }
        }

        /// <summary>
        /// The rows that pSQL selects.
        /// </summary>
        public static async Task<System.Data.DataSet> GetDataSet(string pSQL, string pSharedDBName, List<DBParam> pParams)
        {
            System.Data.DataSet lDataSet = new System.Data.DataSet();
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(pSharedDBName ?? ""))
            {
                DB.CreateCommand(pSQL);
                foreach (DBParam lParam in pParams ?? new List<DBParam>())
                {
                    DB.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                }
                (await DB.CreateAdapter()).Fill(lDataSet);
            }
            return lDataSet;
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
            // The enum's name: its first part (HRC) is the short name, all its parts the full one.
            string[] parts = pProd.ToString().Split('_');
            if (pShortName)
            {
                return parts[0];
            }
            for (int i = 1; i < parts.Length; i++)
            {
                parts[i] = parts[i].Substring(0, 1) + parts[i].Substring(1).ToLowerInvariant();
            }
            return string.Join(" ", parts);
        }
    }
}
