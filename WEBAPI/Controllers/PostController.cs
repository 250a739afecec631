/*
 * Exposes POST endpoints that each take posted models or query values, pass them to one static
 * business or data class, and return that call's result, mostly unchanged. The areas covered
 * include reservations, transactions, accounts, notes, rates, stock, interfaces and accounting
 * reports. A few actions do more than pass through: MoveReservationTo and ChangeReservationStatus
 * turn ref message outputs into response structs, SaveFavouriteReports merges the posted list into
 * the user's stored favourites, and the accounting report actions pick a data source by accounting
 * type first. The controller holds no fields of its own. Shared state is read only through
 * SdlCache.ActiveVenue, which supplies the venue, interface-user and notify-employee IDs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Microsoft.Extensions.Hosting;
using Infrastructure.Common.Structs;
using ZapperInterface;
using Microsoft.Extensions.DependencyInjection;
using BelraBex;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using static Infrastructure.Common.Models.SdhMonthRatesModel;

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        #region Reservations
        /// <summary>
        /// Save roominglist to the database
        /// </summary>
        /// <param name="pRoomingListData">posted data</param>
        /// <returns></returns>
        [HttpPost("SaveRoomingListData")]
        public async Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
        {
            // The messages collected by the group reservation save are returned as they are; this
            // endpoint adds no checks of its own.
            MessagesResponseStruct result = await SdhGroupReservation.SaveRoomingListData(pRoomingListData);
            return result;
        }

        [HttpPost("MoveReservationTo")]
        public ResponseStruct MoveReservationTo(SdhReservationModel pMoveRes, int pProductID, bool pDoRate, bool pApplyTargetRate, int pActiveUserID)
        {
            // Caption and message start empty and are passed by ref, so
            // SdhReservation.MoveReservationTo can fill them in.
            String vCapT = string.Empty;
            String vMesT = string.Empty;
            // The response takes the reservation ID before the move is made, and starts with
            // Result false in case nothing overwrites it.
            ResponseStruct result = new ResponseStruct { ID = pMoveRes.ReservationID, Result = false, MessageText = vMesT, CaptionText = vCapT };
            result.Result = SdhReservation.MoveReservationTo(ref pMoveRes, pProductID, pDoRate, ref vMesT, ref vCapT, pApplyTargetRate, pActiveUserID);
            // The texts must be copied back after the call. The struct took the empty strings when
            // it was created, and a string variable changed through ref does not reach a copy
            // already stored in the struct.
            result.CaptionText = vCapT;
            result.MessageText = vMesT;
            return result;
        }

        [HttpPost("SaveGroupDetailsToMembers")]
        public async Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            bool result = await SdhGroupReservation.SaveGroupDetailsToMembers(pGroupResID, pActiveUserID, pGroupDetails);
            return result;
        }

        [HttpPost("GroupAccommodationChargesExist")]
        public async Task<bool> GroupAccommodationChargesExist(SdhReservationModel pRes)
        {
            bool result = await SdhTransaction.GroupAccomChargeExist(pRes);
            return result;
        }

        [HttpPost("SaveReferal")]
        public async Task<SdlReferalModel> SaveReferal(SdlReferalModel pReferal)
        {
            SdlReferalModel result = await SdlReferal.Save(pReferal);
            return result;
        }

        [HttpPost("SaveReservationType")]
        public async Task<SdlReservationTypeModel> SaveReservationType(SdlReservationTypeModel pResType)
        {
            SdlReservationTypeModel result = await SdlReservationType.Save(pResType);
            return result;
        }

        [HttpPost("AutomateVenueTransactions")]
        public async Task<AutomateTransConsts> AutomateVenueTransactions(SdhReservationModel pRes, bool pIsCopy)
        {
            AutomateTransConsts result = await SdlVenueInfo.AutomateTransactions(pRes, pIsCopy);
            return result;
        }

        [HttpPost("ChargeReservation2")]
        public async Task<List<SdhTransactionModel>> ChargeReservation2(SdhReservationModel pRes, bool pDoSave, int pActiveUserID, string pActiveTerminalID, bool pNoLongStay)
        {
            // A new generator is built for each request with the caller's terminal ID, so no
            // generator state is shared between calls.
            SdhTransactionGenerate vSdhTransGen = new SdhTransactionGenerate(pActiveTerminalID);

            // The rate name ID is read from the posted reservation itself. pDoSave and pNoLongStay
            // are passed through as posted, and the two true arguments are fixed for this
            // endpoint.
            List<SdhTransactionModel> transactions = await vSdhTransGen.ChargeReservation(pRes, pDoSave, pRes.RateNameID, pActiveUserID, true, true, pNoLongStay);

            return transactions;
        }

        [HttpPost("CheckTransactionDates")]
        public async Task<MessagesResponseStruct> CheckTransactionDates(SdhReservationModel pReservation, int pActiveUserID, DateTime pOriginalArrivalDate)
        {
            // Only Ok and Messages from the check result are returned, mapped onto the common
            // MessagesResponseStruct shape.
            CheckTransactionDatesResult result = await SdhTransaction.CheckTransactionDatesAsync(pReservation, pActiveUserID, pOriginalArrivalDate);
            return new MessagesResponseStruct { Result = result.Ok, Messages = result.Messages };
        }

        [HttpPost("ReverseAccommodation")]
        public bool ReverseAccommodation(SdhReservationModel pReservation, string pReason, int pActiveUserID)
        {
            // Runs synchronously and returns the reversal call's bool directly.
            return SdhTransaction.ReverseAccom(pReservation, pReason, pActiveUserID);
        }

        [HttpPost("ChangeReservationStatus")]
        public ChangeResStatusResponse ChangeReservationStatus(SdhReservationModel pReservation, int pChangeToStatus, bool pCheckGroup, bool pActiveUserMayCheckout, bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
        {
            string vErrMessage = string.Empty;
            bool vResult = false;

            // pReservation goes by ref, so any status change the call makes is sent back to the
            // client in the response below.
            vResult = SdhReservation.ChangeReservationStatus(ref pReservation, pChangeToStatus, pCheckGroup, pActiveUserMayCheckout, ref vErrMessage, pEntireGroup, pAllowedStatus, pActiveUserID);

            // The error text comes back as comma-separated keys. It is rejoined without commas,
            // and only when the call failed and some text was set.
            if ((!vResult) && (vErrMessage != ""))
            {
                String[] vErrParts = vErrMessage.Split(',');
                vErrMessage = "";
                foreach (String vItem in vErrParts)
                {
                    // A separator is inserted before the authority key only when the first two
                    // keys are exactly strErrNoCheckOutBalOuts and strReqCorrectAuthority. For
                    // example, "strErrNoCheckOutBalOuts,strReqCorrectAuthority" becomes
                    // "strErrNoCheckOutBalOuts. strReqCorrectAuthority". The && order means
                    // vErrParts[1] is read only after vErrParts[0] has matched, so a message with
                    // a single key never indexes past the array.
                    if (vItem == "strReqCorrectAuthority" && vErrParts[0] == "strErrNoCheckOutBalOuts" && vErrParts[1] == "strReqCorrectAuthority")
                    {
                        vErrMessage += ". ";
                    }
                    vErrMessage += vItem;
                }
            }

            // The reservation returned is the one the call may have modified, even when Result is
            // false.
            ChangeResStatusResponse vResultItems = new ChangeResStatusResponse { Reservation = pReservation, Result = vResult, ErrMessage = vErrMessage };
            return vResultItems;
        }

        [HttpPost("ReservationHasInHouseTables")]
        public async Task<bool> ReservationHasInHouseTables(SdhReservationModel pReservation)
        {
            bool result = await SdhReservation.ReservationHasInHouseTables(pReservation);
            return result;
        }


        [HttpPost("CheckForConfVenueCharge")]
        public async Task<bool> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            // The list of original reservation IDs is passed whole to one check, which returns a
            // single bool.
            bool result = await SdhReservation.CheckForConfVenueCharge(pOriginalResIDs);
            return result;
        }
        #endregion Reservations

        #region Accounts
        [HttpPost("SaveAccount")]
        public async Task<SdlAccountModel> SaveAccount(SdlAccountModel pAccount, int pActiveUserID)
        {
            // Returns the account as saved by SdlAccount.Save, which may differ from the posted
            // model.
            SdlAccountModel result = await SdlAccount.Save(pAccount, pActiveUserID);
            return result;
        }

        [HttpPost("TransferAccountTransactions")]
        public async Task<bool> TransferAccountTransactions(TransferAccTransStruct pTransferData)
        {
            // The transfer call returns no value, so this endpoint always answers true once it
            // completes. A failure can only reach the client as an exception from the awaited
            // call.
            await SdhTransaction.TransferAccountTransactions(pTransferData.ResID, pTransferData.OldAccountID, pTransferData.NewAccountID, pTransferData.ActiveUserID);
            return true;
        }

        [HttpPost("ChangeTransactionResposible")]
        public async Task<bool> ChangeTransactionResposible(SdhReservationModel pRes, int pOldAccountID, int pNewAccountID, int pActiveUserID)
        {
            // The callee takes both account IDs before the reservation, which is the reverse of
            // this endpoint's parameter order.
            bool result = await SdhTransaction.ChangeTransResponsable(pOldAccountID, pNewAccountID, pRes, pActiveUserID);
            return result;
        }
        #endregion Accounts

        #region Startup Data
        [HttpPost("RemoveServerStartUpData")]
        public async Task RemoveServerStartUpData()
        {
            // The open reservations, recipes and rates are cleared in that order. Each await
            // finishes before the next removal starts, so a throw leaves the later collections
            // untouched.
            await SdlOpenReservations.RemoveAllReservations();
            await SdlOpenRecipes.RemoveAllRecipes();
            await SdlOpenRates.RemoveAllRates();
        }
        #endregion Startup Data

        [HttpPost("FixAgentRates")]
        public async Task FixAgentRates()
        {
            // Takes no input; the whole adjustment happens inside SdhAccountRates.FixAgentRates.
            await SdhAccountRates.FixAgentRates();
        }

        #region PMS

        /// <summary>
        /// Post is only called from the PMS from Venues.cs
        /// </summary>
        /// <param name="pActivateSurveyInterface">Should be passed to SHD</param>
        /// <param name="pActivateMajesticInterface">Should be passed to SHD</param>
        [HttpPost("UpdateVenueInfoPMS")]
        public async Task UpdateVenueInfoPMS(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            // Both interface flags are forwarded unchanged to PMS2SHD.UpdateVenueInfo.
            await SHD.PMS2SHD.UpdateVenueInfo(pActivateSurveyInterface, pActivateMajesticInterface);
        }
        #endregion Survey

        [HttpPost("ResetSurveyReservations")]
        public async Task ResetSurveyReservations()
        {
            // Takes no input and returns nothing to the client.
            await SdhReservation.ResetSurveyReservations();
        }

        [HttpPost("SetResersUpdated")]
        public async Task<bool> SetResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            // All IDs in pResers are handed over together with a single status ID and channel ID.
            bool result = await SdhReservation.SetResersUpdated(pResers, pReservationStatusID, pChannelID);
            return result;
        }

        // Contact information
        [HttpPost("AddContactModel")]
        public async Task AddContactModel(SdhReservationModel pModel, int pContactID)
        {
            // Links the given contact ID to the posted reservation model.
            await SdhReservation.AddContact(pModel, pContactID);
        }

        [HttpPost("SaveLegacyRemark")]
        public async Task SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            // The posted download request and the acting user are passed through together.
            await SdhReservation.SaveLegacyRemark(pRequest, pActiveUserID);
        }

        #region OTA
        [HttpPost("UploadOpportunity")]
        public ResponseStruct UploadOpportunity(BDCOpportunityModel pBDCOpportunity)
        {
            // UploadOpportunity reports success through its return value and its explanation
            // through the out parameter. C# requires the out value to be assigned before the call
            // returns.
            bool vResult;
            string vMsg;
            vResult = ChannelManagement.Channels.BookingsCom.UploadOpportunity(pBDCOpportunity, out vMsg);

            // This endpoint always returns -1 as the ID and an empty caption.
            ResponseStruct vUploadOpportunityRespone = new ResponseStruct()
            {
                ID = -1,
                Result = vResult,
                MessageText = vMsg,
                CaptionText = string.Empty
            };

            return vUploadOpportunityRespone;
        }
        #endregion OTA

        #region Accountants and Finance

        [HttpPost("GetAccountingData1")]
        public JObject GetAccountingData1(int pAccountingType, int pExportID)
        {
            // Returns the JObject built by the export class as the response body, without changing
            // it.
            return SdlAccountingExports.GetAccountingData(pAccountingType, pExportID);
        }
        #endregion Accountants and Finance

        #region Notes
        [HttpPost("SaveNote")]
        public async Task<bool> SaveNote(SdlNoteModel pNote, int pActiveUserID)
        {
            // The saved note replaces the posted one, but only its Saved flag is returned to the
            // client.
            pNote = await SdlNote.Save(pNote, pActiveUserID);
            return pNote.Saved;
        }

        [HttpPost("SaveNoteFromOnlinePortal")]
        public async Task<SdlNoteModel> SaveNoteFromOnlinePortal(SdlNoteModel pNote)
        {
            // Any user or group posted from the portal is overwritten. The note always goes to the
            // active venue's notify employee and notify group.
            pNote.UserID = SdlCache.ActiveVenue.EmployeeNotifyID;
            pNote.EmployeeGroupID = SdlCache.ActiveVenue.EmployeeNotifyGroupID;

            // The note is saved under the venue's interface user, because the portal supplies no
            // active user ID.
            pNote = await SdlNote.Save(pNote, SdlCache.ActiveVenue.InterfaceUserID);
            return pNote;
        }
        #endregion Notes

        #region RateChangeManager

        [HttpPost("GetRates")]
        public async Task<List<SdhMonthRatesModel.APIRateValues>> GetRates(int pMonth, int pYear, List<int> pRateNameIDs)
        {
            // Month and year are passed twice, once as the start and once as the end, so the load
            // covers exactly one month. For example, pMonth 3 gives a range from month 3 to month
            // 3 of the same year.
            List<SdhMonthRatesModel.APIRateValues> vResult = await SdhMonthRates.LoadAPIRates(pMonth, pYear, pMonth, pYear, pRateNameIDs);
            return vResult;
        }

        [HttpPost("SaveRates")]
        public async Task<bool> SaveRates(List<SdhMonthRatesModel.APIRateValues> pRates, int pChannelID)
        {
            // The channel ID is saved along with the whole list of rate values in one call.
            bool result = await SdhMonthRates.SaveAPIRates(pRates, pChannelID);
            return result;
        }
        #endregion RateChangeManager




        #region GI
        [HttpPost("ImportGLCodes")]
        public async Task<SdlGLCodesWeb> ImportGLCodes(PostedFile pFile)
        {
            // The import returns SdlGLCodesWeb, the same type that ExportGLCodesToExcel accepts,
            // so an import result can be posted back for export.
            SdlGLCodesWeb result = await TorteBex.Database_Imports.ImportDatabaseActivities.ImportGLCodes(pFile);
            return result;
        }

        [HttpPost("ExportGLCodesToExcel")]
        public byte[] ExportGLCodesToExcel(SdlGLCodesWeb pData)
        {
            // The exporter is built from the posted data, and its byte array is returned as the
            // response body.
            TorteBex.Other.ExportGLCodes comment = new TorteBex.Other.ExportGLCodes(pData);
            return comment.GetBytes();
        }

        [HttpPost("ChangeAllocationDates")]
        public async Task<bool> ChangeAllocationDates(List<Infrastructure.Common.Models.AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            // The new from and to dates are applied to every allocation in the posted list.
            bool result = await BelraBex.Allocation.ChangeDates(pAllocations, pFromDate, pToDate, pActiveUserID);
            return result;
        }
        #endregion GI


        #region Re-engineered Methods
        [HttpPost("LoadStockTransferHistory")]
        public Task<List<StockTransferHistoryInfo>> LoadStockTransferHistory(StockTransferHistorySearchParams pSearchParams)
        {
           // The task is returned without being awaited, so this method adds no async wrapper of
           // its own.
           return BelraBex.GoodsOnHand.LoadStockTransferHistory(pSearchParams);
        }
        #endregion Re-engineered Methods

        [HttpPost("GetProductOnHandData")]
        public Task<List<ProductGoodsOnHand>> GetProductOnHandData(int pStorageAreaID, List<int> pMasterProductIDs)
        {
            // Returns the callee's task directly, scoped to one storage area and the given master
            // product IDs.
            return BelraBex.GoodsOnHand.GetProductOnHandData(pStorageAreaID, pMasterProductIDs);
        }

        [HttpPost("SaveStockTransferInfo")]
        public async Task<bool> SaveStockTransferInfo(StockTransferInfo pTransferInfo)
        {
            // The transfer date comes from Methods.GetCurrentDate on the server, not from the
            // client.
            bool result = await BelraBex.GoodsOnHand.SaveStockTransferInfo(pTransferInfo, Methods.GetCurrentDate());
            return result;
        }

        #region Favourite Reports
        [HttpPost("SaveFavouriteReports")]
        public async Task<List<ReportStruct>> SaveFavouriteReports(List<ReportStruct> pFavouriteReports, int pUserID)
        {
            // The user's whole favourites model is loaded first and only its report list is
            // replaced, so its other fields go back into the save unchanged.
            SdlReportFavoritesModel vFavouriteCombo = await SdlReportFavorites.LoadAll(pUserID);
            vFavouriteCombo.ReportFavorites = pFavouriteReports;
            SdlReportFavoritesModel vFavouriteResult = await SdlReportFavorites.SaveAll(vFavouriteCombo, pUserID);
            vFavouriteCombo = vFavouriteResult;
            // Returns the list from the saved model, not the posted list, so any change made by
            // the save reaches the client.
            return vFavouriteCombo.ReportFavorites;
        }
        #endregion Favourite Reports

        [HttpPost("SaveESDCategory")]
        public async Task<bool> SaveESDCategory(List<ESDCategory> pCategories)
        {
            // Saves the whole category list in one call and returns its bool.
            bool result = await SdlInterfaces.SaveCategories(pCategories);
            return result;
        }

        [HttpPost("SendHotelService")]
        public async Task<bool> SendHotelService(List<SdhTransactionModel> pTransList)
        {
            // Passes the posted transactions to VFMSESDInterface.HotelServices and returns its
            // bool.
            bool result = await VFMSESDInterface.HotelServices(pTransList);
            return result;
        }

        [HttpPost("CheckInESD")]
        public async Task<bool> CheckInESD(List<SdhReservationModel> pRes)
        {
            // Check-in and check-out both take a list, so one request can cover several
            // reservations.
            bool result = await VFMSESDInterface.CheckInRequest(pRes);
            return result;
        }

        [HttpPost("CheckOutESD")]
        public async Task<bool> CheckOutESD(List<SdhReservationModel> pRes)
        {
            bool result = await VFMSESDInterface.CheckOut(pRes);
            return result;
        }

        [HttpPost("AddCategoryToLinkTable")]
        public async Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            // Adds the one posted category through VFMSESDInterface and returns whether that
            // succeeded.
            bool result = await VFMSESDInterface.AddCategoryToLinkTable(pCategory);
            return result;
        }

        #region Dashboard
        [HttpPost("GetRevenueSummaryReportDashboardData")]
        public async Task<DashboardRevenueModel> GetRevenueSummaryReportDashboardData(List<int> pProductType, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            // The product types, gross flag and date range are passed as posted; the model is
            // built entirely by Dashboard.
            DashboardRevenueModel dashboardRevenueModel = await Dashboard.GetRevenueSummaryReportData(pProductType, pGross, pStartDate, pEndDate);
            return dashboardRevenueModel;
        }
        #endregion Dashboard




        #region Time and Attendance
        /// <summary>
        /// Save user panel time and attendance info
        /// </summary>
        /// <param name="pUserInfo">User panel info linked to time. Dates are in UTC time so conversions may be needed.</param>
        /// <param name="pUpdate">If true update the loading in user and shifts, if False new in</param>
        [HttpPost("SaveUserTimeAndAttendance")]
        public async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID = -1)
        {
            // pActiveUserID is -1 when the caller does not post one.
            List<TimeAndAttendanceModel> result = await TimeAndAttendance.SaveUserTimeAndAttendance(pUserInfo, pUpdate, pActiveUserID);
            return result;
        }
        #endregion Time and Attendance



        #region Outlet screen
        [HttpPost("SavePosTab")]
        public async Task<SdhPosTabModel> SavePosTab(SdhPosTabModel pPosTab)
        {
            // Returns the tab as saved, which may differ from the posted model.
            SdhPosTabModel vPosTab = await SdhPosTab.Save(pPosTab);
            return vPosTab;
        }
        #endregion Outlet screen



        [HttpPost("DeletePOSRestaurants")]
        public async Task<bool> DeletePOSRestaurants(POSRestaurant pRestaurant)
        {
            // Deletion takes a single restaurant, while saving takes a list.
            bool vDeletePOSRestaurantsResponse = await BelraBex.TabletPOSInterface.DeletePOSRestaurants(pRestaurant);
            return vDeletePOSRestaurantsResponse;
        }
        [HttpPost("SavePOSRestaurants")]
        public async Task<bool> SavePOSRestaurants(List<POSRestaurant> pRestaurants)
        {
            bool vSavePOSRestaurantsResponse = await BelraBex.TabletPOSInterface.SavePOSRestaurants(pRestaurants);
            return vSavePOSRestaurantsResponse;
        }


        [HttpPost("SaveOnlineOrderingProductChange")]
        public async Task<bool> SaveOnlineOrderingProductChange(EditedOnlineOrderingProductStruct pProduct)
        {
            // Returns the online ordering class's bool unchanged.
            bool vResult = await SdlOnlineOrderingProduct.SaveOnlineOrderingProductChange(pProduct);
            return vResult;
        }

        [HttpPost("SaveOnlineOrderingModifiers")]
        public async Task<bool> SaveOnlineOrderingModifiers(IEnumerable<SellingOptionsModel> pModifiers)
        {
            // Any enumerable of selling options is accepted and passed through as posted.
            bool vResult = await SdlOnlineOrderingProduct.SaveOnlineOrderingModifiers(pModifiers);
            return vResult;
        }

        [HttpPost("GetAcountingExportParamReportData")]
        public AccountingExportStruct GetAcountingExportParamReportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            // Builds the export data from the recon ID, the posted balances and the export date.
            AccountingExportStruct aResult = SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
            return aResult;
        }

        [HttpPost("loadDayEnds")]
        public async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom, string pSpecialText)
        {
            // pFrom and pSpecialText are forwarded unchanged to DayEndAnalysisClass.loadDayEnds.
            List<DayEndDataTableModel> result = await DayEndAnalysisClass.loadDayEnds(pFrom, pSpecialText);
            return result;
        }

        [HttpPost("UpdateDayEndID")]
        public async Task<bool> UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock, int pActiveUserID, outputModel pDEnd)
        {
            // The day-end is updated first, then the activity is logged, then the automated
            // reports run. A throw at any step stops the steps after it.
            await SdlMonthEnds.UpdateDayEndID(pReconID, pIncludeAccomm, pReconDate, pCreatedUserID, pDoClosingStock);
            // The text is formatted as day and month name. When pIncludeAccomm is false the day
            // before the recon date is shown, so a recon date on the 15th is logged as the 14th.
            await SdlActivityLog.AddActivity("User performed Day-end #" + pReconID.ToString() + (pDEnd.DoClosingStock == true ? " with a closing stock." : " without a closing stock.") + " Accommodation up to the " + (pIncludeAccomm == true ? pReconDate.ToString("dd MMMM") : pReconDate.AddDays(-1).ToString("dd MMMM")) + " was included in the Day-end.", ActivityCategory.Reports, -1,pActiveUserID);

            // Reports for the recon-control type run last, keyed by the same recon ID. True is
            // returned only after all three steps finish.
            await TorteBex.AutomatedReports.DoAutomatedReports(pReconID, AutoReportType.ReconControl);
            return true;
        }

        [HttpPost("TrailBalancePrintReportSubItems")]
        public List<TrailBalanceRow> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
        {
            // Expands a single trial balance row into its sub-rows for the given recon and
            // accounting type.
            return DayEndAnalysisClass.TrailBalancePrintReportSubItems(pItem, pReconID, AccountingType);
        }

        [HttpPost("AccountingSummaryDeposits")]
        public List<AccountingSummaryDepositsModel> AccountingSummaryDeposits(AccountingSummaryDepositsReportType pReportType, ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            AccountingExportStruct lAccountingExport;
            // For close-and-post the data is built from the posted balances and export date. Every
            // other type reads the stored month-end summary, and pBalances and pDateExported are
            // then not used.
            if (AccountingType == ReportAccountingType.CloseAndPost)
            {
                lAccountingExport = SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
            }
            else
            {
                lAccountingExport = SdlMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
            }
            return DayEndAnalysisClass.AccountingSummaryDeposits(lAccountingExport, pReportType, AccountingType, pReconID);
        }

        [HttpPost("AccountingManualAdjustments")]
        public List<AccountingManualAdjustmentsModel> AccountingManualAdjustments(ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            AccountingExportStruct lAccountingExport;
            // Chooses the data source by the same rule as AccountingSummaryDeposits.
            if (AccountingType == ReportAccountingType.CloseAndPost)
            {
                lAccountingExport = SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
            }
            else
            {
                lAccountingExport = SdlMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
            }
            return DayEndAnalysisClass.AccountingManualAdjustments(lAccountingExport, AccountingType, pReconID);
        }


        [HttpPost("AccountingSummaryDepositsExport")]
        public byte[] AccountingSummaryDepositsExport(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
        {
            // The report is built from the posted rows and type, and its bytes are returned as the
            // file body.
            TorteBex.Accounting_Close_and_Post.PostingDepositsReports comment = new TorteBex.Accounting_Close_and_Post.PostingDepositsReports(pReportType, pReportdata);
            return comment.GetBytes();
        }


        [HttpPost("AccountingSummaryExportPrintReportSubItems")]
        public List<AccountingSummaryExportRow> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            // Both the start and end recon IDs are passed, so the sub-rows can span a range of
            // recons.
            return DayEndAnalysisClass.AccountingSummaryExportPrintReportSubItems(pItem, pStartReconID, pReconID, AccountingType, pDisplayRevCentres);
        }

        #region Debtors summary
        [HttpPost("DebtorLedgerPrintReportSubItems")]
        public List<DebtorLedgerRow> DebtorLedgerPrintReportSubItems(DebtorLedgerRow pItem, int pReconID)
        {
            // A new, empty AccountingReconStruct is passed by ref. Whatever the callee writes into
            // it is dropped when this method returns.
            AccountingReconStruct lVenueAccountingInfo = new AccountingReconStruct();
            return DayEndAnalysisClass.DebtorLedgerPrintReportSubItems(pItem, pReconID, ref lVenueAccountingInfo);
        }
        #endregion Debtors summary

        #region Guest ledger
        [HttpPost("GuestLedgerPrintReportSubItems")]
        public List<GuestLedgerRow> GuestLedgerPrintReportSubItems(GuestLedgerRow pItem, int pReconID)
        {
            // Expands a guest ledger row into its sub-rows for the given recon ID.
            return DayEndAnalysisClass.GuestLedgerPrintReportSubItems(pItem, pReconID);
        }
        #endregion Guest ledger

        [HttpPost("DepositLedgerprintReportSubItems")]
        public List<DepositLedgerRow> DepositLedgerprintReportSubItems(DepositLedgerRow pItem, int pReconID)
        {
            // Expands a deposit ledger row into its sub-rows for the given recon ID.
            return DayEndAnalysisClass.DepositLedgerPrintReportSubItems(pItem, pReconID);
        }


        #region CashUpManagement
        [HttpPost("LoadSummarizedUserCashUps")]
        public async Task<List<CashUpManagementReportData>> LoadSummarizedUserCashUps(CashUpManagementReportParams pData)
        {
            // The report parameters are passed whole, and the callee's list is returned unchanged.
            var vResult = await CashupManagement.LoadCashUpReportData(pData);
            return vResult;
        }

        #endregion CashUpManagement

        #region Support window
        /// <summary>
        /// Runs a command with parameters; each value travels as JSON text (ID 57 as "57").
        /// </summary>
        [HttpPost("SetDataSet2")]
        public async Task<int> SetDataSet2(string pSQLstr, [FromBody] List<DBParamOLD> pParams)
        {
            // The using block disposes the handler once the command has run or thrown.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // The command text is taken exactly as posted in pSQLstr.
                DB.CreateCommand(pSQLstr, null);
                DB.SetCommandTimeout(0);

                foreach (DBParamOLD P in pParams)
                {
                    // Each value is parsed as JSON, so "57" becomes a numeric 57 and "\"abc\""
                    // becomes the string abc. A JSON null yields null, which is replaced with
                    // DBNull.Value so the parameter goes to the database as NULL.
                    DB.AddParameter(P.Name, P.DBType, Newtonsoft.Json.JsonConvert.DeserializeObject(P.Value) ?? DBNull.Value, System.Data.ParameterDirection.Input);
                }

                // Returns the int from ExecuteNonQuery unchanged.
                return await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the database scripts and then the meta-update.
        /// </summary>
        [HttpPost("DoMetaUpdate")]
        public async Task<bool> DoMetaUpdate([FromBody] List<DBScriptInfo> pScripts)
        {
            // The scripts run first for the active venue. The meta-update then runs whatever the
            // scripts returned, and only the scripts' result is sent back.
            bool Result = await SdlDBScripts.ExecuteScripts(pScripts, SdlCache.ActiveVenue.VenueID);
            await SdlDBScripts.DoMetaUpdate(SdlCache.ActiveVenue.VenueID);
            return Result;
        }
        #endregion Support window
    }
}
