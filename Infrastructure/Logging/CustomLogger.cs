using System;
using Infrastructure.Common.Enums;

namespace Logging
{
    /// <summary>
    /// Writes the program's log entries.
    /// </summary>
    public static class CustomLogger
    {
        /// <summary>
        /// Writes one log entry for a venue, with the exception that caused it if there is one.
        /// </summary>
        public static void CreateLog(int pVenueID, LordaliaLogType pLogType, string pMessage, Exception pException = null, bool pNotify = false, LordaliaLogCategory pCategory = LordaliaLogCategory.Unassigned)
        {
            throw new NotImplementedException();
        }
    }
}
