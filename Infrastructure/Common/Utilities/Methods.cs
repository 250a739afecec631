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
        /// Reads the XML settings file Lordalia.config of the base directory.
        /// </summary>
        public static LordaliaXMLConfig LoadXMLConfig()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the internet can be reached.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            throw new NotImplementedException();
        }
    }
}
