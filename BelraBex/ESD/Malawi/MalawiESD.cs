using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex.ESD.Malawi
{
    /// <summary>
    /// The rules of the Malawi electronic signature device that transactions follow.
    /// </summary>
    public static class MalawiESD
    {
        /// <summary>
        /// The buyer invoice type of the account, contact, reservation or tab of a transaction,
        /// looked up once per key in pCache. An account comes before a contact; a reservation's
        /// buyer is its agent, else its contact; a tab's is its account, else its contact, else its
        /// reservation's. 1 and below (or none) is the normal type.
        /// </summary>
        public static async Task<BuyerInvoiceType> ResolveBuyerInvoiceTypeCached(Dictionary<string, BuyerInvoiceType> pCache, int pAccountID, int pContactID, int pReservationID, int pPosTabID)
        {
            string lKey = pAccountID + "|" + pContactID + "|" + pReservationID + "|" + pPosTabID;
            if (pCache.TryGetValue(lKey, out BuyerInvoiceType lCached))
            {
                return lCached;
            }

            string lAccounts = SdlCache.GetSharedTableName("SdAccounts");
            string lContacts = SdlCache.GetSharedTableName("SdContacts");
            string lSQL;
            if (pAccountID > 0)
            {
                lSQL = "SELECT BuyerInvoiceType FROM " + lAccounts + " WITH (NOLOCK) WHERE AccountID = @ID";
            }
            else if (pContactID > 0)
            {
                lSQL = "SELECT BuyerInvoiceType FROM " + lContacts + " WITH (NOLOCK) WHERE ContactID = @ID";
            }
            else if (pReservationID > 0)
            {
                lSQL = "SELECT CASE WHEN R.Agent_AccountID IS NOT NULL THEN (SELECT A.BuyerInvoiceType FROM " + lAccounts + " A WITH (NOLOCK) WHERE A.AccountID = R.Agent_AccountID)" +
                    " ELSE (SELECT C.BuyerInvoiceType FROM " + lContacts + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID) END FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = @ID";
            }
            else if (pPosTabID > 0)
            {
                lSQL = "SELECT CASE WHEN P.ExternalAccountID IS NOT NULL THEN (SELECT A.BuyerInvoiceType FROM " + lAccounts + " A WITH (NOLOCK) WHERE A.AccountID = P.ExternalAccountID)" +
                    " WHEN P.ContactID IS NOT NULL THEN (SELECT C.BuyerInvoiceType FROM " + lContacts + " C WITH (NOLOCK) WHERE C.ContactID = P.ContactID)" +
                    " ELSE (SELECT CASE WHEN R.Agent_AccountID IS NOT NULL THEN (SELECT A.BuyerInvoiceType FROM " + lAccounts + " A WITH (NOLOCK) WHERE A.AccountID = R.Agent_AccountID)" +
                    " ELSE (SELECT C.BuyerInvoiceType FROM " + lContacts + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID) END FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID = P.ExternalReservationID) END" +
                    " FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID = @ID";
            }
            else
            {
                pCache[lKey] = BuyerInvoiceType.Normal;
                return BuyerInvoiceType.Normal;
            }

            int lType;
            lType = DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar(lSQL, "@ID", pAccountID > 0 ? pAccountID : pContactID > 0 ? pContactID : pReservationID > 0 ? pReservationID : pPosTabID));
            BuyerInvoiceType lResult = lType > (int)BuyerInvoiceType.Normal ? (BuyerInvoiceType)lType : BuyerInvoiceType.Normal;
            pCache[lKey] = lResult;
            return lResult;
        }

        /// <summary>
        /// Whether no levy lines are raised for a buyer of pType: the tax-zero buyers pay no levies.
        /// </summary>
        public static bool ShouldSuppressLevies(BuyerInvoiceType pType)
        {
            return pType == BuyerInvoiceType.TaxZero || pType == BuyerInvoiceType.TaxZeroENotPaid;
        }
    }
}
