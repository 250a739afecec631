using Infrastructure.Common.Enums;
using System;

namespace Lordalia.Api.Services.Utility
{
    /// <summary>
    /// Writes the cloud API's log entries to the host's error output, one line each.
    /// </summary>
    public static class LoggerService
    {
        public static void WriteLog(int pVenueID, LordaliaLogType pLogType, string pUrl, Exception pException)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {pLogType} venue {pVenueID} {pUrl}: {pException}");
        }
    }
}
