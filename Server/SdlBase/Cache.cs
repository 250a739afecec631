using System;

namespace SdlBase
{
    /// <summary>
    /// What the support window keeps for the session.
    /// </summary>
    public static class Cache
    {
        /// <summary>
        /// The signed-in user. Nobody signs in to the support window, so it stays -1, the value that
        /// the server's calls take for "no user".
        /// </summary>
        public static Int32 ActiveUserID = -1;
    }
}
