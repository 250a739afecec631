using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The active venue's settings and lookup lists, kept in memory.
    /// </summary>
    public class SdlCache
    {
        public static SdlVenueInfoModel ActiveVenue { get; set; }
        public static SdlInterfacesModel Interfaces { get; set; }
        public static List<SdlReservationStatusModel> ReservationStatuses { get; set; }
        public static SdlLookupList LuLookupTitles { get; set; }

        /// <summary>
        /// The name under which a table shared between venues is reached.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether this server is a replication slave of another.
        /// </summary>
        public static bool IsSymDSSlave()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The active venue's settings read anew from the database.
        /// </summary>
        public static SdlVenueInfoModel ActiveVenueFromDB
        {
            get { throw new NotImplementedException(); }
        }

        public static SdlLookupList LuLookupPOSRevenueIDs { get; set; }
        public static List<TaxInfo> Taxes { get; set; }
        public static List<SdlPaymentTypeModel> PaymentTypes { get; set; }

        /// <summary>
        /// Whether a list is null or holds nothing.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(ICollection<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        /// <summary>
        /// Whether a Guid is null or empty.
        /// </summary>
        public static bool GuidIsNullOrEmpty(Guid? pGuid)
        {
            return pGuid == null || pGuid.Value == Guid.Empty;
        }

        /// <summary>
        /// The cached user of the given ID, or null.
        /// </summary>
        public static SdlUserModel GetUser(int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of a point of sale transaction type.
        /// </summary>
        public static string GetTransactionTypeName(int pTransactionType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of a point of sale sale type.
        /// </summary>
        public static string GetSaleTypeName(int pSaleType)
        {
            throw new NotImplementedException();
        }
    }
}
