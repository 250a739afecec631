using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System;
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
        public static bool IsConference(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static bool IsAccommodation(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static bool IsNonAccommodation(int pProductID)
        {
            throw new NotImplementedException();
        }
    

        public static SdhProductModel GetProduct(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static int GetProductTypeID(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static string GetProductDescription(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The units of the product on hand in the storage area.
        /// </summary>
        public static Task<decimal> GetCurrentBalanceInStorageArea(int pProductID, int pStorageAreaID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        public static string GetProductName(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The unit that the product is measured in, as it is shown after a quantity.
        /// </summary>
        public static string GetProductMeasurementString(SdhProductModel pProduct)
        {
            throw new NotImplementedException();
        }

        public static bool Is24Hours(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static async Task<decimal> GetProductLastPrice(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static async Task<decimal> GetCurrentBalanceInAllStorageAreas(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Splits a stock quantity into whole units of the product and the rest in its smaller
        /// size product.
        /// </summary>
        public static void doStockProductFractionUnits(SdhProductModel pProduct, ref decimal pQuantity, ref decimal pFractionQuantity, ref SdhProductModel pSmallerSizeProduct)
        {
            throw new NotImplementedException();
        }

        public static string GetProductTypeName(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static Task<SdhProductModel> Save(SdhProductModel pProduct)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the product is a general expense rather than stock.
        /// </summary>
        public static bool IsGeneralExpense(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The sub-category of the product pProductID.
        /// </summary>
        public static int GetSubCategoryID(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the product pProductID is charged on the day of arrival.
        /// </summary>
        public static async Task<bool> IsChargedOnArrival(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the product type pProductTypeID is accommodation.
        /// </summary>
        public static bool IsTypeAccommodation(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Books pQuantityChange of the product pProductID in or out of the storage area pStorageAreaID.
        /// </summary>
        public static async Task UpdateStockOnHand(int pProductID, int pStorageAreaID, decimal pQuantityChange, decimal pQuantity, bool pIsReceived, int pActiveUserID, decimal pCostPrice, string pReference, string pComment, int pTransactionID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// How the product pProductID is measured.
        /// </summary>
        public static Infrastructure.Common.Enums.MeasurementTypes GetProductMeasurementType(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The average cost price of pQuantity units of the product pProduct in stock.
        /// </summary>
        public static async Task<decimal> GetAvgPrice(SdhProductModel pProduct, decimal pQuantity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the measurement of the product pProductID, for labels.
        /// </summary>
        public static string GetProductMeasurementTypeString(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The measurement of the product pProductID as a label, for example "750 ml".
        /// </summary>
        public static string GetProductMeasurementString(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The kind of the product type pProductTypeID.
        /// </summary>
        public static ProductTypeTypes GetProductTypesType(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The products of the category pCategoryID and subcategory pSubCategoryID (-1 for all)
        /// whose name holds pSearchStr, as the product list shows them; inactive products too when
        /// pNotActive is set.
        /// </summary>
        public static async Task<List<ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory, bool pNotActive = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Activates or deactivates the smaller unit product pSmallUnitProductID.
        /// </summary>
        public static Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The next free scale product code.
        /// </summary>
        public static Task<string> GetNextScaleProdID()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The price of the smaller unit of the product.
        /// </summary>
        public static Task<decimal> GetSmallerUnitPrice(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax percentage of the product type.
        /// </summary>
        public static Task<string> GetProductTaxPerc(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The highest tax percentage of the product.
        /// </summary>
        public static Task<string> GetProductHighestTaxPerc(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether stock was taken on the product.
        /// </summary>
        public static Task<bool> IsStockPerformedOnProduct(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether a rate uses the product.
        /// </summary>
        public static Task<bool> IsProductLinkedToRate(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the product's price pPrice in the rates.
        /// </summary>
        public static Task<bool> DoProductRates(int pProductID, decimal pPrice)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The price of the product in the rate pRateNameID.
        /// </summary>
        public static Task<decimal> GetProductPrice(int pProductID, int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The deleted products or categories of the kinds asked for.
        /// </summary>
        public static List<DeletedProductsList> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The telephone extension of the product (room).
        /// </summary>
        public static string GetProductTellExt(int pProdID)
        {
            throw new NotImplementedException();
        }
    }
}
