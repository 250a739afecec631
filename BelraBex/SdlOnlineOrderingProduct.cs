/*
 * Keeps a per-terminal copy of products, categories and product modifiers for online ordering.
 * ExecuteUpdateProcedure fills that copy from the master tables in a fixed order: it adds missing
 * products, reprices every product of the terminal, then derives top-level categories and sub
 * categories from the product rows. All the public loaders go through loadProducts or
 * loadCategories. Those two build the WHERE text and map reader columns by position, so the column
 * constants and the mapping indices must change together. The save methods update one product row,
 * or insert or update modifiers using IDs drawn from SdlSequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// The products and categories of online ordering, per terminal (OnlineOrderingProducts,
    /// OnlineOrderingCategories, OnlineOrderingModifiers). A category is a product type; its sub
    /// categories have it as their parent.
    /// </summary>
    public class SdlOnlineOrderingProduct
    {
        /// <summary>
        /// The trailing comma is needed because loadProducts appends either O.Image or NULL as the
        /// ninth column. The order here must match reader indices 0 to 7.
        /// </summary>
        private const string ProductColumns = "O.TerminalID,O.ProductID,P.Name,O.Description,O.Price,O.IsActive,O.CategoryID,O.SubCategoryID,";
        /// <summary>
        /// The order must match reader indices 0 to 4 in loadCategories. The DISTINCT there applies
        /// to all five columns together.
        /// </summary>
        private const string CategoryColumns = "CategoryID,Name,ParentCategoryID,DisplaySequence,IsActive";

        /// <summary>
        /// Updates the online ordering products of the terminal: adds the active products that it
        /// lacks, with their categories and sub categories, and prices them all at the rate
        /// pRateNameID of today where it has one, else at the product's price.
        /// </summary>
        public static async Task<bool> ExecuteUpdateProcedure(int pTerminalID, int pRateNameID = -1)
        {
            // The dialect's literal for true is spliced into the SQL text rather than bound as a
            // parameter.
            string lTrue = DatabaseHandler.SQLBoolean(true);
            // Only products with no row for this terminal are inserted, so a rerun adds no
            // duplicates. Existing rows keep their description, IsActive flag and categories. The
            // product type becomes CategoryID.
            await SdhQuery.Execute("INSERT INTO OnlineOrderingProducts (TerminalID,ProductID,Description,Price,IsActive,CategoryID,SubCategoryID)" +
                " SELECT @TerminalID,P.ProductID,P.Description,P.Price," + lTrue + ",P.ProductTypeID,P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)" +
                " WHERE P.IsActive = " + lTrue + " AND NOT EXISTS (SELECT 1 FROM OnlineOrderingProducts O WITH (NOLOCK) WHERE O.TerminalID = @TerminalID AND O.ProductID = P.ProductID)",
                "@TerminalID", pTerminalID);

            // Every product of the terminal is repriced, including rows added in earlier runs.
            // This takes one price lookup and one UPDATE per product, and the rate ID defaults to
            // -1.
            foreach (DataRow lProduct in (await SdhQuery.Rows("SELECT ProductID FROM OnlineOrderingProducts WITH (NOLOCK) WHERE TerminalID = @TerminalID", "@TerminalID", pTerminalID)).Rows)
            {
                int lProductID = DBUtils.SQLObjectGetId(lProduct[0]);
                await SdhQuery.Execute("UPDATE OnlineOrderingProducts SET Price = @Price WHERE TerminalID = @TerminalID AND ProductID = @ProductID",
                    "@Price", await SdhProduct.GetProductPrice(lProductID, pRateNameID), "@TerminalID", pTerminalID, "@ProductID", lProductID);
            }

            // Adds one top-level row per distinct CategoryID among the terminal's products. It has
            // no parent and its DisplaySequence starts equal to CategoryID. The inner join skips
            // categories with no SdlProductTypes row. This must run after the product insert so
            // that new products' categories are included.
            await SdhQuery.Execute("INSERT INTO OnlineOrderingCategories (TerminalID,CategoryID,Name,ParentCategoryID,DisplaySequence,IsActive)" +
                " SELECT DISTINCT @TerminalID,O.CategoryID,T.Name,NULL,O.CategoryID," + lTrue + " FROM OnlineOrderingProducts O WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = O.CategoryID" +
                " WHERE O.TerminalID = @TerminalID AND NOT EXISTS (SELECT 1 FROM OnlineOrderingCategories C WITH (NOLOCK) WHERE C.TerminalID = @TerminalID AND C.CategoryID = O.CategoryID AND C.ParentCategoryID IS NULL)",
                "@TerminalID", pTerminalID);

            // Adds sub category rows whose parent is the product's CategoryID. A sub category used
            // under two categories gets two rows, and DisplaySequence starts at SubCategoryID.
            // Products whose SubCategoryID has no SdlSubCategories row add nothing.
            await SdhQuery.Execute("INSERT INTO OnlineOrderingCategories (TerminalID,CategoryID,Name,ParentCategoryID,DisplaySequence,IsActive)" +
                " SELECT DISTINCT @TerminalID,O.SubCategoryID,S.Name,O.CategoryID,O.SubCategoryID," + lTrue + " FROM OnlineOrderingProducts O WITH (NOLOCK) INNER JOIN SdlSubCategories S WITH (NOLOCK) ON S.SubCategoryID = O.SubCategoryID" +
                " WHERE O.TerminalID = @TerminalID AND NOT EXISTS (SELECT 1 FROM OnlineOrderingCategories C WITH (NOLOCK) WHERE C.TerminalID = @TerminalID AND C.CategoryID = O.SubCategoryID AND C.ParentCategoryID = O.CategoryID)",
                "@TerminalID", pTerminalID);
            // Returns true whenever every statement completes; no affected-row counts are checked.
            return true;
        }

        /// <summary>
        /// Deactivates (or activates) the sales category online, on every terminal.
        /// </summary>
        public static async Task<bool> DeactivateOnlineOrderingSalesCategory(int pCatID, bool pDeactivate)
        {
            // Matches CategoryID on every terminal and at every level, so sub category rows with
            // the same ID change too. Returns false when no row matched.
            return await SdhQuery.Execute("UPDATE OnlineOrderingCategories SET IsActive = @IsActive WHERE CategoryID = @CategoryID", "@IsActive", !pDeactivate, "@CategoryID", pCatID) > 0;
        }

        /// <summary>
        /// The online ordering products, with their images if pImages.
        /// </summary>
        public static Task<List<OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive = false)
        {
            // A terminal of -1 adds no terminal filter in loadProducts, so rows of all terminals
            // come back, ordered by terminal and then name.
            return loadProducts(pImages, pViewInactive, -1);
        }

        /// <summary>
        /// The online ordering products of the terminal.
        /// </summary>
        public static Task<List<OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            // Images are never loaded here. A pTerminalID of 0 or below also returns every
            // terminal.
            return loadProducts(false, pViewInactive, pTerminalID);
        }

        /// <summary>
        /// The categories in their display sequence.
        /// </summary>
        public static List<OnlineOrderingCategoryModel> LoadOnlineOrderingDisplaySequenceCategories()
        {
            // Blocks on .Result. The filter uses no @ID, so the null ID is bound but unused, and
            // the top-level rows of all terminals are returned.
            return loadCategories("ParentCategoryID IS NULL", null).Result;
        }

        /// <summary>
        /// The categories of the terminal as displayed: the active ones in their sequence.
        /// </summary>
        public static Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategoriesDisplay(int pTerminalID)
        {
            // The terminal is bound as @ID, while the active flag is spliced in as a literal.
            return loadCategories("TerminalID = @ID AND ParentCategoryID IS NULL AND IsActive = " + DatabaseHandler.SQLBoolean(true), pTerminalID);
        }

        /// <summary>
        /// The categories of the terminal, each telling whether it is selected (active).
        /// </summary>
        public static async Task<List<SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            // Selected simply mirrors IsActive. Inactive categories are included because the
            // source query does not filter on IsActive.
            var lSelected = new List<SelectedOnlineOrderCategoriesModel>();
            foreach (OnlineOrderingCategoryModel lCategory in await LoadOnlineOrderingProductCategories(pTerminalID))
            {
                lSelected.Add(new SelectedOnlineOrderCategoriesModel { CategoryID = lCategory.CategoryID, Name = lCategory.Name, Selected = lCategory.IsActive });
            }
            return lSelected;
        }

        /// <summary>
        /// The items of the sub category in their display sequence: the categories under it.
        /// </summary>
        public static List<OnlineOrderingCategoryModel> GetSubCategoryItems(int pSubCategoryID)
        {
            // Returns the rows whose ParentCategoryID equals the argument, across all terminals,
            // blocking on .Result.
            return loadCategories("ParentCategoryID = @ID", pSubCategoryID).Result;
        }

        /// <summary>
        /// The product categories of the terminal.
        /// </summary>
        public static Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategories(int pTerminalID)
        {
            // Top-level rows of the terminal, active or not.
            return loadCategories("TerminalID = @ID AND ParentCategoryID IS NULL", pTerminalID);
        }

        /// <summary>
        /// The modifiers of the product.
        /// </summary>
        public static List<SellingOptionsModel> GetProductModifiers(int pProductID)
        {
            // Blocks until the query completes. Columns map by position, with CommentID at 0,
            // Comment at 1 and ProductID at 2.
            return SdhQuery.Items("SELECT CommentID,Comment,ProductID FROM OnlineOrderingModifiers WITH (NOLOCK) WHERE ProductID = @ProductID ORDER BY CommentID",
                async (DB, lReader) => new SellingOptionsModel { CommentID = await DB.SQLGetId(lReader, 0), Comment = await DB.SQLGetString(lReader, 1), ProductID = await DB.SQLGetId(lReader, 2) }, "@ProductID", pProductID).Result;
        }

        /// <summary>
        /// Saves the edited product of the terminal.
        /// </summary>
        public static async Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            // A null description is stored as an empty string. A null or empty Image binds NULL,
            // so ISNULL keeps the stored image, and an image can't be cleared through this method.
            // Returns true only when a row matched.
            return await SdhQuery.Execute("UPDATE OnlineOrderingProducts SET Description = @Description, Price = @Price, IsActive = @IsActive, Image = ISNULL(@Image, Image) WHERE TerminalID = @TerminalID AND ProductID = @ProductID",
                "@Description", pProduct.Description ?? "", "@Price", pProduct.Price, "@IsActive", pProduct.IsActive, "@Image", string.IsNullOrEmpty(pProduct.Image) ? null : pProduct.Image,
                "@TerminalID", pProduct.TerminalID, "@ProductID", pProduct.ProductID) > 0;
        }

        /// <summary>
        /// Saves the modifiers: changes those with an ID, adds the others.
        /// </summary>
        public static async Task<bool> SaveOnlineOrderingModifiers(IEnumerable<SellingOptionsModel> pModifiers)
        {
            // Starts true and is ANDed with each result. One failed save makes the whole result
            // false, but the loop keeps saving the rest. An empty list returns true.
            bool lResult = true;
            foreach (SellingOptionsModel lModifier in pModifiers)
            {
                // An ID of zero or below means new. The sequence value is written back onto the
                // model so the caller sees the assigned ID.
                bool lNew = lModifier.CommentID <= 0;
                if (lNew)
                {
                    lModifier.CommentID = await SdlSequence.GetNextValue("OnlineOrderingModifiers");
                }
                // An update whose CommentID matches no row affects nothing and counts as a
                // failure. A null comment is stored as an empty string.
                lResult &= await SdhQuery.Execute(lNew
                    ? "INSERT INTO OnlineOrderingModifiers (CommentID,Comment,ProductID) VALUES (@CommentID,@Comment,@ProductID)"
                    : "UPDATE OnlineOrderingModifiers SET Comment = @Comment, ProductID = @ProductID WHERE CommentID = @CommentID",
                    "@CommentID", lModifier.CommentID, "@Comment", lModifier.Comment ?? "", "@ProductID", lModifier.ProductID) > 0;
            }
            return lResult;
        }

        private static Task<List<OnlineOrderingProductModel>> loadProducts(bool pImages, bool pViewInactive, int pTerminalID)
        {
            return SdhQuery.Items("SELECT " + ProductColumns + (pImages ? "O.Image" : "NULL") + " FROM OnlineOrderingProducts O WITH (NOLOCK) LEFT OUTER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = O.ProductID WHERE 1 = 1" +
                (pViewInactive ? "" : " AND O.IsActive = " + DatabaseHandler.SQLBoolean(true)) + (pTerminalID > 0 ? " AND O.TerminalID = @TerminalID" : "") + " ORDER BY O.TerminalID,P.Name",
                async (DB, lReader) => new OnlineOrderingProductModel
                {
                    TerminalID = await DB.SQLGetId(lReader, 0),
                    ProductID = await DB.SQLGetId(lReader, 1),
                    Name = await DB.SQLGetString(lReader, 2),
                    Description = await DB.SQLGetString(lReader, 3),
                    Price = await DB.SQLGetDecimal(lReader, 4),
                    IsActive = await DB.SQLGetBoolean(lReader, 5),
                    CategoryID = await DB.SQLGetId(lReader, 6),
                    SubCategoryID = await DB.SQLGetId(lReader, 7),
                    Image = await DB.SQLGetString(lReader, 8)
                }, "@TerminalID", pTerminalID);
        }

        private static Task<List<OnlineOrderingCategoryModel>> loadCategories(string pWhere, int? pID)
        {
            return SdhQuery.Items("SELECT DISTINCT " + CategoryColumns + " FROM OnlineOrderingCategories WITH (NOLOCK) WHERE " + pWhere + " ORDER BY DisplaySequence,Name",
                async (DB, lReader) => new OnlineOrderingCategoryModel
                {
                    CategoryID = await DB.SQLGetId(lReader, 0),
                    Name = await DB.SQLGetString(lReader, 1),
                    ParentCategoryID = await DB.SQLGetId(lReader, 2),
                    DisplaySequence = await DB.SQLGetInt(lReader, 3),
                    IsActive = await DB.SQLGetBoolean(lReader, 4)
                }, "@ID", pID);
        }
    }
}
