using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Linq;
using Infrastructure.Common.Enums;
using Wrapper;

namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// General helpers that every part uses.
    /// </summary>
    public class Methods
    {
        public static DateTime GetCurrentDate()
        {
            return GetCurrentDateTime();
        }

        /// <summary>
        /// The date and time that pDateTime holds as text.
        /// </summary>
        public static DateTime GetDateTime(string pDateTime)
        {
            DateTime vDate;
            if (DateTime.TryParseExact(pDateTime, new[] { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out vDate))
            {
                return vDate;
            }
            return DateTime.Parse(pDateTime, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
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
            return IsLordaliaDevelopmentPC();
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
            XElement vIDPrefix = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lordalia.config")).Descendants().FirstOrDefault(pElement => pElement.Name.LocalName == "IDPrefix");
            return new LordaliaXMLConfig { IDPrefix = vIDPrefix?.Value };
        }

        /// <summary>
        /// Whether the internet can be reached.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The address of the contract of the channel pChannelID.
        /// </summary>
        public static string GetContractUrl(int pChannelID)
        {
            return new CommunicationWrapper(APIs.CRS).Get<string>("/ChannelContract/GetContractUrl?pChannelID=" + pChannelID);
        }

        /// <summary>
        /// The current date and time of the venue (its time zone mTimeZoneID; the machine's when none).
        /// </summary>
        public static DateTime GetCurrentDateTime()
        {
            if (string.IsNullOrEmpty(mTimeZoneID))
            {
                return DateTime.Now;
            }
            try
            {
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, mTimeZoneID);
            }
            catch (TimeZoneNotFoundException)
            {
                // A zone that this machine does not know: its own time.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// The IP address of this machine.
        /// </summary>
        public static string GetCurrentIP()
        {
            IPAddress vAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(pInterface => pInterface.OperationalStatus == OperationalStatus.Up && pInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(pInterface => pInterface.GetIPProperties().UnicastAddresses)
                .Select(pUnicast => pUnicast.Address)
                .FirstOrDefault(pIP => pIP.AddressFamily == AddressFamily.InterNetwork);
            return (vAddress ?? IPAddress.Loopback).ToString();
        }
    }
}
