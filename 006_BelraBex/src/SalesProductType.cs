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
            throw new NotImplementedException();
        }
    }
}
