/*
 * Posts tax invoices to a remote accounting endpoint and records the returned IDs, builds the SQL
 * that stages invoice transactions into #TempInvoices for export, and keeps a product's GL code
 * rows in step with its category and subcategory GL codes. PostTaxInvoices rewrites each invoice's
 * lines, sends it, and links the returned ID back to the invoice, stopping at the first failure.
 * getTaxInvoicesSelectSTR returns a chain of CTEs followed by one INSERT … SELECT, whose column
 * lists change with the detailed flag and the venue's PostSummary setting. The product mapping
 * methods only act when the active venue maps by category, and they do their deletes and inserts
 * inside one database transaction.
 */
namespace BelraBex {
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Threading.Tasks;

    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;

    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;

    using Logging;

    using Newtonsoft.Json.Linq;



    public partial class SdlAccountingExports {
        /// <summary>
        /// Returns true only when every invoice with lines was saved and linked. On a failed save
        /// pMessage gets the response text, and on a failed link it gets "Could not map object".
        /// Invoices sent before a failure stay sent. An exception is logged and returns false with
        /// pMessage left empty.
        /// </summary>
        public static bool PostTaxInvoices(List<JObject> pObjList, int pExportID, out string pMessage) {
            pMessage = "";
            JObject result = new JObject();
            try {
                foreach (var pObj in pObjList) {
                    // Invoices with an empty Lines array are skipped without a request. If the
                    // Lines key is missing, reading Count throws, and the catch below ends the
                    // whole run.
                    if (((JArray)pObj["Lines"]).Count > 0) {
                        var pJson = "";
                        // The invoice's lines are rewritten in place before sending. pJson is
                        // filled by reference; on failure its text becomes the caller's message.
                        var success = getWebResponse("TaxInvoice/Save", fixSageQTYBug(pObj), ref pJson, pExportID);
                        if (!success) {
                            pMessage = pJson;
                            return false;
                        }
                        // The response must parse as JSON with a numeric ID. That ID is linked to
                        // the invoice's InvoiceID, and UpdateFieldName tells addLink which link
                        // field is being set.
                        result = JObject.Parse(pJson);
                        AddLinkStruct AddLink = initStruct();
                        AddLink.UpdateFieldName = "Pastel_InternalID";
                        AddLink.Pastel_InternalID = (long)result["ID"];
                        AddLink.InvoiceID = (int)pObj["InvoiceID"];
                        if (!addLink(AddLink)) {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                }
            } catch (Exception errmsg) {
                // Parse failures and cast failures of the response or of invoice fields end up
                // here, logged under the export log type for the active venue.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Export, "", errmsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one SQL batch: the CTEs Transactions, MatchCandidates, BaseResult and CanFees,
        /// then an INSERT into #TempInvoices, so that temp table must already exist in the session.
        /// Invoices are chosen by export range through getIDString. Already uploaded ones are
        /// filtered by exludeUploaded, and a pAccountID above zero limits the batch to one account.
        /// </summary>
        private static string getTaxInvoicesSelectSTR(bool pIsDetailedReport, int pStartExportID, int pExportID, int pAccountID, bool includeRetainedCredits, string pGLCodeJoin, string pTranSelectSTR) {
            // When includeRetainedCredits is set, payments of type 31 with no reservation or a
            // negative amount are also admitted, but only if they took effect on or before the
            // close date of the invoice's own export. Otherwise the extra OR is empty.
            var paymentFilter = includeRetainedCredits ? " OR ((T.PaymentTypeID IS NOT NULL) AND (((T.PaymentTypeID=31) AND (T.ReservationID IS NULL OR T.Amount<0) AND (T.DateEffective<=(SELECT E.DateClosed FROM SdlAccountingExports E WITH (NOLOCK) WHERE E.AccountingExportID=I.Pastel_ExportID)))))" : "";
            // IsRefundCandidate is 1 for negative type 31 payments and for payments whose type is
            // not flagged ShowRefund. MatchCandidates maps null contact and account to -1 so
            // equality joins still match them. For ProductID 3 rows, BaseResult keeps the row's
            // own Cancellation_TransactionID when one is set. Otherwise the NOT EXISTS keeps only
            // the lowest candidate TransactionID sharing the reservation, contact and account.
            // CanFees sets OrigTranIsDeposit to 1 when that date is later than the export's
            // DateClosed.
            string cStr = $@"
						;WITH RefundablePaymentTypes AS (SELECT PaymentTypeID  
																FROM SdlPaymentTypes WITH (NOLOCK)
																WHERE ShowRefund = 1)
						,Transactions AS (
											SELECT I.InvoiceID
												,I.DateCreated AS Invoice_DateCreated
												,I.IssueDate
												,I.Comments
												,I.ReservationID
												,I.ContactID
												,I.AccountID
												,I.Pastel_ExportID
												,T.Quantity
												,T.TaxTypeID
												,T.UnitPrice
												,(T.Tax1)
												,(X.Amount) AS InvoicedAmount
												,T.Tax1Perc
												,T.Tax1_TaxID
												,X.IsAllocated
												,T.ReturnedDate
												,CASE 
														WHEN T.PaymentTypeID = 31 AND T.Amount < 0 THEN 1
														WHEN T.PaymentTypeID IS NOT NULL AND R.PaymentTypeID IS NULL THEN 1
														ELSE 0
												 END AS IsRefundCandidate
												,Cancellation_TransactionID
												,X.DateCreated AS DateInvoiced
												,T.DateCreated
												,T.DateEffective
												,T.ProductID
												,T.ExpenseTypeID
												,T.PaymentTypeID
												,T.TransactionID
												,T.BankDate
												,T.LevyID
												,T.MainCategoryID
												,T.MainSubCategoryID
												,T.RevenueCentreID
												,T.TerminalID
												,T.POSTerminalIDs
												,T.Amount
											FROM SdInvoices I WITH (NOLOCK)
											INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.InvoiceID = I.InvoiceID
											INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = X.TransactionID
											LEFT JOIN RefundablePaymentTypes R WITH (NOLOCK) ON R.PaymentTypeID = T.PaymentTypeID
											WHERE {getIDString("I", pStartExportID, pExportID)}
											{exludeUploaded("InvoiceID", "I.InvoiceID", "", "")}
											{(pAccountID > 0 ? " AND I.AccountID=" + pAccountID.ToString() : "")}
											AND I.Pastel_ExportID>1
											AND ((T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)
											OR
											((T.ExpenseTypeID IS NOT NULL)
											AND T.ExpenseTypeID<>24
											AND T.ExpenseTypeID<>17 AND T.ExpenseTypeID<>18
											AND T.ExpenseTypeID<>19 AND T.ExpenseTypeID<>6
											AND X.IsAllocated = {DatabaseHandler.SQLBoolean(false)})
											OR
											((T.ExpenseTypeID IS NOT NULL)
											AND T.ExpenseTypeID<>24
											AND T.ExpenseTypeID<>17 AND T.ExpenseTypeID<>18
											AND T.ExpenseTypeID<>19 AND T.ExpenseTypeID<>6
											AND X.IsAllocated = {DatabaseHandler.SQLBoolean(true)} AND X.Pastel_ExportID = I.Pastel_ExportID)
											{paymentFilter}
											) AND T.Cancel_TransactionID IS NULL AND X.IsCancelled={DatabaseHandler.SQLBoolean(false)}
						)
						,MatchCandidates AS (
						SELECT DISTINCT
										ReservationID,
										ISNULL(ContactID, -1) AS ContactID,
										ISNULL(AccountID, -1) AS AccountID,
										TransactionID,
										Pastel_ExportID,
										DateEffective
								FROM Transactions WITH (NOLOCK)
								WHERE IsRefundCandidate = {DatabaseHandler.SQLBoolean(true)} AND Pastel_ExportID <= {pExportID}
						)
						, BaseResult AS (
										SELECT 
										(
											CASE 
													WHEN RT.Cancellation_TransactionID IS NOT NULL THEN RT.Cancellation_TransactionID 
													WHEN (NOT EXISTS (
											SELECT 1 
											FROM MatchCandidates MC2
											WHERE MC2.ReservationID = MC.ReservationID
											AND MC2.ContactID = MC.ContactID
											AND MC2.AccountID = MC.AccountID
											AND MC2.TransactionID < MC.TransactionID
											AND MC2.Pastel_ExportID <= {pExportID}
											)) THEN MC.TransactionID 
											END
										) AS Cancellation_TransactionID
										,RT.TransactionID
										,RT.Pastel_ExportID
										,ISNULL(MC.DateEffective, CT.DateEffective) AS DateEffective
										FROM Transactions RT  WITH (NOLOCK)
										LEFT JOIN MatchCandidates MC WITH (NOLOCK)
																		ON MC.ReservationID = RT.ReservationID
																		AND MC.ContactID = ISNULL(RT.ContactID, -1)
																		AND MC.AccountID = ISNULL(RT.AccountID, -1)
																		AND MC.Pastel_ExportID <= {pExportID}
										LEFT JOIN SdTransactions CT WITH (NOLOCK) ON CT.TransactionID=RT.Cancellation_TransactionID
										WHERE RT.ProductID=3 AND RT.Pastel_ExportID <= {pExportID} AND RT.Pastel_ExportID > 1
						)
						, CanFees AS (
							SELECT 
							T.TransactionID
							,(CASE WHEN (T.DateEffective > A.DateClosed) THEN 1 ELSE 0 END) AS OrigTranIsDeposit
							FROM BaseResult T
							CROSS APPLY (SELECT DateClosed FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=T.Pastel_ExportID) A
						)
					";

            // This column list must stay aligned, position by position, with the SELECT list built
            // below. There are 26 fixed columns, plus 17 more when pIsDetailedReport is set. The
            // detailed PosRevenueID column is filled from T.RevenueCentreID.
            cStr = cStr + " INSERT INTO #TempInvoices ( InvoiceID,Invoice_DateCreated,IssueDate,Invoice_Comments,ReservationID,Invoice_ContactID,Invoice_AccountID,Pastel_ExportID,GLAccountDescription,Quantity,TaxTypeID,UnitPrice,total,unitexclusive,totalexclusive,tax,Amount,AmountExcl,TaxAmount,Tax1Perc,GLAccount,IsAccom,Tax1_TaxID,IsAllocated,ReturnedDate,OrigTranIsDeposit";

            if (pIsDetailedReport) {
                cStr += ",DateInvoiced,DateCreated,DateEffective,Tran_Comments,ProductID,Tran_AccountID,Tran_ContactID,ExpenseTypeID,PaymentTypeID,TransactionID,BankDate,LevyID,MainCategoryID,MainSubCategoryID,PosRevenueID,TerminalID,POSTerminalIDs";
            }
            cStr += ")";
            // The GL description, and later the GL account, is the first non-null match by
            // product, then expense type, then levy, then payment type. In summary mode,
            // quantities are summed per group.
            cStr = cStr + " SELECT T.InvoiceID,Invoice_DateCreated,T.IssueDate,T.Comments,T.ReservationID,T.ContactID,T.AccountID,T.Pastel_ExportID,COALESCE(G1.GLAccountDescription,G2.GLAccountDescription,G3.GLAccountDescription,G4.GLAccountDescription)," + (pIsDetailedReport ? "T.Quantity" : "SUM(T.Quantity) AS Quantity") + ",T.TaxTypeID";
            // With PostSummary, unit prices are derived from summed amounts. For example, amounts
            // 100 and 50 over quantities 1 and 2 give a unit price of 150/3 = 50, and an exclusive
            // unit price of (150 − total tax)/3.
            if (!pIsDetailedReport && SdlCache.ActiveVenue.PostSummary) {
                cStr += ",(sum(T.Amount)/sum(T.Quantity)),sum(T.Amount),((sum(T.Amount)-sum(Tax1))/sum(T.Quantity)),(sum(T.Amount)-sum(T.Tax1)),sum(T.Tax1)";
            } else {
                // Otherwise the stored unit price is used. For example, 20 × 3 gives a total of
                // 60, and the exclusive total is 60 minus Tax1. The exclusive unit price subtracts
                // the row's Tax1 from UnitPrice.
                cStr = cStr + ",T.UnitPrice," +
                       (pIsDetailedReport ? "(T.UnitPrice*T.Quantity)" : "sum(T.UnitPrice*T.Quantity)") + " AS total,(T.UnitPrice-T.Tax1)," +
                       (pIsDetailedReport ? "((T.UnitPrice*T.Quantity)-T.Tax1),T.Tax1" : "(sum(T.UnitPrice*T.Quantity)-sum(T.Tax1)),sum(T.Tax1)");
            }
            // Amount, AmountExcl and TaxAmount treat the invoiced amount as tax-inclusive, with
            // tax = amount × p/(100+p). For example, 115 at 15% gives 115 × 15/115 = 15 tax and
            // 100 exclusive. The decimal cast keeps fractional percentages.
            if (!pIsDetailedReport) {
                cStr += ",sum(InvoicedAmount),(sum(InvoicedAmount)-(sum(InvoicedAmount)*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))),(sum(InvoicedAmount)*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))";
            } else {
                cStr += ",InvoicedAmount,(InvoicedAmount-(InvoicedAmount*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))),(InvoicedAmount*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))";
            }
            // The third value fills IsAccom, which is always written as 0 here.
            cStr += ",T.Tax1Perc,COALESCE(G1.GLAccount,G2.GLAccount,G3.GLAccount,G4.GLAccount),(SELECT 0)";
            cStr += ",T.Tax1_TaxID,T.IsAllocated";
            // Transactions that are not in CanFees, meaning anything but the ProductID 3 rows of
            // BaseResult, get 0.
            cStr += ",T.ReturnedDate,ISNULL(B.OrigTranIsDeposit,0) AS OrigTranIsDeposit";
            if (pIsDetailedReport) {
                cStr += ",T.DateInvoiced,T.DateCreated,T.DateEffective,T.Comments,T.ProductID,T.AccountID,T.ContactID,T.ExpenseTypeID,T.PaymentTypeID,T.TransactionID,T.BankDate,T.LevyID,T.MainCategoryID,T.MainSubCategoryID,T.RevenueCentreID,T.TerminalID,T.POSTerminalIDs";
            }
            // Each GL join matches only when its own ID is present. The CanFees join is on
            // TransactionID.
            cStr += " FROM Transactions T WITH (NOLOCK) LEFT JOIN SdlGLCodes G1 WITH (NOLOCK) ON (T.ProductID IS NOT NULL AND T.ProductID = G1.ProductID) LEFT JOIN SdlGLCodes G2 WITH (NOLOCK) ON (T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID = G2.ExpenseTypeID) LEFT JOIN SdlGLCodes G3 WITH (NOLOCK) ON (T.LevyID IS NOT NULL AND T.LevyID = G3.LevyID) LEFT JOIN SdlGLCodes G4 WITH (NOLOCK) ON (T.PaymentTypeID IS NOT NULL AND T.PaymentTypeID = G4.PaymentTypeID) LEFT JOIN CanFees B WITH (NOLOCK) ON B.TransactionID=T.TransactionID";

            // Summary grouping must list every bare column in the SELECT. UnitPrice and Tax1 are
            // selected bare only without PostSummary, so only then do they join the key. Rows that
            // differ in InvoicedAmount, terminal fields or OrigTranIsDeposit stay separate.
            if (!pIsDetailedReport) {
                cStr += " GROUP BY T.InvoiceID,Invoice_DateCreated,T.IssueDate,T.Comments,T.AccountID,T.ReservationID,T.ContactID,T.Pastel_ExportID,COALESCE(G1.GLAccount,G2.GLAccount,G3.GLAccount,G4.GLAccount),COALESCE(G1.GLAccountDescription,G2.GLAccountDescription,G3.GLAccountDescription,G4.GLAccountDescription),T.Tax1_TaxID";
                if (!SdlCache.ActiveVenue.PostSummary) {
                    cStr += ",T.UnitPrice,T.Tax1";
                }
                cStr += ",T.Tax1Perc,T.TaxTypeID,InvoicedAmount,T.IsAllocated,T.ReturnedDate,T.POSTerminalIDs,T.TerminalID,B.OrigTranIsDeposit";
            }
            cStr += ";";

            return cStr;
        }

        /// <summary>
        /// Returns a SQL expression for the terminal's RevGroup. A TerminalID of 'POSAdmin' looks
        /// up POSTerminalIDs instead. The alias is inserted as given, and the default refers to
        /// SdTransactions by table name.
        /// </summary>
        public static string GetPosRevIDString(string pTransTableAlias = "SdTransactions") {
            return $@"((CASE WHEN ({pTransTableAlias}.TerminalID <> 'POSAdmin') THEN (SELECT RevGroup FROM SdPOSTerminals PTS WITH (NOLOCK) WHERE PTS.TerminalNo = {pTransTableAlias}.TerminalID) ELSE (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = {pTransTableAlias}.POSTerminalIDs) END))";
        }

        /// <summary>
        /// Does nothing unless the venue maps by category. For a new product, or an old one without
        /// a positive type, it maps only when the new type is positive, passing -1 as the old IDs
        /// so the old lookups are skipped. Otherwise it maps only when the type or subcategory
        /// changed.
        /// </summary>
        public static async Task DoProductMapping(SdhProductModel pProduct, SdhProductModel pOldProduct) {
            if (!SdlCache.ActiveVenue.MapByCategory) {
                return;
            }
            if (pOldProduct == null || pOldProduct.ProductTypeID <= 0) {
                if (pProduct.ProductTypeID > 0) {
                    await DoProductMapping(pProduct, pProduct.ProductTypeID, -1, pProduct.SubCategoryID, -1);
                }
                return;
            }
            if ((pOldProduct.ProductTypeID != pProduct.ProductTypeID || pOldProduct.SubCategoryID != pProduct.SubCategoryID)) {
                await DoProductMapping(pProduct, pProduct.ProductTypeID, pOldProduct.ProductTypeID, pProduct.SubCategoryID, pOldProduct.SubCategoryID);
            }
        }

        /// <summary>
        /// Loads the GL codes that have no PosRevenueID and takes the first match for the product,
        /// the new and old category, and the new and old subcategory. Old IDs of zero or less skip
        /// the lookup. Any failure, including the rethrow after rollback, is logged and not passed
        /// to the caller.
        /// </summary>
        public static async Task DoProductMapping(SdhProductModel pProduct, int pNewCategoryID, int pOldCategoryID, int pNewSubCategoryID, int pOldSubCategoryID) {
            try {
                var allGLCodes = await SdlGLCode.loadall(@" WHERE PosRevenueID IS NULL");
                var prodGlAccount = allGLCodes.Find(C => C.ProductID == pProduct.ProductID);
                var newCatGlAccount = allGLCodes.Find(C => C.CategoryID == pNewCategoryID);
                var oldCatGlAccount = pOldCategoryID <= 0 ? null : allGLCodes.Find(C => C.CategoryID == pOldCategoryID);
				var newSubCatGlAccount = allGLCodes.Find(C => C.SubCategoryID == pNewSubCategoryID);
				var oldSubCatGlAccount = pOldSubCategoryID <= 0 ? null : allGLCodes.Find(C => C.SubCategoryID == pOldSubCategoryID);

                // Stops early when none of the four codes carries an account. It also stops when
                // old and new category codes and old and new subcategory codes all exist with
                // equal accounts, for example both subcategories on one account and both
                // categories on another.
                if (((newCatGlAccount == null || string.IsNullOrEmpty(newCatGlAccount.GLAccount)) && (oldCatGlAccount == null || string.IsNullOrEmpty(oldCatGlAccount.GLAccount))
						&& (newSubCatGlAccount == null || string.IsNullOrEmpty(newSubCatGlAccount.GLAccount)) && (oldSubCatGlAccount == null || string.IsNullOrEmpty(oldSubCatGlAccount.GLAccount)))
                     || ((oldSubCatGlAccount != null && newSubCatGlAccount != null && oldSubCatGlAccount.GLAccount == newSubCatGlAccount.GLAccount) && (oldCatGlAccount != null && newCatGlAccount != null && oldCatGlAccount.GLAccount == newCatGlAccount.GLAccount))) {
                    return;
                }

                string cMessage;
                var mappings = GetMapping(out cMessage);

                DbTransaction trans = null;
                using (var DB = DatabaseHandler.GetDatabaseHandler()) {

                    try {
                        // The transaction makes the deletes and inserts in updateProdGlCode commit
                        // or roll back together.
                        trans = await DB.BeginTransaction();

						// A subcategory account takes precedence, and the product is rewritten
						// only if its current account differs. Without one, the category code is
						// used; if that is null or empty, updateProdGlCode only removes the
						// product's existing rows.
						if (newSubCatGlAccount != null && !string.IsNullOrEmpty(newSubCatGlAccount.GLAccount)) {
							if (prodGlAccount == null || prodGlAccount.GLAccount != newSubCatGlAccount.GLAccount) {
								await updateProdGlCode(DB, trans, pProduct, prodGlAccount, newSubCatGlAccount, mappings);
							}
                        } else {                            
                            await updateProdGlCode(DB, trans, pProduct, prodGlAccount, newCatGlAccount, mappings);                            
                        }

                        trans.Commit();
                    } catch (Exception) {
                        if (trans != null) {
                            trans.Rollback();
                        }

                        // Rethrown after rollback so the outer catch logs it.
                        throw;
                    } finally {
                        if (trans != null) {
                            trans.Dispose();
                        }
                    }
                }
            } catch (Exception errMsg) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataConnections, "", errMsg);
            }
        }

        /// <summary>
        /// Replaces the product's GL code row and mapping rows on the caller's transaction. It
        /// returns true when any row was deleted or inserted.
        /// </summary>
        private static async Task<bool> updateProdGlCode(IDatabase DB, DbTransaction trans, SdhProductModel pProduct, SdlGLCodeModel pProdGlAccount, SdlGLCodeModel newCatGlAccount, List<PastelMapping> pMappings) {
            var doCommit = false;
            var cStr = "";
            // remove existing glpastel codes for this product
            if (pProdGlAccount != null && !string.IsNullOrEmpty(pProdGlAccount.GLAccount)) {
                // The existing code was found by ProductID, so its ProductID is the product's ID.
                // Both its GL code rows and its mapping rows are removed.
                cStr = "DELETE FROM SdlGlCodes WHERE ProductID=" + pProdGlAccount.ProductID + ";";
                if (!string.IsNullOrEmpty(cStr)) {
                    DB.CreateCommand(cStr, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }

                cStr = "DELETE FROM SdlPastelMappings WHERE ProductID=" + pProdGlAccount.ProductID + ";";
                if (!string.IsNullOrEmpty(cStr)) {
                    DB.CreateCommand(cStr, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                    doCommit = true;
                }
            }

            // create new glpastel codes for this product
            if (newCatGlAccount == null || string.IsNullOrEmpty(newCatGlAccount.GLAccount)) {
                return doCommit;
            }
            var code = new SdlGLCodeModel();
            // The new row takes its ID from the SdlGLCodes sequence, and takes the account and
            // description from the chosen category or subcategory code.
            code.GLCodeID = await SdlSequence.GetNextValue("SdlGLCodes");
            code.IsNonAccom = SdhProduct.IsNonAccommodation(pProduct.ProductID);
            code.ProductID = pProduct.ProductID;
            code.GLAccount = newCatGlAccount.GLAccount;
            code.GLAccountDescription = newCatGlAccount.GLAccountDescription;
            cStr = SdlGLCode.GetInsertString(code);

            DB.CreateCommand(cStr, trans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();
            doCommit = true;
            #region Update Mappings
            // The mapping link step runs only when mappings were loaded.
            if (SdlCache.ListIsNullOrEmpty(pMappings)) {
                return doCommit;
            }
            var AddLink = initStruct();
            AddLink.ProductID = pProduct.ProductID;
            AddLink.GLAccount = newCatGlAccount.GLAccount;

            // Takes the first mapping on the same GL account that has either a positive internal
            // ID or a non-empty guid. When both are set, the ID is preferred over the guid.
            var pTempMapping = pMappings.Find(M => (M.GLAccount == newCatGlAccount.GLAccount) && (M.Pastel_InternalID > 0 || (!SdlCache.GuidIsNullOrEmpty(M.InternalGuid))));

            if (pTempMapping.Pastel_InternalID > 0) {
                AddLink.Pastel_InternalID = pTempMapping.Pastel_InternalID;
                AddLink.UpdateFieldName = "Pastel_InternalID";
            } else if (!SdlCache.GuidIsNullOrEmpty(pTempMapping.InternalGuid)) {
                AddLink.InternalGuid = pTempMapping.InternalGuid;
                AddLink.UpdateFieldName = "InternalGuid";
            }
            // The mapping row is inserted only when one of the two fields was chosen.
            if (!string.IsNullOrEmpty(AddLink.UpdateFieldName)) {
                await doInsertPastelMappings(AddLink, DB, trans);
            }
            #endregion Update Mappings
            return doCommit;
        }

        /// <summary>
        /// Rewrites every line so its quantity is 1 and its unit prices equal the line's Total and
        /// Exclusive. For example, 3 units at 20 with Total 60 become 1 unit at 60. Each line is
        /// copied into a new JObject before its fields are changed.
        /// </summary>
        private static JObject fixSageQTYBug(JObject pObject) {
            JArray retArr = new JArray();

            foreach (JToken token in pObject["Lines"])
            {
                var tObj = new JObject((JObject)token);
                tObj["UnitPriceInclusive"] = tObj["Total"];
                tObj["UnitPriceExclusive"] = tObj["Exclusive"];
                tObj["Quantity"] = 1;
                retArr.Add(tObj);
            }
            // The object passed in is changed and then returned, so the caller's list entry
            // carries the rewritten lines afterwards.
            pObject["Lines"] = retArr;


            return pObject;
        }
    }
}
