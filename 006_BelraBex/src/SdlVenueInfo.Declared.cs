using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Members of SdlVenueInfo that the program uses and none of its pieces holds.
    /// </summary>
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Whether pVenue has a support agreement in force; pMessage tells why not.
        /// </summary>
        public static bool CheckSupportAgreement(SdlVenueInfoModel pVenue, out string pMessage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All venues.
        /// </summary>
        public static Task<List<SdlVenueInfoModel>> LoadAll()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The number of reservations on each product in the period.
        /// </summary>
        public static Task<List<int>> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The number of reservations on the product in the period.
        /// </summary>
        public static Task<int> CountReservationsOnProduct(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The version of the SQL server.
        /// </summary>
        public static Task<int> GetSQLVersion()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the stored procedure pName.
        /// </summary>
        public static Task<int> SetDataSetStoredProcedure1(string pName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the database scripts that run in the background.
        /// </summary>
        public static Task<bool> RunBackgroundScripts()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the central reservation system is active for the venue.
        /// </summary>
        public static Task<bool> CheckCRSActive(int pVenueID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The ID of the venue of the database.
        /// </summary>
        public static Task<int> GetVenueID()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The database scripts that did not run or failed.
        /// </summary>
        public static MessagesResponseStruct GetUnprocessedAndErrorScripts()
        {
            throw new NotImplementedException();
        }
    }
}
