/*
 * Loads one sales product type by its ID, with its name, description and active flag.
 */
using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Sales categories of products.
    /// </summary>
    public class SalesProductType
    {
        public static SalesProductTypeModel GetSalesProductType(int pSalesProductTypeID)
        {
            // The ID is passed as a parameter, and the call waits for the rows. No match returns
            // null; otherwise only the first row is read.
            System.Data.DataTable lRows = SdhQuery.Rows("SELECT SalesProductTypeID,Name,Description,IsActive FROM SdlSalesProductTypes WITH (NOLOCK) WHERE SalesProductTypeID=@ID", "@ID", pSalesProductTypeID).GetAwaiter().GetResult();
            return lRows.Rows.Count == 0 ? null : new SalesProductTypeModel
            {
                SalesProductTypeID = DBUtils.SQLObjectGetId(lRows.Rows[0][0]),
                Name = DBUtils.SQLObjectGetString(lRows.Rows[0][1]),
                Description = DBUtils.SQLObjectGetString(lRows.Rows[0][2]),
                IsActive = DBUtils.SQLGetObjectBoolean(lRows.Rows[0][3])
            };
        }
    }
}
