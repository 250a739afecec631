/*
 * Loads one lookup list, chosen by its code, with every entry it holds as an ID, a name and a
 * description.
 */
using System;
using DatabaseHandlers;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's lookup lists.
    /// </summary>
    public class Lookup
    {
        /// <summary>
        /// The lookup list whose code is pCode, with all its entries.
        /// </summary>
        public static GarletorLookup GetAllLookups(string pCode, SQLCommandList pSQLCommandList)
        {
            // The item list is created up front, so a code with no entries returns a lookup with
            // an empty list rather than null.
            GarletorLookup lookup = new GarletorLookup { Items = new System.Collections.Generic.List<SdlLookupElement>() };
            // The code is passed as a parameter, not written into the SQL text. Entries come back
            // in ID order, and the call waits on the result.
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT ID,Name,Description FROM SdlLookups WITH (NOLOCK) WHERE LookupCode = @LookupCode ORDER BY ID", "",
                new System.Collections.Generic.List<Infrastructure.Common.Structs.DBParam> { new Infrastructure.Common.Structs.DBParam { Name = "@LookupCode", DBType = System.Data.DbType.String, Value = pCode } }).Result);
            foreach (System.Data.DataRow row in rows.Rows)
            {
                lookup.Items.Add(new SdlLookupElement { ID = DBUtils.SQLObjectGetId(row[0]), name = Convert.ToString(row[1]), Description = Convert.ToString(row[2]) });
            }
            return lookup;
        }
    }
}
