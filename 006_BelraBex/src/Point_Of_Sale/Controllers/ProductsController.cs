using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
        /// The product.
        /// </summary>
        public static Task<POSProductModel> GetPOSProduct(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The products of the recipe on pForDate.
        /// </summary>
        public static Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the product named pRoomName.
        /// </summary>
        public static string GetPOSProductDescriptionByName(string pRoomName)
        {
            throw new NotImplementedException();
        }
    }
}
