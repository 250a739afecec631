using System;

namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// General helpers that every part uses.
    /// </summary>
    public class Methods
    {
        public static DateTime GetCurrentDate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether this machine is one of the company's own.
        /// </summary>
        public static bool IsLordaliaPC()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The time zone of the venue that was loaded last.
        /// </summary>
        public static string mTimeZoneID;

        /// <summary>
        /// Reads Lordalia.config from the program's folder.
        /// </summary>
        public static LordaliaXMLConfig LoadXMLConfig()
        {
            throw new NotImplementedException();
        }
}
}
