using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The products as the POS reads them.
    /// </summary>
    public class ProductsController
    {
        /// <summary>
        /// The product; null when there is none.
        /// </summary>
        public static Task<POSProductModel> GetPOSProduct(int pProductID)
        {
            return SdhQuery.First("SELECT ProductID,Name,Description,Price,ProductTypeID,IsActive FROM SdlProducts WITH (NOLOCK) WHERE ProductID = @ProductID", async (DB, lReader) => new POSProductModel
            {
                ProductID = await DB.SQLGetId(lReader, 0),
                Name = await DB.SQLGetString(lReader, 1),
                Description = await DB.SQLGetString(lReader, 2),
                Price = await DB.SQLGetDecimal(lReader, 3),
                ProductTypeID = await DB.SQLGetId(lReader, 4),
                IsActive = await DB.SQLGetBoolean(lReader, 5)
            }, null, "@ProductID", pProductID);
        }

        /// <summary>
        /// The products of the recipe on pForDate.
        /// </summary>
        public static Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
        {
            return Recipes.GetRecipeProductIDs(pRecipeID, pForDate);
        }

        /// <summary>
        /// The description of the product named pRoomName.
        /// </summary>
        public static string GetPOSProductDescriptionByName(string pRoomName)
        {
            return Convert.ToString(SdhQuery.Scalar("SELECT TOP 1 Description FROM SdlProducts WITH (NOLOCK) WHERE Name = @Name", "@Name", pRoomName).Result as string ?? "");
        }
    }
}
