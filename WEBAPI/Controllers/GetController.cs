/*
 * Provides GET endpoints for invoice layout, interface setup, group bookings, online ordering,
 * attachments, and month-end and day-end processing. Most endpoints forward their parameters to a
 * static BelraBex or TorteBex class and return its result unchanged. The day-end and month-end
 * checks build SQL filter text from enum values and DatabaseHandler.SQLBoolean, then ask
 * DBUtils.Exists whether any matching row exists, so each returns a plain bool. The ledger and
 * export endpoints follow a two-step order: first fetch accounting data by recon id from
 * SdlMonthEnds, then pass that data to a formatter that builds the report or file.
 */
using Microsoft.AspNetCore.Mvc;
using BelraBex;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using DatabaseHandlers;
using Logging;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;

using MethodsInterface = BelraBex.SdlInterfaces;
using TorteBex;
using System;
using Microsoft.AspNetCore.StaticFiles;
using System.Data;
using System.Resources;
using System.Data.Common;

using TorteBex.Day_End;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        #region Invoice Setups New

        [HttpGet("LoadInvoiceSetupDataOnRes")]
        public List<sTransDispInfo> LoadInvoiceSetupDataOnRes(int pResID, int pQuoteID, bool pIsQuote)
        {
            // The layout object loads its transactions when constructed from the reservation or
            // quote ids.
            SdhTransactionLayout layout = new SdhTransactionLayout(pResID, pQuoteID, pIsQuote);
            // A null Transactions list becomes an empty list, so callers never get null.
            return layout.Transactions ?? new List<sTransDispInfo>();
        }
        [HttpGet("SaveInvoiceLayout")]
        public async Task<bool> SaveInvoiceLayout()
        {
            // No layout is sent in the request: the copy held in SdlCache.InvoiceLayout is saved,
            // and only its Saved flag is returned.
            var obj = await SdhInvoiceLayout.Save(SdlCache.InvoiceLayout);
            return obj.Saved;
        }

        [HttpGet("RefreshInvoiceSetupDoNotSummarise")]
        public List<InvoiceSetupDoNotSummarizeModel> RefreshInvoiceSetupDoNotSummarise()
        {

            // Returns the list from InvoiceLayout unchanged.
            return InvoiceLayout.RefreshInvoiceSetupDoNotSummarise();
        }
        #endregion


        #region API Interface Setup
        [HttpGet("GetKeyCardInterfaceCurrentIP")]
        public string GetKeyCardInterfaceCurrentIP()
        {
            // The address comes from Methods.GetCurrentIP on the server and has nothing to do with
            // the request's sender.
            return Infrastructure.Common.Utilities.Methods.GetCurrentIP();
        }
        [HttpGet("LoadApiInterfaceDetails")]
        public SdlInterfacesModel LoadApiInterfaceDetails(int pVenueID)
        {
            // Returns the interface settings held in SdlCache.
            return SdlCache.Interfaces;
        }
        [HttpGet("GetTelSetupFormInfo")]
        public async Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            // Awaits the telephone setup data for the venue and returns it unchanged.
            var res = await SdlInterfaces.GetTelSetupFormInfo(pVenueID);
            return res;
        }
        [HttpGet("LoadPOSRestaurants")]
        public async Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            // Loads the tablet POS restaurant list.
            var res = await BelraBex.TabletPOSInterface.LoadPOSRestaurants();
            return res;
        }

        [HttpGet("AddPOSRestaurants")]
        public async Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode)
        {
            // The name and code are passed in that order; both are strings, so swapping them still
            // compiles.
            var res = await BelraBex.TabletPOSInterface.AddPOSRestaurants(pTabletPOSName, pTabletPOSCode);
            return res;
        }
        #endregion

        #region Group Booking
        [HttpGet("LoadGroups")]
        public async Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
        {
            // Groups are selected by arrival date.
            var res = await SdhGroupReservation.LoadGroups(pDateArrive);
            return res;
        }
        [HttpGet("OnlineOrderingTerminalExecuteUpdateProcedure")]
        public async Task<bool> OnlineOrderingTerminalExecuteUpdateProcedure(int pTerminalID, int pRateNameID = -1)
        {
            // If pRateNameID is omitted, -1 is passed on to ExecuteUpdateProcedure.
            var res = await BelraBex.SdlOnlineOrderingProduct.ExecuteUpdateProcedure(pTerminalID, pRateNameID);
            return res;
        }

        [HttpGet("DeactivateOnlineOrderingCategory")]
        public async Task<bool> DeactivateOnlineOrderingCategory(int pCatID, bool pDeactivate)
        {
            // pDeactivate chooses between deactivating and reactivating the category.
            var res = await BelraBex.SdlOnlineOrderingProduct.DeactivateOnlineOrderingSalesCategory(pCatID, pDeactivate);
            return res;
        }

        [HttpGet("LoadOnlineOrderingLogo")]
        public async Task<OnlineOrderingSetupLogoModel> LoadOnlineOrderingLogo()
        {
            // Loads the setup logo model.
            var logo = await BelraBex.OnlineOrderingSetupLogo.LoadOnlineSetupLogo();
            return logo;
        }

        [HttpGet("LoadOnlineOrderingWebsiteLogo")]
        public async Task<string> LoadOnlineOrderingWebsiteLogo(int pImageID)
        {
            // The website logo for pImageID is returned as a string.
            var logo = await BelraBex.OnlineOrderingSetupLogo.LoadOnlineOrderingWebsiteLogo(pImageID);
            return logo;
        }

        [HttpGet("LoadOnlineOrderingAddressBackGround")]
        public async Task<OnlineOrderingSetupAddressBackGroundModel> LoadOnlineOrderingAddressBackGround()
        {
            // Loads the address background image model.
            var img = await BelraBex.OnlineOrderingSetupAddressBackGround.LoadAddressBackGround();
            return img;
        }

        [HttpGet("LoadOnlineOrderingProducts")]
        public async Task<List<OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive = false)
        {
            // pImages and pViewInactive are forwarded in that order.
            var products = await BelraBex.SdlOnlineOrderingProduct.LoadOnlineOrderingProducts(pImages, pViewInactive);
            return products;
        }
        [HttpGet("GetOnlineOrderingProductsTable")]
        public async Task<List<OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            // This variant filters by terminal as well as by inactive status.
            var products = await BelraBex.SdlOnlineOrderingProduct.GetOnlineOrderingProductsTable(pViewInactive, pTerminalID);
            return products;

        }


        [HttpGet("CheckExistingOOSettings")]
        public async Task<bool> CheckExistingOOSettings()
        {
            // True when any OnlineOrderingSetup row has an id greater than zero.
            bool res = await DBUtils.Exists("OnlineOrderingSetup", " WHERE OnlineOrderingSetupID > 0");
            return res;
        }
        [HttpGet("IsOnlineOrderingWebsiteActive")]
        public async Task<ResponseStruct> IsOnlineOrderingWebsiteActive()
        {
            // Returns the ResponseStruct from OnlineOrderingSetup unchanged.
            var res = await OnlineOrderingSetup.IsActiveOnline();
            return res;
        }
        [HttpGet("LoadOnlineOrderingDisplaySequenceCategories")]
        public List<OnlineOrderingCategoryModel> LoadOnlineOrderingDisplaySequenceCategories()
        {
            // Synchronous; takes no terminal id.
            var res = SdlOnlineOrderingProduct.LoadOnlineOrderingDisplaySequenceCategories();
            return res;
        }
        [HttpGet("LoadOnlineOrderingProductCategoriesDisplay")]
        public async Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategoriesDisplay(int pTerminalID)
        {
            // Categories for display are loaded per terminal.
            var res = await SdlOnlineOrderingProduct.LoadOnlineOrderingProductCategoriesDisplay(pTerminalID);
            return res;
        }

        [HttpGet("GetOnlineOrderingSelectedCategories")]
        public async Task<List<SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            // Selected categories are loaded per terminal.
            var res = await SdlOnlineOrderingProduct.GetOnlineOrderingSelectedCategories(pTerminalID);
            return res;
        }

        [HttpGet("GetSubCategoryDisplaySequenceCategories")]
        public List<OnlineOrderingCategoryModel> GetSubCategoryDisplaySequenceCategories(int pSubCategoryID)
        {
            // Returns the items of one sub-category.
            var res = SdlOnlineOrderingProduct.GetSubCategoryItems(pSubCategoryID);
            return res;
        }
        [HttpGet("GetOnlineOrderingCategories")]
        public async Task<List<OnlineOrderingCategoryModel>> GetOnlineOrderingCategories(int pTerminalID)
        {
            // The route says Get, but it calls LoadOnlineOrderingProductCategories.
            var res = await SdlOnlineOrderingProduct.LoadOnlineOrderingProductCategories(pTerminalID);
            return res;
        }

        [HttpGet("GetOnlineOrderingProductModifiers")]
        public List<SellingOptionsModel> GetOnlineOrderingProductModifiers(int pProductID)
        {
            // Modifiers come back as SellingOptionsModel entries for the product.
            var res = SdlOnlineOrderingProduct.GetProductModifiers(pProductID);
            return res;
        }
        [HttpGet("OnlineOrderingSetupTerminalLoad")]
        public List<SdhTerminalModel> OnlineOrderingSetupTerminalLoad()
        {
            // Synchronous terminal list.
            var res = OnlineOrderingSetup.OnlineOrderingSetupTerminalLoad();
            return res;


        }


        [HttpGet("LoadOnlineOrderingExistingSettings")]
        public async Task<OnlineOrderingSetupModel> LoadOnlineOrderingExistingSettings()
        {
            // Returns the stored settings model.
            var model = await OnlineOrderingSetup.LoadOnlineOrderingExistingSettings();
            return model;
        }

        #endregion Online Ordering

        [HttpGet("DeleteAttachment")]
        public async Task<bool> DeleteAttachment(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            // The attachment id, reservation id and file name all go to SdlAttachment.Delete,
            // along with the acting user.
            var res = await BelraBex.SdlAttachment.Delete(pAttachmentID, pReservationID, pFileName, pActiveUserID);
            return res;
        }

        [HttpGet("LoadEmployeesDropDown")]
        public async Task<List<EmployeeUsers>> LoadEmployeesDropDown(bool pIsActive)
        {
            // pIsActive filters the employee list.
            var res = await OnlineOrderingSetup.LoadEmployeesDropDown(pIsActive);
            return res;
        }

        [HttpGet("LoadExistingOperatingHours")]
        public async Task<OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            // Loads the saved operating hours.
            var res = await OnlineOrderingSetup.LoadExistingOperatingHours();
            return res;
        }

        [HttpGet("ChangeGroupTentative")]
        public async Task<bool> ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            // pStatusChanged is forwarded alongside the new tentative flag.
            var res = await SdhGroupReservation.ChangeGroupTentative(pResID, pGroupResID, pIsTentative, pStatusChanged);
            return res;
        }

        #region Month End
        [HttpGet("GetAcountingSummaryData")]
        public AccountingExportStruct GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
        {
            // This two-argument call uses a single recon id, unlike the export endpoints, which
            // pass a start and an end recon id.
            return SdlMonthEnds.GetAcountingSummaryData(pType, pReconID);
        }

        [HttpGet("GetDuplicateAccNumbers")]
        public async Task<List<string>> GetDuplicateAccNumbers()
        {
            // Returns the duplicated account numbers as strings.
            var res = await SdlAccount.GetDuplicateAccNumbers();
            return res;
        }

        [HttpGet("loadMonthEnds")]
        public async Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
        {
            // pFrom is forwarded unchanged.
            var res = await MonthEndAnalysisClass.loadMonthEnds(pFrom);
            return res;
        }

        [HttpGet("GenerateBalances")]
        public async Task<bool> GenerateBalances(int pMonthEndID)
        {
            // Two routes are needed because GenerateBalances has two overloads: this one takes
            // only the month-end id, and GenerateBalances1 passes a balance and an opening flag as
            // well.
            var res = await MonthEndAnalysisClass.GenerateBalances(pMonthEndID);
            return res;
        }

        [HttpGet("GenerateBalances1")]
        public async Task<bool> GenerateBalances1(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            var res = await MonthEndAnalysisClass.GenerateBalances(pMonthEndID, pBalance, pIsOpenBalance);
            return res;

        }


        [HttpGet("doMonthEnd")]
        public async Task<bool> doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            // All six arguments, including the filter and the active user, are forwarded
            // unchanged.
            var res = await SdlMonthEnds.doMonthEnd(pMonthEndID, pMonthEndDate, pDetailedRadioButton, pMonthEndFilter, pAccountSummaryButton, pActiveUserID);
            return res;
        }



        [HttpGet("AllowMonthEndPreCheck")]
        public async Task<bool> AllowMonthEndPreCheck()
        {
            // True when at least one month end already has GLDateCreated set.
            var res = await DBUtils.Exists("SdlMonthEnds", " WHERE GLDateCreated IS NOT NULL");
            return res;
        }

        [HttpGet("GenerateMonthEndCheck")]
        public async Task<bool> GenerateMonthEndCheck()
        {
            var res = await DBUtils.Exists("SdlMonthEnds", "WHERE MonthEndID IS NOT NULL");
            // The result is negated, so the method returns true only when no SdlMonthEnds row has
            // a MonthEndID.
            return !res;

        }

        [HttpGet("AllowMontEndNotPreCheck")]
        public async Task<bool> AllowMontEndNotPreCheck(DateTime pCompareMonthDate)
        {
            // Adds a month and subtracts a day. For a date on the 1st of a 30-day month, this
            // gives the 1st of the next month, then the 30th, so the last day of that month. From
            // a mid-month date such as the 15th, it gives the 14th of the following month.
            DateTime date = pCompareMonthDate.AddMonths(1).AddDays(-1);
            // True when an unclosed POS tab was created before that date; the filter refers to the
            // date as @Date.
            var res = await DBUtils.Exists("SdPosTabs", date, "WHERE DateCreated < @Date AND Closed=" + DatabaseHandler.SQLBoolean(false));
            return res;
        }


        [HttpGet("allowMonthEndPreCheckLoadData")]
        public async Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // Both the date and the preCheck flag are forwarded.
            var res = await MonthEndAnalysisClass.allowMonthEndPreCheckLoadData(pCompareMonthDate, preCheck);
            return res;

        }

        [HttpGet("allowMonthEndNotPreCheckLoadData")]
        public async Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // Non-pre-check counterpart with the same arguments.
            var res = await MonthEndAnalysisClass.allowMonthEndNotPreCheckLoadData(pCompareMonthDate, preCheck);
            return res;
        }

        [HttpGet("getCurrentMonthEndDate")]
        public DateTime getCurrentMonthEndDate()
        {
            // Synchronous; returns the DateTime from MonthEndAnalysisClass.
            DateTime res = MonthEndAnalysisClass.getCurrentMonthEndDate();
            return res;
        }

        [HttpGet("getMonthEndDateTime")]
        public DateTime getMonthEndDateTime(DateTime pDate)
        {
            // Converts the given date through getMonthEndDateTime.
            DateTime res = MonthEndAnalysisClass.getMonthEndDateTime(pDate);
            return res;
        }

        [HttpGet("UnallocatedPaymentsOrExpensesAccounts")]
        public string UnallocatedPaymentsOrExpensesAccounts(DateTime pMonthEndDate)
        {
            string msg;
            // An empty string means nothing is unallocated; otherwise the message set through the
            // out parameter is returned.
            if (!SdlMonthEnds.UnallocatedPaymentsOrExpensesExist(pMonthEndDate, out msg))
                return string.Empty;
            else
                return msg;
        }

        [HttpGet("GetLastMonthEndDate")]
        public async Task<DateTime> GetLastMonthEndDate()
        {
            // Returns the date from MonthEndAnalysisClass.
            var res = await MonthEndAnalysisClass.GetLastMonthEndDate();
            return res;
        }

        [HttpGet("AnyOutstandingCashups")]
        public async Task<bool> AnyOutstandingCashups(DateTime pDate, int pUserID = -1)
        {
            // If pUserID is omitted, -1 is passed on together with the date.
            var res = await Cashup.AnyOutstandingCashups(pDate, pUserID);
            return res;
        }


        #endregion

        [HttpGet("getFirstandLastNameFromCache")]
        public string getFirstandLastNameFromCache(int pUserID)
        {
            // Synchronous lookup of the user's first and last name.
            var res = SdlUser.GetUserFirstLastName(pUserID);
            return res;


        }


        #region Day End
        [HttpGet("DayEndhasProvisionalConfirmed")]
        public async Task<bool> DayEndhasProvisionalConfirmed(bool pIncludeAccom, DateTime pDate)
        {
            // With pIncludeAccom the given date is used as is; without it, the previous day at
            // midnight is used. The filter matches active reservations arriving on or before that
            // date that either have a status numerically at or below ConfirmedCharge and are not
            // no-shows, or are no-shows that are neither checked in nor checked out.
            var res = await DBUtils.Exists("SdReservations", pIncludeAccom ? pDate : pDate.AddDays(-1).Date, " WHERE isActive = " + DatabaseHandler.SQLBoolean(true) +
                              @" AND ((ReservationStatusID <= " + Convert.ToInt32(ResStatus.ConfirmedCharge) +
                              @"AND NoShow = " + DatabaseHandler.SQLBoolean(false) + ") OR " +
                              "(ReservationStatusID <> " + Convert.ToInt32(ResStatus.CheckedIn) + " AND " +
                              " ReservationStatusID <> " + Convert.ToInt32(ResStatus.CheckedOut) + " AND " +
                              " NoShow = " + DatabaseHandler.SQLBoolean(true) + ")) " +
                              " AND DateArrival <= @Date");



            return res;


        }

        [HttpGet("DayEndhasUnprocessedSales")]
        public async Task<bool> DayEndhasUnprocessedSales()
        {
            // The filter selects transactions that are not reconciled or cancelled, effective up
            // to now, not stock-updated, not printed at the POS, created after the last stock
            // close, for stock products outside mini-bar categories, whose product type is a
            // Category-type product type.
            string sql = " WHERE T.SalesReconID IS NULL AND T.Cancel_TransactionID IS NULL AND T.DateEffective <= @DateEffective " +
                                 "AND T.StockUpdated=" + DatabaseHandler.SQLBoolean(false) + " AND T.IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false) + " AND " +
                                 "T.DateCreated > @LastStockCloseDate AND (SELECT SdlProducts.StockItem FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID)=" + DatabaseHandler.SQLBoolean(true) + " AND " +
                                 "(SELECT SdlProductTypes.IsMiniBar FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType=" + Convert.ToInt32(ProductPosGroupType.Category) + " AND SdlProductTypes.ProductTypeID=T.CategoryID)=" + DatabaseHandler.SQLBoolean(false) + " AND " +
                                 "T.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (" +
                                 "SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType=" + Convert.ToInt32(ProductPosGroupType.Category) + "))";

            // COUNT(*) turns the filter into a single number that is read below.
            string sqlAnd = "SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) " + sql;
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlAnd);
                // @DateEffective is the server's current date, so all transactions up to now
                // qualify.
                DB.AddParameter("@DateEffective", DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate());
                // The last stock close date is looked up first and passed through
                // DBUtils.SQLSetDateTimeParm before binding.
                DB.AddParameter("@LastStockCloseDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(await BelraBex.StockClose.GetLastStockCloseDate()));
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // COUNT(*) yields one row; a count above zero means unprocessed sales exist.
                    if (await SQLdta.ReadAsync())
                    {
                        return SQLdta.GetInt32(0) > 0;
                    }

                }
            }
            // Reached only when the reader returns no row.
            return false;

        }

        [HttpGet("DayEndhasActiveOut")]
        public async Task<bool> DayEndhasActiveOut()
        {
            // True while any active reservation still has the CheckedOut status.
            var res = await DBUtils.Exists("SdReservations", " WHERE isActive = " + DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID = " + Convert.ToInt32(ResStatus.CheckedOut));
            return res;
        }

        [HttpGet("DayEndClosePosTabs")]
        public async Task<bool> DayEndClosePosTabs(DateTime pDate)
        {
            // True when any tab created on or before pDate is still open.
            var res = await DBUtils.Exists("SdPosTabs", pDate, "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND DateCreated <= @Date");
            return res;
        }


        [HttpGet("GetnextValueSequence")]
        public async Task<int> GetnextValueSequence(string pSequenceName)
        {
            // Returns the next value of the named sequence from SdlSequence.
            var res = await SdlSequence.GetNextValue(pSequenceName);
            return res;

        }

        [HttpGet("GetDepositLedgerReportData")]
        public AccountingReconStruct GetDepositLedgerReportData(int pReconID)
        {
            // Returns raw ledger data; the print endpoint below builds the report from the recon
            // id.
            return SdlMonthEnds.GetDepositLedgerReportData(pReconID);
        }

        [HttpGet("DepositLedgerPrintReportClick")]
        public ReportModel DepositLedgerPrintReportClick(int pReconID)
        {
            // Uses a new DepositLedger per request, so no print state is shared.
            DepositLedger ledger = new DepositLedger();
            return ledger.doDepositLedgerPrint(pReconID);
        }

        [HttpGet("DebtorLedgerPrintReportClick")]
        public ReportModel DebtorLedgerPrintReportClick(int pReconID)
        {
            // Same pattern for the debtors ledger.
            DebtorsLedger ledger = new DebtorsLedger();
            return ledger.doDebtorLedgerPrint(pReconID);
        }

        [HttpGet("GuestLedgerPrintReportClick")]
        public ReportModel GuestLedgerPrintReportClick(int pReconID)
        {
            // Same pattern for the guest ledger.
            GuestLedger guestLedger = new GuestLedger();
            return guestLedger.doGuestLedgerPrint(pReconID);
        }


        [HttpGet("TrailBalanceReport")]
        public TrailBalanceModel TrailBalanceReport(int pReconID, ReportAccountingType AccountingType)
        {
            // The recon id and accounting type go to the day-end trial balance builder.
            return BelraBex.DayEndAnalysisClass.TrailBalanceReport(pReconID, AccountingType);
        }

        [HttpGet("AccountingSummaryExportPrintReport")]
        public AccountingSummaryExportModel AccountingSummaryExportPrintReport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            // The data covers the range from pStartReconID to pReconID and is formatted for the
            // same range.
            AccountingExportStruct accounting = SdlMonthEnds.GetAcountingSummaryData(AccountingType, pStartReconID, pReconID);
            return BelraBex.DayEndAnalysisClass.AccountingSummaryExportPrintReport(accounting, pStartReconID, pReconID, AccountingType, pDisplayRevCentres);
        }

        [HttpGet("GenerateDetailExportReport")]
        public byte[] GenerateDetailExportReport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            // The exporter is configured entirely through its constructor; GetBytes returns the
            // file content as bytes.
            TorteBex.Accounting_Close_and_Post.ExportDetail exportDetail = new TorteBex.Accounting_Close_and_Post.ExportDetail(pStartReconID, pReconID, AccountingType, pDisplayRevCentres);
            return exportDetail.GetBytes();
        }

        [HttpGet("GenerateSummaryExportReport")]
        public ReportModel GenerateSummaryExportReport(int pFromReconID, int pReconID, ReportAccountingType pReportAccountingType, bool pDisplayRevCentres)
        {
            // Fetches the same range data as AccountingSummaryExportPrintReport.
            AccountingExportStruct accounting = SdlMonthEnds.GetAcountingSummaryData(pReportAccountingType, pFromReconID, pReconID);

            AccountingSummaryExportPrintingData printData = new AccountingSummaryExportPrintingData();
            // The formatted rows become the itemData of the print wrapper; the summary export
            // prints from these rows.
            printData.itemData = BelraBex.DayEndAnalysisClass.AccountingSummaryExportPrintReport(accounting, pFromReconID, pReconID, pReportAccountingType, pDisplayRevCentres);
            TorteBex.Accounting_Close_and_Post.ExportSummary exportSummary = new TorteBex.Accounting_Close_and_Post.ExportSummary();
            // The recon range is passed again alongside the prepared data.
            return exportSummary.doExportSummaryPrint(pFromReconID, pReconID, printData);
        }

        [HttpGet("DebtorprintReport")]
        public DebtorLedgerModel DebtorprintReport(int pReconID)
        {
            // Ledger data is fetched first, then formatted for the same recon id.
            AccountingReconStruct DebtorsLedger = SdlMonthEnds.GetDebtorLedgerReportData(pReconID);
            return BelraBex.DayEndAnalysisClass.DebtorprintReport(DebtorsLedger, pReconID);
        }

        [HttpGet("GuestLedgerPrintReport")]
        public GuestLedgerModel GuestLedgerPrintReport(int pReconID)
        {
            // Same fetch-then-format order for the guest ledger.
            AccountingReconStruct GuestLedger = SdlMonthEnds.GetGuestLedgerReportData(pReconID);
            return BelraBex.DayEndAnalysisClass.GuestLedgerPrintReport(GuestLedger, pReconID);
        }
        #endregion

    }
}
