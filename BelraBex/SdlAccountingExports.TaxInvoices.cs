/*
 * Builds the list of JSON invoice objects that TaxInvoices returns for an accounting export, each
 * holding header fields plus a "Lines" array. When pStartExportID is 1 it first runs one SQL batch
 * that turns each qualifying invoice into a single "Opening Balance" line. It then always runs a
 * second batch, built from SQL fragments and getTaxInvoicesSelectSTR, which fills a temp table,
 * enriches it through successive UPDATE statements and returns one row per line, ordered by
 * InvoiceID. Both reader loops read columns by ordinal and fill in missing debtor, tax and
 * revenue-centre values from SdlCache.ActiveVenue. Any exception is logged and turned into a false
 * return.
 */
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using Logging;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using Newtonsoft.Json;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using static BelraBex.SdlAccountingExports;

namespace BelraBex
{
	public partial class SdlAccountingExports
	{
		/// <summary>
		/// Method to export taxInvoices data to JSON string for sending to pastel
		/// </summary>
		/// <param name="pDoPost">Flag to filter data</param>
		/// <returns>False if the export failed</returns>
		public static bool TaxInvoices(bool pDoPost, ref List<JObject> pObjList, bool pIsDetailedReport,
			int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
		{
			// Stores pDoPost in the static class field, so every member that reads mIsPost during
			// this call sees this export's flag.
			mIsPost = pDoPost;
			pMessage = "";
			JObject Invoice = new JObject();
			JObject obj = new JObject();
			// The caller's list is replaced, not appended to. Objects are added as each invoice
			// completes, so after a failure the list may already hold part of the export.
			pObjList = new List<JObject>();
			JArray jsonItems = new JArray();
			string SqlStr = "";
			List<InvDetail> exportInvoices = new List<InvDetail>();
			// The account and contact table names come from SdlCache.GetSharedTableName and are
			// spliced into the SQL text of both batches.
			string accTable = SdlCache.GetSharedTableName("SdAccounts"), contactTable = SdlCache.GetSharedTableName("SdContacts");
			try
			{
				// This is always true here and is only passed on to getTaxInvoicesSelectSTR.
				bool IsAllocated = true;
				// One database handler serves both batches and is disposed when the block exits,
				// including when an exception is thrown.
				using (IDatabase Database = DatabaseHandler.GetDatabaseHandler())
				{
					int prevInvID;
					// Only the starting export (ID 1) also emits the opening-balance invoices. For
					// any other value the method goes straight to the line-level batch below.
					if (pStartExportID == 1)
					{
						// One batch copies the matching invoices into #TempInvoices with NULL
						// placeholders, fills them through joined UPDATEs, selects the result and
						// drops the table. Rows are limited by getIDString, by exludeUploaded, by
						// pAccountID when it is above zero, and to Pastel_ExportID equal to the
						// Generate type. Total sums non-cancelled invoice transactions that are
						// unallocated, or that are allocated no later than @Date and whose
						// transaction DateEffective (expense) or BankDate (payment) is also no
						// later than @Date. Debtor name and mapping try the account first and fall
						// back to the contact only where the value is still NULL.
						SqlStr =
@" SELECT I.InvoiceID,I.DateCreated,I.IssueDate,I.Comments,I.ReservationID,I.ContactID AS Invoice_ContactID,I.AccountID AS Invoice_AccountID,I.Pastel_ExportID
	,(SELECT CAST(NULL AS DECIMAL(18,2))) AS Total,(SELECT CAST(NULL AS NVARCHAR(100))) AS Debtor,(SELECT CAST(NULL AS NVARCHAR(250))) AS AccountNumber
	,(SELECT CAST(NULL AS BIGINT)) AS Debtor_Pastel_InternalID,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Debtor_InternalGuid
	,(SELECT CAST(NULL AS BIGINT)) AS Invoice_Pastel_InternalID,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Invoice_InternalGuid
	,(SELECT CAST(NULL AS INT)) AS PosRevenueID,(SELECT CAST(NULL AS BIGINT)) AS PosRevenue_Pastel_InternalID,(SELECT CAST(NULL AS NVARCHAR(100))) AS PosRevenue_GLAccount
INTO #TempInvoices FROM SdInvoices I WHERE " + getIDString("I", pStartExportID, pExportID) + exludeUploaded("InvoiceID", "I.InvoiceID") +
(pAccountID > 0 ? " AND I.AccountID=" + pAccountID.ToString() : "") + " AND I.Pastel_ExportID = " + ((byte)AccountingExportType.Generate).ToString() + ";" +

" UPDATE #TempInvoices SET Total=T.Total FROM (" + 
	@"SELECT I.InvoiceID
		,SUM(X.Amount) AS Total
	FROM #TempInvoices I INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID", false) +
	@" WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND (X.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + @" OR (X.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + 
	@" AND X.DateCreated<=@Date AND EXISTS(select TransactionID from SdTransactions T WITH (NOLOCK) where T.TransactionID=X.TransactionID 
		AND ((T.ExpenseTypeID is not null and T.DateEffective<=@Date) or (T.PaymentTypeID is not null and T.BankDate<=@Date))))) " +
	"GROUP BY I.InvoiceID) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;" +

" UPDATE #TempInvoices SET Debtor=T.Debtor,AccountNumber=T.AccountNumber FROM (" +
	@"SELECT T.Invoice_AccountID
		,A.Name AS Debtor
		,A.AccountNumber
	FROM #TempInvoices T 
	INNER JOIN " + accTable + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.Invoice_AccountID", false) +
	@" WHERE T.Invoice_AccountID IS NOT NULL 
	GROUP BY T.Invoice_AccountID
		,A.Name
		,A.AccountNumber) T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;" +

" UPDATE #TempInvoices SET Debtor=T.Debtor FROM (" + 
	@"SELECT T.Invoice_ContactID
		,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor
	FROM #TempInvoices T 
	INNER JOIN " + contactTable + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.Invoice_ContactID", false) + 
	@" WHERE T.Invoice_ContactID IS NOT NULL AND T.Debtor IS NULL 
	GROUP BY T.Invoice_ContactID
		,C.FirstName
		,C.LastName) T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID;" +

" UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (" + 
	@"SELECT T.Invoice_AccountID
		,M.Pastel_InternalID
		,M.InternalGuid
	FROM #TempInvoices T 
	INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.Invoice_AccountID", false) + 
	@" WHERE T.Invoice_AccountID IS NOT NULL 
	GROUP BY T.Invoice_AccountID
		,M.Pastel_InternalID
		,M.InternalGuid) T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;" +

" UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (" + 
	@"SELECT T.Invoice_ContactID
		,M.Pastel_InternalID
		,M.InternalGuid
	FROM #TempInvoices T 
	INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.Invoice_ContactID", false) + 
	@" WHERE T.Invoice_ContactID IS NOT NULL AND Debtor_Pastel_InternalID IS NULL 
	GROUP BY T.Invoice_ContactID
		,M.Pastel_InternalID
		,M.InternalGuid) T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID;" +

" UPDATE #TempInvoices SET Invoice_Pastel_InternalID=T.Pastel_InternalID,Invoice_InternalGuid=T.InternalGuid FROM (" +
	@"SELECT T.InvoiceID
		,M.Pastel_InternalID
		,M.InternalGuid
	FROM #TempInvoices T 
	INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.InvoiceID", "T.InvoiceID", false) + 
	@" WHERE T.InvoiceID IS NOT NULL 
	GROUP BY T.InvoiceID
		,M.Pastel_InternalID
		,M.InternalGuid) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;" +

" UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (" +
	@"SELECT I.InvoiceID
		,PTS.RevGroup
		,M.Pastel_InternalID
		,G.GlAccount
	FROM #TempInvoices I 
	INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID", false) +
	" INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID", false) +
	" INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.TerminalID") + 
	" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup", false) +
	" FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup", false) +
	@" WHERE T.TerminalID <> 'POSAdmin' AND I.PosRevenueID IS NULL
	GROUP BY I.InvoiceID
		,PTS.RevGroup
		,M.Pastel_InternalID
		,G.GlAccount) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;" +

" UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (" +
	@"SELECT I.InvoiceID
		,PTS.RevGroup
		,M.Pastel_InternalID
		,G.GlAccount
	FROM #TempInvoices I 
	INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID", false) +
	" INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID", false) +
	" INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.POSTerminalIDs") + 
	" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup", false) +
	" FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup", false) +
	@" WHERE T.TerminalID = 'POSAdmin' AND I.PosRevenueID IS NULL
	GROUP BY I.InvoiceID
		,PTS.RevGroup
		,M.Pastel_InternalID
		,G.GlAccount) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;" +

