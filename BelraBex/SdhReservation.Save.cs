/*
 * Computes and stores a reservation's deposit, and saves reservations with follow-up work. The
 * deposit method returns early for reservations that should get no deposit. Otherwise it takes a
 * percentage of the reservation total, works out the due date from the venue settings, writes the
 * values onto the model and then persists them. SaveWithChecks optionally validates, loads the
 * stored copy, saves the model and then starts unawaited background work that compares the old and
 * new copies for correspondence, activity logging and Booking.com reporting. The remaining save
 * methods set an auto-cancel date or forward to doSave with different flags.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Models;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Extensions;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// This method does the checks to see if a new deposit value should be calculated.
        /// </summary>
        /// <returns>Instance of SdhReservationModel with new deposit values</returns>
        public static async Task<SdhReservationModel> CalculateAndSaveNewReserDepositValues(SdhReservationModel pRes, bool pForceRecalc = false, bool pRecalcAmountOnly = false)
        {
            // Both branches below assign depositDate before it is used, so this current-date value
            // never reaches the saved values.
            DateTime depositDate = Methods.GetCurrentDate();
            float depositPercentage = 0;
            decimal depositAmount = 0;
            DateTime firstAccomDateCreated = Methods.GetCurrentDate();

            // Pull info from cache
            var activeVenue = GarletorCache.ActiveVenueFromDB;

            // A reservation with no positive ID has no stored record to calculate against, so the
            // model comes back unchanged.
            if (pRes.ReservationID <= 0)
                return pRes;

            // Reservations with status 3 or 4 are returned untouched.
            if (pRes.ReservationStatusID == 3 || pRes.ReservationStatusID == 4)
                return pRes;

            // check if it is a conference
            if (pRes.IsConference)
                return pRes;

            // Check if the reservation is custom, then no need to proceed to caclulate a deposit amount - depositdate will pull the custom value
            if (pRes.CustomDeposit && !pRecalcAmountOnly)
                return pRes;

            // Check if its a master group folio but the customer is not the master group - then do not update anything
            if (pRes.GroupReservationFolio > 0 && pRes.ChargeMaster && pRes.ReservationID != pRes.GroupReservationFolio)
                return pRes;

            // Do Automate Checks
            if (pForceRecalc == false)
            {
                // Unless a recalculation is forced, the venue's automation result decides, and
                // only the Deposit outcome lets the calculation continue.
                var depositCheck = await GarletorVenueInfo.AutomateTransactions(pRes);
                if (depositCheck != AutomateTransConsts.Deposit)
                    return pRes;
            }


            // Deposit percentage should be determined differently, in the case that an override is used
            if (pRecalcAmountOnly && pRes.CustomDeposit)
                depositPercentage = pRes.DepositPercentage;
            else
                depositPercentage = GetDepositPerc(pRes.OtherAccID, pRes.IsConference);

            // A zero or negative percentage means no deposit applies, so nothing is changed or
            // saved.
            if (depositPercentage <= 0)
                return pRes;

            // Calculate the deposit amount
            var result = await CalculateDepositAmount1(pRes.ReservationID, activeVenue.DepositAccomOnly, activeVenue.DepositLessComm == false);
            // The third argument passes DepositLessComm inverted, while DepositAccomOnly is passed
            // as it stands.
            decimal reservationAmount = result.Amount;
            firstAccomDateCreated = result.FirstAccomDateCreated;

            decimal depPercent = decimal.Zero;
            // The float is converted through its string form. If parsing fails, depPercent stays
            // zero, the amount becomes zero and the method returns at the next check.
            decimal.TryParse(depositPercentage.ToString(), out depPercent);

            // Example: a total of 1200 at 25 percent gives 1200 * 0.25 = 300.
            depositAmount = reservationAmount * (depPercent / 100);
            if (depositAmount <= decimal.Zero)
                return pRes;

            int depositDue = 0;
            int depositDateType = 0;

            // When only the amount of a custom deposit is recalculated, the stored date, day count
            // and date type are kept, so only the amount is refreshed.
            if(pRecalcAmountOnly && pRes.CustomDeposit)
            {
                depositDate = pRes.DepositDate;
                depositDue = pRes.DepositNoDays;
                depositDateType = pRes.DepositDateType;
            }
            else
            {
                // The sign of the venue setting is discarded, and the switch alone decides whether
                // the days are added or subtracted.
                depositDue = Math.Abs(activeVenue.DepositDue);
                depositDateType = activeVenue.DepositDateType;
                // With DepositDue of 7, CreateDate and FirstAccomEntry give 7 days after their
                // base date, while ArrivalDate gives 7 days before arrival. Any unknown type value
                // falls through to the arrival rule.
                switch ((DepositDateType)activeVenue.DepositDateType)
                {
                    case DepositDateType.CreateDate:
                        depositDate = pRes.DateCreated.AddDays(depositDue);
                        break;
                    case DepositDateType.FirstAccomEntry:
                        depositDate = firstAccomDateCreated.AddDays(depositDue);
                        break;
                    case DepositDateType.ArrivalDate:
                    default:
                        depositDate = pRes.DateArrival.AddDays(-depositDue);
                        break;
                }
            }

            // CustomDeposit stays true only in the amount-only override case, so a normal
            // recalculation clears an earlier custom flag.
            var depositValues = new ReservationDepositValues
            {
                ReservationID = pRes.ReservationID,
                DepositDate = depositDate,
                DepositPercentage = depositPercentage,
                DepositAmount = depositAmount,
                CustomDeposit = pRecalcAmountOnly && pRes.CustomDeposit,
                VenueID = activeVenue.VenueID,
                DepositDateType = depositDateType,
                DepositNoDays = depositDue
            };

            // The model is updated before SaveDepositValues is awaited, and the result of that
            // save is not inspected here.
            pRes.DepositDate = depositValues.DepositDate;
            pRes.DepositPercentage = depositValues.DepositPercentage;
            pRes.DepositAmount = depositValues.DepositAmount;
            pRes.CustomDeposit = depositValues.CustomDeposit;

            // Save values for the reservation
            await SaveDepositValues(depositValues);

            return pRes;
        }

        /// <summary>
        /// Only active reservations flagged for auto-cancel get a new AutoCancelDate.
        /// </summary>
        public static async Task<ResponseStruct> SaveCancelledReservation(SdhReservationModel pRes, int pActiveUserID)
        {
            if (pRes.IsActive && pRes.IsAutoCancel)
            {
                var autoCancelReservations = await AutoCancelReservations.Load();
                DateTime autoCancelDate;

                // Example with CancelDays 5: by created date the cancel date is 5 days after
                // creation, otherwise it is 5 days before arrival.
                if (autoCancelReservations.ByCreatedDate)
                    autoCancelDate = pRes.DateCreated.AddDays(autoCancelReservations.CancelDays);
                else
                    autoCancelDate = pRes.DateArrival.AddDays(-autoCancelReservations.CancelDays);

                pRes.AutoCancelDate = autoCancelDate;
            }

            // Validation is skipped here, and automated correspondence keeps its default of
            // running.
            return await SaveWithChecks(pRes, pActiveUserID, false);
        }

        public static async Task<ResponseStruct> SaveWithChecks(SdhReservationModel pRes, int pActiveUserID, bool doChecks = true, bool pDoAutomatedEntries = true)
        {
            // The caption and message start empty, so a save without checks returns empty strings
            // rather than nulls.
            ResponseStruct allChecksResp = new ResponseStruct();
            allChecksResp.CaptionText = "";
            allChecksResp.MessageText = "";
            if (doChecks)
            {
                // A failing check result is returned as it is and nothing is saved. A passing
                // result's caption and message are carried into the final response.
                var passedChecksResult = await DoAllChecks(pRes);
                allChecksResp = passedChecksResult;
                if (allChecksResp.Result == false)
                    return allChecksResp;
            }

            // The stored copy is read before Save overwrites it, so the background work can
            // compare old and new values and the earlier departure date.
            var DBReservation = await Load(pRes.ReservationID);          
            
            pRes = await Save(pRes, pActiveUserID);
            // The task is not awaited, so the success response is returned right after the save
            // while this work runs on.
            if (pRes.Saved == true)
                Task.Run(async () =>
                {
                    // Any exception in the background work is logged against the active venue and
                    // never reaches the caller.
                    try
                    {
                        if (pDoAutomatedEntries)
                        {
                            //check for email and sms
                            await AutomateWebCorrespondence.DoAutomatedCorrespondence(
                                AutomatedCorrespondenceType.ReservationModified,
                                DBReservation, pRes);
                        }
                        //update activity log
                        List<string> activityLogs = await GetActivityLogs(DBReservation, pRes);
                        // Each returned string becomes its own activity entry, in list order,
                        // under the Reservations category.
                        if (activityLogs != null && activityLogs.Count > 0)
                        {
                            for (int i = 0; i < activityLogs.Count; i++)
                            {
                                await GarletorActivityLog.AddActivity(
                                activityLogs[i],
                                ActivityCategory.Reservations,
                                pRes.ReservationID,
                                pActiveUserID);
                            }
                        }

                        //Booking Sources check when reservation modified
                        if (Methods.IsConnectedToInternet())
                        {
                            // The departure date from before the change is passed so the check can
                            // take it into account. The later report call then passes
                            // checkCanReport false, because this check has already been made.
                            bool canReportModificationToBookingCom = await CanReportToBookingCom(pRes, BookingComReportType.Modified, DBReservation.DateDeparture);
                            if (canReportModificationToBookingCom)
                            {
                                //report to Booking.COm
                                await ReportToBookingCom(pRes, BookingComReportType.Modified, checkCanReport: false, pDepartureDateBeforeModification: DBReservation.DateDeparture);
                            }
                        }
                    }
                    catch (Exception excep)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.JobsError, "", excep);
                    }                    
                });
            else
                return new ResponseStruct { Result = false, MessageText = "Reservation Save Failed" };
            // A successful response carries the reservation ID and any caption and message
            // produced by the checks.
            return new ResponseStruct { Result = true, ID = pRes.ReservationID, CaptionText = allChecksResp.CaptionText, MessageText = allChecksResp.MessageText };
        }

        /// <summary>
        /// A plain save keeps the activity log and does no group folio save, and an optional
        /// database and transaction can be passed through.
        /// </summary>
        public static async Task<SdhReservationModel> Save(SdhReservationModel pModel, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await doSave(pModel, pActiveUserID, false, false, DB, pDBTran);
        }

        /// <summary>
        /// Same as Save, except that the caller decides whether the group folio is saved too.
        /// </summary>
        public static async Task<SdhReservationModel> SaveMasterRoom(SdhReservationModel pModel, int pActiveUserID, bool pDoGroupFolioSave, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await doSave(pModel, pActiveUserID, false, pDoGroupFolioSave, DB, pDBTran);
        }

        /// <summary>
        /// Same as Save, except that the caller may skip the activity log.
        /// </summary>
        public static async Task<SdhReservationModel> SaveQuoteRes(SdhReservationModel pModel, int pActiveUserID, bool pSkipActivityLog, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await doSave(pModel, pActiveUserID, pSkipActivityLog, false, DB, pDBTran);
        }
    }
}
