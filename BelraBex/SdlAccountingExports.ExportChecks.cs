/*
 * Runs pre-export checks and helper queries for accounting exports. It updates the deposit still
 * to allocate on month-end, sales reconciliation or accounting export rows, and stamps export 1 as
 * exported. It also tests for outstanding reservations up to an export date, validates Pastel
 * mappings against GL codes, pages through past exports, and loads an export's balances before
 * handing off to the GetAccountingExportData overload that builds debits and credits. Each query
 * opens and disposes its own database handler. Methods that catch exceptions log them against the
 * active venue and return their default (false or the list built so far), the same value a
 * negative answer gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Logging;
using Infrastructure.Common.Utilities;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Builds one UPDATE whose table and key column both follow the report type; for example
        /// MonthEnd, ID 5 and 12.5 give "UPDATE SdlMonthEnds SET DepStillToAllocate=12.50 WHERE
        /// MonthEndID=5", with the amount always written to two decimals.
        /// </summary>
        private static async Task<bool> updateDepStillToAllocate(int pExportID, decimal pDepStillToAllocate, ReportAccountingType pReportAccountingType)
        {
            bool saved = false;
            try
            {
                StringBuilder tSqlStatement = new StringBuilder();
                tSqlStatement.Append("UPDATE ");
                switch (pReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        tSqlStatement.Append("SdlMonthEnds");
                        break;
                    case ReportAccountingType.SalesReconciliation:
                        tSqlStatement.Append("SdSalesRecon");
                        break;
                    case ReportAccountingType.AccountingExport:
                        tSqlStatement.Append("SdlAccountingExports");
                        break;
                    // An unknown report type returns false before any database work, which is why
                    // the second switch needs no default: only the three handled types reach it.
                    default:
                        return false;
                }

                tSqlStatement.Append(" SET DepStillToAllocate=" + pDepStillToAllocate.ToString("0.00"));

                switch (pReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        tSqlStatement.Append(" WHERE MonthEndID=" + pExportID.ToString());
                        break;
                    case ReportAccountingType.SalesReconciliation:
                        tSqlStatement.Append(" WHERE SalesReconID=" + pExportID.ToString());
                        break;
                    case ReportAccountingType.AccountingExport:
                        tSqlStatement.Append(" WHERE AccountingExportID=" + pExportID.ToString());
                        break;
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(tSqlStatement.ToString());

                    int RowsAffected = await DB.ExecuteNonQuery();
                    // True only when at least one row changed, so an ID with no matching row
                    // yields false without raising an error.
                    saved = (RowsAffected > 0);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with an empty message and saved stays false, so the caller
                // sees the same result as a missing row.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex);
            }
            return saved;
        }
        /// <summary>
        /// Marks the accounting export with ID 1 as exported
        /// </summary>
        /// <returns>True if the export has been marked as exported, otherwise false</returns>
        public static async Task<bool> SkipAccountingExport()
        {
            string tSQLstatement = "";
            bool skiped = false;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Always targets the single row with AccountingExportID 1; the timestamp is
                    // bound as a parameter rather than concatenated.
                    tSQLstatement = "UPDATE SdlAccountingExports SET DateExported=@DatePosted " +
                                          "WHERE AccountingExportID=1 ";
                    DB.CreateCommand(tSQLstatement);
                    DB.AddParameter("@DatePosted", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    // The statement runs through ExecuteReader, and skiped becomes true as soon as
                    // the reader opens without an exception, whether or not row 1 exists.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        skiped = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex);
            }
            return skiped;
        }
        /// <summary>
        /// Overload database accounting export data
        /// </summary>
        /// <param name="pReconID">Sales reconciliation ID, mandatory</param>
        /// <param name="pBalances">Structure with the balances mandatory (openning balance, closing, the debtors control)</param>
        /// <param name="pDateExported">Date exported (mandatory)</param>
        /// <returns>Structure with the debits and credits (accounting exportable data)</returns>
        public static AccountingExportStruct GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            // Delegates to the overload that takes explicit balances, discards the JSON it
            // outputs, and then overwrites ExportDate with the caller's date.
            AccountingExportStruct accountingData = GetAccountingExportData(pReconID, pBalances, out JObject pfaccountingData);
            accountingData.ExportDate = pDateExported;
            return accountingData;
        }

        /// <summary>
        /// Checks if active no-show reservations that are not cancelled or checked out exist up to the export date
        /// </summary>
        /// <param name="pExportDate">Export date</param>
        /// <returns>True if such reservations exist</returns>
        public async static Task<bool> NoshowReservationsExists(DateTime pExportDate)
        {
            // Matches active reservations flagged NoShow whose departure is on or before the
            // export date and whose status is neither CheckedOut nor Cancelled; the export date is
            // passed alongside the @Date placeholder.
            return await DBUtils.Exists("SdReservations", pExportDate, "WHERE DateDepart <= @Date AND NoShow=" + DatabaseHandler.SQLBoolean(true) +
                "  AND ReservationStatusID<>" + ((int)ReservationStatus.CheckedOut).ToString() +
                "  AND ReservationStatusID<>"+ ((int)ReservationStatus.Cancelled).ToString() +
                " AND IsActive = " + DatabaseHandler.SQLBoolean(true));
        }
        /// <summary>
        /// Check if Pastel InternalGUids are assigned when required
        /// </summary>
        /// <returns>True if certain entries do not have InternalGIDs assigned to them</returns>
        public static async Task<bool> CheckZeroIDsOnProducts()
        {
            // A venue that neither excludes supplier GRVs nor has a purchases tax item code
            // configured is reported as having missing IDs straight away, with no database query.
            if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs && string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode))
            {
                return true;
            }
            // An empty SdlPastelMappings table also counts as missing IDs.
            if (!await DBUtils.Exists("SdlPastelMappings"))
            {
                return true;
            }
            // Flags any mapping that has a GL account but no usable identifier: its GUID is null
            // or the empty GUID, and both InternalCode and Pastel_InternalID are null.
            if (await DBUtils.Exists("SdlPastelMappings", " WHERE GLAccount IS NOT NULL AND (((InternalGuID IS NULL) OR(InternalGuID = '" + Guid.Empty.ToString() + "')) AND (InternalCode IS NULL) AND (Pastel_InternalID IS NULL))"))
            {
                return true;
            }
            // Only when all mapping checks pass does the answer depend on whether GL codes lack a
            // mapping.
            return await CountGlCodesNotPosted();
        }
        /// <summary>
        /// Checks if checked in reservations exists and are not banked
        /// </summary>
        /// <param name="pExportDate">Export date</param>
        public static async Task<bool> CheckedInReservationsExists(DateTime pExportDate)
        {
            // Counts active reservations departing on or before the export date that are still in
            // any status other than CheckedOut, Cancelled or NoShow.
            return await DBUtils.Exists("SdReservations", pExportDate, "WHERE DateDepart <= @Date AND ReservationStatusID NOT IN (" + ((int)ReservationStatus.CheckedOut).ToString() + "," + ((int)ReservationStatus.Cancelled).ToString() + "," + ((int)ReservationStatus.NoShow).ToString() + ") " +
                " AND IsActive = " + DatabaseHandler.SQLBoolean(true));
        }
        /// <summary>
        /// checks if the pastel IDS are filled when is required
        /// </summary>
        public static async Task<bool> CheckPastelIDsOnProducts()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Looks only at mappings with a GL account and a null GUID; for these, the numeric
                // Pastel_InternalID is the only identifier left to check.
                DB.CreateCommand("SELECT Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE GLAccount IS NOT NULL AND InternalGUID IS NULL");
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // Unlike CheckZeroIDsOnProducts, this returns true for success; an empty
                    // result set is treated as a failure and returns false.
                    if (SQLdta.HasRows)
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Any row whose Pastel_InternalID reads as zero or less fails the
                            // whole check immediately.
                            if (await DB.SQLGetLongId(SQLdta, 0) <= 0)
                            {
                                return false;
                            }

                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // The result is inverted, so success also requires that no GL code lacks a mapping.
            return !await CountGlCodesNotPosted();
        }
        /// <summary>
        /// Returns true when at least one SdlGLCodes row references a product, purchase product,
        /// levy, expense type or payment type for which no SdlPastelMappings row with a GL account
        /// exists.
        /// </summary>
        private static async Task<bool> CountGlCodesNotPosted()
        {
            //Protect against gl codes not being posted
            string tSQlwhere = " WHERE (";
            tSQlwhere += "(SdlGLCodes.ProductID IS NOT NULL AND SdlGLCodes.ProductID NOT IN (SELECT SdlPastelMappings.ProductID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ProductID IS NOT NULL AND GLAccount IS NOT NULL))";
            tSQlwhere += " OR (SdlGLCodes.Purchase_ProductID IS NOT NULL AND SdlGLCodes.Purchase_ProductID NOT IN (SELECT SdlPastelMappings.Purchase_ProductID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ProductID IS NOT NULL AND GLAccount IS NOT NULL))";
            tSQlwhere += " OR (SdlGLCodes.LevyID IS NOT NULL AND SdlGLCodes.LevyID NOT IN (SELECT SdlPastelMappings.LevyID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.LevyID IS NOT NULL AND GLAccount IS NOT NULL))";
            tSQlwhere += " OR (SdlGLCodes.ExpenseTypeID IS NOT NULL AND SdlGLCodes.ExpenseTypeID NOT IN (SELECT SdlPastelMappings.ExpenseTypeID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ExpenseTypeID IS NOT NULL AND GLAccount IS NOT NULL))";
            tSQlwhere += " OR (SdlGLCodes.PaymentTypeID IS NOT NULL AND SdlGLCodes.PaymentTypeID NOT IN (SELECT SdlPastelMappings.PaymentTypeID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID IS NOT NULL AND GLAccount IS NOT NULL))";
            tSQlwhere += ")";
            // When the venue excludes payments, only codes with no payment type are considered,
            // and expense codes for client chargebacks, client breakages and till short/over are
            // ignored; codes with no expense type still count.
            if (SdlCache.ActiveVenue.PastelExcludePayments)
            {
                tSQlwhere += " AND (";
                tSQlwhere += "SdlGLCodes.PaymentTypeID IS NULL AND (SdlGLCodes.ExpenseTypeID IS NULL";
                tSQlwhere += " OR (SdlGLCodes.ExpenseTypeID IS NOT NULL AND";
                tSQlwhere += " SdlGLCodes.ExpenseTypeID <> " + ((int)ExpenseType.ClientChargebackEXC).ToString();
                tSQlwhere += " AND SdlGLCodes.ExpenseTypeID <> " + ((int)ExpenseType.ClientChargebackINC).ToString();
                tSQlwhere += " AND SdlGLCodes.ExpenseTypeID <> " + ((int)ExpenseType.ClientBreakageEXC).ToString();
                tSQlwhere += " AND SdlGLCodes.ExpenseTypeID <> " + ((int)ExpenseType.ClientBreakageINC).ToString();
                tSQlwhere += " AND SdlGLCodes.ExpenseTypeID <> " + ((int)ExpenseType.TillShortOver).ToString();
                tSQlwhere += ")))";
            }


            // The whole condition becomes the WHERE clause of one existence check on SdlGLCodes.
            return await DBUtils.Exists("SdlGLCodes", tSQlwhere);

        }

        /// <summary>
        /// Loads past exports newest first; a non-negative pFrom returns a page of rows numbered
        /// from pFrom up to but not including pFrom+30, and a negative value returns every export.
        /// </summary>
        public static async Task<List<AccountingExportData>> loadAccountsExported(int pFrom)
        {
            List<AccountingExportData> data = new List<AccountingExportData>();
            string SQLstatement = "";
            try
            {
                SQLstatement = "SELECT AccountingExportID,DateClosed,OpenBalance,Sales,Payments,Expenses,CloseBalance,DateExported,UserID,DateCreated";
                // RowNum starts at 1, so pFrom 1 gives rows 1–30 and pFrom 31 gives rows 31–60,
                // while pFrom 0 gives only rows 1–29.
                if (pFrom >= 0)
                {
                    SQLstatement += " FROM" +
                        "(SELECT ROW_NUMBER() OVER(ORDER BY AccountingExportID DESC) AS RowNum, * FROM SdlAccountingExports WITH (NOLOCK)) AS Exports " +
                        "WHERE RowNum >= " + pFrom.ToString() + " AND RowNum < " + (pFrom + 30).ToString() + " ORDER BY RowNum";
                }
                else
                {
                    SQLstatement += " FROM SdlAccountingExports WITH (NOLOCK) ORDER BY AccountingExportID DESC";
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstatement);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            AccountingExportData item = new AccountingExportData();
                            // The reader indexes follow the column order of the SELECT, so adding
                            // or reordering columns there means renumbering every read here.
                            item.AccountingExportID = await DB.SQLGetId(SQLdta, 0);
                            item.DateClosed = await DB.SQLGetDateTime(SQLdta, 1);
                            item.OpenBalance = await DB.SQLGetDecimal(SQLdta, 2);
                            item.Sales = await DB.SQLGetDecimal(SQLdta, 3);
                            item.Payments = await DB.SQLGetDecimal(SQLdta, 4);
                            item.Expenses = await DB.SQLGetDecimal(SQLdta, 5);
                            item.CloseBalance = await DB.SQLGetDecimal(SQLdta, 6);
                            item.DateExported = await DB.SQLGetDateTime(SQLdta, 7);
                            item.UserID = await DB.SQLGetId(SQLdta, 8);
                            // Column 8 is read a second time to resolve the user's display name.
                            item.Username = SdlUser.UserDisplayName(await DB.SQLGetId(SQLdta, 8));
                            item.DateCreated = await DB.SQLGetDateTime(SQLdta, 9);
                            data.Add(item);
                            item = new AccountingExportData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure stay in the returned list, so a partial result
                // looks the same as a complete one.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex);
            }
            return data;
        }
        /// <summary>
        /// Convenience overload for callers that do not need the JSON form of the export data.
        /// </summary>
        public static AccountingExportStruct GetAccountingExportData(int pExportID)
        {
            return GetAccountingExportData(pExportID, out JObject pAccountingData);
        }

        /// <summary>
        /// Reads the export's opening and closing balances and its close date, adds the venue's
        /// debtor control account, then passes these balances to the three-argument overload, which
        /// produces both the structure and the JSON.
        /// </summary>
        public static AccountingExportStruct GetAccountingExportData(int pExportID, out Newtonsoft.Json.Linq.JObject pAccountingData)
        {
            AccountingExportBalances pBalances = new AccountingExportBalances();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLstatement = "SELECT OpenBalance, CloseBalance, DateClosed FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + pExportID.ToString();
                    DB.CreateCommand(SQLstatement);
                    // The method is synchronous, so each asynchronous database call is blocked on
                    // through Result.
                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                    {
                        // With no matching export row, the balances keep their default values and
                        // the build still goes ahead.
                        if (SQLdta.Read())
                        {
                            pBalances.OpeningBalance = DB.SQLGetDecimal(SQLdta, 0).Result;
                            pBalances.ClosingBalance = DB.SQLGetDecimal(SQLdta, 1).Result;
                            pBalances.CloseDate = DB.SQLGetDateTime(SQLdta, 2).Result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a logged failure, execution continues with whatever balances were read
                // before the error.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex);
            }
            // Assigned outside the try block, so the debtor account is set even when the balance
            // query fails.
            pBalances.Debtor = SdlCache.ActiveVenue.PastelDebtorControlAccount;
            return GetAccountingExportData(pExportID, pBalances, out pAccountingData);
        }
    }
}
