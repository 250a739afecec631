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
                DB.CreateCommand("INSERT INTO SdActivityLog (Category,UserID,ActionDate,Tag,Description) VALUES (@Category,@UserID,@ActionDate,@Tag,@Description)", pDBTran);
                DB.AddParameter("@Category", System.Data.DbType.Int32, (int)pCategory);
                DB.AddParameter("@UserID", System.Data.DbType.Int32, pUserID);
                DB.AddParameter("@ActionDate", System.Data.DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDateTime());
                DB.AddParameter("@Tag", System.Data.DbType.Int32, pID);
                DB.AddParameter("@Description", System.Data.DbType.String, pDescription);
                await DB.ExecuteNonQuery();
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
