using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The VFMS ESD (fiscal device) interface.
    /// </summary>
    public class VFMSESDInterface
    {
        /// <summary>
        /// Sends the transactions to the device.
        /// </summary>
        public static Task<bool> HotelServices(List<SdhTransactionModel> pTransList)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the check-in of the reservations.
        /// </summary>
        public static Task<bool> CheckInRequest(List<SdhReservationModel> pRes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the check-out of the reservations.
        /// </summary>
        public static Task<bool> CheckOut(List<SdhReservationModel> pRes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Links the category to the device's category.
        /// </summary>
        public static Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            throw new NotImplementedException();
        }
    }
}
