using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Database_Imports
{
    /// <summary>
    /// Imports into the database from spreadsheets.
    /// </summary>
    public class ImportDatabaseActivities
    {
        /// <summary>
        /// The GL codes of the posted spreadsheet.
        /// </summary>
        public static Task<SdlGLCodesWeb> ImportGLCodes(PostedFile pFile)
        {
            throw new NotImplementedException();
        }
    }
}
