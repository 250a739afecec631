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
    /// The titles as the POS reads them.
    /// </summary>
    public class TitlesController
    {
        /// <summary>
        /// The titles of the lookup list.
        /// </summary>
        public static List<SdlLookupElement> GetPOSLookupTitles()
        {
            var lTitles = new List<SdlLookupElement>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT TitleID,Name FROM " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) ORDER BY Name");
                using (DbDataReader lReader = DB.ExecuteReader().Result)
                {
                    while (lReader.Read())
                    {
                        string lName = DB.SQLGetString(lReader, 1).Result;
                        lTitles.Add(new SdlLookupElement { ID = DB.SQLGetId(lReader, 0).Result, name = lName, Description = lName });
                    }
                }
            }
            return lTitles;
        }
    }
}
