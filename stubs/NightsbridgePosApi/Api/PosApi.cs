// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
// It reaches no NightsBridge server: each property (BBID) has a store in this process that keeps the
// in-house rooms put into it (AddHouseGuest) and the charges and payments created, and answers from it.
using System;
using System.Collections.Generic;
using System.Linq;
using NightsbridgePosApi.Models;

namespace NightsbridgePosApi.Api
{
    /// <summary>
    /// The client of the NightsBridge POS service of one property (its BBID).
    /// </summary>
    public class PosApi
    {
        /// <summary>
        /// What the stand-in keeps for one property.
        /// </summary>
        public class Store
        {
            public List<HouseGuest> HouseGuests { get; } = new List<HouseGuest>();
            public List<Extra> Extras { get; } = new List<Extra>();
            public List<Payment> Payments { get; } = new List<Payment>();
        }

        private static readonly Dictionary<string, Store> mStores = new Dictionary<string, Store>();

        private string mBBID;

        public PosApi(string pBBID)
        {
            mBBID = pBBID;
        }

        /// <summary>
        /// The store of the property pBBID.
        /// </summary>
        public static Store GetStore(string pBBID)
        {
            lock (mStores)
            {
                if (!mStores.TryGetValue(pBBID ?? "", out Store lStore))
                {
                    lStore = new Store();
                    mStores[pBBID ?? ""] = lStore;
                }
                return lStore;
            }
        }

        /// <summary>
        /// Puts an in-house room of the property pBBID into the stand-in's store.
        /// </summary>
        public static void AddHouseGuest(string pBBID, HouseGuest pHouseGuest)
        {
            Store lStore = GetStore(pBBID);
            lock (lStore)
            {
                lStore.HouseGuests.Add(pHouseGuest);
            }
        }

        /// <summary>
        /// Whether the service can be reached: a property is named.
        /// </summary>
        public bool IsOnline()
        {
            return !string.IsNullOrEmpty(mBBID);
        }

        /// <summary>
        /// The rooms in-house between pStartDate and pEndDate, with their guests.
        /// </summary>
        public InHouseGuests GetInHouseRooms(DateTime pStartDate, DateTime pEndDate)
        {
            Store lStore = GetStore(mBBID);
            lock (lStore)
            {
                return new InHouseGuests { HouseGuests = lStore.HouseGuests.Where(G => G.ArrivalDate.Date <= pEndDate.Date && G.DepartureDate.Date >= pStartDate.Date).ToList() };
            }
        }

        /// <summary>
        /// Posts a charge to the account pAccountID; null when no in-house room has that account.
        /// </summary>
        public Extra.Response CreateExtra(string pAccountID, Extra pExtra)
        {
            Store lStore = GetStore(mBBID);
            lock (lStore)
            {
                if (!lStore.HouseGuests.Any(G => G.AccountID.ToString() == pAccountID))
                {
                    return null;
                }
                lStore.Extras.Add(pExtra);
                return new Extra.Response { AccountID = pExtra.AccountID, ExtraID = lStore.Extras.Count + lStore.Payments.Count };
            }
        }

        /// <summary>
        /// Posts a payment to the account pAccountID; null when no in-house room has that account.
        /// </summary>
        public Payment.Response CreatePayment(string pAccountID, Payment pPayment)
        {
            Store lStore = GetStore(mBBID);
            lock (lStore)
            {
                if (!lStore.HouseGuests.Any(G => G.AccountID.ToString() == pAccountID))
                {
                    return null;
                }
                lStore.Payments.Add(pPayment);
                return new Payment.Response { AccountID = pPayment.AccountID, ExtraID = lStore.Extras.Count + lStore.Payments.Count };
            }
        }
    }
}
