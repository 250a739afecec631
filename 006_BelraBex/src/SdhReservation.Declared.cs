using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Members of SdhReservation that the program uses and none of its other pieces holds.
    /// </summary>
    public partial class SdhReservation
    {
        /// <summary>
        /// Loads the reservations that pSQL selects, with the parameters pParams.
        /// </summary>
        private static async Task<List<SdhReservationModel>> doLoad(string pSQL, List<DBParam> pParams, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves pModel; with pDoGroupFolioSave the group folio is saved too, with pSkipActivityLog nothing is logged.
        /// </summary>
        private static async Task<SdhReservationModel> doSave(SdhReservationModel pModel, int pActiveUserID, bool pSkipActivityLog, bool pDoGroupFolioSave, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The query that selects the reservation with the web identifier pWebGUID.
        /// </summary>
        private static string selectQueryString(Guid pWebGUID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The query that selects the reservation pResID.
        /// </summary>
        private static string selectQueryString(int pResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The query that selects the reservations pResIDs.
        /// </summary>
        private static string selectQueryString(List<int> pResIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The select list and joins of a reservation query, ending where a WHERE clause follows.
        /// </summary>
        private static string getQueryString()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// pText with its commas taken out.
        /// </summary>
        private static string getNoCommaString(string pText)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The amount on which the deposit of the reservation pResID is worked out, accommodation only or all charges, less commission or not, with the date of its first accommodation entry.
        /// </summary>
        private static async Task<(decimal Amount, DateTime FirstAccomDateCreated)> CalculateDepositAmount1(int pResID, bool pAccomOnly, bool pInclCommission)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the change pReportType of pRes may be reported to Booking.com.
        /// </summary>
        private static async Task<bool> CanReportToBookingCom(SdhReservationModel pRes, BookingComReportType pReportType, DateTime pDepartureDateBeforeModification)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports the change pReportType of pRes to Booking.com.
        /// </summary>
        private static async Task ReportToBookingCom(SdhReservationModel pRes, BookingComReportType pReportType, bool checkCanReport = true, DateTime pDepartureDateBeforeModification = default(DateTime))
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the checks that a reservation must pass before it is saved.
        /// </summary>
        private static async Task<ResponseStruct> DoAllChecks(SdhReservationModel pRes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The activity log lines that describe the changes from pOld to pNew.
        /// </summary>
        private static async Task<List<string>> GetActivityLogs(SdhReservationModel pOld, SdhReservationModel pNew)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The deposit percentage of the account pAccountID, or of the venue.
        /// </summary>
        private static float GetDepositPerc(int pAccountID, bool pIsConference)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the deposit values of a reservation.
        /// </summary>
        private static async Task SaveDepositValues(ReservationDepositValues pValues)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The contact of the reservation pResID.
        /// </summary>
        public static async Task<int> GetContactID(int pResID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The guest name of the reservation pResID.
        /// </summary>
        public static async Task<string> GetGuestName(int pResID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the product pProductID is free from pDateArrival to pDateDeparture.
        /// </summary>
        public static async Task<bool> IsAvailable(DateTime pDateArrival, DateTime pDateDeparture, int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears the reservation service IDs of the venue's reservations, so that they are sent again.
        /// </summary>
        public static async Task ResetCRSIDs()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the room of the reservation pReservationID.
        /// </summary>
        public static async Task<string> GetRoomName(int pReservationID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The free rooms of the room type pProductTypeID on each day from pStartDate up to pEndDate, counting only the products pProductIDs when given (a comma list).
        /// </summary>
        public static async Task<List<Infrastructure.Common.IntegrationsAPI.Models.PMSAvailability>> GetAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID, string pProductIDs)
        {
            throw new NotImplementedException();
        }

        /// Invoices the point of sale transactions from pFromDate to pToDate that are not yet
        /// invoiced.
        /// </summary>
        public static async Task<bool> InvoiceAllPOSHistory(DateTime pFromDate, DateTime pToDate, int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The reservations and conferences whose transactions balance to zero and that have a
        /// refund to process, filtered by who pays.
        /// </summary>
        public static async Task<List<RefundReservations>> GetRefundReservations(bool pProcessed, bool pGuest, bool pCompany, bool pAccount, int pPayBy)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The reservations of the status that arrive between the dates and have an outstanding balance.
        /// </summary>
        public static async Task<List<OutstandingBalanceReportData>> GetOutstandingBalanceReportData(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the conference of the reservation pReservationID.
        /// </summary>
        public static async Task<string> GetConferenceName(int pReservationID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Invoices the cancellation fees of all history reservations up to pInvDate.
        /// </summary>
        public static Task<bool> InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Invoices the transactions of all history reservations up to pInvDate.
        /// </summary>
        public static Task<ResponseStruct> InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cancelled reservations, only future ones if pFutureChecked.
        /// </summary>
        public static Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cancelled conferences, only future ones if pFutureChecked.
        /// </summary>
        public static Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Records that the reservation was restored as pRestoredID.
        /// </summary>
        public static Task UpdateRestoredID(int pResID, int pRestoredID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The reservations that did not arrive.
        /// </summary>
        public static Task<List<NoShowReservations>> NoShowsReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves the reservation to the product pProductID.
        /// </summary>
        public static bool MoveReservationTo(ref SdhReservationModel pRes, int pProductID, bool pDoRate, ref string pMessage, ref string pCaption, bool pApplyTargetRate, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Changes the status of the reservation (and of its group if pEntireGroup).
        /// </summary>
        public static bool ChangeReservationStatus(ref SdhReservationModel pRes, int pChangeToStatus, bool pCheckGroup, bool pActiveUserMayCheckout, ref string pErrMessage, bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the reservation has open POS tables.
        /// </summary>
        public static Task<bool> ReservationHasInHouseTables(SdhReservationModel pReservation)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the reservations have a conference venue charge.
        /// </summary>
        public static Task<bool> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Marks the reservations for the survey interface again.
        /// </summary>
        public static Task ResetSurveyReservations()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Marks the reservations as updated to the channel.
        /// </summary>
        public static Task<bool> SetResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds the contact to the reservation.
        /// </summary>
        public static Task AddContact(SdhReservationModel pModel, int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the downloaded remark on its reservation.
        /// </summary>
        public static Task SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
