/*
 * Loads one sales sub category's ID and name by its ID.
 */
using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Sales sub categories of products.
    /// </summary>
    public class SalesSubCategory
    {
        public static SalesSubCategoryModel GetSalesSubCategory(int pSalesSubCategoryID)
        {
            // Blocks until the rows arrive. An unknown ID returns null, and a match is built from
            // the first row only.
            System.Data.DataTable lRows = SdhQuery.Rows("SELECT SalesSubCategoryID,Name FROM SdlSalesSubCategories WITH (NOLOCK) WHERE SalesSubCategoryID=@ID", "@ID", pSalesSubCategoryID).GetAwaiter().GetResult();
            return lRows.Rows.Count == 0 ? null : new SalesSubCategoryModel { SalesSubCategoryID = DBUtils.SQLObjectGetId(lRows.Rows[0][0]), Name = DBUtils.SQLObjectGetString(lRows.Rows[0][1]) };
        }
    }
}
