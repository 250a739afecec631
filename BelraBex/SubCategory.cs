/*
 * Answers questions about product subcategories from SdlSubCategories and the products under them,
 * using blocking lookups by ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The product subcategories of the venue.
    /// </summary>
    public class SubCategory
    {
        /// <summary>
        /// Whether the subcategory holds no accommodation.
        /// </summary>
        public static bool IsSubCategoryNonAccommodation(int pSubCategoryID)
        {
            // The SQL yields 1 when any product in the subcategory has a product type of type
            // Accommodation, and the result is then negated. A subcategory with no products
            // therefore counts as non-accommodation.
            return !DBUtils.SQLGetObjectBoolean(SdhQuery.Scalar("SELECT CASE WHEN EXISTS (SELECT 1 FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID " +
                "WHERE P.SubCategoryID=@ID AND T.ProductTypeType=@Accommodation) THEN 1 ELSE 0 END", "@ID", pSubCategoryID, "@Accommodation", (int)ProductTypeTypes.Accommodation).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The subcategory pSubCategoryID.
        /// </summary>
        public static SubCategoryModel GetSubCategory(int pSubCategoryID)
        {
            // Blocks on the async query until the row set is read.
            System.Data.DataTable lRows = SdhQuery.Rows("SELECT SubCategoryID,Name FROM SdlSubCategories WITH (NOLOCK) WHERE SubCategoryID=@ID", "@ID", pSubCategoryID).GetAwaiter().GetResult();
            // Returns null when no row has this ID; otherwise only the first row is read.
            return lRows.Rows.Count == 0 ? null : new SubCategoryModel { SubCategoryID = DBUtils.SQLObjectGetId(lRows.Rows[0][0]), Name = DBUtils.SQLObjectGetString(lRows.Rows[0][1]) };
        }
    }
}
