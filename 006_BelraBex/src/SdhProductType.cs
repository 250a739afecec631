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
    }
}
