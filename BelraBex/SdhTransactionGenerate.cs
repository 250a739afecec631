/*
 * Builds one accommodation charge for each night of a reservation that has none yet, and can save
 * each one. Both public ChargeReservation overloads work out which folio and account pay and how
 * far the stay may be charged, then hand off to chargeNights. chargeNights reads the dates already
 * charged, prices each remaining night by forecasting the rate for a one-night copy of the
 * reservation, and stamps the terminal given at construction on every charge.
 */
using Infrastructure.Common.Models;
using System.Collections.Generic;
using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// Books the room charges of reservations.
    /// </summary>
    public class SdhTransactionGenerate
    {
        private readonly bool mIsDayEnd;
        /// <summary>
        /// Stamped as TerminalID on every charge that chargeNights builds.
        /// </summary>
        private readonly string mActiveTerminalID;

        public SdhTransactionGenerate(bool pIsDayEnd)
        {
            mIsDayEnd = pIsDayEnd;
            // Day-end construction has no terminal, so its charges carry an empty TerminalID.
            mActiveTerminalID = "";
        }

        public SdhTransactionGenerate(string pActiveTerminalID)
        {
            mIsDayEnd = false;
            // A null terminal is stored as empty, so TerminalID on a charge is never null.
            mActiveTerminalID = pActiveTerminalID ?? "";
        }

        /// <summary>
        /// Books the charge pCharge for the user pActiveUserID.
        /// </summary>
        public async Task ChargeReservation(ChargeInfo pCharge, int pActiveUserID, bool pIsDayEnd, bool pIsManual)
        {
            // The nights of the stay up to today that have no room charge yet, to the folio and
            // account that pay for them; a manual charge books the whole stay.
            SdhReservationModel lRes = new SdhReservationModel(SdlCache.ActiveVenue?.VenueID ?? 0)
            {
                ReservationID = pCharge.Original_ReservationID, ProductID = pCharge.ProductID, RateNameID = pCharge.RateNameID, CustomRateID = pCharge.CustomRateID,
                Adults = pCharge.Adults, Child1 = pCharge.Child1, Child2 = pCharge.Child2, Child3 = pCharge.Child3, ConfResID = pCharge.ConfResID, IsConfRoom = pCharge.IsConfRoom,
                DateArrival = pCharge.DateArrival, DateDeparture = pCharge.DateDeparture, IsTempStorage = pCharge.IsTempStorage
            };
            // chargeNights treats this bound as exclusive, so tomorrow's date lets tonight be
            // charged: with arrival on day 8, departure on day 12 and today day 10, lUpTo is day
            // 11 and nights 8, 9 and 10 are charged.
            DateTime lUpTo = pIsManual ? pCharge.DateDeparture : Methods.GetCurrentDate().Date.AddDays(1);
            // A quote is never saved, even with DoSave set; chargeNights falls back to the
            // reservation itself when ChargeTo_ReservationID is not positive.
            await chargeNights(lRes, pCharge.DoSave && !pCharge.IsQuote, pCharge.RateNameID, pActiveUserID, pCharge.ChargeTo_ReservationID, pCharge.ChargeTo_AccountID, lUpTo);
        }

        /// <summary>
        /// The room charges of the reservation at the rate pRateNameID, booked when pDoSave.
        /// </summary>
        public async Task<List<SdhTransactionModel>> ChargeReservation(SdhReservationModel pRes, bool pDoSave, int pRateNameID, int pActiveUserID, bool pDoAccommodation, bool pDoExtras, bool pNoLongStay)
        {
            // Without accommodation the result is an empty list and nothing is read or saved.
            if (!pDoAccommodation) return new List<SdhTransactionModel>();
            // A group member that has ChargeMaster set is charged to the group's master folio;
            // otherwise it is charged to its own. The agent's account pays in both cases.
            int lChargeTo = pRes.GroupReservationFolio > 0 && pRes.ChargeMaster ? pRes.GroupReservationFolio : pRes.ReservationID;
            return await chargeNights(pRes, pDoSave, pRateNameID, pActiveUserID, lChargeTo, pRes.AgentID, pRes.DateDeparture);
        }

        /// <summary>
        /// One accommodation charge for each night of pRes before pUpTo that has none, at the
        /// night's rate (a day booking is one charge), for the folio pChargeToResID.
        /// </summary>
        private async Task<List<SdhTransactionModel>> chargeNights(SdhReservationModel pRes, bool pDoSave, int pRateNameID, int pActiveUserID, int pChargeToResID, int pChargeToAccountID, DateTime pUpTo)
        {
            List<SdhTransactionModel> lCharges = new List<SdhTransactionModel>();
            // Dates of the live accommodation charges already on this reservation, including those
            // since transferred to another folio; cancelled charges and levy, payment and expense
            // rows are excluded. Times are dropped so the dates compare equal to the night dates.
            HashSet<DateTime> lCharged = new HashSet<DateTime>(await SdhQuery.Items("SELECT DateEffective FROM SdTransactions WITH (NOLOCK) WHERE ISNULL(TransferedFrom_ReservationID,ReservationID)=@ResID AND ProductTypeType=" + (int)ProductTypeTypes.Accommodation +
                " AND Cancel_TransactionID IS NULL AND LevyID IS NULL AND PaymentTypeID IS NULL AND ExpenseTypeID IS NULL", async (DB, SQLdta) => (await DB.SQLGetDateTime(SQLdta, 0)).Date, "@ResID", pRes.ReservationID));
            // Arrival and departure on the same day give 0 days; Math.Max makes that 1, so a day
            // booking is charged once. The count is also the divisor for a custom rate.
            int lNights = Math.Max(1, (pRes.DateDeparture.Date - pRes.DateArrival.Date).Days);
            for (int i = 0; i < lNights; i++)
            {
                DateTime lNight = pRes.DateArrival.Date.AddDays(i);
                // Because nights that are already charged are skipped, a rerun after saving books
                // no night twice.
                if (lNight >= pUpTo.Date || lCharged.Contains(lNight)) continue;
                SdhReservationModel lOneNight = pRes.Clone();
                lOneNight.RateNameID = pRateNameID > 0 ? pRateNameID : pRes.RateNameID;
                lOneNight.DateArrival = lNight;
                lOneNight.DateDeparture = lNight.AddDays(1);
                // The rate is pRateNameID when it is positive, else the reservation's own. For a
                // custom rate the forecast is then split over lNights and rounded to cents: 1000
                // over 3 nights gives 333.33 a night.
                decimal lAmount = await SdhReservation.GetReservationRateForcast(lOneNight);
                // A custom rate is one amount for the stay: it is spread over its nights.
                if (lOneNight.RateNameID == 1) lAmount = Math.Round(lAmount / lNights, 2, MidpointRounding.AwayFromZero);
                // The charge goes on the paying folio, while OriginalReservationID keeps the
                // reservation that stayed.
                SdhTransactionModel lCharge = new SdhTransactionModel(pRes.VenueID, TransactionTypes.DayEnd)
                {
                    ProductID = pRes.ProductID, Room_ProductID = pRes.ProductID, RateNameID = lOneNight.RateNameID, Amount = lAmount, UnitPrice = lAmount, Quantity = 1,
                    DateEffective = lNight, ReservationID = pChargeToResID > 0 ? pChargeToResID : pRes.ReservationID, OriginalReservationID = pRes.ReservationID,
                    AccountID = pChargeToAccountID, ConfResID = pRes.ConfResID, ProductTypeType = ProductTypeTypes.Accommodation, Adults = pRes.Adults, Child1 = pRes.Child1,
                    Child2 = pRes.Child2, Child3 = pRes.Child3, TerminalID = mActiveTerminalID, Comments = "Accommodation " + lNight.ToString("yyyy-MM-dd"), RevenueCentreID = -1
                };
                if (pDoSave)
                {
                    // The saved model returned replaces lCharge, so the list holds what was saved.
                    lCharge = await SdhTransaction.SaveExcludeLevy(lCharge, pChargeToAccountID, lCharge.ReservationID, pRes.ReservationID, pRes.ProductID, -1, false, false, false, false, pActiveUserID);
                    // The throw ends the loop; nights saved before it are not undone here.
                    if (!lCharge.Saved) throw new Exception("The charge of " + lNight.ToString("yyyy-MM-dd") + " on folio " + pRes.ReservationID + " was not saved");
                }
                // Unsaved charges are still returned, so a caller can show them without booking.
                lCharges.Add(lCharge);
            }
            return lCharges;
        }
    }
}
