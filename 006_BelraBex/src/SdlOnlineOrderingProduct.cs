using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The products and categories of online ordering.
    /// </summary>
    public class SdlOnlineOrderingProduct
    {
        /// <summary>
        /// Updates the online ordering products of the terminal.
        /// </summary>
        public static Task<bool> ExecuteUpdateProcedure(int pTerminalID, int pRateNameID = -1)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deactivates (or activates) the sales category online.
        /// </summary>
        public static Task<bool> DeactivateOnlineOrderingSalesCategory(int pCatID, bool pDeactivate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The online ordering products, with their images if pImages.
        /// </summary>
        public static Task<List<OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The online ordering products of the terminal.
        /// </summary>
        public static Task<List<OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The categories in their display sequence.
        /// </summary>
        public static List<OnlineOrderingCategoryModel> LoadOnlineOrderingDisplaySequenceCategories()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The categories of the terminal as displayed.
        /// </summary>
        public static Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategoriesDisplay(int pTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The categories selected for the terminal.
        /// </summary>
        public static Task<List<SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The items of the sub category in their display sequence.
        /// </summary>
        public static List<OnlineOrderingCategoryModel> GetSubCategoryItems(int pSubCategoryID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The product categories of the terminal.
        /// </summary>
        public static Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategories(int pTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The modifiers of the product.
        /// </summary>
        public static List<SellingOptionsModel> GetProductModifiers(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the edited product.
        /// </summary>
        public static Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the modifiers.
        /// </summary>
        public static Task<bool> SaveOnlineOrderingModifiers(IEnumerable<SellingOptionsModel> pModifiers)
        {
            throw new NotImplementedException();
        }
    }
}
