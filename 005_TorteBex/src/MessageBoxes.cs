using System;

namespace TorteBex
{
    /// <summary>
    /// The messages that a report shows the user.
    /// </summary>
    public static class MessageBoxes
    {
        public static void ShowError(string pMessage)
        {
            throw new NotImplementedException();
        }
    }
}
