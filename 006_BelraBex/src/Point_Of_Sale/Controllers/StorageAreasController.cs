using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The storage areas as the POS reads them.
    /// </summary>
    public class StorageAreasController
    {
        /// <summary>
        /// The storage areas.
        /// </summary>
        public static List<StorageAreaModel> GetPOSStorageAreas()
        {
            throw new NotImplementedException();
        }
    }
}
