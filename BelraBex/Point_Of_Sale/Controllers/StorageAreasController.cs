/*
 * Reads every storage area for the point of sale, active or not, with its active flag, sorted by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
            // There is no filter on IsActive, so callers decide what to show. The call blocks
            // until the query finishes.
            return SdhQuery.Items("SELECT AreaID,Name,IsActive FROM SdlStorageAreas WITH (NOLOCK) ORDER BY Name",
                async (DB, lReader) => new StorageAreaModel { AreaID = await DB.SQLGetId(lReader, 0), Name = await DB.SQLGetString(lReader, 1), IsActive = await DB.SQLGetBoolean(lReader, 2) }).Result;
        }
    }
}
