// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
using System;
using NightsbridgePosApi.Models;

namespace NightsbridgePosApi.Api
{
    /// <summary>
    /// The client of the NightsBridge POS service of one property (its BBID).
    /// </summary>
    public class PosApi
    {
        private string mBBID;

        public PosApi(string pBBID)
        {
            mBBID = pBBID;
        }

        /// <summary>
        /// Whether the service can be reached.
        /// </summary>
        public bool IsOnline()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The rooms in-house between pStartDate and pEndDate, with their guests.
        /// </summary>
        public InHouseGuests GetInHouseRooms(DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Posts a charge to the account pAccountID.
        /// </summary>
        public Extra.Response CreateExtra(string pAccountID, Extra pExtra)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Posts a payment to the account pAccountID.
        /// </summary>
        public Payment.Response CreatePayment(string pAccountID, Payment pPayment)
        {
            throw new NotImplementedException();
        }
    }
}
