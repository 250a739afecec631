/*
 * Reads month-end accounting data from the database for the SdlMonthEnds class. Most methods open
 * their own database handler in a using block, run one SQL batch or stored procedure, and map each
 * result row into accounting structs; getAccountingSummaryTransactions runs two commands in order,
 * because the stored procedure needs dates that the first query finds. Transaction rows get sign
 * flips for reversals and fallback GL codes, and GRV invoices are joined in memory to line details
 * loaded by reference. Export dates, forced day-end checks and ledger opening balances are each
 * read by their own lookup. The two GetDepositLedgerReportData overloads pass fixed default
 * arguments to a longer overload.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using CTS = System.Threading.CancellationTokenSource;
using ST = System.Threading;
using D = DatabaseHandlers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TW = Twilio;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ZXing;
using Ionic.Zip;
using Infrastructure.Common;
using System.Data.Common;
using System.Data;
using System.Data.SqlTypes;
using Logging;
using NightsbridgePosApi;
using AutoMapper;



namespace BelraBex
{
    public partial class SdlMonthEnds
    {

        /// <summary>
        /// Runs two commands on one handler: the first finds the recon dates, and the second runs
        /// the GetAccountingSummaryTransactions procedure with those dates. It returns one
        /// AccountingTransStruct per row, or an empty list when the procedure returns no rows.
        /// </summary>
        private static async Task<List<AccountingTransStruct>> getAccountingSummaryTransactions(int pStartReconID, int pReconID)
        {

            List<AccountingTransStruct> Transactions = new List<AccountingTransStruct>();

            using (var DB = D.DatabaseHandler.GetDatabaseHandler())
            {
                // The batch finds the highest SalesReconID below pStartReconID and its date, then
                // returns that ID with the date of pReconID and that earlier date. Example: with
                // start 10 and recon 12, where 9 is the nearest lower ID, the row is (9, date of
                // 12, date of 9).
                string SQLstr = "DECLARE @SalesReconID AS INT; "
                                + "SET @SalesReconID = (SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<" + pStartReconID.ToString() + " ORDER BY SalesReconID DESC); "
                                + "DECLARE @SalesReconDate AS DATETIME; "
                                + "SET @SalesReconDate = (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID); "
                                + "SELECT @SalesReconID,R1.SalesReconDate,@SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R1 WITH (NOLOCK) WHERE R1.SalesReconID=" + pReconID.ToString();
                DB.CreateCommand(SQLstr);
                DB.SetCommandTimeout(0);

                // Both dates start at SqlDateTime.MinValue, so the procedure still gets a value
                // SQL Server can store when the lookup returns no row.
                DateTime ReconDate = SqlDateTime.MinValue.Value;
                DateTime PrevReconDate = SqlDateTime.MinValue.Value;
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        int resultStartReconID = await DB.SQLGetId(SQLdta, 0);
                        ReconDate = await DB.SQLGetDateTime(SQLdta, 1);
                        PrevReconDate = await DB.SQLGetDateTime(SQLdta, 2);
                    }
                }

                SQLstr = "GetAccountingSummaryTransactions";

                // The first reader has been disposed by this point, so the same handler can take
                // the stored-procedure command.
                DB.CreateCommand(SQLstr);
                DB.SetCommandType(CommandType.StoredProcedure);
                DB.SetCommandTimeout(0);
                DB.AddParameter("@StartSalesReconID", DbType.Int32, pStartReconID, ParameterDirection.Input);
                DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                // LedgerID 0 and ReportType 2 are fixed here, so every caller gets the same report
                // shape. Only the recon range and the two dates vary.
                DB.AddParameter("@LedgerID", DbType.Int32, 0, ParameterDirection.Input);
                DB.AddParameter("@ReportType", DbType.Int32, 2, ParameterDirection.Input);
                DB.AddParameter("@PrevSalesReconDate", DbType.DateTime, PrevReconDate, ParameterDirection.Input);
                DB.AddParameter("@SalesReconDate", DbType.DateTime, ReconDate, ParameterDirection.Input);

							using (DbDataReader SQLdta = await DB.ExecuteReader())
							{
								while (await SQLdta.ReadAsync())
								{
									AccountingTransStruct data = new AccountingTransStruct();
									// Columns are read by position, so any change to the
									// procedure's column order must be matched here. Column 11 is
									// skipped, and column 40 is read only as the GL code fallback
									// further down.
									data.TransactionID = await DB.SQLGetId(SQLdta, 0);
									data.ReservationID = await DB.SQLGetId(SQLdta, 1);
									data.PaymentTypeID = await DB.SQLGetId(SQLdta, 2);
									data.ExpenseTypeID = await DB.SQLGetId(SQLdta, 3);
									data.ReconID = await DB.SQLGetId(SQLdta, 4);
									data.DebtorsDayEnd = await DB.SQLGetId(SQLdta, 5);
									data.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 6);
									data.Amount = await DB.SQLGetDecimal(SQLdta, 7);
									data.Description = await DB.SQLGetString(SQLdta, 8);
									data.ReverseReconID = await DB.SQLGetId(SQLdta, 9);
									// A row counts as a reversal only when its ReverseReconID is
									// not -1 and falls inside the inclusive range. Example: with
									// start 10 and recon 12, a ReverseReconID of 11 gives true,
									// while 9 or 13 gives false.
									data.IsReversal = (data.ReverseReconID != -1 && data.ReverseReconID >= pStartReconID && data.ReverseReconID <= pReconID);
									// A NULL in this nullable flag column is read as false. Any
									// other value goes through Convert.ToBoolean. Columns 17, 32
									// and 43 use the same pattern.
									var result = await SQLdta.IsDBNullAsync(10);
									data.IsReFund = result ? false : Convert.ToBoolean(SQLdta.GetValue(10));
									data.InHouseDayEnd = await DB.SQLGetId(SQLdta, 12);
									data.RefundID = await DB.SQLGetId(SQLdta, 13);
									data.CancellationID = await DB.SQLGetId(SQLdta, 14);
									data.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 15);
									data.OrigTranReconID = await DB.SQLGetId(SQLdta, 16);
									result = await SQLdta.IsDBNullAsync(17);
									data.Refunded = result ? false : Convert.ToBoolean(SQLdta.GetValue(17));
									data.ProductID = await DB.SQLGetId(SQLdta, 18);
									data.AccountID = await DB.SQLGetId(SQLdta, 19);
									data.ContactID = await DB.SQLGetId(SQLdta, 20);
									data.LevyID = await DB.SQLGetId(SQLdta, 21);
									data.LevySourceTranID = await DB.SQLGetId(SQLdta, 22);
									data.CreatedDate = await DB.SQLGetDateTime(SQLdta, 23);
									data.RefundedAmount = await DB.SQLGetDecimal(SQLdta, 24);
									data.RefundedNowAmount = await DB.SQLGetDecimal(SQLdta, 25);
									data.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 26);
									data.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 27);
									data.GLCode = await DB.SQLGetString(SQLdta, 28);
									data.GLDescription = await DB.SQLGetString(SQLdta, 29);

									// Column 30 holds a name that is stored as CompanyName when
									// the row has an account, or as GuestName when it has only a
									// contact. If neither ID is positive, neither name is set.
									if (data.AccountID > 0)
									{
										data.CompanyName = await DB.SQLGetString(SQLdta, 30);
									}
									else if (data.ContactID > 0)
									{
										data.GuestName = await DB.SQLGetString(SQLdta, 30);
									}

									data.CreditNoteID = await DB.SQLGetId(SQLdta, 31);
									result = await SQLdta.IsDBNullAsync(32);
									data.CreditNotePaid = result ? false : Convert.ToBoolean(SQLdta.GetValue(32));
									data.ReturnedDate = await DB.SQLGetDateTime(SQLdta, 33);
									// IsReturned is true whenever ReturnedDate differs from
									// SqlDateTime.MinValue, which is the value this check treats
									// as "no return date".
									data.IsReturned = (data.ReturnedDate != SqlDateTime.MinValue.Value ? true : false);
									data.TaxAmount = await DB.SQLGetDecimal(SQLdta, 34);
									// This is the only column read synchronously, through the row
									// indexer and DBUtils.SQLGetDouble, rather than through the
									// handler's async getters.
									data.TaxPercentage = DBUtils.SQLGetDouble(SQLdta[35]);
									data.TaxID = await DB.SQLGetId(SQLdta, 36);
									data.BankDate = await DB.SQLGetDateTime(SQLdta, 37);
									data.InvoiceID = await DB.SQLGetId(SQLdta, 38);
									data.PosRevenueID = await DB.SQLGetId(SQLdta, 39); //Revenue/Profit Centre ID;
									data.OrigTranReverseReconID = await DB.SQLGetId(SQLdta, 41);
									data.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 42);

									// Reversals are negated only after all columns are read. Only
									// Amount and TaxAmount change sign, for example 150.00 becomes
									// -150.00. RefundedAmount, OrigTranAmount and the other
									// amounts keep the sign they have in the database.
									if (data.IsReversal)
									{
										data.Amount = (data.Amount * -1);
										data.TaxAmount = (data.TaxAmount * -1);
									}

									// An empty GL code falls back to column 40 first, and only
									// then to "Undefined". Downstream grouping therefore never
									// sees an empty code.
									if (string.IsNullOrEmpty(data.GLCode))
									{
										var g = await DB.SQLGetString(SQLdta, 40);
										if (string.IsNullOrEmpty(g))
										{
											data.GLCode = "Undefined";
										}
										else
										{
											data.GLCode = g;
										}


									}

									if (string.IsNullOrEmpty(data.GLDescription))
									{
										data.GLDescription = "Undefined";
									}

									// Zero and negative revenue centre IDs both become -1, so
									// consumers need to check only one "no revenue centre" value.
									if (data.PosRevenueID <= 0)
									{
										data.PosRevenueID = -1;
									}

									var res = await SQLdta.IsDBNullAsync(43);
									data.OrigTranIsDeposit = res ? false : Convert.ToBoolean(SQLdta.GetValue(43));
									data.DateChanged = await DB.SQLGetDateTime(SQLdta, 44);
									data.OrigTranGUID = await DB.SQLGetGuid(SQLdta, 45);

									Transactions.Add(data);
									data = new AccountingTransStruct();
								}
							}
						}
            return Transactions;
        }



        /// <summary>
        /// Runs caller-supplied SQL that must return transaction ID, amount, refund ID, credit-note
        /// invoice ID and created date, in that column order. Rows whose transaction ID is not
        /// positive are dropped.
        /// </summary>
        private static async Task<List<AccountingTransStruct>> GetCreditNoteTransactions(string SQLstr)
        {

            List<AccountingTransStruct> transIds = new List<AccountingTransStruct>();



            using (var DB = D.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {

                        int transactionID = await DB.SQLGetId(SQLdta, 0);
                        decimal amount = await DB.SQLGetDecimal(SQLdta, 1);
                        int refundID = await DB.SQLGetId(SQLdta, 2);
                        int credNoteInvID = await DB.SQLGetId(SQLdta, 3);
                        DateTime CreatedDate = await DB.SQLGetDateTime(SQLdta, 4);

                        if (transactionID > 0)
                        {
                            transIds.Add(new AccountingTransStruct()
                            {
                                RefundID = refundID,
                                Amount = amount,
                                TransactionID = transactionID,
                                InvoiceID = credNoteInvID,
                                CreatedDate = CreatedDate
                            });
                        }
                    }
                }
            }



            // All the kept rows go into a single AccountingLineItem, and
            // SdlAccountingExports.GetCreditNoteTransactions builds the returned list from it.
            // When no row qualifies, the export call is skipped and an empty list is returned.
            if (!SdlCache.ListIsNullOrEmpty(transIds))
            {
                var accountingItems = new List<AccountingLineItem>
                {
                    new AccountingLineItem
                    {
                        TransIds = transIds
                    }
                };

                return await SdlAccountingExports.GetCreditNoteTransactions(accountingItems);
            }

            return new List<AccountingTransStruct>();
        }



        /// <summary>
        /// Reads GRV invoice headers from caller-supplied SQL, then attaches line details loaded
        /// for them. pIsCreditNotes chooses returned-goods details instead of received-goods
        /// details, and adds a credit-note suffix to the supplier name.
        /// </summary>
        private static async Task<List<AccountingGRVInvoices>> getGRVInvoices(string GRVSQLstr, bool pIsCreditNotes = false)
        {

            List<AccountingGRVInvoices> grvInvoices = new List<AccountingGRVInvoices>();
            List<string> orderNumbers = new List<string>();

            using (var DB = D.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(GRVSQLstr);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var grv = new AccountingGRVInvoices();
                        grv.SupplierName = await DB.SQLGetString(SQLdta, 0);
                        grv.Reference = await DB.SQLGetString(SQLdta, 1);
                        grv.OrderNumber = await DB.SQLGetString(SQLdta, 2);
                        grv.Amount = await DB.SQLGetDecimal(SQLdta, 3);
                        grv.TaxAmount = await DB.SQLGetDecimal(SQLdta, 4);
                        grv.TaxPerc = await DB.SQLGetDecimal(SQLdta, 5);
                        grv.InvoiceDate = await DB.SQLGetDateTime(SQLdta, 6);
                        grv.SupplierCode = await DB.SQLGetString(SQLdta, 7);
                        grv.GLCode = await DB.SQLGetString(SQLdta, 8);
                        grv.DeliveryFee = await DB.SQLGetDecimal(SQLdta, 9);
                        // The discount is stored negated, for example 25.00 read from the database
                        // becomes -25.00 on the invoice.
                        grv.Discount = await DB.SQLGetDecimal(SQLdta, 10) * -1;

                        // A non-empty column 11 replaces the supplier name read from column 0.
                        var suppName = await DB.SQLGetString(SQLdta, 11);
                        if (!string.IsNullOrEmpty(suppName))
                        {
                            grv.SupplierName = suppName;
                        }

                        if (string.IsNullOrEmpty(grv.GLCode))
                        {
                            grv.GLCode = "Undefined";
                        }
                        grv.DeliveryFeeTax = await DB.SQLGetDecimal(SQLdta, 12);
                        grv.DiscountIncTax = await DB.SQLGetBoolean(SQLdta, 13);
                        grv.SupplierID = await DB.SQLGetLongId(SQLdta, 14);
                        grv.AccID = await DB.SQLGetId(SQLdta, 15);
                        grv.CreditnoteID = await DB.SQLGetId(SQLdta, 16);
                        // The Reference value, not OrderNumber, is collected here. The details
                        // lookup uses these references, and the match below compares each detail's
                        // OrderNumber against Reference.
                        orderNumbers.Add(grv.Reference);
                        grvInvoices.Add(grv);
                        grv = new AccountingGRVInvoices();
                    }
                }
            }

            List<AccountingGRVInvoices> GRVInvoices = new List<AccountingGRVInvoices>();
            if (grvInvoices != null && grvInvoices.Count > 0)
            {

                List<DetailsStruct> details;
                if (pIsCreditNotes)
                {
                    // The returned-goods load blocks on Result, while the received-goods load is
                    // awaited. Either way the details arrive as one list for all the references.
                    details = GoodsReceived.GoodsReturnedDetails.LoadGoodsReturnedDetails(orderNumbers).Result;
                }
                else
                {
                    details = await GoodsReceived.GoodsReceivedDetails.LoadGoodsReceivedDetails(orderNumbers);
                }

                // Invoices are added to the returned list only inside this branch, so when no
                // details load at all the method returns an empty list even though headers were
                // read.
                if (details != null && details.Count > 0)
                {
                    for (int i = 0; i < grvInvoices.Count; i++)
                    {
                        AccountingGRVInvoices grv = grvInvoices[i];

                        // Each invoice gets a fresh detail list, and the inner loop scans every
                        // detail for each invoice. The cost grows with invoices times details.
                        grv.Details = new List<DetailsStruct>();
                        if (pIsCreditNotes)
                        {
                            // The suffix is appended after any column 11 override, for example a
                            // supplier name "Acme" becomes "Acme (Credit Note)".
                            grv.SupplierName = grv.SupplierName + " (Credit Note)";
                        }

                        for (int j = 0; j < details.Count; j++)
                        {
                            if (details[j].OrderNumber == grvInvoices[i].Reference)
                            {
                                DetailsStruct det = details[j];
								// Each matched detail is copied into det and flagged by product
								// before it is added, so IsGeneralExpense reflects the current
								// product setup rather than stored data.
								det.IsGeneralExpense = SdhProduct.IsGeneralExpense(det.ProductID);
                                grv.Details.Add(det);
                            }
                        }
                        GRVInvoices.Add(grv);
                    }
                }
            }
            return GRVInvoices;
        }


        /// <summary>
        /// Looks up DateExported in the table that matches pAccountingType. It returns
        /// SqlDateTime.MinValue when the ID is rejected, the type is unhandled or no row exists.
        /// </summary>
        private async static Task<DateTime> getExportDate(int pExportID, ReportAccountingType pAccountingType)
        {
            DateTime exportDate = SqlDateTime.MinValue.Value;
            string SQLstr = "";
            // Non-positive IDs return the minimum date at once, with one exception: -2 with
            // StatementType goes on to query SdSalesRecon with SalesReconID=-2. Example: 0 with
            // any type, or -2 with ReportType, returns the minimum date.
            if (pExportID <= 0 && (pExportID != -2 || pAccountingType != ReportAccountingType.StatementType))
            {
                return exportDate;
            }


            SQLstr = "SELECT DateExported ";
            try
            {
                switch (pAccountingType)
                {
                    case ReportAccountingType.ReportType:
                        SQLstr =
                                "SELECT DateExported " +
                                "FROM SdlAccountingExports WITH (NOLOCK) " +
                                "WHERE AccountingExportID=" + pExportID.ToString();
                        break;
                    case ReportAccountingType.StatementType:
                        SQLstr =
                                "SELECT DateExported " +
                                "FROM SdSalesRecon WITH (NOLOCK) " +
                                "WHERE SalesReconID=" + pExportID.ToString();
                        break;
                    case ReportAccountingType.MonthEndType:
                        SQLstr =
                              "SELECT DateExported " +
                              "FROM SdlMonthEnds WITH (NOLOCK) " +
                              "WHERE MonthEndID=" + pExportID.ToString();
                        break;
                    default:
                        return exportDate;
                }

                using (var DB = D.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first row is read, and the loop breaks straight after it.
                        while (await SQLdta.ReadAsync())
                        {
                            exportDate = await DB.SQLGetDateTime(SQLdta, 0);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the active venue and then rethrown wrapped.
                // Callers must handle the exception, because they do not get the minimum date
                // here.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataBase, "", ex, false);
                throw new System.Exception("Could not get exportDate", ex);
            }

            return exportDate;
        }


        /// <summary>
        /// Reports whether a day end is forced, based on the venue's ForceDayEndDays and the date
        /// of the latest SalesRecon. Errors are logged and rethrown wrapped.
        /// </summary>
        public static async Task<bool> MustPerformDayEnd()
        {

            bool performDayEnd = false;

            try
            {

                    // Returns 1 only when ForceDayEndDays is above 0 and the DATEDIFF in days from
                    // the latest SalesReconDate to @CurrentDate is greater than it. Example: with
                    // 3 days configured, a last recon 5 days ago gives 1, and one 3 days ago gives
                    // 0. With no recon rows, DATEDIFF is NULL, so the CASE falls to 0.
                    string SQLstr = "SELECT (CASE WHEN (((SELECT ForceDayEndDays FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0) > 0) AND ((SELECT DATEDIFF(DAY,(SELECT TOP 1 (SalesReconDate) FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconDate DESC),@CurrentDate)) > (SELECT ForceDayEndDays FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0))) THEN (SELECT 1) ELSE (SELECT 0) END)";

                    using (var DB = D.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        // The current date comes from Methods.GetCurrentDate in the application
                        // rather than from the server clock. The day count therefore follows the
                        // application's notion of today.
                        DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                var result = await SQLdta.IsDBNullAsync(0);
                                performDayEnd = result ? false : Convert.ToBoolean(SQLdta.GetValue(0));
                            }
                        }
                    }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataBase, "", ex, false);

                throw new System.Exception("SdSalesRecon : Error in day end table, could not check if must perform DayEnd...", ex);
            }


            return performDayEnd;
        }



        /// <summary>
        /// Fills five balance fields on the caller's struct, using its ReconID. The method is
        /// synchronous and blocks on each async database call with Result. It returns true only
        /// when the recon row was read, and exceptions are logged and swallowed, so it returns
        /// false.
        /// </summary>
        public static bool GetAccountingLedgerBalances(ref AccountingReconStruct pAccountingLedger)
        {

            bool result = false;

            try
            {

                // The deposit and in-house openings are the closing values of the previous recon,
                // meaning the highest SalesReconID below ReconID. The debtor opening, debtor
                // closing and OpeningBalance come from the recon row itself. Example: for ReconID
                // 12 with previous recon 11, DepositLedger_Closing of 11 becomes
                // DepositLedgerOpening.
                string SQLstr = "SELECT "
                                + "(SELECT DepositLedger_Closing FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE SalesReconID = (SELECT TOP 1 (SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R2 WITH (NOLOCK) WHERE R2.SalesReconID < " + pAccountingLedger.ReconID.ToString() + " ORDER BY R2.SalesReconID DESC)), "
                                + "(SELECT InHouseLedger_Closing FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE SalesReconID = (SELECT TOP 1 (SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R2 WITH (NOLOCK) WHERE R2.SalesReconID < " + pAccountingLedger.ReconID.ToString() + " ORDER BY R2.SalesReconID DESC)), "
                                + "DebtorLedger_Opening, "
                                + "DebtorLedger_Closing, "
                                + "OpeningBalance "
                                + "FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE SalesReconID = " + pAccountingLedger.ReconID.ToString();

                using (D.DatabaseInterface.IDatabase DB = D.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = DB.ExecuteReader().Result)
                    {
                        if (SQLdta.Read())
                        {
                            pAccountingLedger.DepositLedgerOpening = DB.SQLGetDecimal(SQLdta, 0).Result;
                            pAccountingLedger.InHouseLedgerOpening = DB.SQLGetDecimal(SQLdta, 1).Result;
                            pAccountingLedger.DebtorLedgerOpening = DB.SQLGetDecimal(SQLdta, 2).Result;
                            pAccountingLedger.DebtorLedgerClosing = DB.SQLGetDecimal(SQLdta, 3).Result;
                            pAccountingLedger.OpeningBalance = DB.SQLGetDecimal(SQLdta, 4).Result;
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataBase, "", ex, false);
            }

            return result;
        }



        /// <summary>
        /// Forwards with DateTime.MinValue for both dates, -1 and 2, and discards the ledger
        /// movements the longer overload produces.
        /// </summary>
        public static AccountingReconStruct GetDepositLedgerReportData(int pReconID)
        {
            DayEndAnalysisClass.LedgerMovements ledgerMovements;
            return GetDepositLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, out ledgerMovements, 2);
        }


        /// <summary>
        /// Uses the same defaults as the overload above, but passes the ledger movements back to
        /// the caller through pMoveMent.
        /// </summary>
        public static AccountingReconStruct GetDepositLedgerReportData(int pReconID, out DayEndAnalysisClass.LedgerMovements pMoveMent)
        {
            return GetDepositLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, out pMoveMent, 2);
        }


    }
}
