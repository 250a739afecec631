using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// Products and what kind they are.
    /// </summary>
    public class SdhProduct
    {
        private const string ProductColumns = "P.ProductID,P.Name,P.Description,P.ProductTypeID,P.SubCategoryID,P.Price,P.CostPrice,P.IsActive,P.IsRecipe,P.StockItem,P.IsBulkProduct,P.IsTaxable,P.IsSmallProduct," +
            "P.MasterProductID,P.SmallUnitProductID,P.MeasurementTypeID,P.SalesQuantity,P.MealCategoryID,P.ReOrderLevel,P.CategoryID2,P.CategoryID3,P.CategoryID4,P.CategoryID5,P.IsHidden,P.DisplaySequence,P.BarCode,P.ProfitMargin";

        public static bool IsConference(int pProductID)
        {
            return GetProductTypesType(GetProductTypeID(pProductID)) == ProductTypeTypes.Conference;
        }

        public static bool IsAccommodation(int pProductID)
        {
            return IsTypeAccommodation(GetProductTypeID(pProductID));
        }

        public static bool IsNonAccommodation(int pProductID)
        {
            return !IsAccommodation(pProductID);
        }

        /// <summary>
        /// The product pProductID, null when there is none.
        /// </summary>
        public static SdhProductModel GetProduct(int pProductID)
        {
            return LoadProducts("WHERE P.ProductID=@ProductID", null, null, "@ProductID", pProductID).GetAwaiter().GetResult().Find(P => true);
        }

        public static int GetProductTypeID(int pProductID)
        {
            return DBUtils.SQLObjectGetId(ProductValue("ProductTypeID", pProductID));
        }

        public static string GetProductDescription(int pProductID)
        {
            return DBUtils.SQLObjectGetString(ProductValue("Description", pProductID));
        }

        /// <summary>
        /// The units of the product on hand in the storage area.
        /// </summary>
        public static async Task<decimal> GetCurrentBalanceInStorageArea(int pProductID, int pStorageAreaID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            return DBUtils.SQLObjectGetDecimal(await SdhQuery.Scalar("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=@ProductID AND StorageAreaID=@StorageAreaID",
                pDB, pDBTran, "@ProductID", pProductID, "@StorageAreaID", pStorageAreaID));
        }

        public static string GetProductName(int pProductID)
        {
            return DBUtils.SQLObjectGetString(ProductValue("Name", pProductID));
        }

        /// <summary>
        /// The unit that the product is measured in, as it is shown after a quantity: the name of
        /// its volume or weight, "litre" or "kg" for a bulk product, else "Units".
        /// </summary>
        public static string GetProductMeasurementString(SdhProductModel pProduct)
        {
            if (pProduct == null)
            {
                return string.Empty;
            }
            switch ((MeasurementTypes)pProduct.MeasurementTypeID)
            {
                case MeasurementTypes.Volume:
                    return pProduct.IsBulkProduct ? "litre" : DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT TOP 1 Name FROM SdlProductVolumes WITH (NOLOCK) WHERE AmountInML=@Amount", "@Amount", pProduct.SalesQuantity).GetAwaiter().GetResult());
                case MeasurementTypes.Weight:
                    return pProduct.IsBulkProduct ? "kg" : DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT TOP 1 Name FROM SdlProductWeights WITH (NOLOCK) WHERE AmountInMG=@Amount", "@Amount", pProduct.SalesQuantity).GetAwaiter().GetResult());
                default:
                    return "Units";
            }
        }

        public static bool Is24Hours(int pProductID)
        {
            return DBUtils.SQLGetObjectBoolean(SdhQuery.Scalar("SELECT T.Is24Hours FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID WHERE P.ProductID=@ProductID",
                "@ProductID", pProductID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The unit price of the product on its last goods-received line, its cost price when
        /// it was never received.
        /// </summary>
        public static async Task<decimal> GetProductLastPrice(int pProductID)
        {
            object lPrice = await SdhQuery.Scalar("SELECT TOP 1 D.UnitPrice FROM SdlGoodsReceivedDetail D WITH (NOLOCK) LEFT JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber=D.OrderNumber " +
                "WHERE D.ProductID=@ProductID ORDER BY H.DateTimeReceived DESC,D.GoodsID DESC", "@ProductID", pProductID);
            return lPrice == null || lPrice is DBNull ? DBUtils.SQLObjectGetDecimal(ProductValue("CostPrice", pProductID)) : DBUtils.SQLObjectGetDecimal(lPrice);
        }

        public static async Task<decimal> GetCurrentBalanceInAllStorageAreas(int pProductID)
        {
            return DBUtils.SQLObjectGetDecimal(await SdhQuery.Scalar("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=@ProductID", "@ProductID", pProductID));
        }

        /// <summary>
        /// Splits a stock quantity into whole units of the product and the rest in its smaller
        /// size product.
        /// </summary>
        public static void doStockProductFractionUnits(SdhProductModel pProduct, ref decimal pQuantity, ref decimal pFractionQuantity, ref SdhProductModel pSmallerSizeProduct)
        {
            pFractionQuantity = 0m;
            pSmallerSizeProduct = pProduct != null && pProduct.SmallUnitsProductID > 0 ? GetProduct(pProduct.SmallUnitsProductID) : null;
            decimal lWhole = decimal.Truncate(pQuantity);
            if (pSmallerSizeProduct == null || pSmallerSizeProduct.SalesQuantity <= 0 || pProduct.SalesQuantity <= 0 || lWhole == pQuantity)
            {
                return;
            }
            // The fraction of a unit of the product, in units of the smaller size.
            pFractionQuantity = Math.Round((pQuantity - lWhole) * pProduct.SalesQuantity / pSmallerSizeProduct.SalesQuantity, 4);
            pQuantity = lWhole;
        }

        public static string GetProductTypeName(int pProductID)
        {
            return SdhProductType.GetProductTypeNameFromProductID(pProductID);
        }

        /// <summary>
        /// Saves the product (a new one when its ID is not positive), with its storage areas.
        /// </summary>
        public static async Task<SdhProductModel> Save(SdhProductModel pProduct)
        {
            bool lIsNew = pProduct.ProductID <= 0;
            if (lIsNew)
            {
                pProduct.ProductID = await SdlSequence.GetNextValue("SdlProducts");
                await SdhQuery.Execute("INSERT INTO SdlProducts (ProductID) VALUES (@ProductID)", "@ProductID", pProduct.ProductID);
            }
            await SdhQuery.Execute("UPDATE SdlProducts SET Name=@Name,Description=@Description,ProductTypeID=@ProductTypeID,SubCategoryID=@SubCategoryID,Price=@Price,CostPrice=@CostPrice,IsActive=@IsActive," +
                "IsRecipe=@IsRecipe,StockItem=@StockItem,IsBulkProduct=@IsBulkProduct,IsTaxable=@IsTaxable,IsSmallProduct=@IsSmallProduct,MasterProductID=@MasterProductID,SmallUnitProductID=@SmallUnitProductID," +
                "MeasurementTypeID=@MeasurementTypeID,SalesQuantity=@SalesQuantity,MealCategoryID=@MealCategoryID,ReOrderLevel=@ReOrderLevel,CategoryID2=@CategoryID2,CategoryID3=@CategoryID3,CategoryID4=@CategoryID4," +
                "CategoryID5=@CategoryID5,IsHidden=@IsHidden,DisplaySequence=@DisplaySequence,BarCode=@BarCode,ProfitMargin=@ProfitMargin WHERE ProductID=@ProductID",
                "@Name", pProduct.Name, "@Description", pProduct.Description, "@ProductTypeID", DBUtils.SQLSetIdParm(pProduct.ProductTypeID), "@SubCategoryID", DBUtils.SQLSetIdParm(pProduct.SubCategoryID),
                "@Price", pProduct.Price, "@CostPrice", pProduct.CostPrice, "@IsActive", pProduct.IsActive, "@IsRecipe", pProduct.IsRecipe, "@StockItem", pProduct.IsStockItem, "@IsBulkProduct", pProduct.IsBulkProduct,
                "@IsTaxable", pProduct.IsTaxable, "@IsSmallProduct", pProduct.IsSmallProduct, "@MasterProductID", DBUtils.SQLSetIdParm(pProduct.MasterProductID), "@SmallUnitProductID", DBUtils.SQLSetIdParm(pProduct.SmallUnitsProductID),
                "@MeasurementTypeID", pProduct.MeasurementTypeID, "@SalesQuantity", pProduct.SalesQuantity, "@MealCategoryID", DBUtils.SQLSetIdParm(pProduct.MealCategoryID), "@ReOrderLevel", pProduct.ReOrderLevel,
                "@CategoryID2", DBUtils.SQLSetIdParm(pProduct.CategoryID2), "@CategoryID3", DBUtils.SQLSetIdParm(pProduct.CategoryID3), "@CategoryID4", DBUtils.SQLSetIdParm(pProduct.CategoryID4), "@CategoryID5", DBUtils.SQLSetIdParm(pProduct.CategoryID5),
                "@IsHidden", pProduct.IsHidden, "@DisplaySequence", pProduct.DisplaySequence, "@BarCode", pProduct.BarCode, "@ProfitMargin", pProduct.ProfitMargin, "@ProductID", pProduct.ProductID);
            if (pProduct.StorageAreas != null)
            {
                await SdhQuery.Execute("DELETE FROM SxProductStorageArea WHERE ProductID=@ProductID", "@ProductID", pProduct.ProductID);
                foreach (int lAreaID in pProduct.StorageAreas)
                {
                    await SdhQuery.Execute("INSERT INTO SxProductStorageArea (ProductID,StorageAreaID) VALUES (@ProductID,@StorageAreaID)", "@ProductID", pProduct.ProductID, "@StorageAreaID", lAreaID);
                }
            }
            return pProduct;
        }

        /// <summary>
        /// Whether the product is a general expense rather than stock.
        /// </summary>
        public static bool IsGeneralExpense(int pProductID)
        {
            return DBUtils.SQLGetObjectBoolean(ProductValue("IsGeneralExpense", pProductID));
        }

        /// <summary>
        /// The sub-category of the product pProductID.
        /// </summary>
        public static int GetSubCategoryID(int pProductID)
        {
            return DBUtils.SQLObjectGetId(ProductValue("SubCategoryID", pProductID));
        }

        /// <summary>
        /// Whether the product pProductID is charged on the day of arrival.
        /// </summary>
        public static async Task<bool> IsChargedOnArrival(int pProductID)
        {
            return DBUtils.SQLGetObjectBoolean(await SdhQuery.Scalar("SELECT ChargeOnArrival FROM SdlProducts WITH (NOLOCK) WHERE ProductID=@ProductID", "@ProductID", pProductID));
        }

        /// <summary>
        /// Whether the product type pProductTypeID is accommodation.
        /// </summary>
        public static bool IsTypeAccommodation(int pProductTypeID)
        {
            return SdhProductType.IsTypeAccommodation(pProductTypeID);
        }

        /// <summary>
        /// Books pQuantityChange of the product pProductID in or out of the storage area pStorageAreaID:
        /// what comes in (received, or a positive change) is a new layer of stock at pCostPrice; what
        /// goes out is taken from the oldest layers first, and what no layer holds leaves a negative one.
        /// </summary>
        public static async Task UpdateStockOnHand(int pProductID, int pStorageAreaID, decimal pQuantityChange, decimal pQuantity, bool pIsReceived, int pActiveUserID, decimal pCostPrice, string pReference, string pComment, int pTransactionID)
        {
            if (pIsReceived || pQuantityChange > 0)
            {
                await SdhQuery.Execute("INSERT INTO SdlGoodsOnHand (ProductID,StorageAreaID,BalanceAvail,UnitCost,DateTimeReceived) VALUES (@ProductID,@StorageAreaID,@Units,@UnitCost,GETDATE())",
                    "@ProductID", pProductID, "@StorageAreaID", pStorageAreaID, "@Units", pQuantityChange, "@UnitCost", pCostPrice);
                return;
            }
            decimal lLeft = -pQuantityChange;
            DataTable lLayers = await SdhQuery.Rows("SELECT GoodsOnHandID,BalanceAvail,UnitCost FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=@ProductID AND StorageAreaID=@StorageAreaID AND BalanceAvail > 0 ORDER BY DateTimeReceived,GoodsOnHandID",
                "@ProductID", pProductID, "@StorageAreaID", pStorageAreaID);
            decimal lLastCost = pCostPrice;
            foreach (DataRow lLayer in lLayers.Rows)
            {
                if (lLeft <= 0)
                {
                    break;
                }
                decimal lTake = Math.Min(lLeft, DBUtils.SQLObjectGetDecimal(lLayer[1]));
                lLastCost = DBUtils.SQLObjectGetDecimal(lLayer[2]);
                await SdhQuery.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail=BalanceAvail-@Units WHERE GoodsOnHandID=@ID", "@Units", lTake, "@ID", DBUtils.SQLObjectGetId(lLayer[0]));
                lLeft -= lTake;
            }
            if (lLeft > 0)
            {
                await SdhQuery.Execute("INSERT INTO SdlGoodsOnHand (ProductID,StorageAreaID,BalanceAvail,UnitCost,DateTimeReceived) VALUES (@ProductID,@StorageAreaID,@Units,@UnitCost,GETDATE())",
                    "@ProductID", pProductID, "@StorageAreaID", pStorageAreaID, "@Units", -lLeft, "@UnitCost", lLastCost);
            }
        }

        /// <summary>
        /// How the product pProductID is measured.
        /// </summary>
        public static Infrastructure.Common.Enums.MeasurementTypes GetProductMeasurementType(int pProductID)
        {
            return (MeasurementTypes)DBUtils.SQLGetObjectZeroId(ProductValue("MeasurementTypeID", pProductID));
        }

        /// <summary>
        /// The average cost price of pQuantity units of the product pProduct in stock: the units
        /// are taken from the oldest layers of all storage areas first; the product's cost price
        /// when no stock is on hand.
        /// </summary>
        public static async Task<decimal> GetAvgPrice(SdhProductModel pProduct, decimal pQuantity)
        {
            ProductCostPrices lPrices = await GoodsOnHand.CostOfUnits(pProduct.ProductID, -1, pQuantity);
            return lPrices.TotalCostPrice == 0m ? pProduct.CostPrice : lPrices.AverageCostPrice;
        }

        /// <summary>
        /// The name of the measurement of the product pProductID, for labels.
        /// </summary>
        public static string GetProductMeasurementTypeString(int pProductID)
        {
            MeasurementTypes lType = GetProductMeasurementType(pProductID);
            return lType == MeasurementTypes.Volume ? " (Volume)" : lType == MeasurementTypes.Weight ? " (Weight)" : string.Empty;
        }

        /// <summary>
        /// The measurement of the product pProductID as a label, for example "750 ml".
        /// </summary>
        public static string GetProductMeasurementString(int pProductID)
        {
            return GetProductMeasurementString(GetProduct(pProductID));
        }

        /// <summary>
        /// The kind of the product type pProductTypeID.
        /// </summary>
        public static ProductTypeTypes GetProductTypesType(int pProductTypeID)
        {
            return (ProductTypeTypes)DBUtils.SQLGetObjectZeroId(SdhQuery.Scalar("SELECT ProductTypeType FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeID=@ProductTypeID", "@ProductTypeID", pProductTypeID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The products of the category pCategoryID and subcategory pSubCategoryID (-1 for all)
        /// whose name holds pSearchStr, as the product list shows them; inactive products too when
        /// pNotActive is set. A main category is a sales product type (SxSalesCategoryProducts).
        /// </summary>
        public static async Task<List<ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory, bool pNotActive = false)
        {
            string lWhere = "WHERE (@Search='' OR P.Name LIKE '%' + @Search + '%')";
            if (!pNotActive)
            {
                lWhere += " AND P.IsActive=@Active";
            }
            if (!pShowSmallerUnits)
            {
                lWhere += " AND ISNULL(P.IsSmallProduct,0)=0";
            }
            if (pCategoryID > 0)
            {
                lWhere += pIsMainCategory ? " AND P.ProductID IN (SELECT X.ProductID FROM SxSalesCategoryProducts X WITH (NOLOCK) WHERE X.SalesProductTypeID=@CategoryID" + (pSubCategoryID > 0 ? " AND X.SalesSubCategoryID=@SubCategoryID)" : ")")
                    : " AND (P.ProductTypeID=@CategoryID OR P.CategoryID2=@CategoryID OR P.CategoryID3=@CategoryID OR P.CategoryID4=@CategoryID OR P.CategoryID5=@CategoryID)" + (pSubCategoryID > 0 ? " AND P.SubCategoryID=@SubCategoryID" : "");
            }
            List<ProductsList> lList = new List<ProductsList>();
            foreach (DataRow lRow in (await SdhQuery.Rows("SELECT P.ProductID,P.MasterProductID,P.Name,P.Description,T.Name,S.Name,P.StockItem,P.IsBulkProduct,P.IsRecipe,P.IsSmallProduct,P.IsActive,P.IsGeneralExpense " +
                "FROM SdlProducts P WITH (NOLOCK) LEFT JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID LEFT JOIN SdlSubCategories S WITH (NOLOCK) ON S.SubCategoryID=P.SubCategoryID " + lWhere + " ORDER BY P.Name",
                "@Search", pSearchStr ?? string.Empty, "@Active", true, "@CategoryID", pCategoryID, "@SubCategoryID", pSubCategoryID)).Rows)
            {
                bool lStock = DBUtils.SQLGetObjectBoolean(lRow[6]);
                lList.Add(new ProductsList
                {
                    ProductID = DBUtils.SQLObjectGetId(lRow[0]),
                    MasterProductID = DBUtils.SQLObjectGetId(lRow[1]),
                    Name = DBUtils.SQLObjectGetString(lRow[2]),
                    Description = DBUtils.SQLObjectGetString(lRow[3]),
                    CategoryName = DBUtils.SQLObjectGetString(lRow[4]),
                    SubCategoryName = DBUtils.SQLObjectGetString(lRow[5]),
                    Stock = lStock,
                    Bulk = DBUtils.SQLGetObjectBoolean(lRow[7]),
                    Recipe = DBUtils.SQLGetObjectBoolean(lRow[8]),
                    IsSmallProduct = DBUtils.SQLGetObjectBoolean(lRow[9]),
                    IsActive = DBUtils.SQLGetObjectBoolean(lRow[10]),
                    // Stock is bought and issued; a product that is not a general expense is sold.
                    Purchase = lStock || DBUtils.SQLGetObjectBoolean(lRow[11]),
                    Issue = lStock,
                    Sell = !DBUtils.SQLGetObjectBoolean(lRow[11])
                });
            }
            return lList;
        }

        /// <summary>
        /// Activates or deactivates the smaller unit product pSmallUnitProductID.
        /// </summary>
        public static async Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            return await SdhQuery.Execute("UPDATE SdlProducts SET IsActive=@IsActive WHERE ProductID=@ProductID AND IsSmallProduct=@Small",
                "@IsActive", pIsActive, "@ProductID", pSmallUnitProductID, "@Small", true) > 0;
        }

        /// <summary>
        /// The next free scale product code: one above the highest of the products.
        /// </summary>
        public static async Task<string> GetNextScaleProdID()
        {
            return (DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT MAX(ScaleProdID) FROM SdlProducts WITH (NOLOCK)")) + 1).ToString();
        }

        /// <summary>
        /// The price of the smaller unit of the product.
        /// </summary>
        public static async Task<decimal> GetSmallerUnitPrice(int pProductID)
        {
            return DBUtils.SQLObjectGetDecimal(await SdhQuery.Scalar("SELECT S.Price FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProducts S WITH (NOLOCK) ON S.ProductID=P.SmallUnitProductID WHERE P.ProductID=@ProductID",
                "@ProductID", pProductID));
        }

        /// <summary>
        /// The tax percentage of the product type: the sum of its active taxes.
        /// </summary>
        public static async Task<string> GetProductTaxPerc(int pProductTypeID)
        {
            decimal lPerc = 0m;
            foreach (TaxInfo lTax in await SdhTaxes.GetTaxInfos(pProductTypeID, -1, false))
            {
                lPerc += lTax.mIsActive ? (decimal)lTax.mPercentage : 0m;
            }
            return lPerc.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The highest tax percentage of the product, of the taxes of its categories.
        /// </summary>
        public static async Task<string> GetProductHighestTaxPerc(int pProductID)
        {
            return DBUtils.SQLObjectGetDecimal(await SdhQuery.Scalar("SELECT MAX(T.Percentage) FROM SdlTaxes T WITH (NOLOCK) INNER JOIN SxProductTypeTax X WITH (NOLOCK) ON X.TaxID=T.TaxID " +
                "INNER JOIN SdlProducts P WITH (NOLOCK) ON X.ProductTypeID IN (P.ProductTypeID,P.CategoryID2,P.CategoryID3,P.CategoryID4,P.CategoryID5) WHERE P.ProductID=@ProductID AND T.IsActive=@Active AND ISNULL(X.IsMainCategory,0)=0",
                "@ProductID", pProductID, "@Active", true)).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether stock was taken on the product.
        /// </summary>
        public static Task<bool> IsStockPerformedOnProduct(int pProductID)
        {
            return Exists("SdlStockTake", pProductID);
        }

        /// <summary>
        /// Whether a rate uses the product.
        /// </summary>
        public static Task<bool> IsProductLinkedToRate(int pProductID)
        {
            return Exists("SdMonthRates", pProductID);
        }

        /// <summary>
        /// Sets the product's price pPrice in the rates: every day of the product's month rates
        /// from this month on, and its own price.
        /// </summary>
        public static async Task<bool> DoProductRates(int pProductID, decimal pPrice)
        {
            DateTime lToday = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            DataTable lRates = await SdhQuery.Rows("SELECT MonthRateID,MonthVal,YearVal FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=@ProductID AND (YearVal * 12 + MonthVal) >= @Month",
                "@ProductID", pProductID, "@Month", lToday.Year * 12 + lToday.Month);
            foreach (DataRow lRate in lRates.Rows)
            {
                int lDays = DateTime.DaysInMonth(DBUtils.SQLGetObjectZeroId(lRate[2]), DBUtils.SQLGetObjectZeroId(lRate[1]));
                string lUnit = string.Join(",", System.Linq.Enumerable.Repeat(pPrice.ToString(System.Globalization.CultureInfo.InvariantCulture), lDays));
                await SdhQuery.Execute("UPDATE SdMonthRates SET Unit=@Unit WHERE MonthRateID=@ID", "@Unit", lUnit, "@ID", DBUtils.SQLObjectGetId(lRate[0]));
            }
            return await SdhQuery.Execute("UPDATE SdlProducts SET Price=@Price WHERE ProductID=@ProductID", "@Price", pPrice, "@ProductID", pProductID) > 0;
        }

        /// <summary>
        /// The price of the product in the rate pRateNameID today: the day's value of its month
        /// rate, the product's own price when the rate has none.
        /// </summary>
        public static async Task<decimal> GetProductPrice(int pProductID, int pRateNameID)
        {
            DateTime lToday = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            object lUnit = await SdhQuery.Scalar("SELECT TOP 1 Unit FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=@ProductID AND RateNameID=@RateNameID AND MonthVal=@Month AND YearVal=@Year AND IsActive=@Active",
                "@ProductID", pProductID, "@RateNameID", pRateNameID, "@Month", lToday.Month, "@Year", lToday.Year, "@Active", true);
            string[] lDays = DBUtils.SQLObjectGetString(lUnit).Split(',');
            if (lDays.Length >= lToday.Day && decimal.TryParse(lDays[lToday.Day - 1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal lPrice))
            {
                return lPrice;
            }
            return DBUtils.SQLObjectGetDecimal(ProductValue("Price", pProductID));
        }

        /// <summary>
        /// The deleted (inactive) products or categories of the kinds asked for: products of the
        /// category pCategoryID (all when it is not positive), smaller units, product types,
        /// subcategories and main (sales) categories.
        /// </summary>
        public static List<DeletedProductsList> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
        {
            List<string> lParts = new List<string>();
            if (pProduct || pIsSmallerUnits)
            {
                lParts.Add("SELECT ProductID,Name,'Product' FROM SdlProducts WITH (NOLOCK) WHERE IsActive=@Inactive AND ISNULL(IsSmallProduct,0)=@Small AND (@CategoryID <= 0 OR ProductTypeID=@CategoryID)");
            }
            if (pCategory)
            {
                lParts.Add("SELECT ProductTypeID,Name,'Category' FROM SdlProductTypes WITH (NOLOCK) WHERE IsActive=@Inactive");
            }
            if (pSubCategory)
            {
                lParts.Add("SELECT SubCategoryID,Name,'SubCategory' FROM SdlSubCategories WITH (NOLOCK) WHERE IsActive=@Inactive");
            }
            if (pMainCategory)
            {
                lParts.Add("SELECT SalesProductTypeID,Name,'MainCategory' FROM SdlSalesProductTypes WITH (NOLOCK) WHERE IsActive=@Inactive");
            }
            List<DeletedProductsList> lList = new List<DeletedProductsList>();
            if (lParts.Count == 0)
            {
                return lList;
            }
            foreach (DataRow lRow in SdhQuery.Rows(string.Join(" UNION ALL ", lParts) + " ORDER BY 2", "@Inactive", false, "@Small", pIsSmallerUnits, "@CategoryID", pCategoryID).GetAwaiter().GetResult().Rows)
            {
                lList.Add(new DeletedProductsList { ID = DBUtils.SQLObjectGetId(lRow[0]), Name = DBUtils.SQLObjectGetString(lRow[1]), Kind = DBUtils.SQLObjectGetString(lRow[2]) });
            }
            return lList;
        }

        /// <summary>
        /// The telephone extension of the product (room).
        /// </summary>
        public static string GetProductTellExt(int pProdID)
        {
            return DBUtils.SQLObjectGetString(ProductValue("TelExt", pProdID));
        }

        /// <summary>
        /// The products that pWhere selects, in the order of their names.
        /// </summary>
        internal static async Task<List<SdhProductModel>> LoadProducts(string pWhere, IDatabase pDB, DbTransaction pDBTran, params object[] pParams)
        {
            return SdhQuery.Items(await SdhQuery.Rows("SELECT " + ProductColumns + " FROM SdlProducts P WITH (NOLOCK) " + pWhere + " ORDER BY P.Name", pDB, pDBTran, pParams), lRow => new SdhProductModel
            {
                ProductID = DBUtils.SQLObjectGetId(lRow[0]),
                Name = DBUtils.SQLObjectGetString(lRow[1]),
                Description = DBUtils.SQLObjectGetString(lRow[2]),
                ProductTypeID = DBUtils.SQLObjectGetId(lRow[3]),
                SubCategoryID = DBUtils.SQLObjectGetId(lRow[4]),
                Price = DBUtils.SQLObjectGetDecimal(lRow[5]),
                CostPrice = DBUtils.SQLObjectGetDecimal(lRow[6]),
                IsActive = DBUtils.SQLGetObjectBoolean(lRow[7]),
                IsRecipe = DBUtils.SQLGetObjectBoolean(lRow[8]),
                IsStockItem = DBUtils.SQLGetObjectBoolean(lRow[9]),
                IsBulkProduct = DBUtils.SQLGetObjectBoolean(lRow[10]),
                IsTaxable = DBUtils.SQLGetObjectBoolean(lRow[11]),
                IsSmallProduct = DBUtils.SQLGetObjectBoolean(lRow[12]),
                MasterProductID = DBUtils.SQLObjectGetId(lRow[13]),
                SmallUnitsProductID = DBUtils.SQLObjectGetId(lRow[14]),
                MeasurementTypeID = DBUtils.SQLGetObjectZeroId(lRow[15]),
                SalesQuantity = DBUtils.SQLObjectGetDecimal(lRow[16]),
                MealCategoryID = DBUtils.SQLObjectGetId(lRow[17]),
                ReOrderLevel = DBUtils.SQLObjectGetDecimal(lRow[18]),
                CategoryID2 = DBUtils.SQLObjectGetId(lRow[19]),
                CategoryID3 = DBUtils.SQLObjectGetId(lRow[20]),
                CategoryID4 = DBUtils.SQLObjectGetId(lRow[21]),
                CategoryID5 = DBUtils.SQLObjectGetId(lRow[22]),
                IsHidden = DBUtils.SQLGetObjectBoolean(lRow[23]),
                DisplaySequence = DBUtils.SQLGetObjectZeroId(lRow[24]),
                BarCode = DBUtils.SQLObjectGetString(lRow[25]),
                ProfitMargin = DBUtils.SQLObjectGetDecimal(lRow[26])
            });
        }

        /// <summary>
        /// Whether pTable holds a row of the product.
        /// </summary>
        private static async Task<bool> Exists(string pTable, int pProductID)
        {
            return await SdhQuery.Scalar("SELECT TOP 1 ProductID FROM " + pTable + " WITH (NOLOCK) WHERE ProductID=@ProductID", "@ProductID", pProductID) != null;
        }

        private static object ProductValue(string pColumn, int pProductID)
        {
            return SdhQuery.Scalar("SELECT " + pColumn + " FROM SdlProducts WITH (NOLOCK) WHERE ProductID=@ProductID", "@ProductID", pProductID).GetAwaiter().GetResult();
        }
    }
}