@" SELECT InvoiceID,DateCreated,IssueDate,Comments,Debtor_Pastel_InternalID,Invoice_Pastel_InternalID,ReservationID,Debtor,Invoice_ContactID,Invoice_AccountID,Pastel_ExportID,AccountNumber,Total,Debtor_InternalGuid,Invoice_InternalGuid,PosRevenue_Pastel_InternalID,PosRevenueID,PosRevenue_GLAccount FROM #TempInvoices; " +
"DROP TABLE #TempInvoices;";

						// The parameter is added after CreateCommand because it belongs to the
						// command that call builds. The batch uses @Date only in the Total update.
						Database.CreateCommand(SqlStr);
						Database.SetCommandTimeout(0);
						// @Date comes from GetClosedAccountingDate for the Generate export type.
						// It is awaited synchronously through .Result, as are the reader helpers
						// below.
						Database.AddParameter("@Date", DbType.DateTime, GetClosedAccountingDate((byte)AccountingExportType.Generate, 3).Result, System.Data.ParameterDirection.Input);

						using (DbDataReader reader = Database.ExecuteReader(true).Result)
						{
							// Ordinals follow this batch's final SELECT: 0 InvoiceID, 2 IssueDate,
							// 3 Comments, 4 and 5 the debtor and invoice mapping IDs, 6
							// ReservationID, 7 Debtor, 8 ContactID, 9 AccountID, 10
							// Pastel_ExportID, 11 AccountNumber, 12 Total, 13 and 14 the guids,
							// and 15 to 17 the revenue-centre fields. Reordering that SELECT
							// breaks every read below.
							while (reader.Read())
							{
								int InvoiceID = Database.SQLGetId(reader, 0).Result;
								obj = new JObject();
								obj["InvoiceID"] = InvoiceID.ToString();
								// Both DueDate and Date take the invoice's IssueDate.
								obj["DueDate"] = Database.SQLGetDateTime(reader, 2).Result;
								obj["Date"] = obj["DueDate"];
								// Reference joins the invoice number and its comments. For
								// example, invoice 1042 with the comment "Deposit" gives "1042 /
								// Deposit" before trimName is applied.
								obj["Reference"] = trimName((obj["InvoiceID"])?.ToString() + " / " + Database.SQLGetString(reader, 3).Result);

								long Debtor_Pastel_InternalID = Database.SQLGetLongId(reader, 4).Result;
								Guid? Debtor_InternalGuid = Database.SQLGetGuid(reader, 13).Result;
								string Debtor = Database.SQLGetString(reader, 7).Result;

								//New postsummary pastel retype is setup so send true account and record posting to guest control a/c
								if ((SdlCache.ActiveVenue.PostSummary) && (Database.SQLGetId(reader, 8).Result > 0))
								{
									// This applies only when the venue posts summaries and the
									// invoice has a contact, and it overrides any account mapping
									// the SQL found.
									Debtor_Pastel_InternalID = SdlCache.ActiveVenue.PastelGuestControlID;
									Debtor_InternalGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
								}

								// These fallbacks run after the override. An ID of zero or less
								// becomes the venue cash-sale ID, and separately a null or empty
								// guid becomes the cash-sale guid, so the ID and the guid can come
								// from different sources.
								if (Debtor_Pastel_InternalID <= 0)
								{
									Debtor_Pastel_InternalID = SdlCache.ActiveVenue.PastelCashSaleID;
								}
								if (SdlCache.GuidIsNullOrEmpty(Debtor_InternalGuid))
								{
									Debtor_InternalGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
								}

								// Invoices with neither an account name nor a contact name are
								// labelled as cash sales.
								if (string.IsNullOrEmpty(Debtor))
								{
									Debtor = "Cash Sales";
								}

								obj["CustomerId"] = Debtor_Pastel_InternalID;
								obj["CustomerGuid"] = Debtor_InternalGuid;

								long Invoice_Pastel_InternalID = Database.SQLGetLongId(reader, 5).Result;
								// A missing or non-positive invoice mapping is sent as 0.
								obj["ID"] = Invoice_Pastel_InternalID > 0 ? Invoice_Pastel_InternalID : (long)0;
								obj["InternalGuid"] = Database.SQLGetGuid(reader, 14).Result;

								// ResID, AccID and Pastel_ExportID are sent as strings.
								obj["ResID"] = Database.SQLGetId(reader, 6).Result.ToString();
								obj["Debtor"] = Debtor;
								obj["AccID"] = Database.SQLGetId(reader, 9).Result.ToString();
								obj["Pastel_ExportID"] = Database.SQLGetId(reader, 10).Result.ToString();
								obj["AccountNumber"] = Database.SQLGetString(reader, 11).Result;
								obj["Inclusive"] = true;

								var invoice = new InvDetail();
								// The explicit casts parse the string tokens just stored back into
								// int. Both values are collected in exportInvoices alongside the
								// JSON.
								invoice.InvoiceID = (int)obj["InvoiceID"];
								invoice.Pastel_ExportID = (int)obj["Pastel_ExportID"];
								exportInvoices.Add(invoice);

								obj["Lines"] = new JArray(); //place holder for invoice items

								//Add the opening balance as line item 
								jsonItems = new JArray();
								Invoice = new JObject();
								Invoice["LineType"] = (int)SdlPastelExport.PastelExportLineType.InventoryItem;
								Invoice["Description"] = "Opening Balance";
								Invoice["Quantity"] = 1;
								Invoice["TaxTypeId"] = 0;
								Invoice["TaxTypeCode"] = "NONE";
								// The line is booked against the venue's configured create-item ID
								// and guid instead of a per-line mapping.
								Invoice["SelectionId"] = SdlCache.ActiveVenue.PastelCreateItemID;
								Invoice["SelectionGuid"] = SdlCache.ActiveVenue.PastelCreateItemGuid;
								// This is the summed Total from the batch's Total update, so it
								// already reflects the @Date cut-off.
								Invoice["Total"] = Database.SQLGetDecimal(reader, 12).Result;
								Invoice["UnitPriceInclusive"] = Invoice["Total"];
								Invoice["UnitPriceExclusive"] = Invoice["Total"];
								Invoice["Exclusive"] = Invoice["UnitPriceExclusive"];
								Invoice["Tax"] = 0;
								Invoice["TaxPercentageNonDivided"] = 0;
								Invoice["TaxPercentage"] = 0;
								Invoice["IsCharge"] = true;
								Invoice["Code"] = "Undefined";
								Invoice["pIsAccom"] = false;
								Invoice["TaxID"] = -1;
								int PosRevenueID = Database.SQLGetId(reader, 16).Result;
								// Revenue-centre analysis fields are added only when the SQL found
								// a revenue group and the venue maps revenue centres. Otherwise
								// these keys are absent from the line.
								if (PosRevenueID > 0 && SdlCache.ActiveVenue.MapRevCentres)
								{
									Invoice["AnalysisCategoryId1"] = Database.SQLGetLongId(reader, 15).Result.ToString();
									Invoice["PosRevenueID"] = PosRevenueID.ToString();
									Invoice["RevCentre"] = Database.SQLGetString(reader, 17).Result;
								}

								jsonItems.Add(Invoice);
								obj["Lines"] = jsonItems;
								// In this branch every returned row becomes its own invoice
								// object, with no grouping by InvoiceID.
								pObjList.Add(obj);

							}//end inner loop
						}
					}
					
					// The line-level batch starts by creating #TempInvoices explicitly. Its column
					// order does not matter to the reader, because the final SELECT names each
					// column.
					SqlStr = "CREATE TABLE #TempInvoices (InvoiceID INT,Invoice_DateCreated DATETIME,IssueDate DATETIME,Invoice_Comments NVARCHAR(250),Debtor_Pastel_InternalID BIGINT,Invoice_Pastel_InternalID BIGINT,ReservationID INT,Debtor NVARCHAR(250),Invoice_ContactID INT,Invoice_AccountID INT,Pastel_ExportID INT,AccountNumber NVARCHAR(250),GLAccountDescription NVARCHAR(250),Quantity INT,TaxTypeID INT,Pastel_InternalID BIGINT,UnitPrice DECIMAL(20,4), total DECIMAL(20,4), unitexclusive DECIMAL(20,4), totalexclusive DECIMAL(20,4), tax DECIMAL(20,4),Amount DECIMAL(20,4),AmountExcl DECIMAL(20,4),TaxAmount DECIMAL(20,4),Tax1Perc FLOAT,GLAccount NVARCHAR(250),IsAccom BIT,Tax1_TaxID INT,IsAllocated BIT,InternalGuid UNIQUEIDENTIFIER,TaxInternalCode NVARCHAR(250),Debtor_InternalGuid UNIQUEIDENTIFIER,ReturnedDate DATETIME,PosRevenue_Pastel_InternalID BIGINT, PosRevenueID INT, PosRevenue_GLAccount NVARCHAR(100), TerminalID NVARCHAR(100), POSTerminalIDs NVARCHAR(100),OrigTranIsDeposit BIT";

					// The detailed report adds transaction-level columns. Later statements and the
					// reader touch these only when pIsDetailedReport is set.
					if (pIsDetailedReport)
					{
						SqlStr += ",DateInvoiced DATETIME,DateCreated DATETIME,DateEffective DATETIME" +
							",Tran_Comments NVARCHAR(250),ProductID INT,TransDebtor NVARCHAR(250),Tran_AccountID INT,Tran_ContactID INT" +
							",ExpenseTypeID INT,PaymentTypeID INT" +
							",TransactionID INT,BankDate DATETIME,LevyID INT,MainCategoryID INT,MainSubCategoryID INT";
					}
					SqlStr += ");";

					// Later statements only UPDATE rows already in #TempInvoices. The lines
					// exported are therefore whatever rows the SQL from getTaxInvoicesSelectSTR
					// leaves in the table.
					SqlStr += getTaxInvoicesSelectSTR(pIsDetailedReport, pStartExportID, pExportID, pAccountID, IsAllocated, string.Empty, string.Empty);

					// The leading semicolon ends the previous statement, which SQL Server requires
					// before a WITH clause. Debtor name and account number come from the invoice
					// account. The contact's "FirstName LastName" is used only for rows still
					// without a Debtor, and a missing last name leaves a trailing space, as in
					// "Sam ".
					SqlStr += @"
						;WITH TempInvoices AS (
							SELECT T.Invoice_AccountID
								,A.NAME AS Debtor
								,A.AccountNumber
							FROM #TempInvoices T
							CROSS APPLY (SELECT A.NAME, A.AccountNumber FROM " + accTable + " A WITH (NOLOCK) WHERE " + DatabaseHandler.DoCollateString("A.AccountID", "T.Invoice_AccountID", false) + @") A
							WHERE T.Invoice_AccountID IS NOT NULL
							GROUP BY T.Invoice_AccountID
								,A.NAME
								,A.AccountNumber
						)
						UPDATE #TempInvoices SET Debtor=T.Debtor,AccountNumber=T.AccountNumber FROM (" +
							"SELECT T.Invoice_AccountID,A.Name AS Debtor,A.AccountNumber FROM TempInvoices T INNER JOIN " + accTable + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.Invoice_AccountID", false) +
							" WHERE T.Invoice_AccountID IS NOT NULL GROUP BY T.Invoice_AccountID,A.Name,A.AccountNumber) T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;" +
						" UPDATE #TempInvoices SET Debtor=T.Debtor FROM (" +
							"SELECT T.Invoice_ContactID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempInvoices T INNER JOIN " + contactTable + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.Invoice_ContactID", false) +
							" WHERE T.Invoice_ContactID IS NOT NULL AND T.Debtor IS NULL GROUP BY T.Invoice_ContactID,C.FirstName,C.LastName) T WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID;";

					if (pIsDetailedReport)
					{
						// TransDebtor names the party on each transaction. It prefers the
						// transaction's account and uses the contact only where no account name
						// was set.
						SqlStr +=
						" UPDATE #TempInvoices SET TransDebtor=T.Name FROM (" +
						"SELECT T.TransactionID,A.Name FROM #TempInvoices T INNER JOIN " + accTable + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "T.Tran_AccountID", false) +
						" WHERE T.Tran_AccountID IS NOT NULL) T WHERE #TempInvoices.TransactionID=T.TransactionID;" +

						" UPDATE #TempInvoices SET TransDebtor=T.Debtor FROM (" +
						"SELECT T.TransactionID,(ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '')) AS Debtor FROM #TempInvoices T INNER JOIN " + contactTable + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "T.Tran_ContactID", false) +
						" WHERE T.Tran_ContactID IS NOT NULL AND T.TransDebtor IS NULL) T WHERE #TempInvoices.TransactionID=T.TransactionID;";
					}

					// Debtor mappings follow the same account-first order. The contact fallback
					// here must match both ContactID and ReservationID in SdlPastelMappings, which
					// is stricter than the contact-only match in the opening-balance batch. The
					// invoice mapping sets only the ID; this batch never fills the invoice guid.
					SqlStr +=
						" UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (" +
						"SELECT T.Invoice_AccountID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.Invoice_AccountID", false) +
						" WHERE T.Invoice_AccountID IS NOT NULL GROUP BY T.Invoice_AccountID,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.Invoice_AccountID=T.Invoice_AccountID;" +

						" UPDATE #TempInvoices SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor_InternalGuid=T.InternalGuid FROM (" +
						"SELECT T.Invoice_ContactID,T.ReservationID,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T" +
						" INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.Invoice_ContactID", false) + " AND " +
							DatabaseHandler.DoCollateString("M.ReservationID", "T.ReservationID", false) +
						" WHERE T.Invoice_ContactID IS NOT NULL AND Debtor_Pastel_InternalID IS NULL GROUP BY T.Invoice_ContactID,T.ReservationID,M.Pastel_InternalID,M.InternalGuid) T" +
						" WHERE #TempInvoices.Invoice_ContactID=T.Invoice_ContactID AND #TempInvoices.ReservationID=T.ReservationID;" +

						" UPDATE #TempInvoices SET Invoice_Pastel_InternalID=T.Pastel_InternalID" +
						" FROM (SELECT T.InvoiceID,M.Pastel_InternalID FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.InvoiceID", "T.InvoiceID", false) +
						" WHERE T.InvoiceID IS NOT NULL GROUP BY T.InvoiceID,M.Pastel_InternalID) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";

					if (pIsDetailedReport)
					{
						// Detailed rows resolve the revenue centre per row. They use their own
						// TerminalID, or POSTerminalIDs when TerminalID is 'POSAdmin'. The FULL
						// OUTER JOIN keeps a revenue group even when it has no mapping, leaving
						// the mapping ID NULL.
						SqlStr += " UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (" +
								"SELECT T.TerminalID,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM #TempInvoices T" +
								" INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.TerminalID") +
								" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup", false) +
								" FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup", false) +
								" WHERE T.TerminalID <> 'POSAdmin' AND T.PosRevenueID IS NULL) T WHERE #TempInvoices.TerminalID=T.TerminalID;" +
							    " UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (" +
								"SELECT T.POSTerminalIDs,PTS.RevGroup,M.Pastel_InternalID,G.GlAccount FROM #TempInvoices T" +
								" INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "T.POSTerminalIDs") +
								" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup", false) +
								" FULL OUTER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup", false) +
								" WHERE T.TerminalID = 'POSAdmin' AND T.PosRevenueID IS NULL) T WHERE #TempInvoices.POSTerminalIDs=T.POSTerminalIDs;";
					}
					else
					{
						// Summary rows resolve the revenue centre per invoice through its linked
						// transactions. CROSS APPLY with TOP 1 picks one mapping per revenue group
						// and drops any group that has none, so such invoices keep a NULL
						// PosRevenueID.
						SqlStr += @";WITH TempInvoices AS (
										SELECT I.InvoiceID,I.PosRevenueID,T.TerminalID
										FROM #TempInvoices I 
										INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID", false) + @"
										INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID", false) + @"
										WHERE T.TerminalID <> 'POSAdmin' AND I.PosRevenueID IS NULL
									)
									UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (
											SELECT I.InvoiceID
												,PTS.RevGroup
												,M.Pastel_InternalID
												,G.GlAccount
											FROM TempInvoices I 
											INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "I.TerminalID") + 
											" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup", false) + @"
											CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup", false) +
											@") M
											GROUP BY I.InvoiceID
												,PTS.RevGroup
												,M.Pastel_InternalID
												,G.GlAccount) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";

						// This runs after the non-'POSAdmin' pass and only touches invoices whose
						// PosRevenueID is still NULL. It uses POSTerminalIDs as the terminal
						// number.
						SqlStr += @";WITH TempInvoices AS (
										SELECT I.InvoiceID,I.PosRevenueID,T.POSTerminalIDs
										FROM #TempInvoices I 
										INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("X.InvoiceID", "I.InvoiceID", false) + @"
										INNER JOIN SdTransactions T WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("T.TransactionID", "X.TransactionID", false) + @"
										WHERE T.TerminalID = 'POSAdmin' AND I.PosRevenueID IS NULL
									)
									UPDATE #TempInvoices SET PosRevenue_Pastel_InternalID=T.Pastel_InternalID,PosRevenueID=T.RevGroup,PosRevenue_GLAccount=T.GlAccount FROM (
											SELECT I.InvoiceID
												,PTS.RevGroup
												,M.Pastel_InternalID
												,G.GlAccount
											FROM TempInvoices I 
											INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("PTS.TerminalNo", "I.POSTerminalIDs") + 
											" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.PosRevenueID", "PTS.RevGroup", false) + @"
											CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID FROM SdlPastelMappings M WITH (NOLOCK) WHERE " + DatabaseHandler.DoCollateString("M.PosRevenueID", "PTS.RevGroup", false) + 
											@") M
											GROUP BY I.InvoiceID
												,PTS.RevGroup
												,M.Pastel_InternalID
												,G.GlAccount) T WHERE #TempInvoices.InvoiceID=T.InvoiceID;";
					}
					// Line mapping is tried in a fixed order: expense type, product, levy, then
					// payment type. Each pass only fills rows whose ID and guid are both still
					// NULL, so the first match wins; for example, a GL account linked to both a
					// product and a levy gets the product mapping. Only mappings with a NULL
					// CloseID are considered, and TOP 1 picks one when several exist.
					SqlStr +=
					" UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (" +
						"SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T" +
						" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.ExpenseTypeID IS NOT NULL" +
						" CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.ExpenseTypeID", "G.ExpenseTypeID", false) + " AND M.CloseID IS NULL)) M" +
						" WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL" +
						" GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;" +

					" UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (" +
						"SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T" +
						" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.ProductID IS NOT NULL" +
						" CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.ProductID", "G.ProductID", false) + " AND M.CloseID IS NULL)) M" +
						" WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL" +
						" GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;" +

					" UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (" +
						"SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T" +
						" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.LevyID IS NOT NULL" +
						" CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.LevyID", "G.LevyID", false) + " AND M.CloseID IS NULL)) M" +
						" WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL" +
						" GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;" +

					" UPDATE #TempInvoices SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid FROM (" +
						"SELECT T.GLAccount,M.Pastel_InternalID,M.InternalGuid FROM #TempInvoices T" +
						" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.PaymentTypeID IS NOT NULL" +
						" CROSS APPLY (SELECT TOP 1 M.Pastel_InternalID,M.InternalGuid FROM SdlPastelMappings M WITH (NOLOCK) WHERE (" + DatabaseHandler.DoCollateString("M.PaymentTypeID", "G.PaymentTypeID", false) + " AND M.CloseID IS NULL)) M" +
						" WHERE T.GLAccount IS NOT NULL AND T.Pastel_InternalID IS NULL AND T.InternalGuid IS NULL" +
						" GROUP BY T.GLAccount,M.Pastel_InternalID,M.InternalGuid) T WHERE #TempInvoices.GLAccount=T.GLAccount;";

					if (pIsDetailedReport)
					{
						// Detailed rows are flagged per transaction: any product whose type is not
						// Inventory sets IsAccom.
						SqlStr += " UPDATE #TempInvoices SET IsAccom=" + DatabaseHandler.SQLBoolean(true) +
						" FROM (SELECT T.TransactionID FROM #TempInvoices T INNER JOIN SdlProducts P WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("P.ProductID", "T.ProductID", false) +
						" INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("ProdType.ProductTypeID", "P.ProductTypeID", false) +
											string.Format(" WHERE T.ProductID IS NOT NULL AND ProdType.ProductTypeType<>{0}) T",
							(byte)SdlProductTypes.ProductType.Inventory) +
						" WHERE #TempInvoices.TransactionID=T.TransactionID;";
					}
					else
					{
						// Summary rows have no ProductID, so IsAccom is inferred from the GL
						// code's product in three passes. The first accepts any non-Inventory
						// product, the second needs its SubCategoryID to match the GL code's, and
						// the third needs a different SubCategoryID on a GL code that has a
						// CategoryID. Each pass only touches rows still flagged false.
						SqlStr += @";WITH ProdTypes AS (
										SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK)
										INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON ProdType.ProductTypeID = P.ProductTypeID
										WHERE ProdType.ProductTypeType <> " + ((byte)SdlProductTypes.ProductType.Inventory) + @"
									)
											UPDATE #TempInvoices SET" + " IsAccom=" + DatabaseHandler.SQLBoolean(true) + 
											" FROM (SELECT T.GLAccount FROM #TempInvoices T " +
											" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.ProductID IS NOT NULL" +
											" WHERE T.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND T.GLAccount IS NOT NULL AND EXISTS (SELECT 1 FROM ProdTypes P WITH (NOLOCK) WHERE P.ProductID=G.ProductID)" +
											" GROUP BY T.GLAccount) T WHERE #TempInvoices.GLAccount=T.GLAccount;";

						SqlStr += ";WITH TempInvoices AS (SELECT GLAccount FROM #TempInvoices WHERE IsAccom = 0)" +
								string.Format(@",ProdTypes AS (
										SELECT P.ProductID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)
										INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON ProdType.ProductTypeID = P.ProductTypeID
										WHERE ProdType.ProductTypeType <> {0}
									)
											UPDATE #TempInvoices SET", (byte)SdlProductTypes.ProductType.Inventory) + " IsAccom=" + DatabaseHandler.SQLBoolean(true) +
											" FROM (SELECT T.GLAccount FROM TempInvoices T " +
											" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.ProductID IS NOT NULL" +
											" WHERE T.GLAccount IS NOT NULL AND EXISTS (SELECT 1 FROM ProdTypes P WITH (NOLOCK) WHERE P.ProductID=G.ProductID AND (P.SubCategoryID = G.SubCategoryID))" +
											" GROUP BY T.GLAccount) T WHERE #TempInvoices.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND #TempInvoices.GLAccount=T.GLAccount;";

						SqlStr += string.Format(@";WITH ProdTypes AS (
										SELECT P.ProductID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)
										INNER JOIN SdlProductTypes ProdType WITH (NOLOCK) ON ProdType.ProductTypeID = P.ProductTypeID
										WHERE ProdType.ProductTypeType <> {0}
									)
											UPDATE #TempInvoices SET", (byte)SdlProductTypes.ProductType.Inventory) + " IsAccom=" + DatabaseHandler.SQLBoolean(true) +
									" FROM (SELECT T.GLAccount FROM #TempInvoices T " +
											" INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.GLAccount", "T.GLAccount") + " AND G.ProductID IS NOT NULL" +
											" WHERE T.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND T.GLAccount IS NOT NULL AND EXISTS (SELECT 1 FROM ProdTypes P WITH (NOLOCK) WHERE P.ProductID=G.ProductID AND (P.SubCategoryID <> G.SubCategoryID) AND (G.CategoryID IS NOT NULL))" +
									" GROUP BY T.GLAccount) T WHERE #TempInvoices.IsAccom=" + DatabaseHandler.SQLBoolean(false) + " AND #TempInvoices.GLAccount=T.GLAccount;";
					}
					// Each line's tax internal code comes from the mapping for its Tax1_TaxID and
					// is later sent as TaxTypeCode.
					SqlStr +=
					" UPDATE #TempInvoices SET TaxInternalCode=T.InternalCode FROM (" +
					"SELECT T.Tax1_TaxID,M.InternalCode FROM #TempInvoices T INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.TaxID", "T.Tax1_TaxID", false) +
					" WHERE T.Tax1_TaxID IS NOT NULL GROUP BY T.Tax1_TaxID,M.InternalCode) T WHERE #TempInvoices.Tax1_TaxID=T.Tax1_TaxID;";

					// Ordinals 0 to 28 are the same in both layouts. The detailed report inserts
					// 13 columns after IsAllocated, which shifts every later column by 13.
					SqlStr += " SELECT InvoiceID,Invoice_DateCreated,IssueDate,Invoice_Comments,Debtor_Pastel_InternalID,Invoice_Pastel_InternalID,ReservationID,Debtor" +
							",Invoice_ContactID,Invoice_AccountID,Pastel_ExportID,AccountNumber,GLAccountDescription,Quantity,TaxTypeID,Pastel_InternalID,UnitPrice, total, unitexclusive, totalexclusive, tax" +
							",Amount,AmountExcl,TaxAmount,Tax1Perc,GLAccount,IsAccom,Tax1_TaxID,IsAllocated";
					if (pIsDetailedReport)
					{
						SqlStr += ",DateInvoiced,DateCreated,DateEffective,Tran_Comments,ProductID,TransDebtor,ExpenseTypeID,PaymentTypeID,TransactionID" +
						",BankDate,LevyID,MainCategoryID,MainSubCategoryID";
					}
					// ORDER BY InvoiceID is required. The reader loop starts a new invoice object
					// whenever the ID changes, so unsorted rows would split one invoice into
					// several objects.
					SqlStr += ",InternalGuid,TaxInternalCode,Debtor_InternalGuid,ReturnedDate,PosRevenue_Pastel_InternalID,PosRevenueID,PosRevenue_GLAccount,OrigTranIsDeposit" +
						" FROM #TempInvoices ORDER BY InvoiceID; DROP TABLE #TempInvoices;";

					// The value -1 marks that no invoice has been started yet.
					prevInvID = -1;

					Database.CreateCommand(SqlStr);
					Database.SetCommandTimeout(0);

					using (DbDataReader reader = Database.ExecuteReader(true).Result)
					{
						while (reader.Read())
						{
							int InvoiceID = Database.SQLGetId(reader, 0).Result;
							// For example, rows for invoices 7, 7 and 9 work like this: the first
							// row starts invoice 7 and the second adds another line. On the third
							// row, invoice 7 is stored with its two lines and invoice 9 begins.
							if (prevInvID != InvoiceID)
							{
								// Invoices are stored only for IDs above zero, here and after the
								// loop.
								if (prevInvID > 0){
									obj["Lines"] = jsonItems;
									pObjList.Add(obj);
								}
								prevInvID = InvoiceID;
								jsonItems = new JArray();
								obj = new JObject(); //create a new object
								obj["InvoiceID"] = InvoiceID.ToString();
								obj["DueDate"] = Database.SQLGetDateTime(reader, 2).Result;
								obj["Date"] = obj["DueDate"];
								obj["Reference"] = trimName((obj["InvoiceID"])?.ToString() + " / " + Database.SQLGetString(reader, 3).Result);

								long Debtor_Pastel_InternalID = Database.SQLGetLongId(reader, 4).Result;
								Guid? Debtor_InternalGuid = Database.SQLGetGuid(reader, pIsDetailedReport ? 42 : 31).Result;
								string Debtor = Database.SQLGetString(reader, 7).Result;

								//New postsummary pastel retype is setup so send true account and record posting to guest control a/c
								if ((SdlCache.ActiveVenue.PostSummary) && (Database.SQLGetId(reader, 8).Result > 0))
								{
									Debtor_Pastel_InternalID = SdlCache.ActiveVenue.PastelGuestControlID;
									Debtor_InternalGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
								}

								if (Debtor_Pastel_InternalID <= 0)
								{
									Debtor_Pastel_InternalID = SdlCache.ActiveVenue.PastelCashSaleID;
								}
								if (SdlCache.GuidIsNullOrEmpty(Debtor_InternalGuid))
								{
									Debtor_InternalGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
								}

								if (string.IsNullOrEmpty(Debtor))
								{
									Debtor = "Cash Sales";
								}

								obj["CustomerId"] = Debtor_Pastel_InternalID;
								obj["CustomerGuid"] = Debtor_InternalGuid;
								long Invoice_Pastel_InternalID = Database.SQLGetLongId(reader, 5).Result;
								obj["ID"] = Invoice_Pastel_InternalID > 0 ? Invoice_Pastel_InternalID : (long)0;
								obj["ResID"] = Database.SQLGetId(reader, 6).Result.ToString();
								obj["Debtor"] = Debtor;
								// The line-level objects also carry ContactID, which the
								// opening-balance objects lack.
								obj["ContactID"] = Database.SQLGetId(reader, 8).Result.ToString();
								obj["AccID"] = Database.SQLGetId(reader, 9).Result.ToString();
								obj["Pastel_ExportID"] = Database.SQLGetId(reader, 10).Result.ToString();
								obj["AccountNumber"] = Database.SQLGetString(reader, 11).Result;
								obj["Inclusive"] = true;

								var invoice = new InvDetail();
								invoice.InvoiceID = (int)obj["InvoiceID"];
								invoice.Pastel_ExportID = (int)obj["Pastel_ExportID"];
								exportInvoices.Add(invoice);

								obj["Lines"] = new JArray(); //place holder for invoice items
							}

							// Column 28 is IsAllocated in the SELECT list, and here it decides the
							// deduction handling. GetBoolean throws on a NULL value, and the catch
							// below turns that into a failed export.
							bool IsDeduction = reader.GetBoolean(28);//NB note that this is hardcoded - but in off chance I put this in the wrong order it will blow
							Invoice = new JObject();
							Invoice["LineType"] = (int)SdlPastelExport.PastelExportLineType.InventoryItem;
							Invoice["Description"] = Database.SQLGetString(reader, 12).Result;

							// Blank descriptions are sent as "Undefined".
							if (string.IsNullOrEmpty(Invoice["Description"].ToString()))
							{
								Invoice["Description"] = "Undefined";
							}
							
							if (IsDeduction)
							{
								//Always send a qty of 1 for deductions 
								Invoice["Quantity"] = 1;
							}
							else
							{
								// Ordinary lines send the row's own Quantity.
								Invoice["Quantity"] = Database.SQLGetId(reader, 13).Result;
							}


							int TaxTypeID = Database.SQLGetId(reader, 14).Result;

							// SelectionId is the line mapping ID set by the expense, product, levy
							// and payment passes.
							Invoice["SelectionId"] = Database.SQLGetLongId(reader, 15).Result;
							Invoice["SelectionGuid"] = Database.SQLGetGuid(reader, pIsDetailedReport ? 42 : 29).Result;

							//order of column selection matters here, don't change it without making sure you change it everywhere!
							//If it is a deduction just use the Amount field instead of Unit and Total
							if (IsDeduction)
							{
								// Deductions take Amount, AmountExcl and TaxAmount (ordinals 21 to
								// 23) for both unit and total values, which fits the forced
								// quantity of 1.
								Invoice["UnitPriceInclusive"] = Database.SQLGetDecimal(reader, 21).Result;
								Invoice["Total"] = Invoice["UnitPriceInclusive"];

								Invoice["UnitPriceExclusive"] = Database.SQLGetDecimal(reader, 22).Result;
								Invoice["Exclusive"] = Invoice["UnitPriceExclusive"];
								Invoice["Tax"] = Database.SQLGetDecimal(reader, 23).Result;
							}
							else
							{
								// Ordinary lines take UnitPrice, total, unitexclusive,
								// totalexclusive and tax (ordinals 16 to 20) unchanged.
								Invoice["UnitPriceInclusive"] = Database.SQLGetDecimal(reader, 16).Result;
								Invoice["Total"] = Database.SQLGetDecimal(reader, 17).Result;
								Invoice["UnitPriceExclusive"] = Database.SQLGetDecimal(reader, 18).Result;
								Invoice["Exclusive"] = Database.SQLGetDecimal(reader, 19).Result;
								Invoice["Tax"] = Database.SQLGetDecimal(reader, 20).Result;
							}

							// This is the IsAccom flag set by the passes above, and it is sent as
							// pIsAccom.
							bool pIsAccom = Database.SQLGetBoolean(reader, 26).Result;

							//Rather always map tax to either venue specified tax item or zero
							Invoice["TaxPercentageNonDivided"] = Convert.ToDouble(reader.IsDBNull(24) ? 0 : reader.GetDouble(24));
							// A NULL Tax1Perc is treated as 0. The divided value is a fraction, so
							// 15 becomes 0.15.
							Invoice["TaxPercentage"] = Convert.ToDouble(Invoice["TaxPercentageNonDivided"]) / 100;
							int ExpenseTypeID;
							// ExpenseTypeID exists only in the detailed layout, so the summary
							// export always uses the getTaxTypeID path below.
							if (!pIsDetailedReport)
								ExpenseTypeID = -1;
							else
								ExpenseTypeID = Database.SQLGetId(reader, 35).Result;

							// Expense lines ignore their own tax type. A positive rate uses the
							// venue's expense tax item and code; zero or less uses its zero-tax
							// item with code "NONE".
							if (ExpenseTypeID > 0)
							{
								if (Convert.ToDouble(Invoice["TaxPercentageNonDivided"]) > 0)
								{
									Invoice["TaxTypeId"] = SdlCache.ActiveVenue.PastelExpensesTaxItemID;
									Invoice["TaxTypeCode"] = SdlCache.ActiveVenue.PastelExpensesTaxItemCode;
								}
								else
								{
									Invoice["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
									Invoice["TaxTypeCode"] = "NONE";
								}
							}
							else
							{
								// Other lines take their type from getTaxTypeID, given the tax
								// type and rate. Their code comes from TaxInternalCode (ordinal
								// 30, or 43 in the detailed layout).
								Invoice["TaxTypeId"] = getTaxTypeID(TaxTypeID, Convert.ToDouble(Invoice["TaxPercentageNonDivided"]));
								Invoice["TaxTypeCode"] = Database.SQLGetString(reader, pIsDetailedReport ? 43 : 30).Result;
							}

							// Ordinal 25 is GLAccount in the SELECT list.
							Invoice["Code"] = Database.SQLGetString(reader, 25).Result;//Booking Code
							Invoice["IsCharge"] = true;
							Invoice["pIsAccom"] = pIsAccom;
							// TaxID is the line's Tax1_TaxID.
							Invoice["TaxID"] = Database.SQLGetId(reader, 27).Result;
							//If the useage category is empty send Undefined instead of blank
							if (string.IsNullOrEmpty(Invoice["Code"].ToString()))
							{
								Invoice["Code"] = "Undefined";
							}

							if (pIsDetailedReport)
							{
								// Created uses DateInvoiced (29) for deductions and DateCreated
								// (30) for other lines.
								if (IsDeduction)
								{
									Invoice["Created"] = Database.SQLGetDateTime(reader, 29).Result;
								}
								else
								{
									Invoice["Created"] = Database.SQLGetDateTime(reader, 30).Result;
								}

								Invoice["Effective"] = Database.SQLGetDateTime(reader, 31).Result;
								Invoice["Comments"] = Database.SQLGetString(reader, 32).Result;
								Invoice["ProductID"] = Database.SQLGetId(reader, 33).Result;
								Invoice["AllocatedTo"] = Database.SQLGetString(reader, 34).Result;
								Invoice["ExpenseTypeID"] = ExpenseTypeID.ToString();
								Invoice["PaymentTypeID"] = Database.SQLGetId(reader, 36).Result.ToString();
								Invoice["TransactionID"] = Database.SQLGetId(reader, 37).Result.ToString();
								Invoice["BankDate"] = Database.SQLGetDateTime(reader, 38).Result;
								Invoice["LevyID"] = Database.SQLGetId(reader, 39).Result.ToString();
								Invoice["CategoryID"] = Database.SQLGetId(reader, 40).Result.ToString();
								Invoice["SubCategoryID"] = Database.SQLGetId(reader, 41).Result.ToString();
							}
							// Ordinals from here on use the 13-column shift; for example,
							// ReturnedDate is 32 in the summary layout and 45 in the detailed one.
							Invoice["ReturnedDate"] = Database.SQLGetDateTime(reader, !pIsDetailedReport ? 32 : 45).Result;

							int PosRevenueID = Database.SQLGetId(reader, !pIsDetailedReport ? 34 : 47).Result;
							// As in the opening-balance branch, these fields appear only when a
							// revenue group was found and the venue maps revenue centres.
							if (PosRevenueID > 0 && SdlCache.ActiveVenue.MapRevCentres)
							{
								Invoice["AnalysisCategoryId1"] = Database.SQLGetLongId(reader, !pIsDetailedReport ? 33 : 46).Result.ToString();
								Invoice["PosRevenueID"] = PosRevenueID.ToString();
								Invoice["RevCentre"] = Database.SQLGetString(reader, !pIsDetailedReport ? 35 : 48).Result;
							}
							// OrigTranIsDeposit is passed through unchanged from the temp table
							// column.
							Invoice["OrigTranIsDeposit"] = Database.SQLGetBoolean(reader, !pIsDetailedReport ? 36 : 49).Result;

							jsonItems.Add(Invoice);
						}//end inner loop

						// The loop stores an invoice only when the next one begins, so the last
						// invoice is stored here. With no rows, nothing is added.
						if (prevInvID > 0)//this is to catch the last item
						{
							obj["Lines"] = jsonItems;
							pObjList.Add(obj);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure in either batch or in the mapping is logged for the active venue and
				// reported only as false, and pMessage stays empty.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
				return false;
			}
			return true;
		}
	}
}
