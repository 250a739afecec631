/*
 * Reads the titles for the point of sale from the shared SdlTitles table and returns them as
 * lookup entries sorted by name.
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
    /// The titles as the POS reads them.
    /// </summary>
    public class TitlesController
    {
        /// <summary>
        /// The titles of the lookup list.
        /// </summary>
        public static List<SdlLookupElement> GetPOSLookupTitles()
        {
            // The table name comes from SdlCache.GetSharedTableName rather than a fixed string.
            return SdhQuery.Items("SELECT TitleID,Name FROM " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) ORDER BY Name", async (DB, lReader) =>
            {
                string lName = await DB.SQLGetString(lReader, 1);
                // The title's name fills both name and Description, so the entry fits lists that
                // show either field.
                return new SdlLookupElement { ID = await DB.SQLGetId(lReader, 0), name = lName, Description = lName };
            }).Result;
        }
    }
}
