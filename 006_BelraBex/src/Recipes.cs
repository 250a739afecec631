using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The recipes: products made from other products.
    /// </summary>
    public class Recipes
    {
        /// <summary>
        /// The products of the recipe pProductID on pDate.
        /// </summary>
        public static async Task<List<RecipeProductDetails>> GetRecipeProductsDetails(int pProductID, DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the product pProductID is a recipe.
        /// </summary>
        public static bool IsProductRecipe(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the recipe sales data of the transaction pSourceTransactionID to pTransactionID.
        /// </summary>
        public static async Task SaveRecipeProductSalesData(int pTransactionID, int pSourceTransactionID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the recipe sales data of the sale pTransactionID.
        /// </summary>
        public static async Task SaveRecipeSalesData(int pTransactionID, int pProductID, int pStorageAreaID, decimal pQuantity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every recipe on pDate, the active ones only when pActiveOnly is set.
        /// </summary>
        public static async Task<List<RecipeStruct>> LoadAll(bool pActiveOnly, DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Works the cost prices of the recipes out again for the user pActiveUserID; the second
        /// item holds the recipes with their new cost prices.
        /// </summary>
        public static async Task<Tuple<bool, List<RecipeStruct>>> UpdateRecipesCostPrices(int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The IDs of the products of the recipe pProductID on pDate.
        /// </summary>
        public static async Task<List<int>> GetRecipeProductIDs(int pProductID, DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The quantity of the product pProductID in the recipe pRecipeID on pDate.
        /// </summary>
        public static async Task<decimal> GetRecipeProductQty(int pRecipeID, int pProductID, DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The recipe products that contain the product on pForDate.
        /// </summary>
        public static Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            throw new NotImplementedException();
        }
    }
}
