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
        public static Task AddActivity(string pDescription, ActivityCategory pCategory, int pID, int pUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
