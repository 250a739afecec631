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
        /// The date and time that pDateTime holds as text.
        /// </summary>
        public static DateTime GetDateTime(string pDateTime)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether this machine is a development machine, whose property server answers at
        /// localhost: set by the environment variable LORDALIA_DEVELOPMENT_PC=1 (README).
        /// </summary>
        public static bool IsLordaliaDevelopmentPC()
        {
            return Environment.GetEnvironmentVariable("LORDALIA_DEVELOPMENT_PC") == "1";
        }

        /// <summary>
        /// Whether this is a hosted install, whose companies' addresses the hosted database holds:
        /// set by the environment variable LORDALIA_HOSTED=1 (README).
        /// </summary>
        public static bool IsHosted()
        {
            return Environment.GetEnvironmentVariable("LORDALIA_HOSTED") == "1";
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

        /// <summary>
        /// The address of the contract of the channel pChannelID.
        /// </summary>
        public static string GetContractUrl(int pChannelID)
        {
            throw new NotImplementedException();
        }

        /// The current date and time of the venue.
        /// </summary>
        public static DateTime GetCurrentDateTime()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The IP address of this machine.
        /// </summary>
        public static string GetCurrentIP()
        {
            throw new NotImplementedException();
        }
    }
}
