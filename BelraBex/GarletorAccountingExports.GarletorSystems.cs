/*
 * Collects transactions with payment type 31 for an export range and turns each into a JSON
 * customer adjustment for the accounting service. It then posts them to CustomerAdjustment/Save
 * and records each returned ID against the source transactions. The first RetainedCredits overload
 * reads rows from SQL Server into a list, and PostRetainedCredits later sends that list one object
 * at a time. The second overload builds the same kind of object from already summarised line items
 * and posts them itself when asked. The SQL path depends on the static flags mIsPost and mRePost,
 * and every path reads venue settings from GarletorCache and SdlCache; all three methods log
 * exceptions and return false instead of throwing.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintingService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace BelraBex
{
    public static partial class SdlAccountingExports
    {
        #region RetainedCredits

        /// <summary>
        /// Builds one JObject per qualifying row into pObjList, replacing whatever list the caller
        /// passed in. Rows come from a single SQL batch that fills a temp table, enriches it with
        /// updates, selects it and drops it. The reader then maps the result columns by position.
        /// pStartExportID and pExportID go to getIDString to bound the rows, and a positive
        /// pAccountID narrows them to one account.
        /// </summary>
        public static bool RetainedCredits(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            // mIsPost is shared static state and must be set before the SQL text is assembled,
            // because the repost/preview test further down reads it.
            mIsPost = pDoPost;
            pMessage = string.Empty;
            JObject vPaymentObj = new JObject();
            pObjList = new List<JObject>();
            string vSQl = "";

            try
            {
                // Both table names are resolved through SdlCache and spliced into the UPDATE
                // statements below.
                string vContactTable = SdlCache.GetSharedTableName(GarletorTableNames.SdContacts.ToString());
                string vAccountTable = SdlCache.GetSharedTableName(GarletorTableNames.SdAccounts.ToString());

                // SELECT INTO creates #TempRetCredits from this column list, so each placeholder
                // is a typed NULL or 0 that gives the temp table the right column type for a later
                // UPDATE to fill. OUTER APPLY takes at most one non-cancelled invoice link per
                // transaction. A row is kept when it has no such invoice, or when its effective
                // date is after the close date of the export that invoice went out in.
                vSQl = "SELECT TransactionID," +
                    "Comments," +
                    "Amount," +
                    "SdTransactions.PaymentTypeID," +
                    "(SELECT CAST(NULL AS BIGINT)) AS Pastel_InternalID," +
                    "(SELECT CAST(NULL AS BIGINT)) AS Debtor_Pastel_InternalID," +
                    "(SELECT CAST(NULL AS BIGINT)) AS Tran_Pastel_InternalID," +
                    "DateCreated," +
                    "DateEffective," +
                    "ReservationID," +
                    "Quantity," +
                    "(SELECT CAST(NULL AS NVARCHAR(100))) AS Debtor," +
                    "SdTransactions.ContactID," +
                    "SdTransactions.AccountID," +
                    "(SELECT CAST(NULL AS NVARCHAR(100))) AS AccountNumber," +
                    "GLAccount," +
                    "GLAccountDescription," +
                    "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS InternalGuid," +
                    "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Invoice_InternalGuid," +
                    "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Tran_InternalGuid," +
                    "(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Debtor_InternalGuid," +
                    "Tax1," +
                    "Tax1Perc," +
                    "Tax1_TaxID," +
                    "TaxTypeID," +
                    "(SELECT CAST(NULL AS NVARCHAR(100))) AS TaxInternalCode," +
                    "X.InvoiceID AS InvoiceID," +
                    "(SELECT CAST(NULL AS DATETIME)) AS OrigTranCloseDate," +
                    "RetainedCreditSource_TransactionID," +
                    "(SELECT 0) AS OrigTranIsDeposit," +
                    "(SELECT 0) AS IsDeposit " +
                    "INTO #TempRetCredits FROM SdTransactions WITH (NOLOCK) " +
                    "OUTER APPLY (SELECT TOP 1 X.InvoiceID,X.Pastel_ExportID FROM SxInvoiceTransaction X WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=0) X " +
                    "LEFT OUTER JOIN GarletorGLCodes WITH (NOLOCK) ON SdTransactions.PaymentTypeID=GarletorGLCodes.PaymentTypeID " +
                    "WHERE SdTransactions.PaymentTypeID = " + 31.ToString() + " AND " + getIDString("SdTransactions", pStartExportID, pExportID) +
                    (pAccountID > 0 ? " AND SdTransactions.AccountID=" + pAccountID.ToString() : "") +
                    " AND (X.InvoiceID IS NULL OR (SdTransactions.DateEffective>(SELECT E.DateClosed FROM GarletorAccountingExports E WITH (NOLOCK) WHERE E.AccountingExportID=X.Pastel_ExportID)))";

                // Further limits rows to those without a reservation or with a negative amount, so
                // a positive amount on a reservation is left out.
                vSQl += " AND (SdTransactions.ReservationID IS NULL OR SdTransactions.Amount < 0)";

                // Whatever exludeUploaded returns is appended to the WHERE clause on the
                // transaction ID columns, so it has to be added before the first UPDATE statement
                // is concatenated.
                vSQl += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                //--Update
                vSQl += " UPDATE #TempRetCredits SET Debtor=T.Debtor,AccountNumber=T.AccountNumber FROM (SELECT T.AccountID,A.Name AS Debtor,A.AccountNumber FROM #TempRetCredits T INNER JOIN " + vAccountTable + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.AccountID") + " WHERE T.AccountID IS NOT NULL) T WHERE #TempRetCredits.AccountID=T.AccountID;";

                // Contacts fill Debtor only where the account update left it NULL, so an account
                // name wins over a contact name. The statements run in the order they are
                // appended, so this one must stay after the account update. A contact with
                // FirstName Ann and no LastName gives "Ann " because each missing part counts as
                // empty.
                vSQl += " UPDATE #TempRetCredits SET Debtor=T.Debtor FROM (SELECT T.ContactID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempRetCredits T INNER JOIN " + vContactTable + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.ContactID") + " WHERE T.ContactID IS NOT NULL AND T.Debtor IS NULL) T WHERE #TempRetCredits.ContactID=T.ContactID;";

                // Takes the debtor's accounting-side ID and GUID from GarletorPastelMappings by
                // account. The following statement tries the contact only where
                // Debtor_Pastel_InternalID is still NULL after this one.
                vSQl += " UPDATE #TempRetCredits SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (SELECT T.AccountID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.AccountID") + " WHERE T.AccountID IS NOT NULL) T WHERE #TempRetCredits.AccountID=T.AccountID;";

                vSQl += " UPDATE #TempRetCredits SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (SELECT T.ContactID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.ContactID") + " WHERE T.ContactID IS NOT NULL AND Debtor_Pastel_InternalID IS NULL) T WHERE #TempRetCredits.ContactID=T.ContactID;";

                // GROUP BY collapses duplicate temp rows per invoice and GUID before the update
                // joins back on InvoiceID.
                vSQl += " UPDATE #TempRetCredits SET Invoice_InternalGuid=T.InternalGuid FROM (SELECT T.InvoiceID,M.InternalGuid FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.InvoiceID", "T.InvoiceID") + " WHERE T.InvoiceID IS NOT NULL GROUP BY T.InvoiceID,M.InternalGuid) T WHERE #TempRetCredits.InvoiceID=T.InvoiceID;";

                // Maps the payment type to its accounting-side ID and GUID, using only mappings
                // with no CloseID. The WHERE on T.PaymentTypeID drops the mapping-only rows that
                // the FULL OUTER JOIN would add, and the reader later sends this ID as the contra
                // account.
                vSQl += " UPDATE #TempRetCredits SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (SELECT T.PaymentTypeID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T FULL OUTER JOIN GarletorPastelMappings M WITH (NOLOCK) ON (" + DatabaseHandler.DoCollateString("M.PaymentTypeID", "T.PaymentTypeID") + " AND M.CloseID IS NULL) WHERE T.PaymentTypeID IS NOT NULL) T WHERE #TempRetCredits.PaymentTypeID=T.PaymentTypeID;";

                // Existing per-transaction mappings are loaded only when reposting or when not
                // posting. On a first post Tran_Pastel_InternalID therefore stays NULL, and the
                // object's ID is sent as 0.
                if (mRePost || !mIsPost)
                {
                    vSQl += " UPDATE #TempRetCredits SET Tran_Pastel_InternalID=T.Pastel_InternalID,Tran_InternalGuid=T.InternalGuid FROM (SELECT T.TransactionID,M.Pastel_InternalID,M.InternalGuid FROM #TempRetCredits T FULL OUTER JOIN GarletorPastelMappings M WITH (NOLOCK) ON (" + DatabaseHandler.DoCollateString("M.TransactionID", "T.TransactionID") + " AND M.CloseID IS NULL) WHERE T.TransactionID IS NOT NULL) T WHERE #TempRetCredits.TransactionID=T.TransactionID;";
                }

                // Fills the accounting-side tax code for the row's tax ID; the reader uses it only
                // when the row carries tax.
                vSQl += " UPDATE #TempRetCredits SET TaxInternalCode=T.InternalCode FROM (SELECT T.Tax1_TaxID,M.InternalCode FROM #TempRetCredits T INNER JOIN GarletorPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.TaxID", "T.Tax1_TaxID") + " WHERE T.Tax1_TaxID IS NOT NULL) T WHERE #TempRetCredits.Tax1_TaxID=T.Tax1_TaxID;";

                // The original transaction counts as a deposit when it took effect after its own
                // export closed. Its close date is kept for the deposit test below.
                vSQl += " UPDATE #TempRetCredits SET OrigTranIsDeposit=T.IsDeposit,OrigTranCloseDate=T.DateClosed FROM (SELECT C.RetainedCreditSource_TransactionID,(CASE WHEN (T.DateEffective>A.DateClosed) THEN (SELECT 1) ELSE (SELECT 0) END) AS IsDeposit,A.DateClosed FROM #TempRetCredits C INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "C.RetainedCreditSource_TransactionID") + " INNER JOIN GarletorAccountingExports A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountingExportID", "T.Pastel_ExportID") + " WHERE C.RetainedCreditSource_TransactionID IS NOT NULL) T WHERE #TempRetCredits.RetainedCreditSource_TransactionID=T.RetainedCreditSource_TransactionID;";

                // Marks negative, reservation-linked rows as deposits when they took effect after
                // their own export closed.
                vSQl += " UPDATE #TempRetCredits SET IsDeposit=T.IsDeposit FROM (SELECT C.TransactionID,(CASE WHEN (T.DateEffective>A.DateClosed) THEN (SELECT 1) ELSE (SELECT 0) END) AS IsDeposit,A.DateClosed FROM #TempRetCredits C INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "C.TransactionID") + " INNER JOIN GarletorAccountingExports A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountingExportID", "T.Pastel_ExportID") + " WHERE C.TransactionID IS NOT NULL AND C.Amount < 0 AND C.ReservationID IS NOT NULL) T WHERE #TempRetCredits.TransactionID=T.TransactionID;";

                // Column order here fixes the reader's indexes. DateEffective appears twice, at 3
                // and 9, which puts DateCreated at 8, Debtor at 12, Tax1 at 22 and IsDeposit at
                // 30. Adding or moving a column shifts every index after it. The temp table is
                // dropped in the same batch that created it.
                vSQl += " SELECT TransactionID,Comments,Amount,DateEffective,PaymentTypeID,Pastel_InternalID,Debtor_Pastel_InternalID,Tran_Pastel_InternalID,DateCreated,DateEffective,ReservationID,Quantity,Debtor,ContactID,AccountID,AccountNumber,GLAccount,GLAccountDescription,InternalGuid,Invoice_InternalGuid,Tran_InternalGuid,Debtor_InternalGuid,Tax1,Tax1Perc,Tax1_TaxID," +
                    "TaxTypeID," +
                    "TaxInternalCode,InvoiceID,OrigTranCloseDate,OrigTranIsDeposit,IsDeposit FROM #TempRetCredits; DROP TABLE #TempRetCredits;";

                // The reader is nested inside the handler's using block, so it is closed before
                // the handler is disposed.
                using (IDatabase dbHandler = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    dbHandler.CreateCommand(vSQl, null);
                    dbHandler.SetCommandTimeout(0);
                    // ExecuteReader is waited on synchronously through Result, and every SQLGet
                    // call below is read the same way.
                    using (DbDataReader dataReader = dbHandler.ExecuteReader(true).Result)
                    {
                        while (dataReader.Read())
                        {
                            vPaymentObj = new JObject();
                            // A fresh JObject per row keeps each list entry separate; reusing one
                            // would leave every entry pointing at the same object.
                            vPaymentObj[GarletorSageCoreConstants.TransactionID] = dbHandler.SQLGetId(dataReader, 0).Result;
                            vPaymentObj[GarletorSageCoreConstants.Reference] = dbHandler.SQLGetString(dataReader, 1).Result;

                            // Amount is treated as tax-inclusive. With Amount 115 and Tax1 15,
                            // Exclusive becomes 100 while Total stays 115.
                            decimal vTax = dbHandler.SQLGetDecimal(dataReader, 22).Result;
                            decimal vTotal =  dbHandler.SQLGetDecimal(dataReader, 2).Result;

                            vPaymentObj[GarletorSageCoreConstants.ReportTotal] = vTotal;
                            vPaymentObj[GarletorSageCoreConstants.ReportTax] = vTax;

                            vPaymentObj[GarletorSageCoreConstants.Tax] = vTax;
                            vPaymentObj[GarletorSageCoreConstants.Exclusive] = vTotal - vTax;
                            vPaymentObj[GarletorSageCoreConstants.Total] = vTotal;

                            // With AccountingSystem 1 only Debtor takes the venue's GL deposit
                            // code. Otherwise Account, Debtor and AccountId all point at the
                            // deposit account. In both branches Debtor ends up as the deposit
                            // code, and the Comments value below relies on that.
                            if(GarletorCache.ActiveVenue.AccountingSystem == 1)
                            {
                                vPaymentObj[GarletorSageCoreConstants.Debtor] = SdlCache.ActiveVenue.PastelGLDepositCode;
                            }
                            else
                            {
                                vPaymentObj[GarletorSageCoreConstants.Account] = SdlCache.ActiveVenue.PastelGLDepositCode;
                                vPaymentObj[GarletorSageCoreConstants.Debtor] = SdlCache.ActiveVenue.PastelGLDepositCode;
                                vPaymentObj[GarletorSageCoreConstants.AccountId] = SdlCache.ActiveVenue.PastelDepositID;
                            }

                            // ReportDebtor carries the account or contact name from the temp
                            // table, kept apart from the Debtor code sent to the service.
                            vPaymentObj[GarletorSageCoreConstants.ReportDebtor] = dbHandler.SQLGetString(dataReader, 12).Result;

                            // Index 8 is DateCreated, so the posting date is the creation date and
                            // not the effective date.
                            vPaymentObj[GarletorSageCoreConstants.Date] = dbHandler.SQLGetDateTime(dataReader, 8).Result;
                            int vPaymentTypeID = dbHandler.SQLGetId(dataReader, 4).Result;
                            vPaymentObj[GarletorSageCoreConstants.PaymentTypeID] = vPaymentTypeID;

                            vPaymentObj[GarletorSageCoreConstants.ExpenseTypeID] = -1;

                            vPaymentObj[GarletorSageCoreConstants.Discount] = 0;
                            vPaymentObj[GarletorSageCoreConstants.Reconciled] = false;

                            // Index 5 is the payment type's mapped ID from the CloseID-free
                            // mapping update.
                            Int64 vContraAccountId =  dbHandler.SQLGetLongId(dataReader, 5).Result;
                            vPaymentObj[GarletorSageCoreConstants.ContraAccountId] = vContraAccountId;
                            vPaymentObj[GarletorSageCoreConstants.DateCreated] = dbHandler.SQLGetDateTime(dataReader, 8).Result;
                            vPaymentObj[GarletorSageCoreConstants.DateEffective] = dbHandler.SQLGetDateTime(dataReader, 9).Result;
                            // ResID, ContactID and AccID are stored as strings, and the
                            // Description and Comments logic below casts ResID back to int to test
                            // it.
                            vPaymentObj[GarletorSageCoreConstants.ResID] = dbHandler.SQLGetId(dataReader, 10).Result.ToString();
                            vPaymentObj[GarletorSageCoreConstants.Qty] = dataReader.GetInt16(11);
                            vPaymentObj[GarletorSageCoreConstants.ContactID] = dbHandler.SQLGetId(dataReader, 13).Result.ToString();
                            vPaymentObj[GarletorSageCoreConstants.AccID] = dbHandler.SQLGetId(dataReader, 14).Result.ToString();
                            vPaymentObj[GarletorSageCoreConstants.AccountNumber] = dbHandler.SQLGetString(dataReader, 15).Result;
                            vPaymentObj[GarletorSageCoreConstants.GLCode] = dbHandler.SQLGetString(dataReader, 16).Result;
                            // A missing GL code or description is replaced by the literal
                            // Undefined, so neither field is sent empty.
                            if (String.IsNullOrEmpty((string)vPaymentObj[GarletorSageCoreConstants.GLCode])) { vPaymentObj[GarletorSageCoreConstants.GLCode] = "Undefined"; }
                            vPaymentObj[GarletorSageCoreConstants.GLDesc] = dbHandler.SQLGetString(dataReader, 17).Result;
                            if (String.IsNullOrEmpty((string)vPaymentObj[GarletorSageCoreConstants.GLDesc])) { vPaymentObj[GarletorSageCoreConstants.GLDesc] = "Undefined"; }
                            if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                            {
                                vPaymentObj[GarletorSageCoreConstants.Description] = "Retained credit";
                            }
                            else
                            {
                                // Outside AccountingSystem 1, the description is the reservation
                                // ID when it is positive and empty otherwise.
                                vPaymentObj[GarletorSageCoreConstants.Description] =
                                    ((int)vPaymentObj[GarletorSageCoreConstants.ResID]) > 0 ? vPaymentObj[GarletorSageCoreConstants.ResID] : "";
                            }
                            // A positive reservation ID is used as a prefix: ResID 1024 gives
                            // "1024 - " followed by the Debtor value, which is the deposit code
                            // set above. Without a reservation only that code remains.
                            vPaymentObj[GarletorSageCoreConstants.Comments] = 
                                (((int)vPaymentObj[GarletorSageCoreConstants.ResID]) > 0 ? vPaymentObj[GarletorSageCoreConstants.ResID]?.ToString() + " - " : "") + 
                                vPaymentObj[GarletorSageCoreConstants.Debtor]?.ToString();

                            // Debtor mapping ID and GUID from the temp table. The rules below
                            // replace the ID in order, and a later rule can override an earlier
                            // one.
                            Int64 vCustomerId = dbHandler.SQLGetLongId(dataReader, 6).Result;
                            Guid? vCustomerGuid = dbHandler.SQLGetGuid(dataReader, 21).Result;

                            // With PostSummary on, any row with a contact is posted to the guest
                            // control customer and the debtor control GUID, even if the contact
                            // had its own mapping.
                            if (GarletorCache.ActiveVenue.PostSummary && dbHandler.SQLGetId(dataReader, 13).Result > 0)
                            {
                                vCustomerId = GarletorCache.ActiveVenue.PastelGuestControlID;
                                vCustomerGuid = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                            }
                            // When no mapped or control customer is set (zero or less), the
                            // cash-sale customer is used.
                            if (vCustomerId <= 0)
                            {
                                vCustomerId = GarletorCache.ActiveVenue.PastelCashSaleID;
                            }

                            bool vOrigTranIsDeposit = dbHandler.SQLGetId(dataReader, 29).Result == 1;

                            DateTime vOrigTranCloseDate = dbHandler.SQLGetDateTime(dataReader, 28).Result;

                            // Because && binds tighter than ||, this reads as one of two cases.
                            // Either the source transaction was a deposit, or the amount is
                            // negative and its effective date (index 9) is after the source's
                            // export close date. Either case sends the row to the deposit customer
                            // and overrides every earlier choice of ID; the GUID is not changed
                            // here.
                            if (vOrigTranIsDeposit || vTotal < decimal.Zero && dbHandler.SQLGetDateTime(dataReader, 9).Result > vOrigTranCloseDate)
                            {
                                vCustomerId = GarletorCache.ActiveVenue.PastelDepositID;
                            }

                            // An empty or missing debtor GUID is replaced by the cash-sale GUID.
                            if (GarletorCache.GuidIsNullOrEmpty(vCustomerGuid))
                            {
                                vCustomerGuid = GarletorCache.ActiveVenue.PastelCashSaleGuid;
                            }

                            vPaymentObj[GarletorSageCoreConstants.CustomerId] = vCustomerId;

                            // Index 7 is the transaction's own mapped ID, filled only when the
                            // repost/preview update ran; any value that is not positive is sent as
                            // 0.
                            Int64 vInternalId = dbHandler.SQLGetLongId(dataReader, 7).Result;
                            vPaymentObj[GarletorSageCoreConstants.ID] = vInternalId > 0 ? vInternalId : 0;

                            // Index 19 is the invoice's mapped GUID and index 20 the transaction's
                            // mapped GUID.
                            vPaymentObj[GarletorSageCoreConstants.InvoiceGuid] = dbHandler.SQLGetGuid(dataReader, 19).Result;
                            vPaymentObj[GarletorSageCoreConstants.InternalGuid] = dbHandler.SQLGetGuid(dataReader, 20).Result;

                            vPaymentObj[GarletorSageCoreConstants.TaxID] = dbHandler.SQLGetId(dataReader, 24).Result;
                            // These defaults describe a zero-rated line and are overwritten only
                            // when the row has non-zero tax.
                            vPaymentObj[GarletorSageCoreConstants.TaxPercentageNonDivided] = 0;
                            vPaymentObj[GarletorSageCoreConstants.TaxPercentage] = 0;
                            vPaymentObj[GarletorSageCoreConstants.TaxTypeId] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                            vPaymentObj[GarletorSageCoreConstants.TaxTypeCode] = SdlCache.ActiveVenue.ZeroRatedTaxCode;
                            if (vTax != decimal.Zero)
                            {
                                int vTaxTypeID = dbHandler.SQLGetId(dataReader, 25).Result;
                                vPaymentObj[GarletorSageCoreConstants.TaxPercentageNonDivided] = Convert.ToDouble(dataReader.IsDBNull(23) ? 0 : dataReader.GetDouble(23));
                                // The stored percentage is a whole number: 15 becomes 0.15 in
                                // TaxPercentage, while the undivided 15 goes to getTaxTypeID
                                // together with the row's tax type.
                                vPaymentObj[GarletorSageCoreConstants.TaxPercentage] = Convert.ToDouble(vPaymentObj[GarletorSageCoreConstants.TaxPercentageNonDivided])/ 100;
                                vPaymentObj[GarletorSageCoreConstants.TaxTypeId] = getTaxTypeID(vTaxTypeID, Convert.ToDouble(vPaymentObj[GarletorSageCoreConstants.TaxPercentageNonDivided]));
                                vPaymentObj[GarletorSageCoreConstants.TaxTypeCode] = dbHandler.SQLGetString(dataReader, 26).Result;
                            }

                            // The invoice ID, the source's close date and its deposit flag are
                            // passed along with the object.
                            vPaymentObj[GarletorSageCoreConstants.InvoiceID] = dbHandler.SQLGetId(dataReader, 27).Result;
                            vPaymentObj[GarletorSageCoreConstants.OrigTranCloseDate] = vOrigTranCloseDate;
                            vPaymentObj[GarletorSageCoreConstants.OrigTranIsDeposit] = vOrigTranIsDeposit;

                            pObjList.Add(vPaymentObj);
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", vEx);
                return false;
            }

            // Nothing in this method sets pMessage, so a full read returns true. An exception
            // returns false from the catch block with the message left empty.
            return string.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Posts each object built by the first RetainedCredits overload in list order and stops at
        /// the first failure. Objects posted before that failure stay posted and linked.
        /// </summary>
        public static bool PostRetainedCredits(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = string.Empty;
            JObject jsonResult = new JObject();

            try
            {
                foreach (JObject vObj in pObjList)
                {
                    string vRespose = string.Empty;
                    // getWebResponse fills vRespose and sends pExportID with each request. On
                    // failure the response text becomes pMessage.
                    if (!getWebResponse("CustomerAdjustment/Save", vObj, ref vRespose, pExportID, false))
                    {
                        pMessage = vRespose;
                        return false;
                    }

                    // The response must be JSON with an ID field; bad JSON or a missing ID throws
                    // and ends in the catch block.
                    jsonResult = JObject.Parse(vRespose);

                    AddLinkStruct vAddLinkStruct = initStruct();
                    vAddLinkStruct.UpdateFieldName = "Pastel_InternalID";
                    // Links the returned ID to the source transaction through the
                    // Pastel_InternalID field. Unlike the line-item overload, this link sets no
                    // CloseID.
                    vAddLinkStruct.Pastel_InternalID = (Int64)jsonResult["ID"];
                    vAddLinkStruct.TransactionID = (int)vObj["TransactionID"];
                    if (!addLink(vAddLinkStruct))
                    {
                        pMessage = @"Could not map object";
                        return false;
                    }
                }
            }
            catch (Exception vEx)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", vEx);
                return false;
            }

            // pMessage is set only on paths that have already returned false, so reaching this
            // point returns true.
            return string.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Works from pre-aggregated line items instead of SQL, and each qualifying item becomes
        /// one adjustment. When pDoPost is true, the list is posted and every transaction behind an
        /// item is linked to the returned ID. Unlike the other methods, an exception here also
        /// copies its message into pMessage.
        /// </summary>
        public static bool RetainedCredits(AccountingPostData pData, List<PastelMapping> pMappings, ref List<JObject> pObjList, out string pMessage, bool pDoPost)
        {
            int vPaymentTypeID = -1;
            pMessage = "";
            JObject jsonResult = new JObject();
            pObjList = new List<JObject>();

            try
            {
                // An item qualifies when some mapping has its GL code and payment type 31, the
                // item is not a payment, and it is either a deposit payment or the venue uses
                // AccountingSystem 1. The item conditions sit inside Any but depend only on the
                // item, so they work as a plain filter.
                List<AccountingLineItem> vRetainedCredit = pData.LineItems.Where(L => pMappings.Any(
                        M => M.GLAccount == L.GLCode &&
                        M.PaymentTypeID > 0 &&
                        M.PaymentTypeID == 31 && (L.IsDepositPayment || GarletorCache.ActiveVenue.AccountingSystem == 1) && !L.IsPayment)).ToList();
                 
                for (int i = 0; i < vRetainedCredit.Count; i++) 
                {
                    // When several mappings share a GL code, the first retained-credit mapping
                    // supplies the payment type and the contra account.
                    List<PastelMapping> vMapping = pMappings.Where(M => (M.GLAccount == vRetainedCredit[i].GLCode.ToString() && M.PaymentTypeID == 31)).ToList(); ;

                    // ToList does not return null, so the count alone decides, and an item with no
                    // matching mapping is skipped.
                    if (vMapping != null && vMapping.Count > 0)
                    {
                        vPaymentTypeID = vMapping[0].PaymentTypeID;

                        jsonResult = new JObject();

                        // getSageID looks up an existing accounting-side ID for the item's
                        // transactions in this export. A positive result means the item was
                        // already sent, and the item is left out of the list.
                        jsonResult[GarletorSageCoreConstants.ID] = getSageID(vRetainedCredit[i].TransIds.Select(T => T.TransactionID).ToList(), GarletorSageCoreConstants.TransactionID, pData.ExportID).Result;
                        if ((Int64)jsonResult[GarletorSageCoreConstants.ID] <= 0)
                        {
                            // The transaction IDs travel as a JSON string and are parsed back at
                            // the end of this method to link each one.
                            jsonResult[GarletorSageCoreConstants.TransactionIDs] =
                                ConvertJsonToString(vRetainedCredit[i].TransIds.Select(T => T.TransactionID).ToList());
                            jsonResult[GarletorSageCoreConstants.Reference] = vRetainedCredit[i].GLDescription;

                            jsonResult[GarletorSageCoreConstants.Tax] = vRetainedCredit[i].TaxAmount;
                            jsonResult[GarletorSageCoreConstants.Exclusive] = vRetainedCredit[i].Amount - vRetainedCredit[i].TaxAmount;
                            jsonResult[GarletorSageCoreConstants.Total] = vRetainedCredit[i].Amount;

                            // The posting date is the item's creation date, or the export date
                            // when DateCreated is the minimum value.
                            jsonResult[GarletorSageCoreConstants.Date] = !isDateMinValue(vRetainedCredit[i].DateCreated) ? vRetainedCredit[i].DateCreated : pData.ExportDate;

                            jsonResult[GarletorSageCoreConstants.PaymentTypeID] = vPaymentTypeID;

                            jsonResult[GarletorSageCoreConstants.ExpenseTypeID] = -1;

                            jsonResult[GarletorSageCoreConstants.Discount] = 0;
                            jsonResult[GarletorSageCoreConstants.Reconciled] = false;

                            jsonResult[GarletorSageCoreConstants.ContraAccountId] = vMapping[0].Pastel_InternalID;

                            // With AccountingSystem 1, the Reference set above is replaced by the
                            // export ID. Deposit items then go to the deposit code and deposit
                            // customer, and other items go to the debtor control account and guest
                            // control customer.
                            if(GarletorCache.ActiveVenue.AccountingSystem == 1)
                            {
                                jsonResult[GarletorSageCoreConstants.Reference] = pData.ExportID;
                                jsonResult[GarletorSageCoreConstants.Debtor] = vRetainedCredit[i].IsDepositPayment ? SdlCache.ActiveVenue.PastelGLDepositCode : SdlCache.ActiveVenue.PastelDebtorControlAccount;
                                jsonResult[GarletorSageCoreConstants.CustomerId] = vRetainedCredit[i].IsDepositPayment ? SdlCache.ActiveVenue.PastelDepositID : SdlCache.ActiveVenue.PastelGuestControlID;
                            }
                            else
                            {
                                jsonResult[GarletorSageCoreConstants.Account] = SdlCache.ActiveVenue.PastelGLDepositCode;
                                jsonResult[GarletorSageCoreConstants.Debtor] = SdlCache.ActiveVenue.PastelGLDepositCode;
                                jsonResult[GarletorSageCoreConstants.AccountId] = SdlCache.ActiveVenue.PastelDepositID;
                            }

                            // The deposit GUID and the DepositAccount below are set on every
                            // object, whatever the accounting system.
                            jsonResult[GarletorSageCoreConstants.AccountGuid] = SdlCache.ActiveVenue.PastelDepositGuid;

                            jsonResult[GarletorSageCoreConstants.GLCode] = vRetainedCredit[i].GLCode;
                            if (String.IsNullOrEmpty((string)jsonResult[GarletorSageCoreConstants.GLCode])) { jsonResult[GarletorSageCoreConstants.GLCode] = "Undefined"; }
                            jsonResult[GarletorSageCoreConstants.GLDesc] = vRetainedCredit[i].GLDescription;
                            if (String.IsNullOrEmpty((string)jsonResult[GarletorSageCoreConstants.GLDesc])) { jsonResult[GarletorSageCoreConstants.GLDesc] = "Undefined"; }
                            if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                            {
                                jsonResult[GarletorSageCoreConstants.Description] = "Retain credit";
                            }
                            else
                            {
                                jsonResult[GarletorSageCoreConstants.Description] = vRetainedCredit[i].GLCode;
                            }
                            // A new adjustment sends an empty GUID.
                            jsonResult[GarletorSageCoreConstants.InternalGuid] = Guid.Empty;

                            jsonResult[GarletorSageCoreConstants.TaxID] = vRetainedCredit[i].TaxID;
                            jsonResult[GarletorSageCoreConstants.TaxPercentageNonDivided] = 0;
                            jsonResult[GarletorSageCoreConstants.TaxPercentage] = 0;
                            jsonResult[GarletorSageCoreConstants.TaxTypeId] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                            jsonResult[GarletorSageCoreConstants.TaxTypeCode] = SdlCache.ActiveVenue.ZeroRatedTaxCode;
                            jsonResult[GarletorSageCoreConstants.DepositAccount] = SdlCache.ActiveVenue.PastelGLDepositCode;
                            // Same tax rule as the SQL path: a whole-number TaxPerc such as 15 is
                            // divided to 0.15, and the undivided value chooses the tax type.
                            if (vRetainedCredit[i].TaxAmount != decimal.Zero)
                            {
                                jsonResult[GarletorSageCoreConstants.TaxPercentageNonDivided] = vRetainedCredit[i].TaxPerc;
                                jsonResult[GarletorSageCoreConstants.TaxPercentage] = Convert.ToDouble(jsonResult[GarletorSageCoreConstants.TaxPercentageNonDivided]) / 100;
                                jsonResult[GarletorSageCoreConstants.TaxTypeId] = getTaxTypeID(vRetainedCredit[i].TaxTypeID, Convert.ToDouble(jsonResult[GarletorSageCoreConstants.TaxPercentageNonDivided]));
                                jsonResult[GarletorSageCoreConstants.TaxTypeCode] = vRetainedCredit[i].TaxTypeCode;
                            }

                            pObjList.Add(jsonResult);
                        }
                    }
                }

                // Without pDoPost, the built list is returned unposted.
                if (pDoPost)
                {
                    foreach (JObject vObj in pObjList)
                    {
                        string vRespose = string.Empty;
                        if (!getWebResponse("CustomerAdjustment/Save", vObj, ref vRespose, pData.ExportID, false))
                        {
                            pMessage = vRespose;
                            return false;
                        }

                        jsonResult = JObject.Parse(vRespose);

                        // Only objects with a non-empty TransactionIDs string are linked. That
                        // string is parsed back into the array that was serialised when the object
                        // was built.
                        if (!vObj[GarletorSageCoreConstants.TransactionIDs].IsNullOrEmpty() && !String.IsNullOrEmpty(vObj[GarletorSageCoreConstants.TransactionIDs].ToString()))
                        {
                            JArray vTransactionIDs = (JArray)ConvertStringToJson(vObj[GarletorSageCoreConstants.TransactionIDs].ToString());
                            if (!vTransactionIDs.IsNullOrEmpty())
                            {
                                bool vInvStatus = true;
                                // Every ID is tried even after a failed link, and the failure is
                                // reported only after the loop, so one bad link does not stop the
                                // others. Each link records the export ID as its CloseID.
                                for (int z = 0; z < vTransactionIDs.Count; z++)
                                {
                                    AddLinkStruct vAddLinkStruct = initStruct();
                                    vAddLinkStruct.UpdateFieldName = "Pastel_InternalID";
                                    vAddLinkStruct.Pastel_InternalID = (Int64)jsonResult["ID"];
                                    vAddLinkStruct.TransactionID = (int)vTransactionIDs[z];
                                    vAddLinkStruct.CloseID = pData.ExportID;
                                    if (!addLink(vAddLinkStruct))
                                    {
                                        vInvStatus = false;
                                    }
                                }

                                if (!vInvStatus)
                                {
                                    pMessage = @"Could not map object";
                                    return false;
                                }
                            }
                        }                        
                    }
                }
            }
            catch (Exception vEx)
            {
                pMessage = vEx.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", vEx);
                return false;
            }

            // Reaching this point means every object was saved and linked, or there was nothing to
            // post.
            return true;
        }
        #endregion RetainedCredits


    }
}
