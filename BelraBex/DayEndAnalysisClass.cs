/*
 * Builds day-end accounting data for a venue: it reads recon and reservation rows from the
 * database, generates outstanding room charges, and turns a recon's transactions into
 * deposit-ledger report rows. Each database method opens its own handler from DatabaseHandler
 * inside a using block, reads rows through the handler's typed getters, and rethrows any failure
 * wrapped in an Exception with a short message. The static predicates sort an
 * AccountingTransStruct into ledger movements by its ledger type, section, recon IDs and refund or
 * cancellation links. The report builders call those predicates: the summary builder totals each
 * movement, and the sub-item builder uses the row tag flags to list the same transactions one by
 * one. Amounts are shown as text through formatStringForDayEnd, and settings, table names and the
 * active venue come from SdlCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using BelraBex;

namespace BelraBex
{
    /// <summary>
    /// Methods for day end analysis.
    /// </summary>
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// GL code for the suppliers
        /// </summary>
        private const string mSuppliersGLCode = "Suppliers";

        /// <summary>
        /// Gets a string representing a decimal for day end analysis.
        /// </summary>
        /// <param name="pInput">Decimal value</param>
        /// <returns>String</returns>
        public static string formatStringForDayEnd(decimal pInput)
        {
            // The output is fixed to en-US grouping with two decimals, so it does not depend on
            // the machine's locale: 1234.5 becomes "1,234.50" and -12 becomes "-12.00".
            try
            {
                // A newly constructed CultureInfo is writable, so its NumberFormat can be changed
                // here without affecting the shared culture objects.
                System.Globalization.CultureInfo vCastEsp = new System.Globalization.CultureInfo("en-US");
                vCastEsp.NumberFormat.NumberDecimalDigits = 2;
                // With the "N" format and no precision given, the NumberDecimalDigits value of 2
                // set above decides how many decimals are printed.
                return pInput.ToString("N", vCastEsp);
            }
            catch (Exception lex)
            {
                throw new Exception("Could not format string", lex);
            }
        }

        /// <summary>
        /// Creates a list of the day ends in date order.
        /// </summary>
        /// <param name="pFrom">number of days to search for</param>
        /// <param name="pSpecialText">special names to bring back</param>
        /// <returns>list</returns>
        public static async Task<List<DayEndDataTableModel>> loadDayEnds(int pFrom, string pSpecialText)
        {
            try
            {
                // Rows are added in the order the stored procedure returns them, and the method
                // does not sort them again.
                var ld = new List<DayEndDataTableModel>();

                var Config = SdlCache.Config;

                // Both inputs go to the stored procedure as parameters and are not built into the
                // SQL text.
                string vSql = "exec sproc_SdSalesRecons_GetList @pFrom, @pText";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSql);

                    // A zero or negative day count is sent as 0, so -5 and 0 both reach the
                    // procedure as 0. The cast to object is needed so that both branches of the
                    // conditional have the same type.
                    DB.AddParameter("@pFrom", DbType.Int64, pFrom <= 0 ? 0 : (object)pFrom);
                    // The special text is passed on as given. How a null or empty value is handled
                    // is up to the procedure.
                    DB.AddParameter("@pText", DbType.String, pSpecialText);

                    // Columns are read by position: 0 ID, 1 opening, 2 closing, 3 total, 4
                    // exchange rate. A NULL exchange rate becomes 0 instead of going through the
                    // two-decimal getter.
                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                        while (await SQLDta.ReadAsync())
                            ld.Add(new DayEndDataTableModel { ID = await DB.SQLGetInt32(SQLDta, 0), Opening = await DB.SQLGetDateTime(SQLDta, 1), Closing = await DB.SQLGetDateTime(SQLDta, 2), Total = await DB.SQLGetDecimalTwoDecimalPlaces(SQLDta, 3), ExchangeRate = SQLDta.IsDBNull(4) ? 0m : await DB.SQLGetDecimalTwoDecimalPlaces(SQLDta, 4) });
                }
                // An empty result gives an empty list, not null.
                return ld;
            }
            catch (Exception lex)
            {
                throw new Exception("Could not load day ends", lex);
            }
        }

        /// <summary>
        /// Retrieves the last accounting recon date.
        /// </summary>
        /// <returns>date</returns>
        public static async Task<DateTime> getLastDayEndDate()
        {
            try
            {
               // Sorting by SalesReconID descending makes the first row the recon with the highest
               // ID, and only that row is read.
               string vSQL = "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconID DESC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSQL);

                    // Only the first row is read. When the table is empty, control leaves the
                    // using block and reaches the fallback return below.
                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                        if (await SQLDta.ReadAsync())
                            return await DB.SQLGetDateTime(SQLDta, 0); 
                }
            }
            catch (Exception lex)
            {
                // Any database or conversion failure is wrapped here, so the fallback date is only
                // returned when no row exists.
                throw new Exception("Could not load Month-end Date", lex);
            }
            // The fallback is SqlDateTime.MinValue, the earliest date SQL Server datetime can hold
            // (1753-01-01). Callers can therefore tell "no recon yet" apart from a real date.
            return System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Loads deposit, in house and debtor ledger opening and closing balances.
        /// </summary>
        /// <param name="pAccountingLedgerReconID">Accounting day-end/month-end ID for the ledger</param>
        /// <returns>Structure with deposit, in house and debtor balances</returns>
        public async static Task<AccountingReconStruct> GetAccountingLedgerBalances(int pAccountingLedgerReconID)
        {
            // The struct is created before the query, so a recon ID with no matching row returns
            // it with all fields at their defaults.
            var vAccountingLedger = new AccountingReconStruct();
            try
            {
                // The deposit and in-house openings are the closings of the previous recon,
                // meaning the highest SalesReconID below the requested one. The debtor balances
                // and OpeningBalance come from the requested row itself. For example, asking for
                // 42 when 41 is missing reads the deposit closing of recon 40. Table names are
                // resolved through SdlCache.GetSharedTableName.
                var vSqlQery = "SELECT (SELECT DepositLedger_Closing FROM "+SdlCache.GetSharedTableName("SdSalesRecon")+" WITH (NOLOCK) WHERE SalesReconID = (SELECT TOP 1 (SalesReconID) FROM "+SdlCache.GetSharedTableName("SdSalesRecon")+" R2 WITH (NOLOCK) WHERE R2.SalesReconID < " + pAccountingLedgerReconID.ToString() + " ORDER BY R2.SalesReconID DESC)), (SELECT InHouseLedger_Closing FROM "+SdlCache.GetSharedTableName("SdSalesRecon")+" WITH (NOLOCK) WHERE SalesReconID = (SELECT TOP 1 (SalesReconID) FROM "+SdlCache.GetSharedTableName("SdSalesRecon")+" R2 WITH (NOLOCK) WHERE R2.SalesReconID < " + pAccountingLedgerReconID.ToString() + " ORDER BY R2.SalesReconID DESC)), DebtorLedger_Opening, DebtorLedger_Closing, OpeningBalance FROM "+SdlCache.GetSharedTableName("SdSalesRecon")+" WITH (NOLOCK) WHERE SalesReconID = " + pAccountingLedgerReconID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(vSqlQery);
                    using (var SQLdta = await DB.ExecuteReader())
                        if (await SQLdta.ReadAsync())
                        {
                            // Columns 0 to 4 are copied in the order the SELECT lists them.
                            // Changing the column order in the query would put values into the
                            // wrong fields.
                            Decimal vParameter;
                            vParameter = await DB.SQLGetDecimal(SQLdta, 0);
                            vAccountingLedger.DepositLedgerOpening = vParameter;
                            vParameter = await DB.SQLGetDecimal(SQLdta, 1);
                            vAccountingLedger.InHouseLedgerOpening = vParameter;
                            vParameter = await DB.SQLGetDecimal(SQLdta, 2);
                            vAccountingLedger.DebtorLedgerOpening = vParameter;
                            vParameter = await DB.SQLGetDecimal(SQLdta, 3);
                            vAccountingLedger.DebtorLedgerClosing = vParameter;
                            vParameter = await DB.SQLGetDecimal(SQLdta, 4);
                            vAccountingLedger.OpeningBalance = vParameter;
                        }
                }
        }
            catch (Exception exception)
        {
                // Failures are logged and then rethrown wrapped, like the other methods here, so
                // the caller never gets a default or partly filled struct.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, "", exception, false, LordaliaLogCategory.app);
                throw new Exception("Could not load ledger balances", exception);
            }
            // Reached only after the query succeeds, whether or not a row was found.
            return vAccountingLedger;
        }

        /// <summary>
        /// Generates transactions for reservations that need it.
        /// </summary>
        /// <param name="pActiveUserID">Active user ID</param>
        /// <returns>true if generated, false if not</returns>
        //#6624
        public static async Task<bool> DayEndGenTransButton(int pActiveUserID)
        {
            // Stays false when no reservation qualifies, and that is the value the caller
            // receives.
            var transGenerated = false;
            var mActiveVenue = SdlCache.ActiveVenue;

            try
            {
                // The query selects active reservations that arrive on or before today and are
                // neither reserved nor in house, where the number of nights is greater than the
                // count of non-zero, uncancelled room-charge transactions transferred from the
                // reservation. For example, arriving on the 1st and departing on the 4th gives 3
                // nights, so a reservation with 2 such charges is selected. Column 14 is the agent
                // account of the reservation's group.
                var vSqlQuery = "SELECT ProductID,RateNameID,Adults,Child1,Child2,Child3,Conf_ReservationID,CustomRateID,DateArrival,DateDepart,IsConfRoom,ReservationID,Group_ReservationID,ChargeMaster,(SELECT G.Agent_AccountID FROM SdReservations G WITH (NOLOCK) WHERE G.ReservationID=SdReservations.Group_ReservationID),Agent_AccountID,TempStorage FROM SdReservations WITH (NOLOCK)" +
                               " WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.DateArrival<=@DateArrival AND SdReservations.ReservationStatusID<>" + (int)ReservationStatus.reserved + " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatus.inhouse +
                               " AND (DATEDIFF(dd, SdReservations.DateArrival, SdReservations.DateDepart) > (SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE SdlProductTypes.ProductTypeType=" + (int)tranType.roomCharge + " AND SdTransactions.Amount<>0 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID))";
                // Charges are gathered into a list first and posted only after the reader and
                // handler are disposed, so ChargeReservation never runs while this reader is still
                // open.
                var vCharges = new List<ChargeInfo>();
                var vGenTrans = new SdhTransactionGenerate(true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())

                {
                    DB.CreateCommand(vSqlQuery);
                    // The time part of the current date is removed, so any arrival time today
                    // passes the "<=" comparison.
                    DB.AddParameter("@DateArrival", DbType.DateTime, Methods.GetCurrentDate().Date);

                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                        while (await SQLDta.ReadAsync())
                        {
                            var vCharge = new ChargeInfo();
                            Int32 vInt32;
                            vInt32 = await DB.SQLGetId(SQLDta, 0);
                            vCharge.ProductID = vInt32;
                            vInt32 = await DB.SQLGetId(SQLDta, 1);
                            vCharge.RateNameID = vInt32;
                            // The guest counts and flags are converted straight from the reader.
                            // Unlike the SQLGetId columns, they do not go through handler helpers.
                            vCharge.Adults = Convert.ToInt16(SQLDta[2]);
                            vCharge.Child1 = Convert.ToInt16(SQLDta[3]);
                            vCharge.Child2 = Convert.ToInt16(SQLDta[4]);
                            vCharge.Child3 = Convert.ToInt16(SQLDta[5]);
                            vInt32 = await DB.SQLGetId(SQLDta, 6);
                            vCharge.ConfResID = vInt32;
                            vInt32 = await DB.SQLGetId(SQLDta, 7);
                            vCharge.CustomRateID = vInt32;
                            DateTime vTemp;
                            vTemp = await DB.SQLGetDateTime(SQLDta, 8);
                            vCharge.DateArrival = vTemp;
                            vTemp = await DB.SQLGetDateTime(SQLDta, 9);
                            vCharge.DateDeparture = vTemp;
                            vCharge.IsConfRoom = Convert.ToBoolean(SQLDta[10]);
                            vInt32 = await DB.SQLGetId(SQLDta, 11);
                            vCharge.Original_ReservationID = vInt32;
                            var vInt32_1 = await DB.SQLGetId(SQLDta, 12);
                            // A reservation is billed to its group only when it has a group
                            // reservation ID above zero and ChargeMaster is set. The charge then
                            // goes to the group reservation and the group's agent account (column
                            // 14). Otherwise it stays on the reservation itself with its own agent
                            // account (column 15).
                            if (vInt32_1 > 0 && Convert.ToBoolean(SQLDta[13]))
                            {
                                vCharge.ChargeTo_ReservationID = vInt32_1;
                                vInt32 = await DB.SQLGetId(SQLDta, 14);
                                vCharge.ChargeTo_AccountID = vInt32;
                            }
                            else
                            {
                                vCharge.ChargeTo_ReservationID = vCharge.Original_ReservationID;
                                vInt32 = await DB.SQLGetId(SQLDta, 15);
                                vCharge.ChargeTo_AccountID = vInt32;
                            }

                            vCharge.DoSave = true;
                            vCharge.IsQuote = false;
                            vCharge.IsTempStorage = Convert.ToBoolean(SQLDta[16]);

                            // A missing or non-positive rate name falls back to the active venue's
                            // default reservation rate name.
                            if (vCharge.RateNameID <= 0)
                                vCharge.RateNameID = mActiveVenue.DefaultReservationRateNameID;
                            vCharge.CategoryID = -1;
                            vCharge.IsMainCategory = true;

                            vCharges.Add(vCharge);
                        }
                }

                Methods.GetCurrentDate();
                // Each collected charge is posted in turn. If any ChargeReservation call throws,
                // the remaining ones are skipped and the error is rethrown wrapped below.
                foreach (var vC in vCharges)
                {
                    await vGenTrans.ChargeReservation(vC, pActiveUserID, true, false);
                    // Set after the first successful charge, so the result means "at least one
                    // charge was posted".
                    transGenerated = true;
                }


                return transGenerated;
            }
            catch (Exception lex)
            {
                throw new Exception("Could not generate transactions", lex);
            }
        }
        /// <summary>
        /// If the transaction is coming to the deposit ledger.
        /// </summary>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <returns>true if deposit received, false if not</returns>
        public static bool TransIsDepositReceived(AccountingTransStruct pTran, int pReconID)
        {
            // Only payments (PaymentTypeID above zero) or transactions on the internal deposit
            // product can count. Anything else is rejected before the ledger test.
            if (pTran.PaymentTypeID <= 0 && pTran.ProductID != (int)InternalProducts.deposit)
                return false;

            // A qualifying transaction counts as received when it sits in the deposits ledger in
            // section 2. Section 1 of the same ledger is treated as applied by
            // TransIsDepositApplied.
            return (pTran.LedgerTypeID == (int)ledgerType.deposits && pTran.Section == 2);
        }

        /// <summary>
        /// Checks if transaction is from the deposit ledger.
        /// </summary>
        /// <param name="pTrans">list of transactions</param>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <returns>true if is, false if not</returns>
        public static bool IsFromDepositsLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // The transaction must be leaving the given recon, as shown by its FromSalesReconID.
            if (pTran.FromSalesReconID != pReconID)
                return false;

            // The list can hold the same TransactionID more than once under different ledgers.
            // This looks for an entry that enters this recon in the deposits ledger. When nothing
            // matches, Find returns the default element, whose TransactionID is not above zero, so
            // the result is false.
            return (pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.ToSalesReconID == pReconID && T.LedgerTypeID == (int)ledgerType.deposits).TransactionID > 0);
        }

        /// <summary>
        /// Checks if transaction was refunded to the deposit ledger.
        /// </summary>
        /// <param name="pTrans">list of transactions</param>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <returns>true if was, false if not</returns>
        private static bool RefundedToDepositLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // A candidate must be a reversal, either a refund or on the deposit product, and must
            // have originated as a deposit. RefundedToGuestLedger uses the opposite condition on
            // the origin.
            if (pTran.IsReversal == false || (pTran.IsReFund == false && pTran.ProductID != (int)InternalProducts.deposit) || pTran.OrigTranIsDeposit == false)
                return false;

            // Matches an entry for the same transaction that leaves this recon in the deposits
            // ledger. With no match, Find yields a default element and the result is false.
            return (pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.FromSalesReconID == pReconID && T.LedgerTypeID == (int)ledgerType.deposits).TransactionID > 0);
        }

        /// <summary>
        /// Checks if transaction was refunded to the guest ledger.
        /// </summary>
        /// <param name="pTrans">list of transactions</param>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <returns>true if was, false if not</returns>
        private static bool RefundedToGuestLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // Same filter as RefundedToDepositLedger, except that the original transaction must
            // not have been a deposit.
            if (pTran.IsReversal == false || (pTran.IsReFund == false && pTran.ProductID != (int)InternalProducts.deposit) || pTran.OrigTranIsDeposit == true)
                return false;

            // Looks for the same transaction leaving this recon through the debtors ledger instead
            // of the deposits ledger.
            return (pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.FromSalesReconID == pReconID && T.LedgerTypeID == (int)ledgerType.debtors).TransactionID > 0);
        }

        /// <summary>
        /// Checks if transaction is moving into the guest ledger.
        /// </summary>
        /// <param name="pTrans">list of transactions</param>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <param name="pPrevReconDate">day-end date</param>
        /// <param name="pReconDate">month-end date</param>
        /// <returns>true if is, false if not</returns>
        public static bool IsFromGuestLedger(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
        {
            // Only transactions tied to a reservation can move from the guest ledger.
            if (pTran.ReservationID <= 0)
                return false;

            // A debtor entry arriving in this recon counts only if the same TransactionID also
            // appears in the in-house ledger. Comparing against the ID itself means an unmatched
            // Find, whose default ID differs from a real ID, returns false.
            if (pTran.LedgerTypeID == (int)ledgerType.debtors && pTran.ToSalesReconID == pReconID)
                return (pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.LedgerTypeID == (int)ledgerType.inhouse).TransactionID == pTran.TransactionID);

            return false;
        }

        /// <summary>
        /// Checks if the transaction is a deposit applied.
        /// </summary>
        /// <param name="pTrans">list of transactions</param>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <returns>true if yes, false if not</returns>
        public static bool TransIsDepositApplied(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // Uses the same payment-or-deposit filter as TransIsDepositReceived.
            if (pTran.PaymentTypeID <= 0 && pTran.ProductID != (int)InternalProducts.deposit)
                return false;

            // A deposits-ledger entry in section 1 is an applied deposit without any further
            // checks.
            if (pTran.LedgerTypeID == (int)ledgerType.deposits && pTran.Section == 1)
                return true;

            // Other transactions count only through a refund or cancellation link. With neither
            // set, the answer is false.
            if (pTran.RefundID <= 0 && pTran.CancellationID <= 0)
                return false;

            // Find returns the first transaction whose ID equals either the refund ID or the
            // cancellation ID, so if both are linked, whichever comes first in the list decides.
            var vExcludeTran = pTrans.Find(T => T.TransactionID == pTran.RefundID || T.TransactionID == pTran.CancellationID);

            if (vExcludeTran.LedgerTypeID == (int)ledgerType.deposits)
                return true; // set to true because it was originally in the deposit ledger and has been refunded/cancelled so should be excluded

            return false;
        }

        /// <summary>
        /// Gets payment amounts.
        /// </summary>
        /// <param name="pTrans">transactions</param>
        /// <param name="pTran">transaction</param>
        /// <param name="pReconID">recon ID</param>
        /// <returns>decimal value</returns>
        private static decimal getPaymentAmounts(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            // Selects payments from earlier recons that were not reversed in this recon and were
            // created no later than pTran, on the same reservation, contact and account.
            var vPayments = pTrans.FindAll(T => T.PaymentTypeID > 0 && T.ReconID < pReconID && T.ReverseReconID != pReconID &&
                                                      T.CreatedDate <= pTran.CreatedDate &&
                                                      T.ReservationID == pTran.ReservationID && T.ContactID == pTran.ContactID &&
                                                      T.AccountID == pTran.AccountID);
            Decimal vPaymentAmts = 0;

            // Only payments that TransIsDepositApplied accepts are added. For example, payments of
            // 100 and 50 where only the 100 is an applied deposit give 100.
            foreach (var vPayment in vPayments)
            {
                if (TransIsDepositApplied(pTrans, vPayment, pReconID))
                    vPaymentAmts += vPayment.Amount;
            }

            return vPaymentAmts;
        }

        /// <summary>
        /// Gets information to display a deposit ledger in print reports.
        /// </summary>
        /// <param name="pReportData">list of transaction data</param>
        /// <param name="pReconID">day-end  number</param>
        public static DepositLedgerModel DepositLedgerPrintReport(AccountingReconStruct pReportData, int pReconID)
        {
            // The movements are computed but thrown away. Callers that need them use the overload
            // with the out parameter.
            LedgerMovements vMovements;
            return DepositLedgerPrintReport(pReportData, pReconID, out vMovements);
        }

        public static DepositLedgerModel DepositLedgerPrintReport(AccountingReconStruct pReportData, int pReconID, out LedgerMovements pMovements, bool pCheckMinReconID = false)
        {
            var vRows = new List<DepositLedgerRow>();
            var vMinReconID = pReportData.MinReconID;
            var vLabels = new DepositLedgerLabel();
            // Every pair starts at zero because the out parameter must be assigned before any
            // return. DepositsReceived, Applied and Movement are overwritten once the totals are
            // known.
            pMovements = new LedgerMovements
            {
                DepositsApplied = new KeyValuePair<decimal, decimal>(decimal.Zero, decimal.Zero),
                Expenses = new KeyValuePair<decimal, decimal>(0, 0),
                Payments = new KeyValuePair<decimal, decimal>(0, 0),
                Sales = new KeyValuePair<decimal, decimal>(0, 0),
                TransfToDebtors = new KeyValuePair<decimal, decimal>(0, 0),
                Movement = 0
            };
            // The label date is always written day/month/year, whatever the current culture.
            vLabels.Date = pReportData.ReconDate.ToString("dd/MM/yyyy");
            // The special first-day-end ID is shown as 0, and any other recon ID is shown as it
            // is.
            vLabels.DpLabel = (pReconID == (int)SpecialDates.firstdayend ? 0 : pReconID).ToString();

            try
            {
                var vOBRow = new DepositLedgerRow();

                vOBRow.OBHeader = "Opening Balance";
                var vTag = new TagStruct();
                vTag.Description = "Opening Balance";
                vOBRow.Tag = vTag;
                vOBRow.FontBold = true;
                vOBRow.Folio = string.Empty;
                vOBRow.EffectiveDate = string.Empty;
                vOBRow.CaptureDate = string.Empty;

                // A positive opening balance goes in the CR column. Zero or a negative value goes
                // in DR, so a zero opening prints "0.00" under DR, whereas zero totals further
                // down print under CR.
                if (pReportData.DepositLedgerOpening > 0)
                {
                    vOBRow.DR = string.Empty;
                    vOBRow.CR = formatStringForDayEnd(pReportData.DepositLedgerOpening);
                }
                else
                {
                    vOBRow.DR = formatStringForDayEnd(pReportData.DepositLedgerOpening);
                }

                vRows.Add(vOBRow);

                var vDepRow = new DepositLedgerRow(); //this is the main line summary for product_types
                Decimal vDeposits = 0;

                // A null or empty transaction list leaves the total at 0, and the row still prints
                // "0.00".
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    for (var i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Sums the raw amounts of every transaction TransIsDepositReceived
                        // accepts. The sign stored on each transaction is kept.
                        if (TransIsDepositReceived(pReportData.Transactions[i], pReconID))
                        {
                            vDeposits += pReportData.Transactions[i].Amount;
                        }
                    }

                vDepRow.OBHeader = "Deposits Received";
                vTag = new TagStruct();
                vTag.Description = "Deposits Received";
                // This flag tells DepositLedgerPrintReportSubItems to expand the row into
                // received-deposit transactions.
                vTag.DepositsReceived = true;
                vDepRow.FontBold = false;
                vDepRow.Tag = vTag;
                vDepRow.Folio = string.Empty;
                vDepRow.EffectiveDate = string.Empty;
                vDepRow.CaptureDate = string.Empty;
                // Received deposits always go in the DR column, whatever their sign.
                vDepRow.DR = formatStringForDayEnd(vDeposits);

                vRows.Add(vDepRow);

                var vDepAppRow = new DepositLedgerRow();
                Decimal vDepositsApp = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    for (var i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // The whole list is passed along so that refund and cancellation links can
                        // be resolved against the other transactions.
                        if (TransIsDepositApplied(pReportData.Transactions, pReportData.Transactions[i], pReconID))
                        {
                            vDepositsApp += pReportData.Transactions[i].Amount;
                        }
                    }

                vDepAppRow.OBHeader = "Deposits Applied";
                vTag = new TagStruct();
                vTag.Description = "Deposits Applied";
                // This flag makes the sub-item builder list applied-deposit transactions under
                // this row.
                vTag.DepositsApplied = true;
                vDepAppRow.Tag = vTag;
                vDepAppRow.Folio = string.Empty;
                vDepAppRow.EffectiveDate = string.Empty;
                vDepAppRow.CaptureDate = string.Empty;
                vDepAppRow.FontBold = false;
                vDepAppRow.DR = string.Empty;
                // Applied deposits always go in the CR column.
                vDepAppRow.CR = formatStringForDayEnd(vDepositsApp);

                vRows.Add(vDepAppRow);

                var vMoveRow = new DepositLedgerRow();

                vMoveRow.OBHeader = "Movement";
                vTag = new TagStruct();
                vTag.Description = "Movement";
                vMoveRow.Tag = vTag;
                vMoveRow.FontBold = true;
                vMoveRow.Folio = string.Empty;
                vMoveRow.CaptureDate = string.Empty;
                vMoveRow.EffectiveDate = string.Empty;

                // The movement is the plain sum of the two totals, using their stored signs. For
                // example, received 500 and applied -300 give 200, shown as CR "200.00", and -50
                // would be shown as DR "-50.00".
                if (vDeposits + vDepositsApp >= (decimal)0)
                {
                    vMoveRow.DR = string.Empty;
                    vMoveRow.CR = formatStringForDayEnd(vDeposits + vDepositsApp);
                }
                else
                {
                    vMoveRow.DR = formatStringForDayEnd(vDeposits + vDepositsApp);
                }

                vRows.Add(vMoveRow);

                //Add closing balance
                var vCBRow = new DepositLedgerRow();
                // The pairs match the row columns: the key holds the DR side and the value holds
                // the CR side, so applied goes in the value and received goes in the key.
                pMovements.DepositsApplied = new KeyValuePair<decimal, decimal>(decimal.Zero, vDepositsApp);
                pMovements.DepositsReceived = new KeyValuePair<decimal, decimal>(vDeposits, decimal.Zero);
                pMovements.Movement = vDepositsApp + vDeposits;

                vCBRow.OBHeader = "Closing Balance";
                vTag = new TagStruct();
                vTag.Description = "Closing Balance";
                vCBRow.Tag = vTag;
                vCBRow.FontBold = true;
                vCBRow.Folio = string.Empty;
                vCBRow.CaptureDate = string.Empty;
                vCBRow.EffectiveDate = string.Empty;

                // Closing is opening plus both totals. For example, an opening of 1000 with the
                // 200 movement above closes at 1,200.00 in CR.
                if (pReportData.DepositLedgerOpening + vDeposits + vDepositsApp >= (decimal)0)
                {
                    vCBRow.DR = string.Empty;
                    vCBRow.CR = formatStringForDayEnd(pReportData.DepositLedgerOpening + vDeposits + vDepositsApp);
                }
                else
                {
                    vCBRow.DR = formatStringForDayEnd(pReportData.DepositLedgerOpening + vDeposits + vDepositsApp);
                }

                vRows.Add(vCBRow);

                // The rows come back in a fixed order: opening, received, applied, movement,
                // closing.
                var vReturn = new DepositLedgerModel();
                vReturn.Labels = vLabels;
                vReturn.Rows = vRows;
                vReturn.ErrorMessage = string.Empty;

                return vReturn;
            }
            catch (Exception lex)
            {
                throw new Exception("Could not get data for the deposit ledgers", lex);
                    }
                }

        /// <summary>
        /// Includes all transaction information for the deposit ledger.
        /// </summary>
        /// <param name="pItem">row contents</param>
        /// <param name="pReconID">recon ID</param>
        public static List<DepositLedgerRow> DepositLedgerPrintReportSubItems(DepositLedgerRow pItem, int pReconID)
        {
            // An empty recon struct is passed so that the ReconID check in the main overload
            // normally triggers a fresh load for pReconID.
            return DepositLedgerPrintReportSubItems(new AccountingReconStruct(), pItem, pReconID);
        }

        /// <summary>
        /// Includes all transaction information for the deposit ledger.
        /// </summary>
        /// <param name="pReportData">account recon data</param>
        /// <param name="pItem">row contents</param>
        /// <param name="pReconID">recon ID</param>
        public static List<DepositLedgerRow> DepositLedgerPrintReportSubItems(AccountingReconStruct pReportData, DepositLedgerRow pItem, int pReconID)
        {
            var vRows = new List<DepositLedgerRow>();

            // When the data given belongs to another recon, it is reloaded for pReconID and the
            // loader's movements are discarded.
            if (pReportData.ReconID != pReconID)
            {
                LedgerMovements vDistElements;
                pReportData = SdlMonthEnds.GetDepositLedgerReportData(pReconID, out vDistElements);
            }

            // The sub-rows depend only on the flags in the parent row's tag. A row that has
            // neither flag set, such as the opening balance, returns an empty list.
            var vTag = pItem.Tag;

            if (pItem.Tag.Description == vTag.Description)
            {
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    for (var i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // These are the same predicates that produced the summary totals, so each
                        // sub-row is one transaction that was counted in its parent row.
                        if ((vTag.DepositsReceived && TransIsDepositReceived(pReportData.Transactions[i], pReconID)) ||
                            (vTag.DepositsApplied && TransIsDepositApplied(pReportData.Transactions, pReportData.Transactions[i], pReconID)))
                        {
                            var vSubRow = new DepositLedgerRow();
                            vSubRow.Description = "  " + pReportData.Transactions[i].Description;
                            var vTagNew = new TagStruct();
                            // The transaction ID is appended to the parent description, giving
                            // each sub-row its own tag description, for example "Deposits Received
                            // - 1234".
                            vTagNew.Description = vTag.Description + " - " + pReportData.Transactions[i].TransactionID.ToString();
                            vTagNew.DepositsApplied = vTag.DepositsApplied;
                            vTagNew.DepositsReceived = vTag.DepositsReceived;
                            vTagNew.ReservationID = pReportData.Transactions[i].ReservationID;
                            vTagNew.AccountID = pReportData.Transactions[i].AccountID;
                            vSubRow.Tag = vTagNew;

                            var vFolio = string.Empty;

                            // The folio is the reservation ID, and it stays blank for transactions
                            // without a reservation.
                            if (pReportData.Transactions[i].ReservationID > 0)
                                vFolio = pReportData.Transactions[i].ReservationID.ToString();


                            vSubRow.Folio = vFolio;
                            // Both dates use the same day/month/year format as the report label.
                            vSubRow.CaptureDate = pReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                            vSubRow.EffectiveDate = pReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");

                            // Applied sub-rows show their amount in CR unchanged, matching the
                            // summary row's column.
                            if (vTag.DepositsApplied)
                            {
                                vSubRow.DR = string.Empty;
                                vSubRow.CR = formatStringForDayEnd(pReportData.Transactions[i].Amount);
                            }
                            else
                            {
                                var vAmount = pReportData.Transactions[i].Amount;

                                // Received amounts are checked for a refund to the deposit ledger
                                // only when there is no reservation or the amount is positive. A
                                // refunded amount of 150 is shown negated as DR "-150.00".
                                if (pReportData.Transactions[i].ReservationID <= 0 || pReportData.Transactions[i].Amount > (decimal)0)
                                {
                                    if (RefundedToDepositLedger(pReportData.Transactions, pReportData.Transactions[i], pReconID))
                                        vAmount = -1 * pReportData.Transactions[i].Amount;
                                }

                                vSubRow.DR = formatStringForDayEnd(vAmount);
                            }

                            vSubRow.TransTypeID = tranType.typeTable; // so that clicking the deposit ledger row leads to the table or details view
                            // Records which summary row this sub-row was expanded from.
                            vSubRow.SubRowDropDownName = pItem.Tag.Description;
                            vRows.Add(vSubRow);
                        }
                    }
            }

            // An empty list is returned when the transaction list is empty or nothing matches the
            // row's flags.
            return vRows;
        }
        /// <summary>
        /// Includes all transaction information for the guest ledgers.
        /// </summary>
        /// <param name="pReportData">list of transaction data</param>
        /// <param name="pReconID">day-end number</param>
        public static GuestLedgerModel GuestLedgerPrintReport(AccountingReconStruct pReportData, int pReconID)
        {
            LedgerMovements vMovements;
            // Delegates to the overload with movements and a true flag, and drops the movements.
            return GuestLedgerPrintReport(pReportData, pReconID, out vMovements, true);
        }
    }
}
