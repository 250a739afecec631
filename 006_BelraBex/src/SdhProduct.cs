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
    }
}
