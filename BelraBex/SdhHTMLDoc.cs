/*
 * Loads HTML document templates from SdHTMLDocs, stores requests for custom documents in
 * SdCustomDocsData, and renders those requests into finished HTML. SaveCustomDocData writes one
 * request row per entry and returns the new IDs, which LoadHTMLDocWithVariables later takes.
 * Rendering reads each request back and loads its template. It then queries the party's
 * uncancelled transactions, builds a table and a running balance, and replaces the template's
 * placeholders. Outside preview it also stamps the request row with the issue date and the
 * balance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// The HTML document templates and the documents built from them. A template names what
    /// it shows as [GuestName], [AccountName], [ReservationID], [Date], [StartDate], [EndDate],
    /// [OrderNumber], [Transactions] and [Balance].
    /// </summary>
    public class SdhHTMLDoc : SdhHTMLDocModel
    {
        /// <summary>The invoice type that the template prints for an account.</summary>
        public int InvoiceTypeAccount { get; set; }
        /// <summary>The invoice type that the template prints for a guest.</summary>
        public int InvoiceTypeGuest { get; set; }

        /// <summary>
        /// Loads the template pHTMLDocID.
        /// </summary>
        public static async Task<SdhHTMLDoc> Load(int pHTMLDocID)
        {
            // First yields null when no row matches, which becomes an exception here, so callers
            // never receive a null template.
            return await SdhQuery.First("SELECT HTMLDocID,Name,HTMLBody,AttachPDF,InvoiceTypeAccount,InvoiceTypeGuest FROM SdHTMLDocs WITH (NOLOCK) WHERE HTMLDocID=@ID", async (DB, SQLdta) => new SdhHTMLDoc
            {
                HTMLDocID = await DB.SQLGetId(SQLdta, 0), Name = await DB.SQLGetString(SQLdta, 1), HTMLBody = await DB.SQLGetString(SQLdta, 2),
                AttachPDF = await DB.SQLGetBoolean(SQLdta, 3), InvoiceTypeAccount = await DB.SQLGetInt(SQLdta, 4), InvoiceTypeGuest = await DB.SQLGetInt(SQLdta, 5)
            }, null, "@ID", pHTMLDocID) ?? throw new Exception("Document template " + pHTMLDocID + " was not found");
        }

        /// <summary>
        /// The ID of the venue's template of pType, -1 when it has none.
        /// </summary>
        public static async Task<int> GetHTMLDocID(HTMLDocType pType)
        {
            // When several active templates share the type, the lowest HTMLDocID wins; a NULL
            // IsActive counts as active.
            return DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT TOP 1 HTMLDocID FROM SdHTMLDocs WITH (NOLOCK) WHERE HTMLDocType=@Type AND ISNULL(IsActive,1)=1 ORDER BY HTMLDocID", "@Type", (int)pType));
        }

        /// <summary>
        /// The invoice type that pDocument prints, for an account or a guest.
        /// </summary>
        public static InvoiceType MapInvoiceType(SdhHTMLDoc pDocument, bool pIsAccount)
        {
            // The stored integer is cast without a range check, so a number outside InvoiceType
            // comes back as that raw value.
            return (InvoiceType)(pIsAccount ? pDocument.InvoiceTypeAccount : pDocument.InvoiceTypeGuest);
        }

        /// <summary>
        /// Saves the data of custom documents and returns their IDs.
        /// </summary>
        public static async Task<List<int>> SaveCustomDocData(List<CustomDocsData> pData)
        {
            List<int> lIDs = new List<int>();
            // Each request gets its own sequence ID and its own INSERT, and the IDs are returned
            // in input order; a failure part-way leaves the earlier rows inserted.
            foreach (CustomDocsData lData in pData)
            {
                int lID = await SdlSequence.GetNextValue("SdCustomDocsData");
                // Dates go through SQLSetDateTimeParm, while a null CustomTranIDs or OrderNumber
                // is stored as NULL.
                await SdhQuery.Execute("INSERT INTO SdCustomDocsData (CustomDocID,ReservationID,ContactID,AccountID,InvoiceID,QuoteID,TranID,ActiveUserID,HTMLDocID,HTMLDocType,InvoiceType,StatementType,UseGroupPax,Email,StatementFromRes,StartDate,EndDate,CustomTranIDs,OrderNumber,DateCreated) " +
                    "VALUES (@ID,@ResID,@ContactID,@AccountID,@InvoiceID,@QuoteID,@TranID,@UserID,@HTMLDocID,@DocType,@InvoiceType,@StatementType,@UseGroupPax,@Email,@FromRes,@Start,@End,@TranIDs,@OrderNumber,@Now)",
                    "@ID", lID, "@ResID", SdhTransaction.dbID(lData.ReservationID), "@ContactID", SdhTransaction.dbID(lData.ContactID), "@AccountID", SdhTransaction.dbID(lData.AccountID), "@InvoiceID", SdhTransaction.dbID(lData.InvoiceID), "@QuoteID", SdhTransaction.dbID(lData.QuoteID), "@TranID", SdhTransaction.dbID(lData.TranID), "@UserID", SdhTransaction.dbID(lData.ActiveUserID), "@HTMLDocID", SdhTransaction.dbID(lData.HTMLDocID), "@DocType", (int)lData.HTMLDocType, "@InvoiceType", (int)lData.InvoiceType, "@StatementType", (int)lData.StatementType, "@UseGroupPax", lData.UseGroupPax, "@Email", lData.Email, "@FromRes", lData.StatementFromRes, "@Start", DBUtils.SQLSetDateTimeParm(lData.StartDate), "@End", DBUtils.SQLSetDateTimeParm(lData.EndDate), "@TranIDs", (object)lData.CustomTranIDs ?? DBNull.Value, "@OrderNumber", (object)lData.OrderNumber ?? DBNull.Value, "@Now", Methods.GetCurrentDate());
                lIDs.Add(lID);
            }
            return lIDs;
        }

        /// <summary>
        /// Loads the saved custom documents pIDs with their variables filled in.
        /// </summary>
        public static async Task<List<SdhHTMLDoc>> LoadHTMLDocWithVariables(List<int> pIDs, bool pPreview)
        {
            List<SdhHTMLDoc> lDocs = new List<SdhHTMLDoc>();
            // One read per ID. An ID with no row is skipped; the continue leaves both using
            // blocks, closing the reader and the connection. The result can therefore be shorter
            // than pIDs.
            foreach (int lID in pIDs)
            {
                int lResID, lContactID, lAccountID, lHTMLDocID;
                StatementType lStatementType;
                DateTime lStart, lEnd;
                string lOrderNumber, lTranIDs;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand("SELECT ReservationID,ContactID,AccountID,HTMLDocID,StatementType,StartDate,EndDate,OrderNumber,CustomTranIDs FROM SdCustomDocsData WITH (NOLOCK) WHERE CustomDocID=@ID");
                    DB.AddParameter("@ID", DbType.Int32, lID);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (!await SQLdta.ReadAsync()) continue;
                        lResID = await DB.SQLGetId(SQLdta, 0);
                        lContactID = await DB.SQLGetId(SQLdta, 1);
                        lAccountID = await DB.SQLGetId(SQLdta, 2);
                        lHTMLDocID = await DB.SQLGetId(SQLdta, 3);
                        lStatementType = (StatementType)await DB.SQLGetInt(SQLdta, 4);
                        lStart = await DB.SQLGetDateTime(SQLdta, 5);
                        lEnd = await DB.SQLGetDateTime(SQLdta, 6);
                        lOrderNumber = await DB.SQLGetString(SQLdta, 7);
                        lTranIDs = await DB.SQLGetString(SQLdta, 8);
                    }
                }
                // Load throws when the template no longer exists, which ends the whole call.
                SdhHTMLDoc lDoc = await Load(lHTMLDocID);
                // The party's transactions: the account's, else the guest's on the reservation
                // (or all of the contact's), only those listed when the document names them.
                string lWhere = "WHERE SdTransactions.Cancel_TransactionID IS NULL AND " + (lAccountID > 0 ? "SdTransactions.AccountID=" + lAccountID + (lResID > 0 ? " AND SdTransactions.ReservationID=" + lResID : "")
                    : (lResID > 0 ? "SdTransactions.ReservationID=" + lResID + " AND SdTransactions.AccountID IS NULL" : "SdTransactions.ContactID=" + lContactID + " AND SdTransactions.AccountID IS NULL"));
                // The ID list is split on commas with empty entries dropped, and each entry is
                // parsed as an int: "5, 9," becomes "IN (5,9)". An entry that is not a number
                // makes int.Parse throw.
                if (!string.IsNullOrWhiteSpace(lTranIDs)) lWhere += " AND SdTransactions.TransactionID IN (" + string.Join(",", Array.ConvertAll(lTranIDs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), S => int.Parse(S.Trim()))) + ")";
                List<SdhTransactionModel> lTrans = await SdhTransaction.LoadTransactions(lWhere + " ORDER BY SdTransactions.DateEffective,SdTransactions.TransactionID");
                // The balance is the sum of every loaded amount, taken in date order and then by
                // transaction ID.
                decimal lBalance = 0;
                StringBuilder lRows = new StringBuilder("<table><tr><th>Date</th><th>Description</th><th>Amount</th></tr>");
                foreach (SdhTransactionModel lTran in lTrans)
                {
                    lBalance += lTran.Amount;
                    // Comments are HTML-encoded; amounts are shown with two decimals in the
                    // current culture's format.
                    lRows.Append("<tr><td>" + lTran.DateEffective.ToString("yyyy-MM-dd") + "</td><td>" + WebUtility.HtmlEncode(lTran.Comments) + "</td><td>" + lTran.Amount.ToString("0.00") + "</td></tr>");
                }
                lRows.Append("</table>");
                lDoc.Balance = lBalance;
                // A null body counts as empty, and every occurrence of each placeholder is
                // replaced. Names and the order number are HTML-encoded. [Date] is today's date,
                // not the date of the request, and an unset start or end date (DateTime.MinValue)
                // prints blank. AccountSummaryOnly drops the table, but [Balance] still shows the
                // total.
                lDoc.HTMLBody = (lDoc.HTMLBody ?? "")
                    .Replace("[GuestName]", WebUtility.HtmlEncode(lResID > 0 ? await SdhReservation.GetGuestName(lResID) : lContactID > 0 ? await SdlContact.GetNameSurname(lContactID) : ""))
                    .Replace("[AccountName]", WebUtility.HtmlEncode(lAccountID > 0 ? await SdlAccount.GetName(lAccountID) : ""))
                    .Replace("[ReservationID]", lResID > 0 ? lResID.ToString() : "")
                    .Replace("[Date]", Methods.GetCurrentDate().ToString("yyyy-MM-dd"))
                    .Replace("[StartDate]", lStart > DateTime.MinValue ? lStart.ToString("yyyy-MM-dd") : "")
                    .Replace("[EndDate]", lEnd > DateTime.MinValue ? lEnd.ToString("yyyy-MM-dd") : "")
                    .Replace("[OrderNumber]", WebUtility.HtmlEncode(lOrderNumber))
                    .Replace("[Transactions]", lStatementType == StatementType.AccountSummaryOnly ? "" : lRows.ToString())
                    .Replace("[Balance]", lBalance.ToString("0.00"));
                // A preview renders without recording anything; each real render overwrites
                // DateIssued and Balance on the request row.
                if (!pPreview)
                {
                    await SdhQuery.Execute("UPDATE SdCustomDocsData SET DateIssued=@Now,Balance=@Balance WHERE CustomDocID=@ID", "@Now", Methods.GetCurrentDate(), "@Balance", lBalance, "@ID", lID);
                }
                lDocs.Add(lDoc);
            }
            return lDocs;
        }
    }
}
