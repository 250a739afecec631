using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;

namespace BelraBex
{
    /// <summary>
    /// Product types.
    /// </summary>
    public class SdhProductType
    {

        public static int GetMaxPax(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        public static string GetName(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        public static SdhProductTypeModel GetProductType(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        public static string GetProductTypeNameFromProductID(int pProductID)
        {
            throw new NotImplementedException();
        }

        public static string GetProductTypeNameFromProductTypeID(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        public static Task<SdhProductTypeModel> Save(SdhProductTypeModel pProductType)
        {
            throw new NotImplementedException();
        }
    }
}
