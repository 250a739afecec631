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
            var lAreas = new List<StorageAreaModel>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT AreaID,Name,IsActive FROM SdlStorageAreas WITH (NOLOCK) ORDER BY Name");
                using (DbDataReader lReader = DB.ExecuteReader().Result)
                {
                    while (lReader.Read())
                    {
                        lAreas.Add(new StorageAreaModel { AreaID = DB.SQLGetId(lReader, 0).Result, Name = DB.SQLGetString(lReader, 1).Result, IsActive = DB.SQLGetBoolean(lReader, 2).Result });
                    }
                }
            }
            return lAreas;
        }
    }
}
