using System;
using Infrastructure.Common.Enums;

namespace Logging
{
    /// <summary>
    /// Writes the program's log entries.
    /// </summary>
    public class CustomLogger
    {
        /// <summary>
        /// Writes an entry (time, venue, category, type, message and the exception with its stack)
        /// to the standard error of the process, which the host keeps in its log. pShowMessage asks
        /// for a message box, which a server has none of.
        /// </summary>
        public static void CreateLog(int pVenueID, LordaliaLogType pLogType, string message = "", Exception ex = null, bool pShowMessage = false, LordaliaLogCategory pCategory = default(LordaliaLogCategory))
        {
            Console.Error.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} venue {1} {2} {3}: {4}{5}", DateTime.Now, pVenueID, pCategory, pLogType, message, ex == null ? "" : Environment.NewLine + ex));
        }
    }
}
