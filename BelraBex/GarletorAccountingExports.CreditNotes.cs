/*
 * Builds the credit-note export for the accounting link as JSON: one header record per credit-note
 * transaction, each with a "Lines" array. A first query reads the headers and resolves the
 * customer ID and GUID, falling back to the venue's control or cash-sale accounts. Then, for each
 * credited invoice, three more queries run on the same database handler. They read product and
 * levy lines, unallocated expense-type lines, and allocated expense-type lines, and all three feed
 * one array. The detailed flag switches between per-transaction rows and rows grouped per GL
 * account. On any exception the method logs, puts the message in pMessage and returns false.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Fills pObjList with credit-note headers and their lines for the transactions selected by
        /// the export ID range, optionally limited to one account. Returns true on success. On
        /// failure it returns false, and pObjList may then hold only some headers, or headers whose
        /// "Lines" are still empty.
        /// </summary>
        public static bool CreditNotes(bool pDoPost, ref List<JObject> pObjList, ref List<JObject> pPayObjList,
            bool pIsDetailedReport, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            // Stored in the static field mIsPost, so the value outlives this call and is shared by
            // every caller of the class.
            mIsPost = pDoPost;
            pMessage = "";
            var lLineRecord = new JObject();
            var lRecord = new JObject();
            // Both output lists are replaced, not appended to, so anything the caller passed in is
            // dropped.
            pObjList = new List<JObject>();
            pPayObjList = new List<JObject>();
            var lQuery = "";
            // Invoice IDs in read order. Index r here matches pObjList[r], because both are
            // appended in the same loop; the line queries below depend on that pairing.
            List<int> lInvoiceIDList = new List<int>();

            try
            {
                // Account and contact table names come from the cache and are spliced into the SQL
                // as {0} and {1}.
                var lTableName = GarletorCache.GetSharedTableName("SdAccounts");
                var lContactTable = GarletorCache.GetSharedTableName("SdContacts");

                // Header query, one row per credit transaction linked through
                // CreditNote_InvoiceID. Columns: 0 InvoiceID, 1 TransactionID, 2 created date, 3
                // invoice comments, 4 customer mapping ID, 5 transaction mapping ID, 6
                // ReservationID, 7 debtor name, 8 ContactID, 9 AccountID, 10 account number, 11
                // customer mapping GUID, 12 transaction mapping GUID. Column 4 takes the account's
                // mapping first and falls back to the mapping for the same reservation and
                // contact. Column 11 applies the same fallback to GUIDs.
                lQuery = string.Format("SELECT SdInvoices.InvoiceID,TransactionID,SdTransactions.DateCreated,SdInvoices.Comments," +
                                       "isnull((CASE WHEN (SdInvoices.AccountID IS NOT NULL) THEN (SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.Pastel_InternalID IS NOT NULL AND GarletorPastelMappings.AccountID=SdInvoices.AccountID) ELSE (SELECT NULL) END), " +
                                       "(CASE WHEN (SdInvoices.ReservationID IS NOT NULL AND SdInvoices.ContactID IS NOT NULL) THEN (SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ReservationID=SdInvoices.ReservationID and GarletorPastelMappings.contactid=SdInvoices.contactid) ELSE (SELECT NULL) END))," +
                                       "(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.TransactionID=SdTransactions.TransactionID)," +
                                       "SdTransactions.ReservationID," +
                                       "(CASE WHEN (SdInvoices.AccountID IS NOT NULL) THEN (SELECT {0}.Name FROM {0} WITH (NOLOCK) WHERE {0}.AccountID = SdInvoices.AccountID) ELSE CASE WHEN (SdInvoices.ContactID IS NOT NULL) THEN (SELECT(ISNULL({1}.FirstName, '') + ' ' + ISNULL({1}.LastName, '')) FROM {1} WHERE {1}.ContactID = SdInvoices.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END END)," +
                                       "SdInvoices.ContactID,SdInvoices.AccountID," +
                                       "(SELECT AccountNumber FROM {0} WITH (NOLOCK) WHERE {0}.AccountID=SdInvoices.AccountID)," +
                                       "isnull((CASE WHEN (SdInvoices.AccountID IS NOT NULL) THEN (SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.Pastel_InternalID IS NOT NULL AND GarletorPastelMappings.AccountID=SdInvoices.AccountID) ELSE (SELECT CAST(NULL AS UNIQUEIDENTIFIER)) END), " +
                                       "(CASE WHEN (SdInvoices.contactid IS NOT NULL) THEN (SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ReservationID=SdInvoices.ReservationID and GarletorPastelMappings.contactid=SdInvoices.contactid) ELSE (SELECT CAST(NULL AS UNIQUEIDENTIFIER)) END))," +
                                       "(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.TransactionID=SdTransactions.TransactionID)" +
                                       " FROM SdTransactions WITH (NOLOCK)" +
                                       " INNER JOIN SdInvoices WITH (NOLOCK) ON SdTransactions.CreditNote_InvoiceID=SdInvoices.InvoiceID " +
                                       "WHERE SdTransactions.ExpenseTypeID={2}",
                    lTableName, lContactTable,
                    ((int)ExpenseType.Credit).ToString());

                // pAccountID defaults to -1, so the account filter is added only for positive IDs.
                if (pAccountID > 0)
                    lQuery += " AND SdInvoices.AccountID=" + pAccountID;
                // Adds the condition that getIDString builds from the start and end export IDs.
                lQuery += " AND " + getIDString("SdTransactions", pStartExportID, pExportID);
                // The returned text is appended without a connector, so it must carry its own
                // leading AND (or be empty).
                lQuery += exludeUploaded("TransactionID", "SdTransactions.TransactionID", "", "");

                // One handler runs all queries in sequence. Each reader is disposed before the
                // next CreateCommand, which is why invoice IDs are first gathered into a list
                // rather than queried while the header reader is open.
                using (var lDbn = DatabaseHandler.GetDatabaseHandler())
                {
                    lDbn.CreateCommand(lQuery);
                    // The timeout is set again after every CreateCommand below, since each query
                    // gets a new command.
                    lDbn.SetCommandTimeout(0);
                    // ExecuteReader returns a task; .Result blocks until the reader is ready.
                    using (var reader = lDbn.ExecuteReader(true).Result)
                    {
                        while (reader.Read())
                        {
                            // A new object per row; reusing one would make every list entry point
                            // at the same record.
                            lRecord = new JObject();

                            // InvoiceID is stored as a string here and converted back to an int
                            // further down.
                            lRecord["InvoiceID"] = lDbn.SQLGetId(reader, 0).Result.ToString();
                            lRecord["TransactionID"] = lDbn.SQLGetId(reader, 1).Result;
                            lRecord["Date"] = lDbn.SQLGetDateTime(reader, 2).Result;
                            // DueDate always equals the creation date.
                            lRecord["DueDate"] = lRecord["Date"];
                            // Example: invoice 1024 with comment "Refund" gives "1024 / Refund"
                            // before trimName is applied.
                            lRecord["Reference"] = trimName(lRecord["InvoiceID"] + " / " + lDbn.SQLGetString(reader, 3).Result);

                            // Column 4 holds the account mapping ID, or the
                            // reservation-and-contact mapping ID when there is no account mapping.
                            var customerId = lDbn.SQLGetLongId(reader, 4).Result;
                            Guid? customerGuid = lDbn.SQLGetGuid(reader, 11).Result;

                            // With summary posting on, a credit note that has a contact (column 8
                            // > 0) goes to the venue's guest control account. This replaces any
                            // mapped ID and GUID, even a positive one.
                            if ((GarletorCache.ActiveVenue.PostSummary) && (lDbn.SQLGetId(reader, 8).Result > 0))
                            {
                                customerId = GarletorCache.ActiveVenue.PastelGuestControlID;
                                customerGuid = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                            }

                            // A still unmapped customer (ID 0 or below) falls back to the
                            // cash-sale account. ID and GUID fall back on their own, so a record
                            // can end up with a mapped ID and the cash-sale GUID.
                            if (customerId <= 0)
                                customerId = GarletorCache.ActiveVenue.PastelCashSaleID;
                            if(GarletorCache.GuidIsNullOrEmpty(customerGuid))
                                customerGuid = GarletorCache.ActiveVenue.PastelCashSaleGuid;
                            lRecord["CustomerId"] = customerId;
                            lRecord["CustomerGuid"] = customerGuid;

                            // The transaction's own mapping ID. Values of zero or below are stored
                            // as 0.
                            var lId = lDbn.SQLGetLongId(reader, 5).Result;
                            lRecord["ID"] = (lId > 0) ? lId : 0;

                            lRecord["ResID"] = lDbn.SQLGetId(reader, 6).Result.ToString();
                            lRecord["Debtor"] = lDbn.SQLGetString(reader, 7).Result;
                            // ContactID, ResID and AccID are stored as strings, not numbers.
                            lRecord["ContactID"] = lDbn.SQLGetId(reader, 8).Result.ToString();
                            lRecord["AccID"] = lDbn.SQLGetId(reader, 9).Result.ToString();
                            lRecord["AccountNumber"] = lDbn.SQLGetString(reader, 10).Result;
                            lRecord["InternalGuid"] = lDbn.SQLGetGuid(reader, 12).Result;
                            lRecord["Inclusive"] = true;

                            // Converts the string stored above back to an int. The list index then
                            // lines up with this record's position in pObjList.
                            lInvoiceIDList.Add((int)lRecord["InvoiceID"]);
                            // An empty array is put in place now and replaced once this invoice's
                            // line queries have run.
                            lRecord["Lines"] = new JArray();
                            pObjList.Add(lRecord);
                        }
                    }

                    // Runs three queries per credited invoice: product and levy lines, unallocated
                    // expense-type lines, then allocated expense-type lines. All three append to
                    // one lLines array.
                    for (int r = 0; r < lInvoiceIDList.Count; r++)
                    {
                        var lLines = new JArray();
                        // Detailed mode returns one row per transaction with its own quantity.
                        // Otherwise rows are grouped below and quantities summed.
                        lQuery = "SELECT GLAccountDescription," + ((pIsDetailedReport) ? "Quantity" : "SUM(Quantity)") + ",TaxTypeID";

                        if (pIsDetailedReport)
                        {
                            // Detailed: the mapping is looked up for the row's own product or
                            // levy. Only mappings with CloseID null count.
                            lQuery += ",(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE (" +
                                      "(GarletorPastelMappings.ProductID = GarletorGLCodes.ProductID) OR (GarletorPastelMappings.LevyID = GarletorGLCodes.LevyID)) AND GarletorPastelMappings.CloseID IS NULL" +
                                      ")";
                        }
                        else
                        {
                            // Grouped: the mapping is the first one found for any product or levy
                            // sharing this GL account, since a grouped row has no single product.
                            lQuery += ",(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE (" +
                                      "(GarletorPastelMappings.ProductID IN (SELECT G2.ProductID FROM GarletorGLCodes G2 WITH (NOLOCK) WHERE G2.GLAccount = GarletorGLCodes.GLAccount)) OR (GarletorPastelMappings.LevyID IN (SELECT G2.LevyID FROM GarletorGLCodes G2 WITH (NOLOCK) WHERE G2.GLAccount = GarletorGLCodes.GLAccount))) AND GarletorPastelMappings.CloseID IS NULL" +
                                      ")";
                        }

                        // Summary posting derives prices from summed Amount. Example: rows with
                        // amounts 115 and 230, quantities 1 and 2 and tax 15 and 30 give unit
                        // inclusive 345/3 = 115, total 345, unit exclusive (345-45)/3 = 100,
                        // exclusive 300 and tax 45.
                        if (!pIsDetailedReport && GarletorCache.ActiveVenue.PostSummary)
                        {
                            lQuery += ",(sum(Amount)/sum(Quantity)),sum(Amount),((sum(Amount)-sum(Tax1))/sum(Quantity)),(sum(Amount)-sum(Tax1)),sum(Tax1)";
                        }
                        else
                        {
                            // Otherwise prices come from UnitPrice. In grouped mode UnitPrice and
                            // Tax1 are added to the GROUP BY, so each distinct price becomes its
                            // own line.
                            lQuery += ",UnitPrice," + ((pIsDetailedReport) ? "(UnitPrice*Quantity)" : "sum(UnitPrice*Quantity)") +
                                      ",(UnitPrice-Tax1)," +
                                      ((pIsDetailedReport) ? "((UnitPrice*Quantity)-Tax1),Tax1" : "(sum(UnitPrice*Quantity)-sum(Tax1)),sum(Tax1)");
                        }

                        // Column 11 is 1 when the first product under the same GL account has a
                        // product type whose ProductTypeType is Product, and 0 otherwise. ISNULL
                        // with -1 makes a missing product compare as no match.
                        lQuery += ",Tax1Perc,GLAccount,ISNULL(CASE WHEN ISNULL((SELECT TOP 1 G.ProductID FROM GarletorGLCodes G WITH (NOLOCK) " +
                                  "WHERE G.GLAccount=GarletorGLCodes.GLAccount), -1) IN " +
                                  "(SELECT GarletorProducts.ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType=" +
                                  ((int)ProductTypes.Type.Product).ToString() + ")) THEN 1 ELSE 0 END, 0),Tax1_TaxID";

                        // Detailed-only columns 13 to 21. They shift the later revenue-centre
                        // columns from 13 to 15 up to 22 to 24.
                        if (pIsDetailedReport)
                        {
                            lQuery +=
                                String.Format(",DateCreated,DateEffective,Comments,SdTransactions.ProductID," +
                                              "(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT {0}.Name FROM {0} WITH (NOLOCK) WHERE {0}.AccountID = SdTransactions.AccountID) ELSE (SELECT ISNULL({1}.FirstName, '') + ' ' + ISNULL({1}.LastName, '') FROM {1} WHERE {1}.ContactID = SdTransactions.ContactID) END)," +
                                              "SdTransactions.ExpenseTypeID,SdTransactions.LevyID,SdTransactions.MainCategoryID,SdTransactions.MainSubCategoryID",
                                    lTableName, lContactTable);
                        }

                        // Revenue-centre mapping ID, read as AnalysisCategoryId1. Its position
                        // depends on whether the detailed columns came before it.
                        lQuery +=
                                ",(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.PosRevenueID = " +
                                GetPosRevIDString("SdTransactions") + ")";

                        // The revenue-centre ID itself, as GetPosRevIDString builds it from the
                        // transaction.
                        lQuery +=
                                ",(SELECT " + GetPosRevIDString("SdTransactions") + ")";

                        // GL account of the revenue centre, read back as RevCentre.
                        lQuery +=
                                ",(SELECT TOP 1 G2.GLAccount FROM GarletorGLCodes G2 WITH (NOLOCK) WHERE G2.PosRevenueID = " +
                                GetPosRevIDString("SdTransactions") + ")";
                        
                        // Joins GL codes by product when present, else by levy. It keeps only
                        // transactions that are not cancelled and are linked to this invoice by a
                        // link row that is not cancelled.
                        lQuery += " FROM SdTransactions WITH (NOLOCK) " +
                                  "LEFT OUTER JOIN GarletorGLCodes WITH (NOLOCK) " +
                                  "ON  (((SdTransactions.ProductID IS NOT NULL) AND (SdTransactions.ProductID=GarletorGLCodes.ProductID)) OR (SdTransactions.LevyID=GarletorGLCodes.LevyID)) " +
                                  "WHERE (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND SdTransactions.Cancel_TransactionID IS NULL " +
                                  "AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID=" +
                            lInvoiceIDList[r] + " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")";

                        // SQL Server needs every non-aggregated selected column in the GROUP BY,
                        // so Tax1Perc and TaxTypeID are listed. Terminal columns split lines
                        // further per terminal.
                        if (!pIsDetailedReport)
                        {
                            lQuery += " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription,Tax1_TaxID"; 
                            if (!GarletorCache.ActiveVenue.PostSummary)
                                lQuery += ",SdTransactions.UnitPrice,SdTransactions.Tax1";
                            lQuery += ",SdTransactions.Tax1Perc,SdTransactions.TaxTypeID,SdTransactions.POSTerminalIDs,SdTransactions.TerminalID";
                        }


                        // Reuses the handler; the header reader was disposed when its using block
                        // ended.
                        lDbn.CreateCommand(lQuery);
                        lDbn.SetCommandTimeout(0);

                        using (var reader = lDbn.ExecuteReader(true).Result)
                        {
                            while (reader.Read())
                            {
                                lLineRecord = new JObject();

                                // LineType 1 is set on every line from all three queries.
                                lLineRecord["LineType"] = 1;
                                lLineRecord["Description"] = lDbn.SQLGetString(reader, 0).Result;
                                if (string.IsNullOrEmpty(lLineRecord["Description"].ToString()))
                                    lLineRecord["Description"] = "Undefined";
                                // GetInt16 expects a 16-bit column and throws on any other type.
                                // SUM over a smallint returns int in SQL Server, so the grouped
                                // case reads it as an ID instead.
                                if (pIsDetailedReport)
                                    lLineRecord["Quantity"] = reader.IsDBNull(1) ? 0 : reader.GetInt16(1);
                                else
                                    lLineRecord["Quantity"] = lDbn.SQLGetId(reader, 1).Result;
                                // The raw tax type is kept local and turned into the exported
                                // TaxTypeId together with the percentage below.
                                var lTaxTypeId = lDbn.SQLGetId(reader, 2).Result;
                                lLineRecord["SelectionId"] = lDbn.SQLGetLongId(reader, 3).Result;
                                lLineRecord["UnitPriceInclusive"] = lDbn.SQLGetDecimal(reader, 4).Result;
                                lLineRecord["Total"] = lDbn.SQLGetDecimal(reader, 5).Result;
                                lLineRecord["UnitPriceExclusive"] = lDbn.SQLGetDecimal(reader, 6).Result;
                                lLineRecord["Exclusive"] = lDbn.SQLGetDecimal(reader, 7).Result;
                                lLineRecord["Tax"] = lDbn.SQLGetDecimal(reader, 8).Result;
                                // A null Tax1Perc becomes 0%.
                                lLineRecord["TaxPercentageNonDivided"] = Convert.ToDouble(reader.IsDBNull(9) ? 0 : reader.GetDouble(9));
                                // Example: 15 stored as a percentage gives TaxPercentage 0.15.
                                lLineRecord["TaxPercentage"] = Convert.ToDouble(lLineRecord["TaxPercentageNonDivided"]) / 100;
                                lLineRecord["TaxTypeId"] = getTaxTypeID(lTaxTypeId, Convert.ToDouble(lLineRecord["TaxPercentageNonDivided"]));
                                lLineRecord["Code"] = lDbn.SQLGetString(reader, 10).Result;
                                lLineRecord["IsCharge"] = true;
                                // Column 11 (the product-type test above) is stored under this key
                                // as a boolean.
                                lLineRecord["pIsAccom"] = Convert.ToBoolean(lDbn.SQLGetId(reader, 11).Result); 
                                lLineRecord["TaxID"] = lDbn.SQLGetId(reader, 12).Result;
                                // An empty GL account code is exported as "Undefined", just like
                                // an empty description.
                                if (string.IsNullOrEmpty(lLineRecord["Code"].ToString()))
                                    lLineRecord["Code"] = "Undefined";

                                if (pIsDetailedReport)
                                {
                                    lLineRecord["Created"] = lDbn.SQLGetDateTime(reader, 13).Result;
                                    lLineRecord["Effective"] = lDbn.SQLGetDateTime(reader, 14).Result;
                                    lLineRecord["Comments"] = lDbn.SQLGetString(reader, 15).Result;
                                    lLineRecord["ProductID"] = lDbn.SQLGetId(reader, 16).Result;
                                    lLineRecord["Debtor"] = lDbn.SQLGetString(reader, 17).Result;
                                    lLineRecord["ExpenseTypeID"] = lDbn.SQLGetId(reader, 18).Result;
                                    lLineRecord["LevyID"] = lDbn.SQLGetId(reader, 19).Result;
                                    lLineRecord["CategoryID"] = lDbn.SQLGetId(reader, 20).Result;
                                    lLineRecord["SubCategoryID"] = lDbn.SQLGetId(reader, 21).Result;
                                }

                                // Index 14 or 23 is the revenue-centre ID, depending on the
                                // detailed columns before it.
                                var lPosRevenueId = lDbn.SQLGetId(reader, pIsDetailedReport ? 23 : 14).Result;
                                // Revenue-centre fields are written only when the venue maps
                                // revenue centres and the line has a positive revenue-centre ID.
                                // Otherwise the line has no AnalysisCategoryId1, PosRevenueID or
                                // RevCentre keys.
                                if (lPosRevenueId > 0 && GarletorCache.ActiveVenue.MapRevCentres)
                                {
                                    lLineRecord["AnalysisCategoryId1"] = lDbn.SQLGetLongId(reader, pIsDetailedReport ? 22 : 13).Result.ToString();
                                    lLineRecord["PosRevenueID"] = lPosRevenueId.ToString();
                                    lLineRecord["RevCentre"] = lDbn.SQLGetString(reader, pIsDetailedReport ? 24 : 15).Result;
                                }

                                lLines.Add(lLineRecord);
                            }
                        }

                        // Second query: expense-type charges linked to this invoice through
                        // unallocated link rows. The mapping is looked up by any expense type
                        // sharing the row's GL account. Columns: 0 description, 1 quantity, 2 tax
                        // type, 3 mapping, 4 to 8 prices, 9 Tax1Perc, 10 GL account, 11 tax ID,
                        // and detailed columns 12 to 17.
                        lQuery = "SELECT GLAccountDescription," + ((pIsDetailedReport) ? "Quantity" : "SUM(Quantity)") +
                                 ",TaxTypeID,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ExpenseTypeID IN (SELECT G.ExpenseTypeID FROM GarletorGLCodes G WITH (NOLOCK) WHERE G.ExpenseTypeID IS NOT NULL AND G.GLAccount=GarletorGLCodes.GLAccount) AND GarletorPastelMappings.CloseID IS NULL)";

                        // Same price derivation as the product query, from summed Amount under
                        // summary posting and from UnitPrice otherwise.
                        if (!pIsDetailedReport && GarletorCache.ActiveVenue.PostSummary)
                        {
                            lQuery += ",(sum(Amount)/sum(Quantity)),sum(Amount),((sum(Amount)-sum(Tax1))/sum(Quantity)),(sum(Amount)-sum(Tax1)),sum(Tax1)";
                        }
                        else
                        {
                            lQuery += ",UnitPrice," + ((pIsDetailedReport) ? "(UnitPrice*Quantity)" : "sum(UnitPrice*Quantity)") +
                                      ",(UnitPrice-Tax1)," +
                                      ((pIsDetailedReport) ? "((UnitPrice*Quantity)-Tax1),Tax1" : "(sum(UnitPrice*Quantity)-sum(Tax1)),sum(Tax1)");
                        }

                        // The detailed name column prefers the account name and falls back to the
                        // contact's full name. It is read as AllocatedTo.
                        lQuery += ",Tax1Perc,GLAccount,Tax1_TaxID" + ((pIsDetailedReport) ?
                            string.Format(",DateCreated,DateEffective,Comments,SdTransactions.ProductID," +
                                          "ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT {0}.Name FROM {0} WITH (NOLOCK) WHERE {0}.AccountID = SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END), (CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM {1} WITH (NOLOCK) WHERE {1}.ContactID = SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),SdTransactions.ExpenseTypeID",
                                lTableName, lContactTable)
                            : "");
                        // Credit, payment, deposit, tender and general-adjustment types are left
                        // out, so only charge-type expenses become lines. IsAllocated false
                        // separates these from the allocation rows read next.
                        lQuery += string.Format(" FROM SdTransactions WITH (NOLOCK)" +
                                                " LEFT OUTER JOIN GarletorGLCodes WITH (NOLOCK) " +
                                                "ON SdTransactions.ExpenseTypeID=GarletorGLCodes.ExpenseTypeID " +
                                                "WHERE (SdTransactions.ExpenseTypeID IS NOT NULL) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID<>{0} AND SdTransactions.ExpenseTypeID<>{1} AND SdTransactions.ExpenseTypeID<>{2} AND SdTransactions.ExpenseTypeID<>{3} AND SdTransactions.ExpenseTypeID<>{4} " +
                                                "AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID={5} AND SxInvoiceTransaction.IsAllocated={6} AND SxInvoiceTransaction.IsCancelled = {7})",
                            ((int)ExpenseType.Credit).ToString(),
                            ((int)ExpenseType.Payment).ToString(),
                            ((int)ExpenseType.Deposit).ToString(),
                            ((int)ExpenseType.Tender).ToString(),
                            ((int)ExpenseType.GeneralAdjustment).ToString(),
                            lInvoiceIDList[r],
                            DatabaseHandler.SQLBoolean(false),
                            DatabaseHandler.SQLBoolean(false));
                        // The grouping matches the product query except for the terminal columns,
                        // which this query does not select.
                        if (!pIsDetailedReport)
                        {
                            lQuery += " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription,Tax1_TaxID";
                            if (!GarletorCache.ActiveVenue.PostSummary)
                                lQuery += ",SdTransactions.UnitPrice,SdTransactions.Tax1";
                            lQuery += ",SdTransactions.Tax1Perc,SdTransactions.TaxTypeID";
                        }

                        lDbn.CreateCommand(lQuery);
                        lDbn.SetCommandTimeout(0);

                        using (var reader = lDbn.ExecuteReader(true).Result)
                        {
                            while (reader.Read())
                            {
                                lLineRecord = new JObject();

                                // Expense-type lines use the same JSON layout as product lines.
                                // pIsAccom is always false and there are no revenue-centre fields.
                                lLineRecord["LineType"] = 1;
                                lLineRecord["Description"] = lDbn.SQLGetString(reader, 0).Result;
                                if (string.IsNullOrEmpty(lLineRecord["Description"].ToString()))
                                    lLineRecord["Description"] = "Undefined";
                                // Same smallint-versus-SUM split for the quantity as in the
                                // product query.
                                if (pIsDetailedReport)
                                    lLineRecord["Quantity"] = reader.IsDBNull(1) ? 0 : reader.GetInt16(1);
                                else
                                    lLineRecord["Quantity"] = lDbn.SQLGetId(reader, 1).Result;
                                int lTaxTypeId = lDbn.SQLGetId(reader, 2).Result;
                                lLineRecord["SelectionId"] = lDbn.SQLGetLongId(reader, 3).Result;
                                lLineRecord["UnitPriceInclusive"] = lDbn.SQLGetDecimal(reader, 4).Result;
                                lLineRecord["Total"] = lDbn.SQLGetDecimal(reader, 5).Result;
                                lLineRecord["UnitPriceExclusive"] = lDbn.SQLGetDecimal(reader, 6).Result;
                                lLineRecord["Exclusive"] = lDbn.SQLGetDecimal(reader, 7).Result;
                                lLineRecord["Tax"] = lDbn.SQLGetDecimal(reader, 8).Result;
                                lLineRecord["TaxPercentageNonDivided"] = Convert.ToDouble(reader.IsDBNull(9) ? 0 : reader.GetDouble(9));
                                lLineRecord["TaxPercentage"] = Convert.ToDouble(lLineRecord["TaxPercentageNonDivided"]) / 100;
                                lLineRecord["TaxTypeId"] = getTaxTypeID(lTaxTypeId, Convert.ToDouble(lLineRecord["TaxPercentageNonDivided"]));
                                lLineRecord["Code"] = lDbn.SQLGetString(reader, 10).Result;
                                lLineRecord["IsCharge"] = true;
                                lLineRecord["pIsAccom"] = false;
                                // Column 11 here because this query has no product-type column
                                // before the tax ID.
                                lLineRecord["TaxID"] = lDbn.SQLGetId(reader, 11).Result;
                                if (string.IsNullOrEmpty(lLineRecord["Code"].ToString()))
                                    lLineRecord["Code"] = "Undefined";

                                // Detailed extras start at index 12, one earlier than in the
                                // product query, for the same reason.
                                if (pIsDetailedReport)
                                {
                                    lLineRecord["Created"] = lDbn.SQLGetDateTime(reader, 12).Result;
                                    lLineRecord["Effective"] = lDbn.SQLGetDateTime(reader, 13).Result;
                                    lLineRecord["Comments"] = lDbn.SQLGetString(reader, 14).Result;
                                    lLineRecord["ProductID"] = lDbn.SQLGetId(reader, 15).Result;
                                    lLineRecord["AllocatedTo"] = lDbn.SQLGetString(reader, 16).Result;
                                    lLineRecord["ExpenseTypeID"] = lDbn.SQLGetId(reader, 17).Result;
                                }
                                lLines.Add(lLineRecord);
                            }
                        }

                        //Allocations
                        lQuery = "SELECT GLAccountDescription,TaxTypeID,(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.ExpenseTypeID IN (SELECT GC.ExpenseTypeID FROM GarletorGLCodes GC WITH (NOLOCK) WHERE GC.ExpenseTypeID IS NOT NULL AND GC.GLAccount = (SELECT GLAccount FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID)) AND GarletorPastelMappings.CloseID IS NULL)";
                        // Allocated rows take their amount from the link row and split out the tax
                        // as Amount*p/(100+p). Example: amount 115 at 15% gives tax 115*15/115 =
                        // 15 and exclusive 100. Tax1Perc is cast to decimal(12,2) first.
                        lQuery += ",SxInvoiceTransaction.Amount,(SxInvoiceTransaction.Amount-(SxInvoiceTransaction.Amount*(cast(Tax1Perc as decimal(12,2))/(100+cast(Tax1Perc as decimal(12,2)))))),(SxInvoiceTransaction.Amount*(cast(Tax1Perc as decimal(12,2))/(100+cast(Tax1Perc as decimal(12,2)))))";
                        // The detail columns are always selected here, with the creation date
                        // taken from the link row. They are read only in detailed mode. The link
                        // row is matched to this invoice twice: once in the IN subquery and again
                        // directly on the joined row.
                        lQuery +=
                                string.Format(",Tax1Perc,GLAccount,Tax1_TaxID," +
                                "SxInvoiceTransaction.DateCreated," +
                                "DateEffective,Comments,SdTransactions.ProductID," +
                                "ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT {0}.Name FROM {0} WITH (NOLOCK) WHERE {0}.AccountID = SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END), (CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM {1} WITH (NOLOCK) WHERE {1}.ContactID = SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),SdTransactions.ExpenseTypeID" +
                                " FROM SxInvoiceTransaction WITH (NOLOCK) " +
                                "INNER JOIN SdTransactions WITH (NOLOCK) " +
                                "ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID " +
                                "LEFT OUTER JOIN GarletorGLCodes WITH (NOLOCK) " +
                                "ON SdTransactions.ExpenseTypeID=GarletorGLCodes.ExpenseTypeID " +
                                "WHERE (SdTransactions.ExpenseTypeID IS NOT NULL) " +
                                "AND SdTransactions.Cancel_TransactionID IS NULL " +
                                "AND SdTransactions.ExpenseTypeID<>{2} " +
                                "AND SdTransactions.ExpenseTypeID<>{3} " +
                                "AND SdTransactions.ExpenseTypeID<>{4} " +
                                "AND SdTransactions.ExpenseTypeID<>{5} " +
                                "AND SdTransactions.ExpenseTypeID<>{6} " +
                                "AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) " +
                                "WHERE SxInvoiceTransaction.InvoiceID={7} " +
                                "AND SxInvoiceTransaction.IsAllocated={8} " +
                                " AND SxInvoiceTransaction.IsCancelled = {9}) " +
                                "AND SxInvoiceTransaction.InvoiceID={7} " +
                                "AND SxInvoiceTransaction.IsAllocated={8} " +
                                "AND SxInvoiceTransaction.IsCancelled = {9}",
                            lTableName,
                            lContactTable,
                            ((int)ExpenseType.Credit).ToString(),
                            ((int)ExpenseType.Payment).ToString(),
                            ((int)ExpenseType.Deposit).ToString(),
                            ((int)ExpenseType.Tender).ToString(),
                            ((int)ExpenseType.GeneralAdjustment).ToString(),
                            lInvoiceIDList[r],
                            DatabaseHandler.SQLBoolean(true),
                            DatabaseHandler.SQLBoolean(false));

                        lDbn.CreateCommand(lQuery);
                        lDbn.SetCommandTimeout(0);

                        using (var reader = lDbn.ExecuteReader(true).Result)
                        {
                            while (reader.Read())
                            {
                                lLineRecord = new JObject();

                                lLineRecord["LineType"] = 1;
                                lLineRecord["Description"] = lDbn.SQLGetString(reader, 0).Result;
                                if (string.IsNullOrEmpty(lLineRecord["Description"].ToString()))
                                    lLineRecord["Description"] = "Undefined";
                                // Each allocation is exported as one unit, so Total equals the
                                // unit inclusive amount and Exclusive equals the unit exclusive
                                // amount.
                                lLineRecord["Quantity"] = 1;
                                int lTaxTypeId = lDbn.SQLGetId(reader, 1).Result;
                                lLineRecord["SelectionId"] = lDbn.SQLGetLongId(reader, 2).Result;
                                lLineRecord["UnitPriceInclusive"] = lDbn.SQLGetDecimal(reader, 3).Result;
                                lLineRecord["Total"] = lLineRecord["UnitPriceInclusive"];
                                lLineRecord["UnitPriceExclusive"] = lDbn.SQLGetDecimal(reader, 4).Result;
                                lLineRecord["Exclusive"] = lLineRecord["UnitPriceExclusive"];
                                lLineRecord["Tax"] = lDbn.SQLGetDecimal(reader, 5).Result;
                                // Column 6 is Tax1Perc here; the amount columns come before it,
                                // shifting the indexes from the other queries.
                                lLineRecord["TaxPercentageNonDivided"] = Convert.ToDouble(reader.IsDBNull(6) ? 0 : reader.GetDouble(6));
                                lLineRecord["TaxPercentage"] = Convert.ToDouble(lLineRecord["TaxPercentageNonDivided"]) / 100;
                                lLineRecord["TaxTypeId"] = getTaxTypeID(lTaxTypeId, Convert.ToDouble(lLineRecord["TaxPercentageNonDivided"]));
                                lLineRecord["Code"] = lDbn.SQLGetString(reader, 7).Result;
                                lLineRecord["IsCharge"] = true;
                                lLineRecord["pIsAccom"] = false;
                                lLineRecord["TaxID"] = lDbn.SQLGetId(reader, 8).Result;
                                if (string.IsNullOrEmpty(lLineRecord["Code"].ToString()))
                                    lLineRecord["Code"] = "Undefined";

                                // Read only in detailed mode, even though the query always returns
                                // these columns.
                                if (pIsDetailedReport)
                                {
                                    lLineRecord["Created"] = lDbn.SQLGetDateTime(reader, 9).Result;
                                    lLineRecord["Effective"] = lDbn.SQLGetDateTime(reader, 10).Result;
                                    lLineRecord["Comments"] = lDbn.SQLGetString(reader, 11).Result;
                                    lLineRecord["ProductID"] = lDbn.SQLGetId(reader, 12).Result;
                                    lLineRecord["AllocatedTo"] = lDbn.SQLGetString(reader, 13).Result;
                                    lLineRecord["ExpenseTypeID"] = lDbn.SQLGetId(reader, 14).Result;
                                }
                               lLines.Add(lLineRecord);
                            }
                        }
                        // Replaces the empty array on the matching header. An invoice with no
                        // qualifying rows keeps an empty "Lines" array.
                        pObjList[r]["Lines"] = lLines;
                    }
                }
            }
            catch (Exception lEx)
            {
                // Only the exception message reaches the caller; the full exception goes to the
                // venue's export log.
                pMessage = lEx.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Export, "", lEx);
                return false;
            }
            // Success, with every header record's lines filled in.
            return true;
        }
    }
}
