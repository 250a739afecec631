using System;
using System.Data;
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
        /// The lines of the recipes that stand on a date: SdlRecipeProductsQty rows from their
        /// DateFrom (none for always) to their DateTo (none for open).
        /// </summary>
        private const string OnDate = "(R.DateFrom IS NULL OR R.DateFrom <= @Date) AND (R.DateTo IS NULL OR R.DateTo >= @Date)";

        /// <summary>
        /// The products of the recipe pProductID on pDate: the quantity of each (millilitres or
        /// milligrams of a product sold by volume or weight), the units of the product that it
        /// takes, and the cost of the line: the one kept, else the units at the product's average
        /// cost of stock.
        /// </summary>
        public static async Task<List<RecipeProductDetails>> GetRecipeProductsDetails(int pProductID, DateTime pDate)
        {
            List<RecipeProductDetails> lDetails = new List<RecipeProductDetails>();
            foreach (DataRow lRow in (await SdhQuery.Rows("SELECT R.ProductID,R.Qty,R.CostPrice,P.MeasurementTypeID,P.SalesQuantity FROM SdlRecipeProductsQty R WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID " +
                "WHERE R.RecipeID=@RecipeID AND " + OnDate + " ORDER BY R.ProductID", "@RecipeID", pProductID, "@Date", pDate)).Rows)
            {
                decimal lQty = DBUtils.SQLObjectGetDecimal(lRow[1]);
                decimal lSize = DBUtils.SQLObjectGetDecimal(lRow[4]);
                bool lMeasured = DBUtils.SQLGetObjectZeroId(lRow[3]) != (int)MeasurementTypes.Unit && lSize > 0;
                RecipeProductDetails lDetail = new RecipeProductDetails { ProductId = DBUtils.SQLObjectGetId(lRow[0]), Qty = lQty, Units = lMeasured ? lQty / lSize : lQty };
                lDetail.CostPrice = lRow[2] is DBNull || lRow[2] == null ? await LineCost(lDetail) : DBUtils.SQLObjectGetDecimal(lRow[2]);
                lDetails.Add(lDetail);
            }
            return lDetails;
        }

        /// <summary>
        /// Whether the product pProductID is a recipe.
        /// </summary>
        public static bool IsProductRecipe(int pProductID)
        {
            return DBUtils.SQLGetObjectBoolean(SdhQuery.Scalar("SELECT IsRecipe FROM SdlProducts WITH (NOLOCK) WHERE ProductID=@ProductID", "@ProductID", pProductID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Copies the recipe sales data of the transaction pSourceTransactionID to pTransactionID.
        /// </summary>
        public static async Task SaveRecipeProductSalesData(int pTransactionID, int pSourceTransactionID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            await SdhQuery.Execute("INSERT INTO SdlRecipeSalesData (TransactionID,RecipeID,ProductID,StorageAreaID,Quantity,CostPrice) SELECT @TransactionID,RecipeID,ProductID,StorageAreaID,Quantity,CostPrice " +
                "FROM SdlRecipeSalesData WHERE TransactionID=@SourceID", pDB, pDBTran, "@TransactionID", pTransactionID, "@SourceID", pSourceTransactionID);
        }

        /// <summary>
        /// Saves the recipe sales data of the sale pTransactionID: what each product of the recipe
        /// pProductID went into pQuantity of it, at what cost. A product that is no recipe has none.
        /// </summary>
        public static async Task SaveRecipeSalesData(int pTransactionID, int pProductID, int pStorageAreaID, decimal pQuantity)
        {
            if (!IsProductRecipe(pProductID))
            {
                return;
            }
            foreach (RecipeProductDetails lDetail in await GetRecipeProductsDetails(pProductID, Infrastructure.Common.Utilities.Methods.GetCurrentDate()))
            {
                await SdhQuery.Execute("INSERT INTO SdlRecipeSalesData (TransactionID,RecipeID,ProductID,StorageAreaID,Quantity,CostPrice) VALUES (@TransactionID,@RecipeID,@ProductID,@AreaID,@Quantity,@CostPrice)",
                    "@TransactionID", pTransactionID, "@RecipeID", pProductID, "@ProductID", lDetail.ProductId, "@AreaID", DBUtils.SQLSetIdParm(pStorageAreaID), "@Quantity", lDetail.Units * pQuantity, "@CostPrice", lDetail.CostPrice * pQuantity);
            }
        }

        /// <summary>
        /// Every recipe on pDate, the active ones only when pActiveOnly is set; its cost is the sum
        /// of its lines'.
        /// </summary>
        public static async Task<List<RecipeStruct>> LoadAll(bool pActiveOnly, DateTime pDate)
        {
            List<RecipeStruct> lRecipes = new List<RecipeStruct>();
            foreach (SdhProductModel lProduct in await SdhProduct.LoadProducts("WHERE P.IsRecipe=@Recipe" + (pActiveOnly ? " AND P.IsActive=@Recipe" : ""), null, null, "@Recipe", true))
            {
                List<RecipeProductDetails> lLines = await GetRecipeProductsDetails(lProduct.ProductID, pDate);
                decimal lCost = 0m;
                lLines.ForEach(L => lCost += L.CostPrice);
                lRecipes.Add(new RecipeStruct { RecipeID = lProduct.ProductID, Name = lProduct.Name, ProductTypeID = lProduct.ProductTypeID, CostPrice = lCost, Products = lLines });
            }
            return lRecipes;
        }

        /// <summary>
        /// Works the cost prices of the recipes out again for the user pActiveUserID, from the
        /// average cost of their products' stock: each line's cost and the recipe product's cost
        /// price are kept; the second item holds the recipes with their new cost prices.
        /// </summary>
        public static async Task<Tuple<bool, List<RecipeStruct>>> UpdateRecipesCostPrices(int pActiveUserID)
        {
            DateTime lToday = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            await SdhQuery.Execute("UPDATE SdlRecipeProductsQty SET CostPrice=NULL WHERE RecipeID IN (SELECT ProductID FROM SdlProducts WHERE IsRecipe=@Recipe AND IsActive=@Recipe)", "@Recipe", true);
            List<RecipeStruct> lRecipes = await LoadAll(true, lToday);
            foreach (RecipeStruct lRecipe in lRecipes)
            {
                foreach (RecipeProductDetails lLine in lRecipe.Products)
                {
                    await SdhQuery.Execute("UPDATE SdlRecipeProductsQty SET CostPrice=@CostPrice WHERE RecipeID=@RecipeID AND ProductID=@ProductID AND (DateFrom IS NULL OR DateFrom <= @Date) AND (DateTo IS NULL OR DateTo >= @Date)",
                        "@CostPrice", lLine.CostPrice, "@RecipeID", lRecipe.RecipeID, "@ProductID", lLine.ProductId, "@Date", lToday);
                }
                await SdhQuery.Execute("UPDATE SdlProducts SET CostPrice=@CostPrice WHERE ProductID=@ProductID", "@CostPrice", lRecipe.CostPrice, "@ProductID", lRecipe.RecipeID);
            }
            return new Tuple<bool, List<RecipeStruct>>(true, lRecipes);
        }

        /// <summary>
        /// The IDs of the products of the recipe pProductID on pDate.
        /// </summary>
        public static async Task<List<int>> GetRecipeProductIDs(int pProductID, DateTime pDate)
        {
            return SdhQuery.Items(await SdhQuery.Rows("SELECT R.ProductID FROM SdlRecipeProductsQty R WITH (NOLOCK) WHERE R.RecipeID=@RecipeID AND " + OnDate + " ORDER BY R.ProductID", "@RecipeID", pProductID, "@Date", pDate), lRow => DBUtils.SQLObjectGetId(lRow[0]));
        }

        /// <summary>
        /// The quantity of the product pProductID in the recipe pRecipeID on pDate.
        /// </summary>
        public static async Task<decimal> GetRecipeProductQty(int pRecipeID, int pProductID, DateTime pDate)
        {
            return DBUtils.SQLObjectGetDecimal(await SdhQuery.Scalar("SELECT SUM(R.Qty) FROM SdlRecipeProductsQty R WITH (NOLOCK) WHERE R.RecipeID=@RecipeID AND R.ProductID=@ProductID AND " + OnDate,
                "@RecipeID", pRecipeID, "@ProductID", pProductID, "@Date", pDate));
        }

        /// <summary>
        /// The recipe products that contain the product on pForDate.
        /// </summary>
        public static Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            return SdhProduct.LoadProducts("WHERE P.ProductID IN (SELECT R.RecipeID FROM SdlRecipeProductsQty R WITH (NOLOCK) WHERE R.ProductID=@ProductID AND " + OnDate + ")", null, null, "@ProductID", pProductID, "@Date", pForDate);
        }

        /// <summary>
        /// The cost of a recipe line: its units at the average cost of the product's stock.
        /// </summary>
        private static async Task<decimal> LineCost(RecipeProductDetails pLine)
        {
            SdhProductModel lProduct = SdhProduct.GetProduct(pLine.ProductId);
            return lProduct == null ? 0m : pLine.Units * await SdhProduct.GetAvgPrice(lProduct, pLine.Units);
        }
    }
}
