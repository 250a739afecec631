using System;
using Infrastructure.Common.Enums;

namespace Logging
{
    /// <summary>
    /// Writes the program's log entries.
    /// </summary>
    public class CustomLogger
    {
        public static void CreateLog(int pVenueID, LordaliaLogType pLogType, string message = "", Exception ex = null, bool pShowMessage = false, LordaliaLogCategory pCategory = default(LordaliaLogCategory))
        {
            throw new NotImplementedException();
        }
    }
}
