/*
 * Stores, lists and deletes scheduled report definitions in the shared automated-reports table,
 * and turns them into Excel attachments that are emailed to each definition's recipients.
 * Event-driven runs enter through DoAutomatedReports, which passes a day-end, month-end or
 * accounting-close ID to the matching builder. Time-based runs enter through
 * DoTimeBasedAutomatedReports, which uses shouldRunReport to decide which definitions are due.
 * Every builder loads its definitions with GetAutomatedReports, picks a report generator by
 * ReportID, converts the result to bytes and hands them to SendAutomatedReportEmail. Send times
 * are appended to a separate sent-log table, and the newest row per definition comes back as
 * DateSent in the schedule check; rows older than a month are pruned after each time-based pass.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Day_End;
using TorteBex.Month_End;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TorteBex
{
    /// <summary>
    /// Every member is static and the class keeps no fields of its own; state lives in the
    /// database, SdlCache and the current date from Methods.
    /// </summary>
    public class AutomatedReports
    {
        /// <summary>
        /// Inserts pModel as a new definition and returns the same instance with AutomatedReportID
        /// and Saved filled in. Any AutomatedReportID already on the model is replaced by a fresh
        /// sequence value, so this method only creates rows and never updates one.
        /// </summary>
        public static async Task<AutomatedReportsModel> Save(AutomatedReportsModel pModel,  int pUserID)
        {
            // Reset first so the caller never sees a true left over from an earlier save; if the
            // insert affects no row, the model comes back with Saved false.
            pModel.Saved = false;
            try
            {
                // The table name comes from SdlCache once and is reused for the sequence lookup
                // and for every Tables.SQLString call, so all of them refer to the same table.
                string automatedReportsTable = SdlCache.GetSharedTableName("SdlAutomatedReports");

                // The ID is drawn before the insert so that it can be written into the statement
                // and later used as the activity-log key.
                pModel.AutomatedReportID = await SdlSequence.GetNextValue(automatedReportsTable);

                //Set out insert statement you'll use to update
                string lSQLCmd = "INSERT INTO " + automatedReportsTable + " (AutomatedReportID, AutomatedReportType, ReportID, ReportName, Frequency, Weekdays, Time, StartDays, EndDays, StartBefore, EndBefore, Email, ProductID, ProductTypeID, ReportOption1, ReportOption2, ReportOption3, ReportOption4, ReportOption5, ReportOption6, ReportOptionsJson, Interval) VALUES (" +
                                    DBUtils.SQLSetIdStr(pModel.AutomatedReportID) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.AutomatedReportType) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.ReportID) + ", " +
                                    await Tables.SQLString(automatedReportsTable, "ReportName", pModel.ReportName, true) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.Frequency) + ", " +
                                    await Tables.SQLString(automatedReportsTable, "Weekdays", pModel.Weekdays, true) + ", " +
                                    await Tables.SQLString(automatedReportsTable, "Time", pModel.Time, true) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.StartDays) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.EndDays) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.StartBefore) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.EndBefore) + ", " +
                                    await Tables.SQLString(automatedReportsTable, "Email", pModel.Email, true) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.ProductID) + ", " +
                                    DBUtils.SQLSetIdStr(pModel.ProductTypeID) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ReportOption1) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ReportOption2) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ReportOption3) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ReportOption4) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ReportOption5) + ", " +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(pModel.ReportOption6) + ", ";

                // A null or empty options string is stored as SQL NULL rather than as a quoted
                // empty value; GetAutomatedReports reads NULL back as a null ReportOptionsJson.
                if (string.IsNullOrEmpty(pModel.ReportOptionsJson))
                    lSQLCmd += "NULL";
                else
                    lSQLCmd +=  await Tables.SQLString(automatedReportsTable, "ReportOptionsJson", pModel.ReportOptionsJson, true);


                // Interval closes the value list. Values are appended in the same order as the
                // column list, so a new column needs its value added at the matching position.
                lSQLCmd +=      ", " + DBUtils.SQLSetIdStr(pModel.Interval) +
                               ")";
                //Go and run the sql command
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // No parameters are passed; every value is already embedded in the SQL text by
                    // the helper calls above.
                    DB.CreateCommand(lSQLCmd, null);

                    // Saved becomes true only when at least one row is reported as affected.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }

                // The activity entry is written only after a successful insert and records the
                // creating user together with the new ID.
                if (pModel.Saved)
                    await SdlActivityLog.AddActivity("User created new automated report", ActivityCategory.AutomatedReport, pModel.AutomatedReportID, pUserID);
            }
            catch(Exception ex)
            {
                // Any failure, including one in the sequence or activity-log calls, is rethrown
                // with the original as inner exception, so the caller gets no model back in that
                // case.
                throw new Exception("Could not save the Automated Report, ReportModel not saved and Rolled Back", ex);
            }

            return pModel;
        }


        /// <summary>
        /// Reads all definitions, or only those whose AutomatedReportType equals pAutoReportType
        /// when it is not -1, each with the time of its latest send. Errors are logged rather than
        /// thrown, so callers receive an empty or partly filled list instead of an exception.
        /// </summary>
        public static async Task<List<AutomatedReportsModel>> GetAutomatedReports(int pAutoReportType = -1)
        {
            List<AutomatedReportsModel> automatedReports = new List<AutomatedReportsModel>();

            try
            {
                // The CTE numbers each definition's sent-log rows newest first. Joining on rn = 1
                // keeps at most one row per definition, and the LEFT JOIN keeps definitions that
                // were never sent, with a NULL DateSent.
                string lSQLCmd = "WITH LatestReports AS (   SELECT *, ROW_NUMBER() OVER (PARTITION BY AutomatedReportID ORDER BY DateSent DESC) as rn   FROM AutomatedReportsSent)" + 
                "SELECT\tSAR.AutomatedReportID, SAR.AutomatedReportType, SAR.ReportID, SAR.ReportName, SAR.Frequency, SAR.Weekdays, SAR.[Time], SAR.StartDays, SAR.EndDays, SAR.StartBefore, SAR.EndBefore, SAR.Email, SAR.ProductID, SAR.ProductTypeID, SAR.ReportOption1, SAR.ReportOption2, SAR.ReportOption3, SAR.ReportOption4, SAR.ReportOption5, SAR.ReportOption6, SAR.ReportOptionsJson, SAR.Interval, SAR.DateCreated, ARS.DateSent FROM " + SdlCache.GetSharedTableName("SdlAutomatedReports") + " SAR " +
                "WITH (NOLOCK) LEFT JOIN LatestReports ARS ON SAR.AutomatedReportID = ARS.AutomatedReportID AND ARS.rn = 1";

                // -1 means no filter; passing (int)AutoReportType.TimeBased, for example, appends
                // a WHERE clause on that type.
                if (pAutoReportType != -1)
                {
                    lSQLCmd += " WHERE SAR.AutomatedReportType = " + pAutoReportType + ";";
                }
                else
                {
                    lSQLCmd += ";";
                }
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQLCmd, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Reader ordinals 0 to 23 follow the SELECT column order exactly;
                            // changing the SELECT means renumbering these reads.
                            automatedReports.Add(new AutomatedReportsModel()
                            {
                                AutomatedReportID = await DB.SQLGetId(SQLdta, 0),
                                AutomatedReportType = await DB.SQLGetId(SQLdta, 1),
                                ReportID = await DB.SQLGetId(SQLdta, 2),
                                ReportName = await DB.SQLGetString(SQLdta, 3),
                                Frequency = await DB.SQLGetId(SQLdta, 4),
                                Weekdays = await DB.SQLGetString(SQLdta, 5),
                                Time = await DB.SQLGetString(SQLdta, 6),
                                StartDays = await DB.SQLGetId(SQLdta, 7),
                                EndDays = await DB.SQLGetId(SQLdta, 8),
                                StartBefore = await DB.SQLGetBoolean(SQLdta, 9),
                                EndBefore = await DB.SQLGetBoolean(SQLdta, 10),
                                Email = await DB.SQLGetString(SQLdta, 11),
                                ProductID = await DB.SQLGetId(SQLdta, 12),
                                ProductTypeID = await DB.SQLGetId(SQLdta, 13),
                                ReportOption1 = await DB.SQLGetBoolean(SQLdta, 14),
                                ReportOption2 = await DB.SQLGetBoolean(SQLdta, 15),
                                ReportOption3 = await DB.SQLGetBoolean(SQLdta, 16),
                                ReportOption4 = await DB.SQLGetBoolean(SQLdta, 17),
                                ReportOption5 = await DB.SQLGetBoolean(SQLdta, 18),
                                ReportOption6 = await DB.SQLGetBoolean(SQLdta, 19),
                                ReportOptionsJson = await SQLdta.IsDBNullAsync(20) ? null : await DB.SQLGetString(SQLdta, 20),
                                Interval = await DB.SQLGetId(SQLdta, 21),
                                DateCreated = await DB.SQLGetDateTime(SQLdta, 22),
                                DateSent = (await SQLdta.IsDBNullAsync(23)) ? SqlDateTime.MinValue.Value : await DB.SQLGetDateTime(SQLdta, 23)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged against the active venue and swallowed. The read loop may have stopped
                // partway, so the returned list can be incomplete.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
            }

            return automatedReports;
        }

        /// <summary>
        /// Deletes one definition by ID and returns whether a row was removed. Negative IDs return
        /// false without touching the database. Only the definition table is changed; this ID's
        /// sent-log rows stay until the maintenance step removes them once they are over a month
        /// old.
        /// </summary>
        public static async Task<bool> DeleteAutomatedReport(int pAutoReportID, int pUserID)
        {
            bool saved = false;

            if (pAutoReportID < 0)
                return saved;

            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    string lSQLCmd = "DELETE FROM " + SdlCache.GetSharedTableName("SdlAutomatedReports") + " WHERE AutomatedReportID = " + pAutoReportID + ";";
                    DB.CreateCommand(lSQLCmd, null);
                    DB.SetCommandTimeout(0);

                    saved = await DB.ExecuteNonQuery() > 0;
                }

                // Activity is logged only when a row was actually deleted, so deleting an unknown
                // ID leaves no log entry.
                if (saved)
                    await SdlActivityLog.AddActivity("User deleted automated report", ActivityCategory.AutomatedReport, pAutoReportID, pUserID);
            }
            catch (Exception ex)
            {
                // Failures are rethrown with the ID in the message and the original exception as
                // inner.
                throw new Exception("Error deleting Automated ReportModel with ID " + pAutoReportID, ex);
            }

            return saved;
        }

        /// <summary>
        /// Appends a new sent-log row rather than updating an existing one; GetAutomatedReports
        /// later selects the newest row per definition as DateSent. Values go in as command
        /// parameters, and a negative ID returns false without a database call.
        /// </summary>
        private static async Task<bool> updateReportLastSentDate(int pAutoReportID, string pReportName, DateTime pDateSent)
        {
            if (pAutoReportID < 0)
                return false;

            try
            {
                string lSQLCmd = "INSERT INTO " + SdlCache.GetSharedTableName("AutomatedReportsSent") + " (" +
                                    "\tAutomatedReportID," +
                                    "\tReportName," +
                                    "\tDateSent) VALUES ( " +
                                    "@AutomatedReportID," +
                                    "\t@ReportName, " +
                                    "@DateSent) ";
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSQLCmd, null);
                    DB.AddParameter("@AutomatedReportID", DbType.Int32, pAutoReportID, ParameterDirection.Input);
                    DB.AddParameter("@ReportName", DbType.String, pReportName, ParameterDirection.Input);
                    DB.AddParameter("@DateSent", DbType.DateTime, pDateSent, ParameterDirection.Input);

                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error creating Automated Report log with ID " + pAutoReportID, ex);
            }
        }

        /// <summary>
        /// Entry point for event-driven runs. pID identifies the closed day end, month end or
        /// accounting close and is passed unchanged to the matching builder.
        /// AutoReportType.TimeBased and any other value reach the default branch and do nothing
        /// here.
        /// </summary>
        public static async Task DoAutomatedReports(int pID, AutoReportType pAutoRepType)
        {
            // Automated reports only run on the Lordalia machine or a hosted install. Anywhere
            // else this returns without doing anything.
            if (!Methods.IsLordaliaPC() && !Methods.IsHosted())
                return;

            try
            {
                switch (pAutoRepType)
                {
                    case AutoReportType.POSEOD:
                        await DoAutomatedDayEndReports(pID);
                        break;
                    case AutoReportType.ReportEOM:
                        await DoAutomatedMonthEndReports(pID);
                        break;
                    case AutoReportType.AccClose:
                        await DoAutomatedAccCloseReports(pID);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Builder exceptions are wrapped once more, so the caller sees this message with
                // the builder's exception as inner.
                throw new Exception("Error doing automated report.", ex);
            }
        }

        /// <summary>
        /// Decides whether a time-based definition is due at pNow, using Frequency, Time, Weekdays,
        /// Interval, DateCreated and the last logged send.
        /// </summary>
        static bool shouldRunReport(AutomatedReportsModel pReport, DateTime pNow)
        {
            // Time is read as an hour of the day. If it does not parse as an integer, hour stays
            // 0, so the hour checks below match midnight.
            int.TryParse(pReport.Time, out int hour);

            DateTime dateSent = pReport.DateSent;
            // GetAutomatedReports sets DateSent to SqlDateTime.MinValue when no send is logged.
            // Only a DateSent equal to that value takes the never-sent branch.
            bool isDateSentMin = dateSent == SqlDateTime.MinValue.Value;

            // A Frequency value outside the three handled cases falls through to the final return
            // false, so such a definition is never due.
            switch ((AutoReportFrequncy)pReport.Frequency)
            {
                // With Interval 0 or less, an Hourly definition behaves as a daily job: it is due
                // during the hour equal to Time, at most once per calendar day, because the last
                // send must fall on an earlier date.
                case AutoReportFrequncy.Hourly:
                    // A positive Interval makes the definition repeat every Interval minutes and
                    // ignores Time. With Interval 90 and a last send at 10:00, it is due from
                    // 11:30 on; a definition never sent counts from its DateCreated instead.
                    if (pReport.Interval > 0)
                    {
                        if (isDateSentMin)
                            return pNow >= pReport.DateCreated.AddMinutes(pReport.Interval);
                        else
                            return pNow >= dateSent.AddMinutes(pReport.Interval);
                    }
                    else
                        return pNow.Hour == hour && (isDateSentMin || (dateSent.Day != pNow.Day && dateSent.Date < pNow.Date));

                case AutoReportFrequncy.Weekly:
                    // Weekly needs today's abbreviated day name, from the current culture's "ddd"
                    // format, to appear as a substring of Weekdays, the hour to equal Time, and no
                    // send earlier today. A null Weekdays counts as no match.
                    if ((pReport.Weekdays?.Contains(pNow.ToString("ddd")) ?? false) && pNow.Hour == hour
                        && (isDateSentMin || dateSent.Day != pNow.Day && dateSent.Date < pNow.Date))
                    {
                        return true;
                    }
                    break;

                case AutoReportFrequncy.Monthly:
                    // Monthly is due only on the first day of the month in the Time hour, and only
                    // if the definition was never sent or its last send's month number is lower
                    // than the current one.
                    if (pNow.Day == 1 && pNow.Hour == hour
                        && (isDateSentMin || dateSent.Day != pNow.Day && dateSent.Month < pNow.Month))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Deletes sent-log rows older than one month, measured against the database server's clock
        /// through GETDATE, and returns whether any row was removed. A definition whose only log
        /// rows are deleted looks never sent to shouldRunReport afterwards, so an interval
        /// definition is then measured from DateCreated again. Errors are both logged and rethrown.
        /// </summary>
        static async Task<bool> runAutomatedReportsSentMaintenance()
        {
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    string lSQLCmd = $"DELETE FROM {SdlCache.GetSharedTableName("AutomatedReportsSent")} WHERE DateSent < DATEADD(MONTH, -1, GETDATE())";
                    DB.CreateCommand(lSQLCmd, null);

                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw new Exception("Error running maintenance on AutomatedReportsSent", ex);
            }
        }

        /// <summary>
        /// Scheduler pass for time-based definitions: it loads them, sends each one that
        /// shouldRunReport finds due at a single captured time, logs that send, then prunes old log
        /// rows. Like DoAutomatedReports, it does nothing unless running on the Lordalia machine or
        /// a hosted install.
        /// </summary>
        public static async Task DoTimeBasedAutomatedReports()
        {
            if (!Methods.IsLordaliaPC() && !Methods.IsHosted())
                return;

            try
            {
                // Only TimeBased definitions are considered; an empty result ends the pass early,
                // and maintenance is then skipped as well.
                List<AutomatedReportsModel> lAutoReports = await GetAutomatedReports((int)AutoReportType.TimeBased);

                if (lAutoReports == null || lAutoReports.Count == 0)
                    return;

                // One timestamp is used for every due check and for every logged send time, so the
                // next pass compares against this check time rather than the time each email
                // finished.
                DateTime now = Methods.GetCurrentDate();

                foreach (AutomatedReportsModel autoReport in lAutoReports)
                {
                    if (shouldRunReport(autoReport, now))
                    {
                        // Build and send come before the log write. If they throw, the exception
                        // leaves the loop, this definition gets no log row, and the remaining
                        // definitions wait for a later pass.
                        await BuildAndSendTimeBasedAutomatedReport(autoReport);
                        // Runs even when BuildAndSendTimeBasedAutomatedReport returned without
                        // sending, as it does for an unhandled ReportID, so such a definition is
                        // still logged as sent.
                        await updateReportLastSentDate(autoReport.AutomatedReportID, autoReport.ReportName, now);
                    }
                }

                // Reached only after the loop completes without an exception.
                await runAutomatedReportsSentMaintenance();
            }
            catch (Exception ex)
            {
                throw new Exception("Error performing time-based automated reports.", ex);
            }
        }

        /// <summary>
        /// Builds the report for a time-based definition over a date range relative to today and
        /// emails it. Only ReportID 18 and 19 are handled; any other ID returns with nothing sent
        /// and no error.
        /// </summary>
        public static async Task BuildAndSendTimeBasedAutomatedReport(AutomatedReportsModel pAutoReport)
        {
            byte[] lReport = new byte[0];
            try
            {
                // Both dates come from GetReportDate: StartBefore true with StartDays 3 gives
                // midnight three days ago, and EndBefore false with EndDays 0 gives today's
                // midnight.
                DateTime lFrom = GetReportDate(pAutoReport.StartBefore, pAutoReport.StartDays);
                DateTime lTo = GetReportDate(pAutoReport.EndBefore, pAutoReport.EndDays);

                switch (pAutoReport.ReportID)
                {
                    case 18: //RoomTypeHistoryForecast
                        Reservations.RoomTypeHistoryForecast lRoomTypeHistoryForecast = new Reservations.RoomTypeHistoryForecast();
                        lReport = ReportConverter.Converter.ConvertToExcel(await lRoomTypeHistoryForecast.RoomTypeHistoryForecastReport(lFrom, lTo, pAutoReport.ProductTypeID, pAutoReport.ReportOption1, pAutoReport.ReportOption2, pAutoReport.ReportOption3));
                        break;

                    case 19: //RoomList
                        FrontDesk.RoomingList lRoomingListReport = new FrontDesk.RoomingList();
                        // The rooming list takes only the start date, and lTo is not passed.
                        // ReportOptionsJson is deserialized into an ArrivalDepartStruct for the
                        // last argument, and the fourth argument is always true.
                        lReport = ReportConverter.Converter.ConvertToExcel(await lRoomingListReport.RoomingListReport(lFrom, pAutoReport.ReportOption1, pAutoReport.ReportOption2,
                                                                                                                      true, pAutoReport.ReportOption3, pAutoReport.ReportOption4,
                                                                                                                      JsonConvert.DeserializeObject<ArrivalDepartStruct>(pAutoReport.ReportOptionsJson)));
                        break;

                    default:
                        return;
                }

                // -1 as the ID leaves the ID segment out of the attachment file name.
                await SendAutomatedReportEmail(pAutoReport, -1, lReport);
            }
            catch (Exception ex)
            {
                throw new Exception("Error doing time based automated reports: ", ex);
            }
        }

        /// <summary>
        /// Builds and emails every day-end definition for the day end identified by pID, one email
        /// per definition. Report IDs outside 1 to 6 are skipped with continue, so later
        /// definitions are still processed.
        /// </summary>
        public static async Task DoAutomatedDayEndReports(int pID)
        {
            List<AutomatedReportsModel> lAutoReports = new List<AutomatedReportsModel>();
            // lReport is reused across iterations. Every handled case assigns it before the send,
            // and unhandled IDs skip the send, so no definition is sent another's bytes.
            byte[] lReport = new byte[0];

            try
            {
                lAutoReports = await GetAutomatedReports((int)AutoReportType.POSEOD);

                if (lAutoReports == null || lAutoReports.Count == 0)
                    return;

                foreach (AutomatedReportsModel autoReport in lAutoReports)
                {
                    switch (autoReport.ReportID)
                    {
                        // ReportOption1 to ReportOption6 map in order to the comp, ghost, hourly,
                        // VAT-inclusive, packages-only and split-GL flags; the same option columns
                        // carry different meanings for other report IDs.
                        case 1://Revenue and Adjustments
                            DailyRevenueDetails details = new DailyRevenueDetails();
                            details.ReconID = pID;
                            details.IncludeComp = autoReport.ReportOption1;
                            details.IncludeGhost = autoReport.ReportOption2;
                            details.IncludeHourly = autoReport.ReportOption3;
                            details.VatIncl = autoReport.ReportOption4;
                            details.PackagesOnly = autoReport.ReportOption5;
                            details.SplitGL = autoReport.ReportOption6;
                            details.checkBoxBL = false;
                            // DayEndDate is the closed accounting date looked up for this day-end
                            // ID with the DayEnd accounting type.
                            details.DayEndDate = await SdlAccountingExports.GetClosedAccountingDate(pID, (int)ReportAccountingType.DayEnd, false);
                            
                            Revenue.DailyRevenueVSBudget dailyRevenueVSBudget = new Revenue.DailyRevenueVSBudget();
                            ReportModel report = await dailyRevenueVSBudget.printRevenueVSBudget(details);
                            lReport = ReportConverter.Converter.ConvertToExcel(report);
                            break;

                        case 2://Debtor Closing Balance
                            Debtors.DebtorsClosingBalance debtorsClosingBalance = new Debtors.DebtorsClosingBalance();
                            ReportModel ClosingBalanceReport = await debtorsClosingBalance.DebtorsClosingBalanceReport(pID);
                            lReport = ReportConverter.Converter.ConvertToExcel(ClosingBalanceReport);
                            break;

                        case 3://Trial Balance
                            AccountingExportStruct lAccountingExport = default(AccountingExportStruct);
                            // lAccountingExport is filled by this call and then passed by ref to
                            // each sub-item call, so all of them share the same export data.
                            TrailBalanceModel lTrailBalanceModel = BelraBex.DayEndAnalysisClass.TrailBalanceReport(pID, ReportAccountingType.DayEnd, out lAccountingExport);

                            List<List<TrailBalanceRow>> lSubItemData = new List<List<TrailBalanceRow>>();

                            // Only rows with a non-null Tag get sub items, so lSubItemData holds
                            // one list per tagged row in row order, not one per row.
                            foreach (TrailBalanceRow row in lTrailBalanceModel.Rows)
                            {
                                if (row.Tag != null)
                                {
                                    List<TrailBalanceRow> lSubItems = BelraBex.DayEndAnalysisClass.TrailBalancePrintReportSubItems(row, pID, ReportAccountingType.DayEnd, ref lAccountingExport);
                                    lSubItemData.Add(lSubItems);
                                }
                            }

                            ExportTrailBalancePrintingData lPrintData = new ExportTrailBalancePrintingData()
                            {
                                itemData = lTrailBalanceModel,
                                SubItemData = lSubItemData
                            };

                            TrailBalance lPrinter = new TrailBalance();
                            lReport = ReportConverter.Converter.ConvertToExcel(lPrinter.doTrailBalanceExportPrint(lPrintData));
                            break;

                        case 4://Guest Ledger
                            GuestLedger lGuestLedger = new GuestLedger();
                            lReport = ReportConverter.Converter.ConvertToExcel(lGuestLedger.doGuestLedgerPrint(pID));
                            break;

                        case 5://Deposit Ledger
                            DepositLedger lDepositLedger = new DepositLedger();
                            lReport = ReportConverter.Converter.ConvertToExcel(lDepositLedger.doDepositLedgerPrint(pID));
                            break;

                        case 6:
                            // The day-end summary uses ExportSelected with the DayEnd type and the
                            // same doExportMonthEnd routine that month-end report 8 uses.
                            ExportSelected lDayEndSummary = new ExportSelected(pID, ReportAccountingType.DayEnd);
                            lReport = ReportConverter.Converter.ConvertToExcel(lDayEndSummary.doExportMonthEnd());
                            break;

                        default:
                            continue;
                    }

                    // Each definition gets its own email with its own recipients, even when
                    // several definitions share a ReportID.
                    await SendAutomatedReportEmail(autoReport, pID, lReport);
                }
            }
            catch (Exception ex)
            {
                // The caught exception is concatenated into the message text rather than attached
                // as InnerException.
                throw new Exception("Error building Day End Automated Report: " + ex);
            }
        }

        /// <summary>
        /// Builds and emails month-end definitions for month end pID, handling report IDs 7 to 12.
        /// </summary>
        public static async Task DoAutomatedMonthEndReports(int pID)
        {
            List<AutomatedReportsModel> lAutoReports = new List<AutomatedReportsModel>();
            byte[] lReport = new byte[0];

            try
            {
                lAutoReports = await GetAutomatedReports((int)AutoReportType.ReportEOM);

                if (lAutoReports?.Count() <= 0)
                    return;

                foreach (AutomatedReportsModel lAutoReport in lAutoReports)
                {
                    switch (lAutoReport.ReportID)
                    {
                        case 7://Management by Department
                            // pID is passed as both of the first two arguments.
                            ManagementByDepartmentNew lMngByDep = await ManagementByDepartmentNew.CreateAsync(pID, pID, false, false);
                            lReport = ReportConverter.Converter.ConvertToExcel(lMngByDep.GetViewer());

                            break;

                        case 8://Monthend Summary
                            ExportSelected lMonthEnd = new ExportSelected(pID, ReportAccountingType.MonthEnd);
                            lReport = ReportConverter.Converter.ConvertToExcel(lMonthEnd.doExportMonthEnd());
                            break;

                        case 9://Debtor Account Movement
                            DebtorMonthlyMovement lDebtorMonthlyMovement = new DebtorMonthlyMovement();
                            lReport = ReportConverter.Converter.ConvertToExcel(await lDebtorMonthlyMovement.GetMonthEndMovementReport(pID));
                            break;

                        case 10://Accounting Summary
                            // Reports 10, 11 and 12 share one pipeline: this month end's
                            // accounting summary data is turned into deposit rows of the given
                            // report type, and PostingDepositsReports renders them straight to
                            // bytes without ReportConverter.
                            List<AccountingSummaryDepositsModel> DepositSummary = BelraBex.DayEndAnalysisClass.AccountingSummaryDeposits(SdlMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, pID), AccountingSummaryDepositsReportType.AccountingFigures, ReportAccountingType.MonthEnd, pID);
                            PostingDepositsReports DepositsReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.AccountingFigures, DepositSummary);
                            lReport = DepositsReport.GetBytes();
                            break;

                        case 11://Banking Summary
                            List<AccountingSummaryDepositsModel> BankingSummary = BelraBex.DayEndAnalysisClass.AccountingSummaryDeposits(BelraBex.SdlMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, pID), AccountingSummaryDepositsReportType.BankingSummary, ReportAccountingType.MonthEnd, pID);
                            PostingDepositsReports BankingReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.BankingSummary, BankingSummary);
                            lReport = BankingReport.GetBytes();
                            break;

                        case 12://HO Manual Journal
                            List<AccountingSummaryDepositsModel> ManualJournalSummary = BelraBex.DayEndAnalysisClass.AccountingSummaryDeposits(BelraBex.SdlMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, pID), AccountingSummaryDepositsReportType.HoManualJournal, ReportAccountingType.MonthEnd, pID);
                            PostingDepositsReports ManualJournalReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.HoManualJournal, ManualJournalSummary);
                            lReport = ManualJournalReport.GetBytes();
                            break;

                        default:
                            // Unlike in the day-end builder, an unrecognised ReportID returns from
                            // the method, so definitions after it in the list are not sent in this
                            // run.
                            return;
                    }

                    await SendAutomatedReportEmail(lAutoReport, pID, lReport);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error building Month End Automated Report: " + ex);
            }
        }

        /// <summary>
        /// Builds and emails accounting-close definitions for close pID, handling report IDs 13 to
        /// 17.
        /// </summary>
        public static async Task DoAutomatedAccCloseReports(int pID)
        {
            List<AutomatedReportsModel> lAutoReports = new List<AutomatedReportsModel>();
            byte[] lReport = new byte[0];

            try
            {
                lAutoReports = await GetAutomatedReports((int)AutoReportType.AccClose);

                if (lAutoReports?.Count() <= 0)
                    return;

                foreach (AutomatedReportsModel lAutoReport in lAutoReports)
                {
                    switch (lAutoReport.ReportID)
                    {
                        case 13://Debtors Reports
                            // The debtors report covers all debtor types for this close's closed
                            // date, with ReportOption1 as its only option.
                            DateTime lClosedDate = await SdlAccountingExports.GetClosedAccountingDate(pID, (int)ReportAccountingType.ClosePost, false);
                            lReport = ReportConverter.Converter.ConvertToExcel(new DebtorsReports().GetReport(DebtorsReports.DebtorType.All, lAutoReport.ReportOption1, pID, lClosedDate));
                            break;

                        case 14://Di Bank Export - Pastel
                            // Picks the export record whose AccountingExportID equals pID from the
                            // list loaded for pID.
                            AccountingExportData lDiBankDayEnd = (await SdlAccountingExports.loadAccountsExported(pID)).Find(ex => ex.AccountingExportID == pID);

                            DateTime lNextDate;
                            // The previous close date comes from close pID - 1; for a pID of 1 or
                            // lower the current date is used. Cases 15 to 17 repeat the same rule.
                            if (pID > 1) //If its not the first export
                                lNextDate = await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.ClosePost, false);
                            else
                                lNextDate = Methods.GetCurrentDate();

                            AccountingExportBalances lDiBankDayEndMovement = new AccountingExportBalances()
                            {
                                Debtor = SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = lDiBankDayEnd.OpenBalance,
                                ClosingBalance = lDiBankDayEnd.CloseBalance,
                                CloseDate = lDiBankDayEnd.DateClosed,
                                PrevCloseDate = lNextDate,
                                ReportAccountingType = ReportAccountingType.ClosePost
                            };
                            ReportAccountingType lDiBankDayEndType = ReportAccountingType.ClosePost;
                            // The revenue-centre check runs only when the venue maps revenue
                            // centres and POS revenue items exist; otherwise the flag stays false.
                            // The message filled by the check is discarded.
                            bool lHasMapRevCentres = SdlCache.ActiveVenue.MapRevCentres;
                            bool checkTerminalsHasRevenueCentre = false;
                            if (lHasMapRevCentres)
                            {
                                List<POSItem> lPosItems = await SdhPosTerminals.LoadPOSRevenues();
                                if (lPosItems.Count > 0)
                                {
                                    string lRevenueCentreMessage = null;
                                    checkTerminalsHasRevenueCentre = SdhTerminal.TerminalsHasRevenueCentre(lDiBankDayEndType, pID, ref lRevenueCentreMessage, -1);
                                }
                            }

                            AccountingSummaryExportModel BankingDayEndReport = BelraBex.DayEndAnalysisClass.AccountingSummaryExportPrintReport(BelraBex.SdlAccountingExports.GetAccountingExportData(pID, lDiBankDayEndMovement, lDiBankDayEnd.DateExported), pID, lDiBankDayEndMovement.ReportAccountingType, checkTerminalsHasRevenueCentre);
                            // Each non-bold row that has no sub rows yet is passed, with the
                            // movement balances and dates, to fetch its sub items; bold rows and
                            // rows that already have sub rows are left alone. The call's return
                            // value is not used.
                            for (int i = 0; i < BankingDayEndReport.Rows.Count; i++)
                            {
                                if (BankingDayEndReport.Rows[i].FontBold == false && (BankingDayEndReport.Rows[i].SubRows == null || BankingDayEndReport.Rows[i].SubRows.Count == 0))
                                    BelraBex.DayEndAnalysisClass.GetCloseAndPostAccountingSummarySubItems(BankingDayEndReport.Rows[i], pID, lDiBankDayEndMovement.CloseDate, lDiBankDayEndMovement.ClosingBalance, lDiBankDayEndMovement.Debtor, lDiBankDayEndMovement.OpeningBalance, lDiBankDayEndMovement.PrevCloseDate, lDiBankDayEnd.DateExported, checkTerminalsHasRevenueCentre);
                            }

                            AccountingSummaryExportPrintingData lPrintingData = new AccountingSummaryExportPrintingData() { itemData = BankingDayEndReport };
                            ExportDetail BankingDayEndExportDetail = new ExportDetail(pID, lPrintingData, -1);
                            lReport = BankingDayEndExportDetail.GetBytes();
                            break;

                        case 15://Rms Bank Export - Pastel
                            // Cases 15 to 17 load the export list with argument 1 and take the
                            // first record whose AccountingExportID equals pID.
                            AccountingExportData lPastelBankDayEnd = (await SdlAccountingExports.loadAccountsExported(1)).FirstOrDefault(x => x.AccountingExportID == pID);

                            DateTime lNextPastelDate;

                            if (pID > 1) //If its not the first export
                                lNextPastelDate = await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.ClosePost, false);
                            else
                                lNextPastelDate = Methods.GetCurrentDate();

                            // Unlike in case 14, ReportAccountingType is not set on these
                            // balances; the ClosePost type is passed separately to
                            // AccountingSummaryDeposits.
                            AccountingExportBalances lPastelDayEndMovement = new AccountingExportBalances()
                            {
                                Debtor = SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = lPastelBankDayEnd.OpenBalance,
                                ClosingBalance = lPastelBankDayEnd.CloseBalance,
                                CloseDate = lPastelBankDayEnd.DateClosed,
                                PrevCloseDate = lNextPastelDate
                            };
                            // Report 15 passes the export's DateExported here; at the same
                            // position report 16 passes the current date and report 17 the
                            // export's DateClosed.
                            List<AccountingSummaryDepositsModel> lBMSummary = BelraBex.DayEndAnalysisClass.AccountingSummaryDeposits(BelraBex.SdlAccountingExports.GetAccountingExportData(pID, lPastelDayEndMovement, lPastelBankDayEnd.DateExported), AccountingSummaryDepositsReportType.AccountingFigures, ReportAccountingType.ClosePost, pID);
                            PostingDepositsReports lBMDepositsReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.AccountingFigures, lBMSummary);
                            lReport = lBMDepositsReport.GetBytes();

                            break;

                        case 16://EFT Bank Export - Pastel
                            AccountingExportData lEFTDayEnd = (await SdlAccountingExports.loadAccountsExported(1)).FirstOrDefault(x => x.AccountingExportID == pID);

                            DateTime lNextEFTDate;

                            if (pID > 1) //If its not the first export
                                lNextEFTDate = await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.ClosePost, false);
                            else
                                lNextEFTDate = Methods.GetCurrentDate();

                            AccountingExportBalances lEFTDayEndMovement = new AccountingExportBalances()
                            {
                                Debtor = SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = lEFTDayEnd.OpenBalance,
                                ClosingBalance = lEFTDayEnd.CloseBalance,
                                CloseDate = lEFTDayEnd.DateClosed,
                                PrevCloseDate = lNextEFTDate
                            };
                            // Passes the current date where the other bank exports pass a date
                            // taken from the export record.
                            List<AccountingSummaryDepositsModel> lEFTSummary = BelraBex.DayEndAnalysisClass.AccountingSummaryDeposits(BelraBex.SdlAccountingExports.GetAccountingExportData(pID, lEFTDayEndMovement, Methods.GetCurrentDate()), AccountingSummaryDepositsReportType.BankingSummary, ReportAccountingType.ClosePost, pID);
                            PostingDepositsReports lEFTDepositsReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.BankingSummary, lEFTSummary);
                            lReport = lEFTDepositsReport.GetBytes();
                            break;

                        case 17://HO Bank Export - Pastel
                            AccountingExportData lHOBankDayEnd = (await SdlAccountingExports.loadAccountsExported(1)).FirstOrDefault(x => x.AccountingExportID == pID);

                            DateTime lHoNextDate;

                            if (pID > 1) //If its not the first export
                                lHoNextDate = await SdlAccountingExports.GetClosedAccountingDate(pID - 1, (int)ReportAccountingType.ClosePost, false);
                            else
                                lHoNextDate = Methods.GetCurrentDate();

                            AccountingExportBalances lHODayEndMovement = new AccountingExportBalances()
                            {
                                Debtor = SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                OpeningBalance = lHOBankDayEnd.OpenBalance,
                                ClosingBalance = lHOBankDayEnd.CloseBalance,
                                CloseDate = lHOBankDayEnd.DateClosed,
                                PrevCloseDate = lHoNextDate
                            };
                            List<AccountingSummaryDepositsModel> lHOSummary = BelraBex.DayEndAnalysisClass.AccountingSummaryDeposits(BelraBex.SdlAccountingExports.GetAccountingExportData(pID, lHODayEndMovement, lHOBankDayEnd.DateClosed), AccountingSummaryDepositsReportType.HoManualJournal, ReportAccountingType.ClosePost, pID);
                            PostingDepositsReports lHODepositsReport = new PostingDepositsReports(AccountingSummaryDepositsReportType.HoManualJournal, lHOSummary);
                            lReport = lHODepositsReport.GetBytes();

                            break;

                        default:
                            return;
                    }

                    await SendAutomatedReportEmail(lAutoReport, pID, lReport);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error building Accounting Close Automated Report: " + ex);
            }
        }

        /// <summary>
        /// Writes pAttachment to an .xlsx file in the temp folder, emails it to the definition's
        /// addresses with the venue name in the subject, and logs success or failure under the
        /// definition's ID with -1 as the user. A false result from SendServer is logged, not
        /// thrown; exceptions from writing the file or sending propagate to the caller.
        /// </summary>
        public static async Task SendAutomatedReportEmail(AutomatedReportsModel pAutoReport, int pID, byte[] pAttachment)
        {
            string lFileName = "";
            string lReportName = "";
            List<string> lAttachments = new List<string>();
            List<string> lEmail = new List<string>();

            //Save the file
            lReportName = pAutoReport.ReportName + "_" + (pID > -1 ? pID + "_" : "") + Methods.GetCurrentDate().ToString("dd_MM_yy_HH_mm");
            // A ReportName of "Guest Ledger" with pID 42 becomes Guest_Ledger_42_ followed by the
            // dd_MM_yy_HH_mm stamp; each run of whitespace becomes a single underscore.
            lReportName = new Regex("\\s+").Replace(lReportName, "_");
            // Characters not allowed in file names on this platform become underscores too, so a
            // "/" or ":" in ReportName cannot break the path.
            foreach (char lInvalidChar in Path.GetInvalidFileNameChars())
                lReportName = lReportName.Replace(lInvalidChar, '_');
            lFileName = Path.GetTempPath() + lReportName + ".xlsx";

            // Two sends of the same report and ID within the same minute produce the same path,
            // and WriteAllBytes overwrites the earlier file.
            File.WriteAllBytes(lFileName, pAttachment);

            lAttachments.Add(lFileName);

            //Get all the email addresses
            lEmail = GetEmailsFromCommaSeparatedString(pAutoReport.Email);

            //if the email was successfuly sent
            if (await SdlMapiEmail.SendServer(new Email()
            {
                Body = GetAutoReportEmailBody(pAutoReport.ReportName),
                Subject = SdlCache.ActiveVenue.Name + " - " + pAutoReport.ReportName,
                TO = lEmail,
                CC = new List<string>(),
                BCC = new List<string>(),
                AttachFile = lAttachments,
                AttachHTML = null
            }))
            {
                await SdlActivityLog.AddActivity("Automated ReportModel successfully sent", ActivityCategory.AutomatedReport, pAutoReport.AutomatedReportID, -1);
            }
            else
            {
                await SdlActivityLog.AddActivity("Automated ReportModel failed to send", ActivityCategory.AutomatedReport, pAutoReport.AutomatedReportID, -1);
            }
        }

        /// <summary>
        /// Splits on commas, trims each part and drops blank ones, so "a, ,b" yields the two
        /// entries "a" and "b". pCommaEmails must not be null, because Split is called on it
        /// directly.
        /// </summary>
        public static List<string> GetEmailsFromCommaSeparatedString(string pCommaEmails)
        {
            return pCommaEmails.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }

        /// <summary>
        /// Builds an HTML body whose line breaks are &lt;br/&gt; tags, so it relies on HTML
        /// rendering. The timestamp is taken when this method is called, not when the report was
        /// built.
        /// </summary>
        public static string GetAutoReportEmailBody(string pReportName)
        {
            return $"Dear {SdlCache.ActiveVenue.Name}<br/><br/>" +
                $"We are pleased to share with you the latest automated {pReportName} report, generated on " +
                $"{Methods.GetCurrentDate().ToString("dd/MM/yyy HH:mm")}.<br/><br/>" +
                $"Regards,<br/>" +
                $"Lordalia";
        }
        
        /// <summary>
        /// Returns today's date at midnight shifted by pDays: backwards when pBefore is true,
        /// forwards otherwise. With pBefore true and pDays 7, the result is midnight a week ago; a
        /// negative pDays reverses the direction.
        /// </summary>
        public static DateTime GetReportDate(bool pBefore, int pDays)
        {
            if (pBefore)
                return Methods.GetCurrentDate().Date.AddDays(pDays * -1);
            else
                return Methods.GetCurrentDate().Date.AddDays(pDays);
        }
    }
}
