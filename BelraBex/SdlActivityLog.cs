using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// The activity log: what users did, by category.
    /// </summary>
    public class SdlActivityLog
    {
        /// <summary>
        /// Logs pDescription under pCategory for the record pID and the user pUserID.
        /// </summary>
        public static async Task AddActivity(string pDescription, ActivityCategory pCategory, int pID, int pUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // With pDB the entry is written on the caller's handle (and transaction), else on its own.
            IDatabase DB = pDB ?? DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            try
            {
                await SdhQuery.Execute("INSERT INTO SdActivityLog (Category,UserID,ActionDate,Tag,Description) VALUES (@Category,@UserID,@ActionDate,@Tag,@Description)", DB, pDBTran,
                    "@Category", (int)pCategory, "@UserID", pUserID, "@ActionDate", Infrastructure.Common.Utilities.Methods.GetCurrentDateTime(), "@Tag", pID, "@Description", pDescription);
            }
            finally
            {
                if (pDB == null)
                {
                    DB.Dispose();
                }
            }
        }
    }
}
