using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// The log of what the users did.
    /// </summary>
    public class SdlActivityLog
    {
        /// <summary>
        /// Logs pDescription under pCategory for the record pID and the user pActiveUserID, inside
        /// pDBTran when one is given.
        /// </summary>
        public static async Task AddActivity(string pDescription, ActivityCategory pCategory, int pID, int pActiveUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
