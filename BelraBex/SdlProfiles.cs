/*
 * Lists the profile instance IDs of one class, read through SdlCache from the shared instances
 * table and ordered by ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The contact profile classes and their instances.
    /// </summary>
    public class SdlProfiles
    {
        /// <summary>
        /// The instances of the profile class pClassID.
        /// </summary>
        public static async Task<List<ProfileInstance>> LoadInstances(int pClassID)
        {
            // The table name from SdlCache.GetSharedTableName is concatenated into the SQL, while
            // the class ID goes in as a typed Int32 parameter.
            System.Data.DataTable rows = SdlCache.GetDataTable(await SdlCache.GetDataSet("SELECT ProfileInstanceID FROM " + SdlCache.GetSharedTableName("SdlProfileInstances") + " WITH (NOLOCK) WHERE ProfileClassID = @ProfileClassID ORDER BY ProfileInstanceID", "",
                new List<Infrastructure.Common.Structs.DBParam> { new Infrastructure.Common.Structs.DBParam { Name = "@ProfileClassID", DBType = System.Data.DbType.Int32, Value = pClassID } }));
            // Only ID is filled on each instance.
            return SdhQuery.Items(rows, row => new ProfileInstance { ID = DBUtils.SQLObjectGetId(row[0]) });
        }
    }
}
