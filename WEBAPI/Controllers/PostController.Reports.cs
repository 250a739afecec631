/*
 * Exposes HTTP POST actions that each create a new report or import object, forward the request's
 * parameters to it unchanged, and return its result, awaiting it when the call is asynchronous.
 * Nothing is held between requests: no field is read or written, so the actions can be called in
 * any order. Most actions return a ReportModel. A few return raw bytes, an import outcome wrapped
 * with its message, a DataTable read from an uploaded spreadsheet, or a saved automated-report
 * model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
  /// <summary>
  /// An endpoint for each report of TorteBex that no other action offers, named after the
  /// report's method and taking its parameters.
  /// </summary>
  public partial class PostController : Controller
  {
    #region Reports

    /// <summary>
    /// Like most actions below, it builds a fresh report object for each request and awaits its
    /// single report method, so no report state carries over from one request to the next.
    /// </summary>
    [HttpPost("GetTopTourOperatorReport")]
    public async Task<ReportModel> GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
    {
      // The parameters are forwarded in declared order. The first is a bool, and the compiler
      // cannot catch a swap between it and another flag.
      return await new TorteBex.Companies.TopTourOperators().GetTopTourOperatorReport(pIncludeCompTypes, pStartDate, pEndDate, pProductTypes);
    }

    [HttpPost("GetContactsReport")]
    public async Task<ReportModel> GetContactsReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
    {
      return await new TorteBex.Contact_And_Accounts.Contacts().GetContactsReport(pStartDate, pEndDate, pParams);
    }

    /// <summary>
    /// The contact list goes to the constructor rather than to the method. GetBytes then produces
    /// the bytes from that instance, which is used once and discarded.
    /// </summary>
    [HttpPost("MarketingContactsGetBytes")]
    public byte[] MarketingContactsGetBytes(List<MarketingContact> pMarketingContacts)
    {
      return new TorteBex.General.MarketingContacts(pMarketingContacts).GetBytes();
    }

    [HttpPost("ImportStockTake")]
    public MessagesResponseStruct ImportStockTake(PostedFile pFileData, int pStockTakeScheduleID, int pStorageAreaID, int pActiveUserID)
    {
      // The import reports problems through an out string rather than by throwing, and that string
      // is captured here.
      var imported = TorteBex.Imports.StockTakeImport.ImportStockTake(pFileData, pStockTakeScheduleID, pStorageAreaID, pActiveUserID, out string errorMessage);
      // The message is always placed in Messages, whether or not the import succeeded. Callers
      // therefore always receive a one-element list, and that element may be empty or null; its
      // meaning depends on Result.
      return new MessagesResponseStruct { Result = imported, Messages = new List<string> { errorMessage } };
    }

    [HttpPost("GetAllInvoicesReport")]
    public async Task<ReportModel> GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, AllInvoicesSelectionStruct pInvoicesInfo)
    {
      // The class name AlInvoices is used exactly as it is declared.
      return await new TorteBex.Invoices.AlInvoices().GetAllInvoicesReport(pStartDate, pEndDate, pInvoicesInfo);
    }

    [HttpPost("KeyStatsYearlyReport")]
    public async Task<ReportModel> KeyStatsYearlyReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, List<TypeStruct> pProductTypes)
    {
      // Seven consecutive bool flags are passed by position, so their order must match the
      // callee's parameter list exactly. Reordering them here or there still compiles but silently
      // changes which breakdowns the report includes.
      return await new TorteBex.Key_Statistics.KeyStatsYearly().KeyStatsYearlyReport(pStartDate, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pProductTypes);
    }

    /// <summary>
    /// Unlike most report actions, this one is synchronous and returns the model directly, so the
    /// report is built on the request thread.
    /// </summary>
    [HttpPost("GetEmployeeReport")]
    public ReportModel GetEmployeeReport(int pUserID, List<int> pSecurities)
    {
      return new TorteBex.Other.EmployeeSettingsReport().GetEmployeeReport(pUserID, pSecurities);
    }

    [HttpPost("StorageAreaVarianceReport")]
    public async Task<ReportModel> StorageAreaVarianceReport(StorageAreaVarianceStruct pSelected)
    {
      return await new TorteBex.POS_And_Stock.StorageAreaVariance().StorageAreaVarianceReport(pSelected);
    }

    [HttpPost("ActivityScheduleReport")]
    public async Task<ReportModel> ActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
    {
      return await new TorteBex.Reservations.ActivitySchedule().ActivityScheduleReport(pStartDate, pEndDate, pProductTypes);
    }

    [HttpPost("ReservationByEmployeeReport")]
    public async Task<ReportModel> ReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate, int pEmployee, bool pCreatedEmployee, ReservationByStruct pReservationByStruct)
    {
      // The employee id and the pCreatedEmployee flag are passed on together. How the flag selects
      // between employees is decided by ReservationBy.
      return await new TorteBex.Reservations.ReservationBy().ReservationByEmployeeReport(pStartDate, pEndDate, pEmployee, pCreatedEmployee, pReservationByStruct);
    }

    [HttpPost("ReservationByBookedByReport")]
    public async Task<ReportModel> ReservationByBookedByReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest, ReservationByStruct pReservationByStruct)
    {
      // pAll, pAccount, pCompany and pGuest are forwarded in this order after pUseRepServer, and
      // the callee reads them by position.
      return await new TorteBex.Reservations.ReservationBy().ReservationByBookedByReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pGuest, pReservationByStruct);
    }

    [HttpPost("ReservationByBusinessSourceReport")]
    public async Task<ReportModel> ReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate, int pBusSource, bool pUseRepServer, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByBusinessSourceReport(pStartDate, pEndDate, pBusSource, pUseRepServer, pReservationByStruct);
    }

    [HttpPost("ReservationByResText1Report")]
    public async Task<ReportModel> ReservationByResText1Report(DateTime pStartDate, DateTime pEndDate, int pResText1, bool pUseRepServer, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByResText1Report(pStartDate, pEndDate, pResText1, pUseRepServer, pReservationByStruct);
    }

    [HttpPost("ReservationByNationalityReport")]
    public async Task<ReportModel> ReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate, int pNationality, bool pUseRepServer, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByNationalityReport(pStartDate, pEndDate, pNationality, pUseRepServer, pReservationByStruct);
    }

    [HttpPost("ReservationByPayResponsibilityReport")]
    public async Task<ReportModel> ReservationByPayResponsibilityReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pReservationByStruct)
    {
      // The id is still named pBookedBy here but is passed as the pay-responsibility selector.
      // There is no guest flag, unlike the booked-by action.
      return await new TorteBex.Reservations.ReservationBy().ReservationByPayResponsibilityReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pReservationByStruct);
    }

    [HttpPost("ReservationByProvinceReport")]
    public async Task<ReportModel> ReservationByProvinceReport(DateTime pStartDate, DateTime pEndDate, int pCountry, int pProvince, bool pUseRepServer, ReservationByStruct pReservationByStruct)
    {
      // Both a country and a province id are forwarded. The action does no check that the province
      // belongs to the country.
      return await new TorteBex.Reservations.ReservationBy().ReservationByProvinceReport(pStartDate, pEndDate, pCountry, pProvince, pUseRepServer, pReservationByStruct);
    }

    [HttpPost("ReservationByRoomReport")]
    public async Task<ReportModel> ReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom, bool pUseRepServer, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByRoomReport(pStartDate, pEndDate, pRoom, pUseRepServer, pReservationByStruct);
    }

    [HttpPost("ReservationByRoomTypeReport")]
    public async Task<ReportModel> ReservationByRoomTypeReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pUseRepServer, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByRoomTypeReport(pStartDate, pEndDate, pRoomType, pUseRepServer, pReservationByStruct);
    }

    [HttpPost("ReservationByStatusReport")]
    public async Task<ReportModel> ReservationByStatusReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, ReservationByStruct pReservationByStruct)
    {
      // Unlike most ReservationBy actions, the status report takes no pUseRepServer argument.
      return await new TorteBex.Reservations.ReservationBy().ReservationByStatusReport(pStartDate, pEndDate, pReservationStatus, pReservationByStruct);
    }

    [HttpPost("ReservationByTypeReport")]
    public async Task<ReportModel> ReservationByTypeReport(DateTime pStartDate, DateTime pEndDate, int pType, bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByTypeReport(pStartDate, pEndDate, pType, pUseRepServer, pIncCompTypes, pReservationByStruct);
    }

    [HttpPost("ReservationByVoucherReport")]
    public async Task<ReportModel> ReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate, string pVoucher, ReservationByStruct pReservationByStruct)
    {
      // The voucher is the only string selector among these actions and is passed on unvalidated,
      // including null or empty values.
      return await new TorteBex.Reservations.ReservationBy().ReservationByVoucherReport(pStartDate, pEndDate, pVoucher, pReservationByStruct);
    }

    [HttpPost("OwnWebsiteReport")]
    public async Task<ReportModel> OwnWebsiteReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
      // Only the date range and the shared ReservationByStruct reach the report; no further
      // selector is sent.
      return await new TorteBex.Reservations.ReservationBy().OwnWebsiteReport(pStartDate, pEndDate, pReservationByStruct);
    }

    [HttpPost("ReservationByRateReport")]
    public async Task<ReportModel> ReservationByRateReport(DateTime pStartDate, DateTime pEndDate, int pSelectedRate, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByRateReport(pStartDate, pEndDate, pSelectedRate, pReservationByStruct);
    }

    [HttpPost("ReservationByReasonReport")]
    public async Task<ReportModel> ReservationByReasonReport(DateTime pStartDate, DateTime pEndDate, int pResReason, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationByReasonReport(pStartDate, pEndDate, pResReason, pReservationByStruct);
    }

    [HttpPost("ReservationListReport")]
    public async Task<ReportModel> ReservationListReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
      return await new TorteBex.Reservations.ReservationBy().ReservationListReport(pStartDate, pEndDate, pReservationByStruct);
    }

    [HttpPost("ReservationExportReport")]
    public async Task<ReportModel> ReservationExportReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
    {
      // This action uses ReservationExport rather than ReservationBy, although it takes the same
      // parameters as the reservation list report.
      return await new TorteBex.Reservations.ReservationExport().ReservationExportReport(pStartDate, pEndDate, pReservationByStruct);
    }

    [HttpPost("ReservationsRevenueReport")]
    public async Task<ReportModel> ReservationsRevenueReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
    {
      return await new TorteBex.Reservations.ReservationsRevenue().ReservationsRevenueReport(pStartDate, pEndDate, pProductTypes);
    }

    [HttpPost("RevenueForecastReport")]
    public async Task<ReportModel> RevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
    {
      return await new TorteBex.Revenue.Forecast().RevenueForecastReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
    }

    /// <summary>
    /// This is the only action that marks its parameter with FromBody, so the details are always
    /// read from the request body. The other actions rely on default model binding.
    /// </summary>
    [HttpPost("PrintRevenueVSBudget")]
    public async Task<ReportModel> PrintRevenueVSBudget([FromBody] DailyRevenueDetails pDetails)
    {
      // The callee's method name starts in lower case and is called exactly as declared.
      return await new TorteBex.Revenue.DailyRevenueVSBudget().printRevenueVSBudget(pDetails);
    }

    [HttpPost("IncomeCompProductReport")]
    public async Task<ReportModel> IncomeCompProductReport(ReportParams pParams)
    {
      return await new TorteBex.Revenue.IncomeCompProduct().IncomeCompProductReport(pParams);
    }

    [HttpPost("IncomeCompProductMonthlyReport")]
    public async Task<ReportModel> IncomeCompProductMonthlyReport(ReportParams pParams)
    {
      return await new TorteBex.Revenue.IncomeCompProductMonthly().IncomeCompProductMonthlyReport(pParams);
    }

    /// <summary>
    /// This and the other Income actions take a single ReportParams object, so adding a filter
    /// means changing that model rather than the action signature.
    /// </summary>
    [HttpPost("IncomeCompProductTypeReport")]
    public async Task<ReportModel> IncomeCompProductTypeReport(ReportParams pParams)
    {
      return await new TorteBex.Revenue.IncomeCompProductType().IncomeCompProductTypeReport(pParams);
    }

    [HttpPost("IncomeCompProductTypeMonthlyReport")]
    public async Task<ReportModel> IncomeCompProductTypeMonthlyReport(ReportParams pParams)
    {
      return await new TorteBex.Revenue.IncomeCompProductTypeMonthly().IncomeCompProductTypeMonthlyReport(pParams);
    }

    [HttpPost("RoomIncomeIncludingResReport")]
    public async Task<ReportModel> RoomIncomeIncludingResReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
    {
      return await new TorteBex.Revenue.RoomIncomeIncludingRes().RoomIncomeIncludingResReport(pStartDate, pEndDate, pProductTypes);
    }

    [HttpPost("RoomIncomeSummarisedByRoomReport")]
    public async Task<ReportModel> RoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
    {
      // This report takes a list of ProductTypeStruct, while the income-including-reservations
      // report above takes TypeStruct. The two lists are not interchangeable.
      return await new TorteBex.Revenue.RoomIncomeSummarisedByRoom().RoomIncomeSummarisedByRoomReport(pStartDate, pEndDate, pProductTypes);
    }

    [HttpPost("ByGLCodesReportGetViewer")]
    public ReportModel ByGLCodesReportGetViewer(DateTime pStartDate, DateTime pEndDate, TorteBex.Transactions.ByGLCodesReport.GenerateData pGenerateData)
    {
      // The date range and the nested GenerateData value go to the constructor. GetViewer then
      // builds the model synchronously from that instance.
      return new TorteBex.Transactions.ByGLCodesReport(pStartDate, pEndDate, pGenerateData).GetViewer();
    }

    [HttpPost("GetUsersSelectedReport")]
    public async Task<ReportModel> GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate, UserSelectedStruct pUserInfo)
    {
      // The user selection struct is forwarded whole together with the date range.
      return await new TorteBex.Transactions.UserSelected().GetUsersSelectedReport(pStartDate, pEndDate, pUserInfo);
    }

    [HttpPost("ReadFileToDataTable")]
    public async Task<DataTable> ReadFileToDataTable(PostedFile pFileData)
    {
      // The workbook is disposed when the using block ends. ReadFileToDataTable must therefore
      // finish reading every cell before the return completes, and no workbook object may escape
      // the block.
      using (XLWorkbook workbook = await TorteBex.Imports.ImportHelper.ConvertFileToWorkbook(pFileData))
      {
        // Worksheet positions in ClosedXML start at 1, so only the first sheet is read and any
        // later sheets are ignored. On an empty sheet RangeUsed returns null, and that null is
        // passed straight to the reader.
        return TorteBex.Imports.ImportHelper.ReadFileToDataTable(workbook.Worksheet(1).RangeUsed());
      }
    }

    /// <summary>
    /// The caller's user id is forwarded alongside the model, and the model returned by Save is
    /// sent back to the client.
    /// </summary>
    [HttpPost("SaveAutomatedReport")]
    public async Task<AutomatedReportsModel> SaveAutomatedReport(AutomatedReportsModel pModel, int pUserID)
    {
      // Save is static, so unlike the report actions no instance is created here.
      return await TorteBex.AutomatedReports.Save(pModel, pUserID);
    }

    #endregion Reports
  }
}
