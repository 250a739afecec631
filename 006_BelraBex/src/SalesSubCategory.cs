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
            throw new NotImplementedException();
        }
    }
}
