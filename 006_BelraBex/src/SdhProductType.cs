using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The venue's product types (categories).
    /// </summary>
    public class SdhProductType
    {
        /// <summary>
        /// Whether the product type pProductTypeID is not accommodation.
        /// </summary>
        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The product type pProductTypeID.
        /// </summary>
        public static SdhProductTypeModel GetProductType(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the product type pProductTypeID.
        /// </summary>
        public static string GetName(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the product type pProductTypeID.
        /// </summary>
        public static string GetDescription(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the product type pProductTypeID, for report headings.
        /// </summary>
        public static string GetProductTypeDescription(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the sales product type pSalesProductTypeID.
        /// </summary>
        public static string GetSalesProductTypeDescription(int pSalesProductTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every product type of the venue.
        /// </summary>
        public static async Task<List<SdhProductTypeModel>> LoadAll()
        {
            throw new NotImplementedException();
        }

        public static bool IsTypeAccommodation(int pProductTypeID)
        {
            throw new NotImplementedException();
        }

        public static int GetMaxPax(int pProductTypeID)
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

        /// <summary>
        /// The product type with its main and sub categories.
        /// </summary>
        public static ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The units of measurement of the kind, the bulk ones if pIsBulk.
        /// </summary>
        public static List<Measurements> LoadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            throw new NotImplementedException();
        }
    }
}
