/*
 * Reads invoice payments and deposit allocations from the database into JSON objects, and posts
 * payment objects to the accounting web service, storing each returned ID in the mapping table
 * through addLink. PaymentAllocations fills a list that the post methods send to
 * SupplierPayment/Save, CustomerReceipt/Save or Allocation/Save through getWebResponse, and for
 * each success the service's "ID" goes into a mapping keyed by TransactionID or
 * Link_TransactionID. Those mapping rows feed later queries: PaymentAllocations reads
 * Link_TransactionID mappings back as existing IDs. PaymentAllocationsNew builds deposit
 * allocation rows for one or more report periods, capping earlier periods by the amount still to
 * allocate.
 */
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common;
using System.Data;
using System.Net.Http;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Posts objects one at a time in list order and stops at the first failed call with
        /// pMessage set to the raw response text. Objects posted before the failure stay posted and
        /// mapped, so a rerun starts with part of the list already done.
        /// </summary>
        public static bool PostPayments(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            JObject response = new JObject();
            string sResponse;
            try
            {
                foreach (JObject Data in pObjList)
                {
                    sResponse = "";
                    // A supplier payment is sent only when PostSupplierPayment is present and
                    // converts to true. A missing or false flag sends a customer receipt.
                    if (!getWebResponse((Data["PostSupplierPayment"] != null && Convert.ToBoolean(Data["PostSupplierPayment"]) ? "SupplierPayment/Save" : "CustomerReceipt/Save"), Data, ref sResponse, pExportID, false))
                    {
                        pMessage = sResponse;
                        return false;
                    }
                    else
                    {
                        // A successful response must hold a numeric "ID". If it is missing, the
                        // casts below throw, and the catch turns that into a false return with an
                        // empty pMessage.
                        response = JObject.Parse(sResponse);

                        AddLinkStruct AddLink = initStruct();
                        AddLink.UpdateFieldName = "Pastel_InternalID";
                        AddLink.Pastel_InternalID = (long)response["ID"];
                        // The mapping is keyed on the payment's TransactionID, which the query in
                        // PaymentAllocations matches in its column 3 and column 15 subqueries.
                        AddLink.TransactionID = (int)Data["TransactionID"];
                        if (!addLink(AddLink))
                        {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged at Debug level for the active venue. pMessage stays
                // empty, so the caller sees false with no text.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Debug, "", ex, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores pDoPost in the shared field mIsPost before any query runs. pObjList is always
        /// replaced with a new list, so anything the caller passed in is dropped. After an
        /// exception the list keeps the rows read so far.
        /// </summary>
        public static bool PaymentAllocations(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            mIsPost = pDoPost;

            JObject retVal = new JObject();
            pObjList = new List<JObject>();

            string lQuery = "";
            try
            {
                // The accounts and contacts table names come from SdlCache at run time, so they
                // are joined into the SQL text rather than written as literals.
                string lSdContactsTableName = SdlCache.GetSharedTableName("SdContacts");
                string lSdAccountsTableName = SdlCache.GetSharedTableName("SdAccounts");
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The reader below reads columns by ordinal, so their order here must not
                    // change: 0 to 2 are the transaction, invoice and amount, and 3 to 5 are
                    // mapped IDs for the transaction, the invoice and the link. Columns 6 to 10
                    // are transaction fields, 11 is the account name or the contact's first and
                    // last name, and 12 to 15 are mapping GUIDs. Column 16 is RevenueCentreID.
                    lQuery = "SELECT " +
                            "SxInvoiceTransaction.TransactionID," +
                            "SxInvoiceTransaction.InvoiceID," +
                            "SxInvoiceTransaction.Amount," +
                            "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SxInvoiceTransaction.TransactionID)," +
                            "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID=SxInvoiceTransaction.invoiceid)," +
                            "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Link_TransactionID=SxInvoiceTransaction.TransactionID)," +
                            "SdTransactions.DateCreated," +
                            "SdTransactions.DateEffective," +
                            "SdTransactions.Comments," +
                            "SdTransactions.ReservationID," +
                            "SdTransactions.Quantity," +
                            "ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT Name FROM " + lSdAccountsTableName + " WITH (NOLOCK) WHERE " + lSdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),(CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + lSdContactsTableName + " WITH (NOLOCK) WHERE " + lSdContactsTableName + ".ContactID=SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END))," +
                            "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID IN (SELECT GC.PaymentTypeID FROM SdlGLCodes GC WITH (NOLOCK) WHERE GC.PaymentTypeID IS NOT NULL AND GC.GLAccount = (SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID)) AND SdlPastelMappings.CloseID IS NULL)," +
                            "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID=SxInvoiceTransaction.invoiceid)," +
                            "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Link_TransactionID=SxInvoiceTransaction.TransactionID)," +
                            "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SxInvoiceTransaction.TransactionID)," +
                            "RevenueCentreID " +
                        "FROM " +
                            "SxInvoiceTransaction WITH (NOLOCK) " +
                            "INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID " +
                        "WHERE " +
                            getIDString("SxInvoiceTransaction", pStartExportID, pExportID) + " AND " +
                            "IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND " +
                            "SdTransactions.PaymentTypeID IS NOT NULL AND " +
                            "SdTransactions.Pastel_ExportID>0 AND " +
                            "SdTransactions.PaymentTypeID<>" + ((int)Infrastructure.Common.PaymentTypes.PettyCash).ToString() + " AND " +
                            "SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID>0) AND " +
                            "SxInvoiceTransaction.InvoiceID IN (SELECT SdlPastelMappings.InvoiceID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID=SxInvoiceTransaction.InvoiceID)";

                    // Appends the clause built by exludeUploaded from the Link_TransactionID
                    // column and the row's transaction ID, the same key PostPaymentAllocations
                    // writes.
                    lQuery += exludeUploaded("Link_TransactionID", "SxInvoiceTransaction.TransactionID");

                    lDb.CreateCommand(lQuery);
                    lDb.SetCommandTimeout(0);

                    using (DbDataReader lDataReader = lDb.ExecuteReader().Result)
                    {
                        while (lDataReader.Read())
                        {
                            // Read payment data
                            retVal = new JObject();
                            retVal["TransactionID"] = lDb.SQLGetId(lDataReader, 0).Result;
                            retVal["InvoiceID"] = lDb.SQLGetId(lDataReader, 1).Result;
                            // Payment amounts are negated for export, so a stored -500.00 is sent
                            // as a Total of 500.00.
                            retVal["Total"] = lDb.SQLGetDecimal(lDataReader, 2).Result * -1;
                            // SourceDocumentId is the ID mapped to the payment transaction, and
                            // AllocatedToDocumentId is the ID mapped to its invoice.
                            retVal["SourceDocumentId"] = lDb.SQLGetLongId(lDataReader, 3).Result;
                            retVal["AllocatedToDocumentId"] = lDb.SQLGetLongId(lDataReader, 4).Result;
                            retVal["Discount"] = 0;
                            retVal["DateCreated"] = lDb.SQLGetDateTime(lDataReader, 6).Result;
                            retVal["DateEffective"] = lDb.SQLGetDateTime(lDataReader, 7).Result;
                            retVal["Comments"] = lDb.SQLGetString(lDataReader, 8).Result;
                            retVal["ResID"] = lDb.SQLGetId(lDataReader, 9).Result.ToString();
                            // Quantity is read with GetInt16 directly, so a column that is not
                            // smallint or holds NULL throws and ends the whole read.
                            retVal["Quantity"] = lDataReader.GetInt16(10);
                            retVal["Debtor"] = lDb.SQLGetString(lDataReader, 11).Result;
                            retVal["BankAccountGuid"] = lDb.SQLGetGuid(lDataReader, 12).Result;
                            retVal["InvoiceGuid"] = lDb.SQLGetGuid(lDataReader, 13).Result;
                            retVal["InternalGuid"] = lDb.SQLGetGuid(lDataReader, 14).Result;
                            retVal["SourceDocumentGuid"] = lDb.SQLGetGuid(lDataReader, 15).Result;

                            long lExistingPastelID = 0;
                            // Column 5 is the ID already mapped for this transaction as
                            // Link_TransactionID.
                            lExistingPastelID = lDb.SQLGetLongId(lDataReader, 5).Result;

                            // A positive existing ID is sent back as "ID". A zero or negative one
                            // becomes 0.
                            if (lExistingPastelID > 0)
                                retVal["ID"] = lExistingPastelID;
                            else
                                retVal["ID"] = 0;

                            // RevenueCentreID (ordinal 16) is passed on as PosRevenueID.
                            retVal["PosRevenueID"] = lDb.SQLGetId(lDataReader, 16).Result;

                            pObjList.Add(retVal);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Debug, "", ex, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends each object to Allocation/Save and maps the returned ID under Link_TransactionID,
        /// the key PaymentAllocations reads back in column 5. Unlike PostPayments, a failed web
        /// call does not stop the loop.
        /// </summary>
        public static bool PostPaymentAllocations(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage)
        {
            pMessage = "";
            JObject response = new JObject();


            try
            {
                foreach (JObject Data in pObjList)
                {
                    string sResponse = "";
                    // A failed call skips the object, which gets no mapping and no message, so the
                    // method can still return true.
                    if (!getWebResponse("Allocation/Save", Data, ref sResponse, pExportID, false))
                        continue;
                    response = JObject.Parse(sResponse);

                    AddLinkStruct AddLink = initStruct();
                    AddLink.UpdateFieldName = "Pastel_InternalID";
                    AddLink.Pastel_InternalID = (long)response["ID"];
                    AddLink.Link_TransactionID = (int)Data["TransactionID"];
                    // A failed mapping write stops the loop. Allocations already posted stay
                    // posted.
                    if (!addLink(AddLink))
                    {
                        pMessage = "Could not map object";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including parse or cast failures on a response, are logged, and
                // false is returned with an empty pMessage.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Debug, "", ex, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true early, leaving pObjList untouched, when the venue's accounting system is
        /// not AccountingSystemType.Pastel or there are no entries to allocate. Otherwise each
        /// entry in pDepStillToAllocate with an ExportID at or below pExportID runs its own
        /// temp-table query and adds one object per row returned.
        /// </summary>
        public static bool PaymentAllocationsNew(ref List<JObject> pObjList, List<JObject> pDepStillToAllocate, ReportAccountingType pReportAccountingType, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            if (SdlCache.ActiveVenue.AccountingSystem != (int)AccountingSystemType.Pastel)
                return true;

            if (SdlCache.ListIsNullOrEmpty(pDepStillToAllocate))
                return true;

            JObject retVal = new JObject();
            pObjList = new List<JObject>();

            string lQuery = "";

            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string lDateBetween = string.Empty;
                    string lReportTable = string.Empty;
                    string lReportDateField = string.Empty;
                    string lRepotIdField = string.Empty;
                    string lInsertBy = string.Empty;

                    // The report type picks four names: the period table, its date column, the
                    // period column on SdTransactions (lRepotIdField), and the period table's key
                    // (lInsertBy). For Export, SdTransactions.Pastel_ExportID joins
                    // SdlAccountingExports.AccountingExportID, and periods are dated by
                    // DateClosed. Any other value leaves all four empty, so the SQL text built
                    // below has no table or column names where these go.
                    switch (pReportAccountingType)
                    {
                        case ReportAccountingType.MonthEnds:
                            lReportTable = "SdlMonthEnds";
                            lReportDateField = "MonthEndDate";
                            lRepotIdField = "MonthEndID";
                            lInsertBy = "MonthEndID";
                            break;
                        case ReportAccountingType.SalesRecon:
                            lReportTable = "SdSalesRecon";
                            lReportDateField = "SalesReconDate";
                            lRepotIdField = "SalesReconID";
                            lInsertBy = "SalesReconID";
                            break;
                        case ReportAccountingType.Export:
                            lReportTable = "SdlAccountingExports";
                            lReportDateField = "DateClosed";
                            lRepotIdField = "Pastel_ExportID";
                            lInsertBy = "AccountingExportID";
                            break;
                        default:
                            break;
                    }

                    foreach (JObject Data in pDepStillToAllocate)
                    {
                        // Entries without an ExportID, for a later period than pExportID, or
                        // without an amount are skipped.
                        if (Data["ExportID"] == null)
                            continue;

                        int Id = Convert.ToInt32(Data["ExportID"]);
                        if (Id > pExportID)
                            continue;

                        if (Data["DepStillToAllocate"] == null)
                            continue;

                        decimal lDepStillToAllocate = Convert.ToDecimal(Data["DepStillToAllocate"]);
                        // A negative remaining amount skips the entry. Zero passes through, and
                        // for an earlier period the read loop then stops on its first row.
                        if (lDepStillToAllocate < 0)
                            continue;

                        // This string is joined into the query below, where E and SdTransactions
                        // are defined. It totals deposits: transactions of the row's period dated
                        // after that period's date, within the window from the latest earlier
                        // period date up to period Id's date, with the same GL account as the
                        // row's payment type, and tied to a reservation or an account.
                        string lDepSumOfMonthCurrentExport = "SELECT SUM(T2.Amount) FROM SdTransactions T2 WITH (NOLOCK) "
                            + "WHERE T2." + lRepotIdField + "=E." + lInsertBy + " AND"
                            + " (T2.DateEffective > E." + lReportDateField + ")"
                            + " AND T2.DateEffective > (SELECT TOP 1(E2." + lReportDateField + ") FROM " + lReportTable + " E2 WITH (NOLOCK) where E2." + lInsertBy + "<" + Id.ToString() + " ORDER BY E2." + lReportDateField + " DESC)"
                            + " AND T2.DateEffective <= (SELECT E2." + lReportDateField + " FROM " + lReportTable + " E2 WITH (NOLOCK) where E2." + lInsertBy + "=" + Id.ToString() + ")"
                            + " AND ((SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=T2.PaymentTypeID)=(SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID))"
                            + " AND (T2.ReservationID IS NOT NULL OR T2.AccountID IS NOT NULL)";

                        // Totals the deposits of all periods before Id that are dated after their
                        // own period's date, inside the same window and GL account. This total is
                        // what sets how much has already been used.
                        string lDepSumOfMonthEarlierExports = "SELECT SUM(T2.Amount) FROM SdTransactions T2 WITH (NOLOCK) "
                            + "WHERE T2." + lRepotIdField + "<" + Id.ToString() + " AND"
                            + " (T2.DateEffective > (SELECT E2." + lReportDateField + " FROM " + lReportTable + " E2 WITH (NOLOCK) where E2." + lInsertBy + "=T2." + lRepotIdField + "))"
                            + " AND T2.DateEffective > (SELECT TOP 1(E2." + lReportDateField + ") FROM " + lReportTable + " E2 WITH (NOLOCK) where E2." + lInsertBy + "<" + Id.ToString() + " ORDER BY E2." + lReportDateField + " DESC)"
                            + " AND T2.DateEffective <= (SELECT E2." + lReportDateField + " FROM " + lReportTable + " E2 WITH (NOLOCK) where E2." + lInsertBy + "=" + Id.ToString() + ")"
                            + " AND ((SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=T2.PaymentTypeID)=(SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID))"
                            + " AND (T2.ReservationID IS NOT NULL OR T2.AccountID IS NOT NULL)";

                        // Totals the row's own-period transactions dated on or before the period
                        // date with the same GL account, meaning the non-deposit amount for that
                        // period.
                        string lDepSumOfMonthCurrentExportFirstDepAmount = "SELECT SUM(T2.Amount) FROM SdTransactions T2 WITH (NOLOCK) "
                            + "WHERE T2." + lRepotIdField + "=E." + lInsertBy + " AND"
                            + " (T2.DateEffective <= E." + lReportDateField + ")"
                            + " AND ((SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=T2.PaymentTypeID)=(SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID))";

                        // The invariant culture keeps a dot as the decimal separator in the SQL
                        // literal, so 1234.5 becomes "1234.50" on any server locale.
                        string lDepStillToAllocateText = lDepStillToAllocate.ToString("0.00", CultureInfo.InvariantCulture);

                        // A row is labelled " (Deposit)" when it is dated after its period's date.
                        // It is labelled " (PayOut)" when it is a generated gift voucher with no
                        // uncancelled invoice link, and gets no label otherwise. AllDepAmount is
                        // the earlier-deposits total plus the amount still to allocate, and ISNULL
                        // turns a NULL total into 0: a total of -300 with 200 still to allocate
                        // gives -100. Only rows from periods before Id whose close mapping for
                        // that GL account and deposit flag exists with IsAllocated false are
                        // inserted.
                        lQuery = "CREATE TABLE #TempPayAllocate(InvoiceGuid uniqueidentifier,ExportID INT,PayType NVARCHAR(50), GLAccount NVARCHAR(250), IsDeposit BIT, InternalGuid uniqueidentifier, Amount DECIMAL(18, 2), AllDepAmount DECIMAL(18, 2)); "
                                    + "INSERT INTO #TempPayAllocate "
                                    + "SELECT (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Post_InvoiceID=SdTransactions." + lRepotIdField + "),SdTransactions." + lRepotIdField + ",(CASE WHEN (DateEffective > E." + lReportDateField
                                        + ") THEN (SELECT ' (Deposit)') ELSE CASE WHEN (SdTransactions.PaymentTypeID = " + ((int)Infrastructure.Common.PaymentTypes.GiftVoucherGenerated).ToString() + " AND ((SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(false) 
                                        + " AND SdTransactions.TransactionID=SxInvoiceTransaction.TransactionID) IS NULL)) THEN (SELECT ' (PayOut)') ELSE (SELECT '') END END),"
                                    + "(SELECT GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID),(CASE WHEN (DateEffective > E." + lReportDateField + ") THEN (SELECT 1) ELSE (SELECT 0) END),"
                                    + "(SELECT M2.InternalGuid FROM SdlPastelMappings M2 WHERE M2.GLAccount=(SELECT SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID) AND M2.CloseID IS NOT NULL AND M2.CloseID = SdTransactions." + lRepotIdField + " AND M2.IsDeposit=(CASE WHEN (DateEffective > E." + lReportDateField + ") THEN (SELECT 1) ELSE (SELECT 0) END)),"
                                    + "(CASE WHEN (DateEffective > E." + lReportDateField + ") THEN (" + lDepSumOfMonthCurrentExport + ") ELSE (" + lDepSumOfMonthCurrentExportFirstDepAmount + ") END),"
                                    + "(SELECT ISNULL((" + lDepSumOfMonthEarlierExports + "),-" + lDepStillToAllocateText + ") + " + lDepStillToAllocateText + ")"
                                    + " FROM SdTransactions WITH (NOLOCK) INNER JOIN " + lReportTable + " E WITH (NOLOCK) ON E." + lInsertBy + "=SdTransactions." + lRepotIdField + " WHERE SdTransactions." + lRepotIdField + " > 0 AND SdTransactions." + lRepotIdField + " < " + Id.ToString() + " AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SELECT M1.IsAllocated FROM SdlPastelMappings M1 WITH (NOLOCK) WHERE M1.GLAccount = (SELECT SdlGLCodes.GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID) AND M1.CloseID IS NOT NULL AND M1.CloseID = SdTransactions." + lRepotIdField + " AND M1.IsDeposit=(CASE WHEN (DateEffective > E." + lReportDateField + ") THEN (SELECT 1) ELSE (SELECT 0) END)) = " + DatabaseHandler.SQLBoolean(false) + ")"
                                    + " AND DateEffective <= (SELECT E2." + lReportDateField + " FROM " + lReportTable + " E2 WITH (NOLOCK) where E2." + lInsertBy + "=" + Id.ToString() + ")";

                        // For an earlier period, only deposit rows are kept. For the current
                        // export, deposit and non-deposit rows both stay.
                        if (Id != pExportID)
                            lQuery += " AND (DateEffective > E." + lReportDateField + ")";

                        // Grouping on every selected column removes duplicate rows, and zero
                        // amounts are dropped. Deposits come first, then rows in export order.
                        // Ordinals read below: 1 is ExportID, 2 is a label such as "GL1 (Deposit)
                        // - 12", 3 is IsDeposit, 4 is InternalGuid, 5 is Amount and 6 is
                        // AllDepAmount.
                        lQuery += "; SELECT InvoiceGuid,ExportID,ISNULL(GLAccount,'') + PayType + ' - ' + cast(ExportID as nvarchar(5)),IsDeposit,InternalGuid,Amount,AllDepAmount FROM #TempPayAllocate WHERE Amount <> 0.00 GROUP BY ExportID,PayType,IsDeposit,InvoiceGuid,GLAccount,InternalGuid,Amount,AllDepAmount ORDER BY IsDeposit DESC,ExportID; DROP TABLE #TempPayAllocate;";

                        lDb.CreateCommand(lQuery);
                        lDb.SetCommandTimeout(0);

                        // Both values start again for each entry, so the amount already used is
                        // worked out separately for every period.
                        decimal lCheckAllocatedFirst = 0;
                        bool lIsFirst = false;

                        using (DbDataReader lDataReader = lDb.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                // Only earlier periods are capped, and reading stops once nothing
                                // is left to allocate. For the current export every row is emitted
                                // at its full amount.
                                if (Id < pExportID && lDepStillToAllocate <= 0)
                                    break;

                                // Query amounts are negated, so -250.00 becomes 250.00.
                                decimal lAmount = -1 * lDb.SQLGetDecimal(lDataReader, 5).Result;

                                if (Id < pExportID)
                                {
                                    //Check if there is a first amount to allocate
                                    if (!lIsFirst)
                                    {
                                        // The already-used amount is taken from the first row
                                        // only, negated (for example -100 becomes 100), and
                                        // applies to every later row of this entry.
                                        lCheckAllocatedFirst = -1 * lDb.SQLGetDecimal(lDataReader, 6).Result;
                                        lIsFirst = true;
                                    }

                                    // While a row is smaller than the remaining already-allocated
                                    // amount, the row is treated as fully consumed and skipped.
                                    // For example, with 300 already used and rows of 100 then 250,
                                    // the 100 is skipped (leaving 200), and the 250 is reduced to 50
                                    // before it passes on to the cap check.
                                    if (lAmount <= lCheckAllocatedFirst)
                                    {
                                        lCheckAllocatedFirst -= lAmount;
                                        continue;
                                    }

                                    if (lCheckAllocatedFirst > 0)
                                    {
                                        lAmount -= lCheckAllocatedFirst;
                                        lCheckAllocatedFirst = 0;
                                    }

                                    // Caps the row at what remains: with 40 left and a row of 50,
                                    // 40 is emitted, nothing remains, and the next read ends the
                                    // loop.
                                    if (lAmount > lDepStillToAllocate)
                                        lAmount = lDepStillToAllocate;

                                    lDepStillToAllocate -= lAmount;
                                }

                                // Read payment data
                                retVal = new JObject();
                                retVal["InvoiceGuid"] = Guid.Empty;
                                // InvoiceID holds the entry's period Id, ExportID holds the
                                // current export, and Post_InvoiceID holds the row's own period.
                                retVal["InvoiceID"] = Id;
                                retVal["ExportID"] = pExportID;
                                retVal["Post_InvoiceID"] = lDb.SQLGetId(lDataReader, 1).Result;
                                retVal["XeroReference"] = lDb.SQLGetString(lDataReader, 2).Result;
                                // Total keeps the raw signed query amount, while Amount carries
                                // the negated, possibly reduced value. A raw -250 with 40 left
                                // gives a Total of -250 and an Amount of 40.
                                retVal["Total"] = lDb.SQLGetDecimal(lDataReader, 5).Result;
                                retVal["IsDeposit"] = lDb.SQLGetBoolean(lDataReader, 3).Result;
                                retVal["InternalGuid"] = lDb.SQLGetGuid(lDataReader, 4).Result;
                                retVal["Amount"] = lAmount;
                                retVal["IsAllocated"] = false;
                                pObjList.Add(retVal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and returns false. pObjList then holds the rows added
                // before the failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Debug, "", ex, false);
                return false;
            }

            return true;
        }
    }
}
