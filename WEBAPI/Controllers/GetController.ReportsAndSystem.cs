/*
 * Exposes HTTP GET endpoints for reports, system and database housekeeping, backups and
 * point-of-sale lookups; each route name matches its method name. Report endpoints build a new
 * report object on every request, await its generator and return the ReportModel as is, so no
 * report state outlives a request. Two endpoints take pStoreOnline: when it is set, the report is
 * built on a background task and saved as an Excel file, and the response carries no report. The
 * other endpoints forward to static helpers such as SdlCache, SdlVenueInfo, DBUtils or the
 * BelraBex point-of-sale classes, which hold the only shared state.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorteBex;
using TorteBex.Cashup;
using TorteBex.Day_End;
using TorteBex.ReportConverter;
using TorteBex.Revenue;
using TorteBex.SystemReports;
using TorteBex.Transactions;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using ZapperInterface;
using TimeAndAttendance = TorteBex.SystemReports.TimeAndAttendance;

namespace WEBAPI.Controllers
{
  public partial class GetController : Controller
  {


    //  ###
    //  ##########
    //  ############################
    //  #####################################################
    //  #####################################################################################################

    [HttpGet("GetIncomeRevCentreReport")]
    public async Task<ReportModel> GetIncomeRevCentreReport(DateTime pStartDate, DateTime pEndDate, int pRevenueCentreID, int pCategoryID, int pProductID, int pActiveUserID, bool pStoreOnline = false)
    {
      // With pStoreOnline set, the request does not wait for the report: generation, Excel
      // conversion and saving all run on a background task.
      if (pStoreOnline)
      {
        // The task is discarded, so this method returns before the report has been built or saved.
        // The saved file is titled "Income by Revenue Centre" and tied to pActiveUserID.
        _ = Task.Run(async () =>
        {
          IncomeByRevenueCentre obj = new IncomeByRevenueCentre();
          ReportModel Temp = await obj.IncomeByRevenueCentreReport(pStartDate, pEndDate, pRevenueCentreID, pCategoryID, pProductID);
          await Converter.ConvertToExcel(Temp).SaveToFile("Income by Revenue Centre", pActiveUserID);
        });

        // default for the ReportModel reference type is null, so with this flag the response body
        // holds no report data.
        return default;
      }


      // The inline path passes the same five filter arguments to IncomeByRevenueCentreReport as
      // the background path. The two results differ only in where they end up.
      IncomeByRevenueCentre Obj = new IncomeByRevenueCentre();
      ReportModel ReportData = await Obj.IncomeByRevenueCentreReport(pStartDate, pEndDate, pRevenueCentreID, pCategoryID, pProductID);
      return ReportData;
    }

    [HttpGet("GetRevenueBudgetsDayEnds")]
    public async Task<List<RevenueBudgetsDayEnds>> GetRevenueBudgetsDayEnds()
    {
      // Takes no parameters, so the list depends only on stored data that
      // Revenue.RevenueBudgetsDayEnds reads.
      return await Revenue.RevenueBudgetsDayEnds();
    }

    [HttpGet("GenerateRevenueByProductTypeReport")]
    public ReportModel GenerateRevenueByProductTypeReport(DateTime pStartDate)
    {
      // Synchronous: ByProductTypeReport is called without await and uses only the start date, so
      // the request thread stays busy until the report is built.
      ByProductType Obj = new ByProductType();
      ReportModel ReportData = Obj.ByProductTypeReport(pStartDate);
      return ReportData;
    }

    [HttpGet("GenerateTimeAndAttendanceReport")]
    public async Task<ReportModel> GenerateTimeAndAttendanceReport(DateTime pStartDate, DateTime pEndDate)
    {
      // TimeAndAttendance binds to TorteBex.SystemReports.TimeAndAttendance through the using
      // alias at the top of the file.
      TimeAndAttendance Obj = new TimeAndAttendance();
      ReportModel ReportData = await Obj.TimeAndAttendanceReport(pStartDate, pEndDate);
      return ReportData;

    }

    [HttpGet("GetIncomeAnalRoomReport")]
    public async Task<ReportModel> GetIncomeAnalRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse, bool pHourly, bool pTaxInclusive)
    {
      IncomeAnalByRoom Obj = new IncomeAnalByRoom();
      // All four flags are bool and passed by position in the order complimentary, ghost house,
      // hourly, tax inclusive. If they are reordered, the code still compiles but the report
      // silently uses different filters.
      ReportModel Rept = await Obj.IncomeAnalByRoomReport(pStartDate, pComplimentary, pGhostHouse, pHourly, pTaxInclusive);
      return Rept;
    }

    [HttpGet("GetCashFlowForecastReport")]
    public async Task<ReportModel> GetCashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
      CashFlowForecast Obj = new CashFlowForecast();
      // Uses a fresh CashFlowForecast per call, so concurrent requests share no report state here.
      ReportModel ReportData = await Obj.CashFlowForecastReport(pStartDate, pEndDate);
      return ReportData;
    }

    [HttpGet("GetRevByProductReport")]
    public ReportModel GetRevByProductReport(DateTime pStartDate)
    {
      // Synchronous like the product type report, and limited to a single start date.
      RevenueByProduct Obj = new RevenueByProduct();
      ReportModel ReportData = Obj.RevenueByProductReport(pStartDate);
      return ReportData;

    }
    [HttpGet("GenerateRevenueProjectionsReport")]
    public async Task<ReportModel> GenerateRevenueProjectionsReport(DateTime pStartDate)
    {
      IncomeProjections Obj = new IncomeProjections();
      // Projections are driven by the start date alone; no end date is sent.
      ReportModel ReportData = await Obj.IncomeProjectionsReport(pStartDate);
      return ReportData;
    }

    [HttpGet("GenerateGratuityReport")]
    public async Task<ReportModel> GenerateGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
    {
      GratuitiesReport Obj = new GratuitiesReport();
      // pPaidGratuities goes through unchanged and selects which gratuities the report generator
      // covers.
      ReportModel ReportData = await Obj.GetGratuityReport(pStartDate, pEndDate, pPaidGratuities);
      return ReportData;
    }

    [HttpGet("GetPerDayByProductReport")]
    public async Task<ReportModel> GetPerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
    {
      PerDayByProduct Obj = new PerDayByProduct();
      // pIncInActive goes through unchanged to the per-day product report.
      ReportModel ReportData = await Obj.PerDayByProductReport(pStartDate, pEndDate, pIncInActive);
      return ReportData;
    }

    [HttpGet("GetSummarisedByResReport")]
    public async Task<ReportModel> GetSummarisedByResReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
    {
      SummarisedByResDate Obj = new SummarisedByResDate();
      // pDeparture goes through unchanged to SummarisedByResDateReport.
      ReportModel ReportData = await Obj.SummarisedByResDateReport(pStartDate, pEndDate, pDeparture);
      return ReportData;
    }

    /// <summary>
    /// The route is spelled "GetMontlhyAnalysisReport", and clients must call it with exactly that
    /// spelling.
    /// </summary>
    [HttpGet("GetMontlhyAnalysisReport")]
    public async Task<ReportModel> GetMontlhyAnalysisReport(DateTime pStartDate, bool pHeldBF, bool pReceived, bool pApplied, bool pHeldCF, bool pAccomIncome)
    {
      MonthlyAnalysis Obj = new MonthlyAnalysis();
      // Five bool switches are passed by position. Their order must match MonthlyAnalysisReport's
      // parameters, because a swap still compiles.
      ReportModel ReportData = await Obj.MonthlyAnalysisReport(pStartDate, pHeldBF, pReceived, pApplied, pHeldCF, pAccomIncome);
      return ReportData;
    }

    [HttpGet("GetReversedTransactionsReport")]
    public async Task<ReportModel> GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
    {
      ReversedTransactions Obj = new ReversedTransactions();
      // The date range goes straight to the reversed-transactions generator.
      ReportModel ReportData = await Obj.GetReversedTransactionsReport(pStartDate, pEndDate);
      return ReportData;
    }

    [HttpGet("GetInhouseReservationsReport")]
    public async Task<ReportModel> GetInhouseReservationsReport(DateTime pStartDate)
    {
      InHouseReservation Obj = new InHouseReservation();
      // The in-house report takes a single date.
      ReportModel ReportData = await Obj.InHouseReport(pStartDate);
      return ReportData;
    }




    [HttpGet("GetTransactionLogReport")]
    public async Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID, int pActiveUserID, bool pStoreOnline = false)
    {
      // Follows the same background pattern as the revenue centre report, with pAccountID as the
      // extra filter and "Transaction Log" as the saved file title.
      if (pStoreOnline)
      {
        // The request returns before this task finishes; the Excel file is saved for
        // pActiveUserID.
        _ = Task.Run(async () =>
        {
          TransactionsLog Obj = new TransactionsLog();
          ReportModel Temp = await Obj.GetTransactionLogReport(pStartDate, pEndDate, pAccountID);
          await Converter.ConvertToExcel(Temp).SaveToFile("Transaction Log", pActiveUserID);
        });

        // Null is returned when the report is stored instead of sent.
        return default;
      }

      // The inline instance is named Obj1 because a local Obj in the enclosing block would clash
      // with the lambda's Obj under C# scoping rules.
      TransactionsLog Obj1 = new TransactionsLog();
      ReportModel ReportData = await Obj1.GetTransactionLogReport(pStartDate, pEndDate, pAccountID);
      return ReportData;
    }

    [HttpGet("GetPostedToReservationReport")]
    public async Task<ReportModel> GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
    {
      PostedToReservations Obj = new PostedToReservations();
      // pUserID is forwarded unchanged alongside the date range.
      ReportModel ReportData = await Obj.GetPostedToReservationReport(pStartDate, pEndDate, pUserID);
      return ReportData;
    }

    [HttpGet("GetPostedToAccountsReport")]
    public async Task<ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
    {
      PostedToAccounts Obj = new PostedToAccounts();
      // Mirrors the reservation variant but uses PostedToAccounts.
      ReportModel ReportData = await Obj.GetPostedToAccountsReport(pStartDate, pEndDate, pUserID);
      return ReportData;
    }

    [HttpGet("GetCasualSalesReport")]
    public async Task<ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
    {
      CasualSales Obj = new CasualSales();
      // The casual sales report takes only a date range.
      ReportModel ReportData = await Obj.GetCasualSalesReport(pStartDate, pEndDate);
      return ReportData;
    }






    [HttpGet("GetSummarisedByProdTypeReport")]
    public ReportModel GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pMainCategory)
    {
      SummarisedByProdType Obj = new SummarisedByProdType();
      // Synchronous: the summary is built on the request thread. pMainCategory is forwarded as is.
      ReportModel ReportData = Obj.GetSummarisedByProdTypeReport(pStartDate, pEndDate, pMainCategory);
      return ReportData;
    }

    [HttpGet("GetSummarisedByProductReport")]
    public ReportModel GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
    {
      SummarisedByProduct Obj = new SummarisedByProduct();
      // Synchronous, date range only.
      ReportModel ReportData = Obj.GetSummarisedByProductReport(pStartDate, pEndDate);
      return ReportData;
    }

    [HttpGet("GetPerDayProdTypeReport")]
    public async Task<ReportModel> GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
    {
      ByProductTypePerDay Obj = new ByProductTypePerDay();
      // pIncludeInActive and pMainCategory are forwarded in that order; both are bool, so their
      // order matters.
      ReportModel ReportData = await Obj.GetPerDayProdTypeReport(pStartDate, pEndDate, pIncludeInActive, pMainCategory);
      return ReportData;
    }



    [HttpGet("GenerateManagementBySummaryReport")]
    public async Task<ReportModel> GenerateManagementBySummaryReport(string pReconID)
    {
      ManagementSummary Obj = new ManagementSummary();
      // Unlike the ledger endpoints, which take an int recon id, this one takes pReconID as a
      // string and passes it on unchanged.
      ReportModel ReportData = await Obj.GetManagementBySummaryReport(pReconID);
      return ReportData;
    }

    [HttpGet("GetCashupSummaryReport")]
    public async Task<ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
    {
      CashupSummary Obj = new CashupSummary();
      // Only the summary variant receives pActiveUserID; the detailed and consolidated variants
      // take the same three filters without it.
      ReportModel ReportData = await Obj.GetCashupSummaryReport(pUserID, pCashUpID, pExcludeChecked, pActiveUserID);
      return ReportData;
    }

    [HttpGet("GetCashupDetailedReport")]
    public async Task<ReportModel> GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
    {
      CashupDetailed Obj = new CashupDetailed();
      // Same three filters as the summary, detailed layout.
      ReportModel ReportData = await Obj.GetCashupDetailedReport(pUserID, pCashUpID, pExcludeChecked);
      return ReportData;
    }

    [HttpGet("GetCashupConsolidatedReport")]
    public async Task<ReportModel> GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
    {
      CashupConsolidated Obj = new CashupConsolidated();
      // Same three filters as the summary, consolidated layout.
      ReportModel ReportData = await Obj.GetCashupConsolidatedReport(pUserID, pCashUpID, pExcludeChecked);
      return ReportData;
    }

    [HttpGet("GetCancelledReservationsData")]
    public async Task<DataTable> GetCancelledReservationsData()
    {
      // Returns the raw DataTable from SdhReservation without reshaping it into a model.
      return await SdhReservation.GetCancelledReservationsData();
    }

    [HttpGet("GetCancelledResersWithActiveTrans")]
    public async Task<DataTable> GetCancelledResersWithActiveTrans()
    {
      // Returns the raw DataTable of cancelled reservations that have active transactions.
      return await SdhReservation.GetCancelledResersWithActiveTrans();
    }


    //  ###
    //  ##########
    //  ############################
    //  #####################################################
    //  #####################################################################################################
  [HttpGet("LoadAllPaymentTypes")]
    public List<SdlPaymentTypeModel> LoadAllPaymentTypes()
    {
      // Serves the list held in SdlCache and makes no database call here.
      return SdlCache.PaymentTypes;
    }

    [HttpGet("GetSQLVersion")]
    public async Task<int> GetSQLVersion()
    {
      // The version number comes from SdlVenueInfo as an int.
      return await SdlVenueInfo.GetSQLVersion();
    }
    [HttpGet("LoadSHD2WebCache")]
    public bool LoadSHD2WebCache()
    {
      // The property is read only so its getter runs now; the value is discarded and the method
      // always returns true.
      _ = SdlCache.SHD2WebCache;
      return true;
    }
    [HttpGet("IsLordaliaPC")]
    public bool IsLordaliaPC()
    {
      // Delegates to Methods.IsLordaliaPC on the server.
      return Methods.IsLordaliaPC();
    }
    [HttpGet("LoadAllVenues")]
    public async Task<List<SdlVenueInfoModel>> LoadAllVenues()
    {
      // Venues are copied into a new list only when the first entry is non-null.
      List<SdlVenueInfoModel> Temp = await SdlVenueInfo.LoadAll();
      List<SdlVenueInfoModel> Displays;
      // The guard checks only the first element. Null or empty results, or a null first entry, go
      // to the fallback branch.
      if (Temp != null && Temp.Count > 0 && Temp[0] != null)
      {
        Displays = new List<SdlVenueInfoModel>();
        foreach (SdlVenueInfoModel B in Temp)
        {
          Displays.Add(B);
        }
      }
      else
      {
        // Fallback: a single blank SdlVenueInfoModel, so callers always receive at least one
        // element.
        Displays = new List<SdlVenueInfoModel>
        {
          new SdlVenueInfoModel()
        };
      }
      return Displays;
    }



    [HttpGet("GetActiveVenueBase")]
    public async Task<SdlVenueInfoModel> GetActiveVenueBase()
    {
      // Uses the same load and fallback as LoadAllVenues, so Displays always has an element. The
      // result is the first loaded venue, or a blank model when none load, and never null.
      List<SdlVenueInfoModel> Temp = await SdlVenueInfo.LoadAll();
      List<SdlVenueInfoModel> Displays;
      if (Temp != null && Temp.Count > 0 && Temp[0] != null)
      {
        Displays = new List<SdlVenueInfoModel>();
        foreach (SdlVenueInfoModel B in Temp)
        {
          Displays.Add(B);
        }
      }
      else
      {
        Displays = new List<SdlVenueInfoModel>
        {
          new SdlVenueInfoModel()
        };
      }
      // Only index 0 is returned; other venues are copied but not used.
      return Displays[0];
    }

    [HttpGet("GetDataSource")]
    public string GetDataSource()
    {
      // The server name comes from DBUtils, not from the request.
      return DBUtils.DatabaseServerName();
    }

    [HttpGet("GetDatabaseName")]
    public string GetDatabaseName()
    {
      // The database name comes from DBUtils.
      return DBUtils.DatabaseName();
    }
    [HttpGet("SetDataSetStoredProcedure1")]
    public async Task<int> SetDataSetStoredProcedure1(string pName)
    {
      // pName is forwarded to SdlVenueInfo, which returns an int result.
      return await SdlVenueInfo.SetDataSetStoredProcedure1(pName);
    }


    [HttpGet("GetDataSet3")]
    public async Task<DataSet> GetDataSet3(string pSQLstr, string pSharedDBName)
    {
      DataSet TDs = new DataSet();

      using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(pSharedDBName))
      {
        DB.CreateCommand(pSQLstr, null);
        DB.SetCommandTimeout(0);
        using (DbDataAdapter DA = await DB.CreateAdapter())
        {
          DA.Fill(TDs);
        }

      }
      return TDs;
    }
    [HttpGet("SetDataSet3")]
    public async Task<int> SetDataSet3(string pSQLstr, string pSharedDBName)
    {
      try
      {
        // A null or empty pSharedDBName becomes an empty string before the handler is chosen.
        string DatabaseName = "";
        if (!string.IsNullOrEmpty(pSharedDBName))
        {
          DatabaseName = pSharedDBName;
        }

        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(DatabaseName))
        {
          DB.CreateCommand(pSQLstr, null);
          DB.SetCommandTimeout(0);
          int Temp = await DB.ExecuteNonQuery();
          return Temp;
        }
      }
      catch (Exception Exc)
      {
        // Failures are logged against the active venue's id with the controller's _mURL, and -1 is
        // returned in place of a row count.
        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralError, _mURL, Exc, false);
        return -1;
      }
    }
    [HttpGet("AddActivity")]
    public async Task<bool> AddActivity(string pDescription, ActivityCategory pCategory, int pLinkID, int pActiveUserID)
    {
      // Returns true once AddActivity completes; a failure reaches the caller only as an
      // exception.
      await SdlActivityLog.AddActivity(pDescription, pCategory, pLinkID, pActiveUserID);
      return true;
    }
    [HttpGet("LoadDBScripts")]
    public async Task<List<DBScriptInfo>> LoadDBScripts()
    {
      // Returns the script list that SdlDBScripts loads.
      return await SdlDBScripts.LoadScripts();
    }
    [HttpGet("GetHashedComboData")]
    public async Task<DataTable> GetHashedComboData(string pLuIDField, string pLuDisplayField, string pLuTable, string pLuFilter)
    {
      DataSet Temp = await SdlCache.GetDataSet("SELECT " + pLuIDField + "," + pLuDisplayField + " FROM " + pLuTable + " " + pLuFilter, null, null);
      return SdlCache.GetDataTable(Temp);
    }
    [HttpGet("CheckReasonExists")]
    public async Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
    {
      // Table, field and reason are forwarded to TableSetup unchanged.
      return await TableSetup.CheckReasonExists(pTableName, pFieldName, pReason);
    }




    [HttpGet("RunBackgroundScripts")]
    public async Task<bool> RunBackgroundScripts()
    {
      // The boolean result of the background script run is returned as is.
      return await SdlVenueInfo.RunBackgroundScripts();
    }
    [HttpGet("CheckCRSActive")]
    public async Task<bool> CheckCRSActive(int pVenueID)
    {
      // Checks the given venue id, not necessarily the active one.
      return await SdlVenueInfo.CheckCRSActive(pVenueID);
    }

    [HttpGet("GetVenueID")]
    public async Task<int> GetVenueID()
    {
      // The venue id is read through SdlVenueInfo.
      return await SdlVenueInfo.GetVenueID();
    }

    //  ###
    //  ##########
    //  ############################
    //  #####################################################
    //  #####################################################################################################
  [HttpGet("GetAppName")]
    public string GetAppName(ShAppTypes pProd, bool pShortName)
    {
      // The app name comes from the cache; pShortName picks the short or full form.
      return SdlCache.GetAppName(pProd, pShortName);
    }
    [HttpGet("LogOut")]
    public async Task<bool> LogOut(int pCurrentUserID, int pAppType)
    {
      // The int is cast to ShAppTypes without a range check, so any integer reaches LogOut.
      return await SdlUserLogin.LogOut(pCurrentUserID, (ShAppTypes)pAppType);
    }



    //  ###
    //  ##########
    //  ############################
    //  #####################################################
    //  #####################################################################################################
  [HttpGet("GetBackups")]
    public List<FileInfo> GetBackups(int pVenueID)
    {
      // GetBackups is an extension on the int venue id.
      return pVenueID.GetBackups();
    }
    [HttpGet("RestoreDatabase")]
    public MessagesResponseStruct RestoreDatabase(string pFile, bool pFromInternet)
    {
      // The response always holds exactly one message plus the success flag.
      MessagesResponseStruct StrTemp = new MessagesResponseStruct();
      StrTemp.Messages = new List<string>();
      // The restore message goes first. pSuccess is set by the out argument and read on the next
      // line, after the call has returned.
      StrTemp.Messages.Add(pFile.DataBaseRestore(out bool pSuccess, pFromInternet));
      StrTemp.Result = pSuccess;
      return StrTemp;
    }

    [HttpGet("GetWebBackups")]
    public string GetWebBackups(int pVenueID)
    {
      // Web backups come back as a single string, unlike the FileInfo list of local backups.
      return pVenueID.GetWebBackups();
    }
    [HttpGet("DownloadBackupFile")]
    public bool DownloadBackupFile(string pFilename)
    {
      // Called as an extension on the file name string; returns its bool result.
      return pFilename.DownloadBackupFile();
    }
    [HttpGet("GetProductTellExt")]
    public string GetProductTellExt(int pProdID)
    {
      // Synchronous lookup by product id.
      return SdhProduct.GetProductTellExt(pProdID);
    }
    [HttpGet("GetUnprocessedAndErrorScripts")]
    public MessagesResponseStruct GetUnprocessedAndErrorScripts()
    {
      // Returns the MessagesResponseStruct built by SdlVenueInfo.
      return SdlVenueInfo.GetUnprocessedAndErrorScripts();
    }

    //  ###
    //  ##########
    //  ############################
    //  #####################################################
    //  #####################################################################################################
  [HttpGet("DataBaseBackUp2")]
    public MessagesResponseStruct DataBaseBackUp2(int pVenueID, bool pIsSymDSClient)
    {
      // Result holds the backup outcome. Messages has a fixed order: index 0 is the backup file
      // directory, index 1 is the second out string.
      MessagesResponseStruct Temp = new MessagesResponseStruct();
      Temp.Messages = new List<string>();
      // The date passed in comes from Methods.GetCurrentDate, so the backup is stamped with the
      // server's current date.
      Temp.Result = DBBackups.DataBaseBackup(pVenueID, pIsSymDSClient, out string pFileDir, out string pTicketString, Methods.GetCurrentDate());
      Temp.Messages.Add(pFileDir);
      Temp.Messages.Add(pTicketString);
      return Temp;
    }
    [HttpGet("GetReplicationSYMTableRows")]
    public async Task<int> GetReplicationSYMTableRows()
    {
      // Counts tables, not rows: entries in INFORMATION_SCHEMA.TABLES whose names match the LIKE
      // pattern 'sym_%'.
      return await DBUtils.CountRows("INFORMATION_SCHEMA.TABLES", "WHERE TABLE_NAME like 'sym_%'");
    }
    //POS Side server code
    //  ###
    //  ##########
    //  ############################
    //  #####################################################
    //  #####################################################################################################

    [HttpGet("GetPOSProduct")]
    public async Task<POSProductModel> GetPOSProduct(int pProductID)
    {
      // The point-of-sale endpoints below call static methods in
      // BelraBex.Point_Of_Sale.Controllers, named in full, and return their results unchanged.
      return await BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSProduct(pProductID);
    }


    [HttpGet("GetProductIDFromPOSTransaction")]
    public async Task<int> GetProductIDFromPOSTransaction(int pTranID)
    {
      // Maps a POS transaction id to its product id.
      return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetProductIDFromPOSTransaction(pTranID);
    }

    [HttpGet("GetPOSRecipeProductIDs")]
    public async Task<List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
    {
      // Recipe product ids depend on pForDate as well as the recipe.
      return await BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSRecipeProductIDs(pRecipeID, pForDate);
    }

    [HttpGet("GetPOSProductDescriptionByName")]
    public string GetPOSProductDescriptionByName(string pRoomName)
    {
      // The parameter is named pRoomName but is passed as the name to look up.
      return BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSProductDescriptionByName(pRoomName);
    }

    [HttpGet("UpdatePOSFloatAmount")]
    public async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
    {
      // Returns the bool result of updating pUserID's float amount.
      return await BelraBex.Point_Of_Sale.Controllers.CashupController.UpdatePOSFloatAmount(pFloatAmount, pUserID);
    }

    [HttpGet("GetSyncDownData")]
    public Task<SyncDownModel> GetSyncDownData()
    {
      // Returns the task directly without await. The caller awaits the same SyncDownModel, but no
      // async state machine is created here.
      return BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncDown.SyncDownHosted.FetchStandaloneData();
    }

    [HttpGet("AnyOutstandingPOSCashups")]
    public async Task<bool> AnyOutstandingPOSCashups(int pUserID = -1)
    {
      // When the caller omits pUserID, -1 is passed through to the cashup check.
      return await BelraBex.Point_Of_Sale.Controllers.CashupController.AnyOutstandingPOSCashups(pUserID);
    }

    [HttpGet("UserHasCashupForDifferentRevenue")]
    public async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
    {
      // Both ids go to the cashup check in revenue, user order.
      return await BelraBex.Point_Of_Sale.Controllers.CashupController.UserHasCashupForDifferentRevenue(pRevenueID, pUserID);
    }

    [HttpGet("GetPOSCountries")]
    public List<SdlCountryModel> GetPOSCountries()
    {
      // The country list is returned synchronously.
      return BelraBex.Point_Of_Sale.Controllers.CountriesController.GetPOSCountries();
    }

    [HttpGet("GetPOSLookupTitles")]
    public List<SdlLookupElement> GetPOSLookupTitles()
    {
      // The title lookup list is returned synchronously.
      return BelraBex.Point_Of_Sale.Controllers.TitlesController.GetPOSLookupTitles();
    }

    [HttpGet("GetPOSStorageAreas")]
    public List<StorageAreaModel> GetPOSStorageAreas()
    {
      // The storage area list is returned synchronously.
      return BelraBex.Point_Of_Sale.Controllers.StorageAreasController.GetPOSStorageAreas();
    }

  }
}
