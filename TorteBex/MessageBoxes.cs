using System;
using BelraBex;
using Infrastructure.Common.Enums;
using Logging;

namespace TorteBex
{
    /// <summary>
    /// The messages that a report shows the user.
    /// </summary>
    public static class MessageBoxes
    {
        public static void ShowError(string pMessage)
        {
            // The server shows no windows: the message goes to the venue's log.
            CustomLogger.CreateLog(GarletorCache.ActiveVenue?.VenueID ?? 0, LordaliaLogType.Buisness, pMessage);
        }
    }
}
