/*
 * Collects the money movements for an accounting export and turns each database row into a JObject
 * with a common set of keys, which it appends to the caller's list. Five queries run one after
 * another on a single connection: customer payments, bare POS purchases sent as supplier payouts,
 * refunds matched to their original payments, refund-type expenses, and supplier expenses. All
 * blocks share the closed accounting date, the cached venue settings in SdlCache.ActiveVenue and a
 * list of payment-type mappings. The mapping list is loaded after the second query and must be in
 * place before the last three, because their bank accounts come from it. Any exception ends the
 * whole run, which is logged and reported as false.
 */
using AutoMapper;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net.Http;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Builds one JSON record per exportable money movement for the export range and appends
        /// them to pObjList, which is always replaced with a new list. The records come from five
        /// queries, run in this order: ordinary payments, bare POS purchases posted as supplier
        /// payments, refunds of payments, refund-type expenses, and supplier expenses. Returns
        /// false only when an exception is logged. Records already added before the failure stay in
        /// pObjList, and pMessage holds whatever the last helper call set. A pAccountID of zero or
        /// below means all accounts.
        /// </summary>
        public static bool Payments(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            // Stored in the class-wide static mIsPost, which the method sets but never resets on
            // exit. The flag itself is also passed on directly when the payout supplier is built
            // in the second block.
            mIsPost = pDoPost;
            // Starts empty. miscSupplier and GetMapping later write to it through out parameters,
            // so the caller sees the message from whichever of them ran last, not one built here.
            pMessage = "";
            // A single variable is reused across all five readers. Every row assigns it a brand
            // new JObject before filling it, so the objects already in the list are never changed
            // by later rows.
            JObject valObj = new JObject();
            // The ref argument is pointed at a new list instead of being cleared, so a list the
            // caller passed in keeps its old contents and is simply dropped from this reference.
            pObjList = new List<JObject>();
            // The same variable holds each of the five SQL texts in turn. Each one is built in
            // full, with its exclusion clause appended, before CreateCommand is called.
            string query = "";
            // Everything below, including the blocking .Result calls and the mapping lookups that
            // can return null, runs inside this try, so any failure ends in the catch and the
            // method returns false.
            try
            {

                // The closed accounting date decides IsDeposit further down. A payment on a
                // reservation counts as a deposit only when its effective date falls after this
                // date.
                DateTime mClosedAccDate = GetClosedAccountingDate(pExportID, 3).Result;
                // One database handler serves all five queries and is disposed when the block
                // ends. Each reader sits in its own using block, so it is closed before the next
                // CreateCommand reuses the handler.
                using (IDatabase mCon = DatabaseHandler.GetDatabaseHandler())
                {
                    // The contact and account table names come from the shared-table lookup and
                    // are concatenated into the first, second, fourth and fifth queries. The
                    // refund query joins the fixed names SdAccounts and SdContacts instead.
                    string SdContactsTableName = SdlCache.GetSharedTableName("SdContacts");
                    // Used for both the debtor name and the AccountNumber subqueries. Because the
                    // name is concatenated into SQL text, it has to resolve to a valid table
                    // identifier.
                    string SdAccountsTableName = SdlCache.GetSharedTableName("SdAccounts");

                    // Ordinary payments query. It keeps payment types with ShowRefund false and
                    // excludes a POS purchase that is tied to no reservation, account, contact or
                    // POS tab, because the second query picks those up. The customer mapping
                    // prefers the account's mapping and falls back to the mapping for this
                    // reservation and contact pair. Column order matters because the reader below
                    // reads by ordinal: 6 is the customer mapping, 7 the transaction's own
                    // mapping, 12 the debtor name, 19 the invoice issue date, 20 to 23 the Guids,
                    // and 24 the revenue centre.
                    query = "SELECT TransactionID,(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID=SdTransactions.PaymentTypeID AND SdlPastelMappings.CloseID IS NULL),Comments,Amount,BankDate,SdTransactions.PaymentTypeID,isnull((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Pastel_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=SdTransactions.AccountID) ELSE (SELECT NULL) END), (CASE WHEN (SdTransactions.contactid IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ReservationID=SdTransactions.ReservationID and SdlPastelMappings.contactid=SdTransactions.contactid) ELSE (SELECT NULL) END)),(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),DateCreated,DateEffective,ReservationID,Quantity,ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT Name FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),(CASE WHEN (SdTransactionS.ContactID IS NOT NULL) THEN (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + SdContactsTableName + " WHERE " + SdContactsTableName + ".ContactID=SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + "),SdTransactions.contactid,SdTransactions.AccountID,(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT AccountNumber FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),GLAccount,GLAccountDescription,(SELECT IssueDate FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID = (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID=SdTransactions.PaymentTypeID AND SdlPastelMappings.CloseID IS NULL),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID = (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),isnull((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InternalGuid IS NOT NULL AND SdlPastelMappings.AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS UniqueIdentifier)) END), (CASE WHEN (SdTransactions.contactid IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ReservationID=SdTransactions.ReservationID and SdlPastelMappings.contactid=SdTransactions.contactid) ELSE (SELECT CAST(NULL AS UniqueIdentifier)) END)),RevenueCentreID FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdlPaymentTypes.PaymentTypeID=SdTransactions.PaymentTypeID LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON SdTransactions.PaymentTypeID=SdlGLCodes.PaymentTypeID WHERE SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.PaymentTypeID IS NOT NULL AND " + getIDString(pStartExportID, pExportID) + (pAccountID > 0 ? " AND SdTransactions.AccountID=" + pAccountID.ToString() : "") + " AND ((SdTransactions.PaymentTypeID<>" + ((int)AccEnums.Pos_Purchase).ToString() + ") OR SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL OR SdTransactions.ContactID IS NOT NULL OR SdTransactions.PosTabID IS NOT NULL)";

                    // Adds a filter that leaves out transactions already uploaded, so a rerun does
                    // not post the same transaction twice.
                    query += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                    // CreateCommand replaces the command text on the shared handler. That is why
                    // the timeout is set again after every CreateCommand in this method.
                    mCon.CreateCommand(query);
                    // A timeout of 0 lets these long correlated subqueries run with no time limit.
                    mCon.SetCommandTimeout(0);
                    // .Result waits synchronously on the task. A failure in the query surfaces
                    // here as an exception, which the outer catch turns into a false return.
                    using (DbDataReader reader = mCon.ExecuteReader(true).Result)
                    {
                        // Each row read produces exactly one record. No grouping or sorting is
                        // done in code, so records appear in the order the database returns them.
                        while (reader.Read())
                        {
                            valObj = new JObject();
                            // False marks a customer payment. Only the second block, the bare POS
                            // purchases, sets this to true.
                            valObj["PostSupplierPayment"] = false;
                            // Ordinal 0 is the source TransactionID. It stays a number here, while
                            // ResID, ContactID and AccID below are written as strings.
                            valObj["TransactionID"] = mCon.SQLGetId(reader, 0).Result;
                            // For Xero the bank account is identified by BankAccountGuid, so the
                            // numeric id is set to -1.
                            valObj["BankAccountId"] = (SdlCache.ActiveVenue.AccountingSystem == (int)SdlExportTypes.XeroAPI ? -1 : mCon.SQLGetLongId(reader, 1).Result);
                            // Reference takes the stored Comments column (ordinal 2). The JSON
                            // Comments key is built separately further down from ResID and Debtor,
                            // so the two hold different text.
                            valObj["Reference"] = mCon.SQLGetString(reader, 2).Result;
                            // Amounts are stored with the opposite sign to the one the accounting
                            // record expects, so a stored -150.00 is exported as 150.00.
                            valObj["Total"] = mCon.SQLGetDecimal(reader, 3).Result * -1;
                            // Date takes DateCreated (ordinal 8), not BankDate.
                            valObj["Date"] = mCon.SQLGetDateTime(reader, 8).Result;
                            // BankDate (ordinal 4) is kept next to Date, but only DateCreated
                            // feeds Date.
                            valObj["BankDate"] = mCon.SQLGetDateTime(reader, 4).Result;
                            // Kept in a local variable because the payment method chain below
                            // compares it many times.
                            int paymentTypeID = mCon.SQLGetId(reader, 5).Result;
                            valObj["PaymentTypeID"] = paymentTypeID;
                            // -1 means no expense type. The two expense blocks do the reverse:
                            // they set PaymentTypeID to -1 and fill ExpenseTypeID.
                            valObj["ExpenseTypeID"] = -1;
                            // Discount 0 and Reconciled false are fixed values in the records of
                            // every block in this method.
                            valObj["Discount"] = 0;
                            valObj["Reconciled"] = false;
                            valObj["DateCreated"] = mCon.SQLGetDateTime(reader, 8).Result;
                            // DateEffective (ordinal 9) is also the value compared with the closed
                            // accounting date when IsDeposit is set.
                            valObj["DateEffective"] = mCon.SQLGetDateTime(reader, 9).Result;
                            // The integer is kept for the IsDeposit test, while the record stores
                            // its string form. Description and Comments then read the string back
                            // through an int cast.
                            int resID = mCon.SQLGetId(reader, 10).Result;
                            valObj["ResID"] = resID.ToString();
                            // GetInt16 throws on a NULL Quantity, so every exported row needs a
                            // Quantity.
                            valObj["Qty"] = reader.GetInt16(11);
                            // Ordinal 12 is the account name when AccountID is set, and otherwise
                            // first name, a space and last name. A contact with only LastName
                            // "Smith" therefore gives " Smith" with a leading space.
                            valObj["Debtor"] = mCon.SQLGetString(reader, 12).Result;
                            // The first non-cancelled invoice linked through SxInvoiceTransaction.
                            // Ordinals 19 and 21 rely on the same lookup.
                            valObj["InvoiceID"] = mCon.SQLGetId(reader, 13).Result;
                            // ContactID and AccID are stored as strings of whatever SQLGetId
                            // returns. The PostSummary check below reads ordinal 14 again as a
                            // number instead of parsing this string.
                            valObj["ContactID"] = mCon.SQLGetId(reader, 14).Result.ToString();
                            valObj["AccID"] = mCon.SQLGetId(reader, 15).Result.ToString();
                            // The CASE gives NULL when the row has no account, so AccountNumber
                            // holds whatever SQLGetString returns for NULL.
                            valObj["AccountNumber"] = mCon.SQLGetString(reader, 16).Result;
                            // Comes from the LEFT OUTER JOIN on SdlGLCodes by payment type. A
                            // payment type with no GL row gives NULL, which leads to the
                            // "Undefined" fallback just below.
                            valObj["GLCode"] = mCon.SQLGetString(reader, 17).Result;
                            // An empty or missing GL code or description is sent as "Undefined"
                            // instead of being left blank.
                            if (string.IsNullOrEmpty(valObj["GLCode"].ToString()))
                            {
                                valObj["GLCode"] = "Undefined";
                            }
                            valObj["GLDesc"] = mCon.SQLGetString(reader, 18).Result;
                            if (string.IsNullOrEmpty(valObj["GLDesc"].ToString()))
                            {
                                valObj["GLDesc"] = "Undefined";
                            }
                            // ResID holds a string, so the cast parses it. A missing reservation
                            // comes through as an id of 0 or below, which gives an empty
                            // Description and a Comments value made of the debtor name alone, for
                            // example "1234 - J Smith" when there is a reservation and "J Smith"
                            // when there is none.
                            valObj["Description"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] : "");
                            valObj["Comments"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] + " - " : "") + valObj["Debtor"];
                            // The custom format "dd/MM/yyyy" uses the current culture's date
                            // separator in place of "/". Ordinal 19 is NULL when no non-cancelled
                            // invoice is linked, and that gives an empty string.
                            valObj["IssueDateString"] = (reader.IsDBNull(19) ? "" : mCon.SQLGetDateTime(reader, 19).Result.ToString("dd/MM/yyyy"));
                            // Maps each payment type to one of the three or four methods. A
                            // payment type not listed here defaults to Cash.
                            PaymentMethods mPaymentMethod = PaymentMethods.Cash;
                            // The checks run top to bottom and the first match wins, for example
                            // Pos_EFT gives EFT, Voucher gives Cheque and Guest_Account gives
                            // CreditCard. The Cash, International_Cash and Pos_Purchase branches
                            // set the same value as the default.
                            if (paymentTypeID == (int)AccEnums.EFT)
                            {
                                mPaymentMethod = PaymentMethods.EFT;
                            }
                            else if (paymentTypeID == (int)AccEnums.Cash)
                            {
                                mPaymentMethod = PaymentMethods.Cash;
                            }
                            else if (paymentTypeID == (int)AccEnums.Cheque)
                            {
                                mPaymentMethod = PaymentMethods.Cheque;
                            }
                            else if (paymentTypeID == (int)AccEnums.Credit_Card)
                            {
                                mPaymentMethod = PaymentMethods.CreditCard;
                            }
                            else if (paymentTypeID == (int)AccEnums.Guest_Account)
                            {
                                mPaymentMethod = PaymentMethods.CreditCard;
                            }
                            else if (paymentTypeID == (int)AccEnums.International_Cash)
                            {
                                mPaymentMethod = PaymentMethods.Cash;
                            }
                            else if (paymentTypeID == (int)AccEnums.International_Cheque)
                            {
                                mPaymentMethod = PaymentMethods.Cheque;
                            }
                            else if (paymentTypeID == (int)AccEnums.International_Credit_Card)
                            {
                                mPaymentMethod = PaymentMethods.CreditCard;
                            }
                            else if (paymentTypeID == (int)AccEnums.International_EFT)
                            {
                                mPaymentMethod = PaymentMethods.EFT;
                            }
                            else if (paymentTypeID == (int)AccEnums.Mobile_Payments)
                            {
                                mPaymentMethod = PaymentMethods.CreditCard;
                            }
                            else if (paymentTypeID == (int)AccEnums.Motivation)
                            {
                                mPaymentMethod = PaymentMethods.EFT;
                            }
                            else if (paymentTypeID == (int)AccEnums.Voucher)
                            {
                                mPaymentMethod = PaymentMethods.Cheque;
                            }
                            else if (paymentTypeID == (int)AccEnums.Pos_EFT)
                            {
                                mPaymentMethod = PaymentMethods.EFT;
                            }
                            else if (paymentTypeID == (int)AccEnums.Pos_Purchase)
                            {
                                mPaymentMethod = PaymentMethods.Cash;
                            }
                            // The enum is stored as its integer value, not its name.
                            valObj["PaymentMethod"] = (int)mPaymentMethod;
                            // Ordinal 6 prefers the account's mapping. It falls back to the
                            // mapping for this reservation and contact pair only when the first
                            // lookup is NULL.
                            long pastelContactID = mCon.SQLGetLongId(reader, 6).Result;
                            // Ordinal 23 is the Guid form of the same two-step lookup. It is
                            // resolved on its own, so the numeric id and the Guid can come from
                            // different mapping rows.
                            Guid? pastelContactGuid = mCon.SQLGetGuid(reader, 23).Result;
                            // Under summary posting, any payment from a contact goes to the guest
                            // control customer instead of that guest's own mapping.
                            if (SdlCache.ActiveVenue.PostSummary && mCon.SQLGetId(reader, 14).Result > 0)
                            {
                                // The id and the Guid are replaced together. The cash-sale
                                // fallbacks below can still apply afterwards, for example when
                                // PastelGuestControlID is configured as 0 or below.
                                pastelContactID = SdlCache.ActiveVenue.PastelGuestControlID;
                                pastelContactGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                            }
                            // When no customer mapping is found, the payment falls back to the
                            // cash-sale customer. The numeric id and the Guid fall back
                            // independently of each other.
                            if (pastelContactID <= 0)
                            {
                                // A row whose reservation and contact pair has a Guid mapping but
                                // no numeric mapping keeps its Guid and gets the cash-sale numeric
                                // id.
                                pastelContactID = SdlCache.ActiveVenue.PastelCashSaleID;
                            }
                            if (SdlCache.GuidIsNullOrEmpty(pastelContactGuid))
                            {
                                pastelContactGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
                            }
                            // CustomerId and CustomerGuid are always assigned, with the fallbacks
                            // applied, in this block and in the second, third and fifth blocks.
                            // The fourth block skips the fallbacks.
                            valObj["CustomerId"] = pastelContactID;
                            valObj["CustomerGuid"] = pastelContactGuid;
                            // Ordinal 7 is the transaction's own mapping. On XeroAPI the -1 here
                            // turns into an ID of 0 in the next line, so every Xero record goes
                            // out marked as new.
                            long pastelTransactionID = (SdlCache.ActiveVenue.AccountingSystem == (int)SdlExportTypes.XeroAPI ? -1 : mCon.SQLGetLongId(reader, 7).Result);
                            // An existing mapping id marks a transaction that has already been
                            // posted. 0 means a new one.
                            valObj["ID"] = (pastelTransactionID > 0 ? pastelTransactionID : 0) ; //PastelCompanyTransactionID
                            // Ordinal 20 is the InternalGuid of the same open payment-type mapping
                            // that gives the numeric bank id at ordinal 1.
                            valObj["BankAccountGuid"] = mCon.SQLGetGuid(reader, 20).Result;
                            // The Guid mapped to the first non-cancelled invoice, found through
                            // the same SxInvoiceTransaction lookup as InvoiceID.
                            valObj["InvoiceGuid"] = mCon.SQLGetGuid(reader, 21).Result;
                            // The Guid mapped to this transaction itself. It is the Guid
                            // counterpart of the mapping id used for ID.
                            valObj["InternalGuid"] = mCon.SQLGetGuid(reader, 22).Result;
                            // The "> mClosedAccDate" comparison uses DateEffective (ordinal 9).
                            valObj["IsDeposit"] = (resID > 0 && mCon.SQLGetDateTime(reader, 9).Result > mClosedAccDate);
                            // Ordinal 24 is RevenueCentreID, exported under the key PosRevenueID.
                            valObj["PosRevenueID"] = mCon.SQLGetId(reader, 24).Result;
                            // Appended right away. If a later row or query throws, records already
                            // added stay in the list.
                            pObjList.Add(valObj);
                        }
                    }

                    // Second query: POS purchases with no reservation, account, contact or POS
                    // tab. It is the exact complement of the last condition in the first query, so
                    // each such row is exported once, as a supplier payout. Unlike the first query
                    // it does not join SdlPaymentTypes, so the ShowRefund filter does not apply
                    // here.
                    query = "SELECT TransactionID,(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID=SdTransactions.PaymentTypeID AND SdlPastelMappings.CloseID IS NULL),Comments,Amount,BankDate,SdTransactions.PaymentTypeID,isnull((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Pastel_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=SdTransactions.AccountID) ELSE (SELECT NULL) END), (CASE WHEN (SdTransactions.contactid IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ReservationID=SdTransactions.ReservationID and SdlPastelMappings.contactid=SdTransactions.contactid) ELSE (SELECT NULL) END)),(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),DateCreated,DateEffective,ReservationID,Quantity,ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT Name FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),(CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + SdContactsTableName + " WHERE " + SdContactsTableName + ".ContactID=SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + "),SdTransactions.contactid,SdTransactions.AccountID,(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT AccountNumber FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),GLAccount,GLAccountDescription,(SELECT IssueDate FROM SdInvoices WITH (NOLOCK) WHERE InvoiceID = (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.PaymentTypeID=SdTransactions.PaymentTypeID AND SdlPastelMappings.CloseID IS NULL),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID = (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),isnull((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InternalGuid IS NOT NULL AND SdlPastelMappings.AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS UniqueIdentifier)) END), (CASE WHEN (SdTransactions.ReservationID IS NOT NULL AND SdTransactions.contactid IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ReservationID=SdTransactions.ReservationID and SdlPastelMappings.contactid=SdTransactions.contactid) ELSE (SELECT CAST(NULL AS UniqueIdentifier)) END)),RevenueCentreID FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON SdTransactions.PaymentTypeID=SdlGLCodes.PaymentTypeID WHERE SdTransactions.PaymentTypeID IS NOT NULL AND " + getIDString(pStartExportID, pExportID) + (pAccountID > 0 ? " AND SdTransactions.AccountID=" + pAccountID.ToString() : "") + " AND ((SdTransactions.PaymentTypeID=" + ((int)AccEnums.Pos_Purchase).ToString() + ") AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL AND SdTransactions.ContactID IS NULL AND SdTransactions.PosTabID IS NULL)";

                    // The same exclusion on TransactionID as in the first query, so a rerun does
                    // not send an already uploaded payout again.
                    query += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                    mCon.CreateCommand(query);
                    // This query has the same kind of correlated subqueries as the first one, so
                    // it also runs with no time limit.
                    mCon.SetCommandTimeout(0);
                    using (DbDataReader reader = mCon.ExecuteReader(true).Result)
                    {
                        // Starts as an empty object. It is replaced only when the reader has rows,
                        // so an empty result never calls miscSupplier and leaves pMessage as
                        // GetMapping or earlier code leaves it.
                        JObject mSupplierPayout = new JObject();
                        // The payout supplier record is built once, only when rows exist, and
                        // every row shares it. Creation is asked for only when posting and when no
                        // payout supplier id is configured yet. This call overwrites pMessage.
                        if(reader.HasRows) { miscSupplier(pDoPost && SdlCache.ActiveVenue.PastelPayoutSuppAccountID <= 0, pExportID, out pMessage, out mSupplierPayout); }
                        // Every record from this loop refers to the one payout supplier object
                        // built above. No other supplier is looked up per row.
                        while (reader.Read())
                        {
                            valObj = new JObject();
                            // True flags the record as a supplier payout, not a customer payment.
                            valObj["PostSupplierPayment"] = true;
                            valObj["TransactionID"] = mCon.SQLGetId(reader, 0).Result;
                            // Unlike the first query, no Xero override applies here, so the
                            // numeric bank id is always read from the mapping.
                            valObj["BankAccountId"] = mCon.SQLGetLongId(reader, 1).Result;
                            // Read from the venue cache on each row. It is not taken from
                            // mSupplierPayout.
                            valObj["SupplierId"] = SdlCache.ActiveVenue.PastelPayoutSuppAccountID;
                            valObj["Reference"] = mCon.SQLGetString(reader, 2).Result;
                            // The same sign flip as in the first query: a stored -80.00 becomes
                            // 80.00.
                            valObj["Total"] = mCon.SQLGetDecimal(reader, 3).Result * -1;
                            valObj["Date"] = mCon.SQLGetDateTime(reader, 8).Result;
                            valObj["BankDate"] = mCon.SQLGetDateTime(reader, 4).Result;
                            int paymentTypeID = mCon.SQLGetId(reader, 5).Result;
                            valObj["PaymentTypeID"] = paymentTypeID;
                            valObj["ExpenseTypeID"] = -1;
                            valObj["Discount"] = 0;
                            valObj["Reconciled"] = false;
                            valObj["DateCreated"] = mCon.SQLGetDateTime(reader, 8).Result;
                            valObj["DateEffective"] = mCon.SQLGetDateTime(reader, 9).Result;
                            // This query keeps only rows with a NULL ReservationID. As with any
                            // missing reservation, Description comes out empty and IsDeposit
                            // false.
                            int resID = mCon.SQLGetId(reader, 10).Result;
                            valObj["ResID"] = resID.ToString();
                            // The same GetInt16 read as in the first query, so a NULL Quantity
                            // throws here too.
                            valObj["Qty"] = reader.GetInt16(11);
                            valObj["Debtor"] = mCon.SQLGetString(reader, 12).Result;
                            valObj["InvoiceID"] = mCon.SQLGetId(reader, 13).Result;
                            valObj["ContactID"] = mCon.SQLGetId(reader, 14).Result.ToString();
                            valObj["AccID"] = mCon.SQLGetId(reader, 15).Result.ToString();
                            valObj["AccountNumber"] = mCon.SQLGetString(reader, 16).Result;
                            valObj["GLCode"] = mCon.SQLGetString(reader, 17).Result;
                            if (string.IsNullOrEmpty(valObj["GLCode"].ToString()))
                            {
                                valObj["GLCode"] = "Undefined";
                            }
                            valObj["GLDesc"] = mCon.SQLGetString(reader, 18).Result;
                            if (string.IsNullOrEmpty(valObj["GLDesc"].ToString()))
                            {
                                valObj["GLDesc"] = "Undefined";
                            }
                            valObj["Description"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] : "");
                            valObj["Comments"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] + " - " : "") + valObj["Debtor"];
                            // IsDBNullAsync(...).Result gives the same answer as the IsDBNull
                            // check in the first block, by waiting on the task.
                            valObj["IssueDateString"] = (reader.IsDBNullAsync(19).Result ? "" : mCon.SQLGetDateTime(reader, 19).Result.ToString("dd/MM/yyyy"));
                            // These rows can only have the Pos_Purchase type, which the first
                            // block's chain would also map to Cash.
                            PaymentMethods mPaymentMethod = PaymentMethods.Cash;
                            // Supplier payouts are always sent as Cash.
                            valObj["PaymentMethod"] = (int)mPaymentMethod;
                            // For these rows AccountID and ContactID are both NULL, so both CASE
                            // expressions behind ordinals 6 and 23 take their ELSE NULL branch.
                            // The PostSummary check below also sees no contact.
                            long pastelContactID = mCon.SQLGetLongId(reader, 6).Result;
                            Guid? pastelContactGuid = mCon.SQLGetGuid(reader, 23).Result;
                            if (SdlCache.ActiveVenue.PostSummary && mCon.SQLGetId(reader, 14).Result > 0)
                            {
                                pastelContactID = SdlCache.ActiveVenue.PastelGuestControlID;
                                pastelContactGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                            }
                            if (pastelContactID <= 0)
                            {
                                pastelContactID = SdlCache.ActiveVenue.PastelCashSaleID;
                            }
                            if (SdlCache.GuidIsNullOrEmpty(pastelContactGuid))
                            {
                                pastelContactGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
                            }
                            valObj["CustomerId"] = pastelContactID;
                            valObj["CustomerGuid"] = pastelContactGuid;
                            // Unlike the first block, ID is read from the mapping even on XeroAPI.
                            long pastelTransactionID = mCon.SQLGetLongId(reader, 7).Result;
                            valObj["ID"] = (pastelTransactionID > 0 ? pastelTransactionID : 0); //PastelCompanyTransactionID
                            valObj["BankAccountGuid"] = mCon.SQLGetGuid(reader, 20).Result;
                            valObj["InvoiceGuid"] = mCon.SQLGetGuid(reader, 21).Result;
                            valObj["InternalGuid"] = mCon.SQLGetGuid(reader, 22).Result;
                            // Always false here, because these rows carry no reservation.
                            valObj["IsDeposit"] = (resID > 0 && mCon.SQLGetDateTime(reader, 9).Result > mClosedAccDate);
                            // Each row gets an inline bank account object built from its GL code
                            // and description. This object carries the payment type's mapping id,
                            // because the payout has no separate bank mapping.
                            var newSummaryObj = new JObject();
                            newSummaryObj["Name"] = valObj["GLCode"];
                            // XeroCode and BankName both copy Name, which is the GL code. A row
                            // with no GL code gives "Undefined" for Name, XeroCode and BankName,
                            // and "Undefined" again for Description when the description is
                            // missing.
                            newSummaryObj["XeroCode"] = newSummaryObj["Name"];
                            newSummaryObj["Description"] = valObj["GLDesc"];
                            newSummaryObj["BankName"] = newSummaryObj["Name"];
                            // Active true and Default false are fixed values for every inline bank
                            // account object.
                            newSummaryObj["Active"] = true;
                            newSummaryObj["Default"] = false;
                            // Ordinal 1 is read a second time, so this ID always equals the
                            // record's BankAccountId.
                            newSummaryObj["ID"] = mCon.SQLGetLongId(reader, 1).Result;
                            valObj["BankAccount"] = newSummaryObj;
                            // The same object is attached to every record from this query. It
                            // stays empty only in the case where no rows exist, and then this loop
                            // does not run.
                            valObj["Supplier"] = mSupplierPayout;
                            // Ordinal 24, the same RevenueCentreID column position as in the first
                            // query.
                            valObj["PosRevenueID"] = mCon.SQLGetId(reader, 24).Result;
                            pObjList.Add(valObj);
                        }
                    }

                    // Loads the payment-type mappings together with the supplier expense mapping.
                    // The refund and expense blocks below take their bank accounts from these.
                    List<PastelMapping> mList = GetMapping(out pMessage, String.Format(" WHERE PaymentTypeID IS NOT NULL OR ExpenseTypeID={0}", ((int)AccEnums.Supplier)));
                    #region Discovering internal mappings
                    // These defaults remain when the active system is neither PastelAPI nor
                    // XeroAPI. Refund and expense records then carry BankAccountId -1 and an empty
                    // BankAccountGuid.
                    long mCashPaymentTypeID = -1;
                    long mCreditCardPaymentTypeID = -1;
                    long mEFTPaymentTypeID = -1;
                    long mSupplierPaymentTypeID = -1;
                    // Under PastelAPI only the numeric ids are filled and these Guids stay
                    // Guid.Empty. Under XeroAPI the reverse holds and the ids stay -1.
                    Guid bankCashGuid = Guid.Empty;
                    Guid bankCreditCardGuid = Guid.Empty;
                    Guid bankEFTGuid = Guid.Empty;
                    Guid bankSupplierGuid = Guid.Empty;
                    // The Find calls and their dereferences run only for these two systems. For
                    // any other system a missing mapping causes no error here.
                    if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlExportTypes.PastelAPI || SdlCache.ActiveVenue.AccountingSystem == (int)SdlExportTypes.XeroAPI)
                    {
                        // List.Find returns the first match in the order GetMapping produced. If a
                        // payment type has several mappings, only the earliest one is used.
                        PastelMapping mCash = mList.Find(M => M.PaymentTypeID == (int)AccEnums.Cash);
                        PastelMapping mCreditCard = mList.Find(M => M.PaymentTypeID == (int)AccEnums.Credit_Card);
                        PastelMapping mEFT = mList.Find(M => M.PaymentTypeID == (int)AccEnums.EFT);
                        // Found by ExpenseTypeID, not PaymentTypeID. This is why the GetMapping
                        // filter also admits the Supplier expense mapping.
                        PastelMapping mSupplier = mList.Find(M => M.ExpenseTypeID == (int)AccEnums.Supplier);
                        // Find returns null when a mapping is absent. The dereferences below then
                        // throw, and the whole export returns false, so for these systems Cash,
                        // Credit Card, EFT and Supplier must all be mapped.
                        if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlExportTypes.PastelAPI)
                        {
                            // Pastel_InternalID is copied with no check. A mapping whose id is 0
                            // or below is used as it is.
                            mCashPaymentTypeID = mCash.Pastel_InternalID;
                            mCreditCardPaymentTypeID = mCreditCard.Pastel_InternalID;
                            mEFTPaymentTypeID = mEFT.Pastel_InternalID;
                            mSupplierPaymentTypeID = mSupplier.Pastel_InternalID;
                        }
                        else if (SdlCache.ActiveVenue.AccountingSystem == (int)SdlExportTypes.XeroAPI)
                        {
                            // A mapping with no InternalGuid gives Guid.Empty instead of throwing.
                            // Only a missing mapping object throws.
                            bankCashGuid = (mCash.InternalGuid.HasValue ? mCash.InternalGuid.Value : Guid.Empty);
                            bankCreditCardGuid = (mCreditCard.InternalGuid.HasValue ? mCreditCard.InternalGuid.Value : Guid.Empty);
                            bankEFTGuid = (mEFT.InternalGuid.HasValue ? mEFT.InternalGuid.Value : Guid.Empty);
                            bankSupplierGuid = (mSupplier.InternalGuid.HasValue ? mSupplier.InternalGuid.Value : Guid.Empty);
                        }
                    }
                    #endregion

                    // Refund query. Transactions holds payment-type transactions from any export
                    // up to the current one. IsRefundCandidate = 1 marks a possible original
                    // payment: either a negative POS card amount, or a payment type that is not
                    // refundable. The refunds themselves are rows with IsRefundCandidate = 0. Each
                    // refund is linked to the earliest candidate with the same reservation,
                    // contact and account, where a missing contact or account counts as -1. An
                    // explicit Refund_TransactionID on the refund takes priority. ROW_NUMBER keeps
                    // exactly one row per refund and prefers a row that found an original. The
                    // placeholder SELECT NULL columns keep the ordinals the reader below expects.
                    query = @"
										WITH RefundablePaymentTypes AS (SELECT PaymentTypeID  
																			FROM SdlPaymentTypes WITH (NOLOCK)
																			WHERE ShowRefund = {0})
										,Transactions AS (
												SELECT 
												CASE 
													WHEN T.PaymentTypeID = {1} AND T.Amount < 0 THEN 1
													WHEN T.PaymentTypeID IS NOT NULL AND R.PaymentTypeID IS NULL THEN 1
													ELSE 0
												END AS IsRefundCandidate,
												T.* FROM SdTransactions T WITH (NOLOCK)
												LEFT JOIN RefundablePaymentTypes R WITH (NOLOCK) ON R.PaymentTypeID = T.PaymentTypeID
												WHERE T.PaymentTypeID IS NOT NULL AND T.Pastel_ExportID IS NOT NULL AND T.Pastel_ExportID > 0
												{2}
										)
										,MatchCandidates AS (
										SELECT DISTINCT
																				ReservationID,
																				ISNULL(ContactID, -1) AS ContactID,
																				ISNULL(AccountID, -1) AS AccountID,
																				TransactionID,
																				Pastel_ExportID
																		FROM Transactions WITH (NOLOCK)
																		WHERE IsRefundCandidate = 1 AND Pastel_ExportID <= {3}
										)
										, BaseResult AS (
											SELECT 
											(
												CASE 
																				WHEN RT.Refund_TransactionID IS NOT NULL THEN RT.Refund_TransactionID 
																				WHEN (NOT EXISTS (
																				SELECT 1 
																				FROM MatchCandidates MC2
																				WHERE MC2.ReservationID = MC.ReservationID
																				AND MC2.ContactID = MC.ContactID
																				AND MC2.AccountID = MC.AccountID
																				AND MC2.TransactionID < MC.TransactionID
																				AND MC2.Pastel_ExportID <= {4}
																				)) THEN MC.TransactionID 
																		END
											) AS Refund_TransactionID
											,RT.TransactionID
											,RT.Comments
											,RT.Amount
											,RT.BankDate
											,RT.PaymentTypeID
											,RT.DateCreated
											,RT.DateEffective
											,RT.Quantity
											,RT.AccountID
											,RT.ContactID
											,RT.ReservationID
											,RT.RevenueCentreID
											FROM Transactions RT  WITH (NOLOCK)
											LEFT JOIN MatchCandidates MC WITH (NOLOCK)
												ON MC.ReservationID = RT.ReservationID
												AND MC.ContactID = ISNULL(RT.ContactID, -1)
												AND MC.AccountID = ISNULL(RT.AccountID, -1)
												AND MC.Pastel_ExportID <= {5}
											WHERE IsRefundCandidate=0 AND (RT.ReservationID IS NOT NULL OR (RT.Amount >0 AND RT.Refund_TransactionID IS NOT NULL) OR (RT.AccountID IS NOT NULL AND RT.Amount > 0 AND RT.PaymentTypeID <> {6})) AND ({7})
										),
										RankedResult AS (
											SELECT *, ROW_NUMBER() OVER (
												PARTITION BY TransactionID 
												ORDER BY 
													CASE WHEN Refund_TransactionID IS NOT NULL THEN 0 ELSE 1 END
											) AS rn
											FROM BaseResult
										)
										, RefundTrans AS (
											SELECT 
												TransactionID
												,Comments
												,Amount
												,BankDate
												,PaymentTypeID
												,DateCreated
												,DateEffective
												,Quantity
												,AccountID
												,ContactID
												,ReservationID
												,RevenueCentreID
												,Refund_TransactionID
											FROM RankedResult
											WHERE rn = 1
										)
										, InvoiceMappings AS (
											SELECT DISTiNCT 
												M.InternalGuid,X.TransactionID
											FROM SxInvoiceTransaction X WITH (NOLOCK)
											INNER JOIN RefundTrans RT WITH (NOLOCK) ON X.TransactionID = RT.TransactionID AND X.IsCancelled = 0
											INNER JOIN SdlPastelMappings M WITH (NOLOCK) ON M.InvoiceID = X.InvoiceID
										)
										, Mappings AS (
											SELECT DISTINCT
														ISNULL(ReservationID, -1) AS ReservationID,
														ISNULL(ContactID, -1) AS ContactID,
														ISNULL(AccountID, -1) AS AccountID,
														Pastel_InternalID,
												InternalGuid
												FROM SdlPastelMappings WITH (NOLOCK)
												WHERE (Pastel_InternalID IS NOT NULL OR InternalGuid IS NOT NULL) AND (AccountID IS NOT NULL OR (ReservationID IS NOT NULL AND ContactID IS NOT NULL))
										)
										, TransMappings AS (
											SELECT DISTINCT
														M.TransactionID,
														M.Pastel_InternalID,
												M.InternalGuid
												FROM RefundTrans RT WITH (NOLOCK)
												LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TransactionID=RT.TransactionID 
											WHERE M.Pastel_InternalID IS NOT NULL OR M.InternalGuid IS NOT NULL
										)
										SELECT RT.TransactionID
											,RT.Comments
											,RT.Amount
											,RT.BankDate
											,RT.PaymentTypeID
											,(SELECT NULL)
											,(SELECT NULL)
											,(SELECT NULL)
											,M.Pastel_InternalID
											,(TM.Pastel_InternalID)
											,RT.DateCreated--10
											,RT.DateEffective
											,RT.ReservationID
											,RT.Quantity
											,ISNULL((
													CASE 
														WHEN (RT.AccountID IS NOT NULL) THEN (A.NAME)
														ELSE (SELECT CAST(NULL AS NVARCHAR))
														END
													), (
													CASE 
														WHEN (RT.ContactID IS NOT NULL) THEN (ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, ''))
														ELSE (SELECT CAST(NULL AS NVARCHAR))
														END
													))
											,RT.ContactID
											,RT.AccountID
											,(
												CASE 
													WHEN (RT.AccountID IS NOT NULL) THEN (A.AccountNumber)
													ELSE (SELECT CAST(NULL AS NVARCHAR))
												END
											)
											,GLAccount
											,GLAccountDescription
											,(SELECT NULL)--20
											,(SELECT NULL)
											,(SELECT NULL)
											,(IM.InternalGuid)
											,(TM.InternalGuid)
											,isnull((
													CASE 
														WHEN (RT.AccountID IS NOT NULL) THEN (M.InternalGuid)
														ELSE (SELECT CAST(NULL AS UNIQUEIDENTIFIER))
														END
													), (
													CASE 
														WHEN (RT.ReservationID IS NOT NULL AND RT.contactid IS NOT NULL) THEN (M.InternalGuid)
														ELSE (SELECT CAST(NULL AS UNIQUEIDENTIFIER))
														END
													))
											,(
												CASE 
													WHEN (RT.Refund_TransactionID IS NOT NULL)
														THEN (
																SELECT A.DateClosed
																FROM SdlAccountingExports A WITH (NOLOCK)
																WHERE A.AccountingExportID = T.Pastel_ExportID
																)
													END
												)
											,(T.DateEffective)
											,RT.Refund_TransactionID
											,RefundBankCtrlID
											,RT.RevenueCentreID--30
										FROM RefundTrans RT WITH (NOLOCK)
										LEFT JOIN SdlGLCodes WITH (NOLOCK) ON RT.PaymentTypeID = SdlGLCodes.PaymentTypeID
										LEFT JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = RT.AccountID
										LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = RT.ContactID
										LEFT JOIN Mappings M WITH (NOLOCK) ON M.ReservationID = ISNULL(RT.ReservationID, -1) AND M.ContactID = ISNULL(RT.ContactID, -1) AND M.AccountID = ISNULL(RT.AccountID, -1)
										LEFT JOIN InvoiceMappings IM WITH (NOLOCK) ON IM.TransactionID=RT.TransactionID
										LEFT JOIN TransMappings TM WITH (NOLOCK) ON TM.TransactionID=RT.TransactionID
										LEFT JOIN Transactions T WITH (NOLOCK) ON T.TransactionID=RT.Refund_TransactionID
										{8}
										";

                    // The placeholders are filled by position. {3} to {5} all take the current
                    // export id. The exclusion clause is rewritten from AND to WHERE because this
                    // query has no WHERE clause of its own at that point.
                    query = String.Format(query, DatabaseHandler.SQLBoolean(true), ((int)AccEnums.Pos_Card), (pAccountID > 0 ? " AND T.AccountID=" + pAccountID.ToString() : ""), pExportID, pExportID, pExportID, ((int)AccEnums.Pos_Card), getIDString("RT", pStartExportID, pExportID), exludeUploaded("TransactionID", "RT.TransactionID").Replace("AND NOT EXISTS", "WHERE NOT EXISTS"));
                    // String.Format reads every brace in the SQL text as a placeholder. Any
                    // literal brace added to that SQL must be doubled, or Format throws before the
                    // query runs.
                    mCon.CreateCommand(query);
                    // Several CTEs and a correlated NOT EXISTS run per refund, so this query also
                    // runs without a time limit.
                    mCon.SetCommandTimeout(0);
                    // The ordinals differ from the first query: 1 is Reference, 2 Amount, 3
                    // BankDate, 4 PaymentTypeID, 8 the customer mapping, 9 the transaction
                    // mapping, 10 DateCreated, 23 to 25 the Guids, 26 and 27 the original's dates,
                    // 28 the matched original, 29 the refund bank control and 30 the revenue
                    // centre. Ordinals 5 to 7 and 20 to 22 are never read.
                    using (DbDataReader reader = mCon.ExecuteReader(true).Result)
                    {
                        // Example of how a refund is matched: refund 50 has reservation 1234,
                        // contact 7 and no account, and candidates 10 and 20 share those keys. For
                        // candidate 10 no earlier candidate exists, so it becomes
                        // Refund_TransactionID. For candidate 20 the earlier 10 exists, so it
                        // yields NULL. ROW_NUMBER puts the non-NULL row first, and refund 50 keeps
                        // original 10.
                        while (reader.Read())
                        {
                            valObj = new JObject();
                            // Refunds are customer-side records, so this stays false even though
                            // Amount is flipped like a payout.
                            valObj["PostSupplierPayment"] = false;
                            valObj["TransactionID"] = mCon.SQLGetId(reader, 0).Result;
                            // Ordinal 1 here is the stored Comments column, because this query's
                            // column list starts TransactionID, Comments.
                            valObj["Reference"] = mCon.SQLGetString(reader, 1).Result;
                            valObj["Total"] = mCon.SQLGetDecimal(reader, 2).Result * -1;
                            // Ordinal 10 is DateCreated in this query, so Date and DateCreated are
                            // the same value, as in the other blocks.
                            valObj["Date"] = mCon.SQLGetDateTime(reader, 10).Result;
                            valObj["BankDate"] = mCon.SQLGetDateTime(reader, 3).Result;
                            int paymentTypeID = mCon.SQLGetId(reader, 4).Result;
                            valObj["PaymentTypeID"] = paymentTypeID;
                            valObj["ExpenseTypeID"] = -1;
                            valObj["Discount"] = 0;
                            valObj["Reconciled"] = false;
                            // Refunds start on the cash bank account and are then moved to the
                            // refund control account, the credit card account or the EFT account
                            // when one of those applies.
                            valObj["BankAccountId"] = mCashPaymentTypeID;
                            valObj["BankAccountGuid"] = bankCashGuid;
                            valObj["DateCreated"] = mCon.SQLGetDateTime(reader, 10).Result;
                            valObj["DateEffective"] = mCon.SQLGetDateTime(reader, 11).Result;
                            // Ordinal 12 is RT.ReservationID. It feeds Description, Comments and
                            // OrigTranIsDeposit.
                            int resID = mCon.SQLGetId(reader, 12).Result;
                            valObj["ResID"] = resID.ToString();
                            // Ordinal 13 is Quantity, read with GetInt16, so a NULL Quantity
                            // throws as in the other blocks.
                            valObj["Qty"] = reader.GetInt16(13);
                            // Ordinal 14 joins SdAccounts and SdContacts directly, with the same
                            // account-first, then first and last name rule as the first query.
                            valObj["Debtor"] = mCon.SQLGetString(reader, 14).Result;
                            valObj["ContactID"] = mCon.SQLGetId(reader, 15).Result.ToString();
                            valObj["AccID"] = mCon.SQLGetId(reader, 16).Result.ToString();
                            valObj["AccountNumber"] = mCon.SQLGetString(reader, 17).Result;
                            valObj["GLCode"] = mCon.SQLGetString(reader, 18).Result;
                            if (string.IsNullOrEmpty(valObj["GLCode"].ToString()))
                            {
                                valObj["GLCode"] = "Undefined";
                            }
                            valObj["GLDesc"] = mCon.SQLGetString(reader, 19).Result;
                            if (string.IsNullOrEmpty(valObj["GLDesc"].ToString()))
                            {
                                valObj["GLDesc"] = "Undefined";
                            }
                            valObj["Description"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] : "");
                            valObj["Comments"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] + " - " : "") + valObj["Debtor"];
                            // Ordinal 29 is RefundBankCtrlID. It is also written into the record,
                            // so the control account that was chosen can be seen downstream.
                            int refundBankCtrlID = mCon.SQLGetId(reader, 29).Result;
                            valObj["RefundBankCtrlID"] = refundBankCtrlID;
                            // Only the Credit_Card_Refund and EFT_Refund branches change the
                            // method. A refund with a bank control keeps Cash even when it is a
                            // card refund, because the if chain stops at its first branch.
                            PaymentMethods mPaymentMethod = PaymentMethods.Cash;
                            // A configured refund bank control overrides the bank chosen by
                            // payment type. When that payment type has no mapping, Find returns
                            // null and the next line throws.
                            if (refundBankCtrlID > 0)
                            {
                                // The control id is looked up as a payment type id. This branch
                                // fills both the numeric id and the Guid from that mapping,
                                // whatever the active system.
                                PastelMapping mRefundCtrl = mList.Find(M => M.PaymentTypeID == refundBankCtrlID);
                                valObj["BankAccountId"] = mRefundCtrl.Pastel_InternalID;
                                valObj["BankAccountGuid"] = (mRefundCtrl.InternalGuid.HasValue ? mRefundCtrl.InternalGuid.Value : Guid.Empty);
                            }
                            else if (paymentTypeID == (int)AccEnums.Credit_Card_Refund)
                            {
                                // Uses the values found during mapping discovery. The field the
                                // active system does not use keeps its default of -1 or
                                // Guid.Empty.
                                valObj["BankAccountId"] = mCreditCardPaymentTypeID;
                                valObj["BankAccountGuid"] = bankCreditCardGuid;
                                mPaymentMethod = PaymentMethods.CreditCard;
                            }
                            else if (paymentTypeID == (int)AccEnums.EFT_Refund)
                            {
                                valObj["BankAccountId"] = mEFTPaymentTypeID;
                                valObj["BankAccountGuid"] = bankEFTGuid;
                                mPaymentMethod = PaymentMethods.EFT;
                            }
                            // Written after the bank choice so that it shows whichever branch, if
                            // any, changed it.
                            valObj["PaymentMethod"] = (int)mPaymentMethod;
                            // Ordinal 8 comes from the Mappings join, which needs an exact match
                            // on reservation, contact and account, with -1 for each one missing.
                            // An account mapping stored without a reservation therefore matches
                            // only refunds that also have no reservation and no contact.
                            long pastelContactID = mCon.SQLGetLongId(reader, 8).Result;
                            // Ordinal 25 takes the mapping's Guid when the refund has an account,
                            // or when it has both a reservation and a contact. The cash-sale
                            // fallback below covers every other case.
                            Guid? pastelContactGuid = mCon.SQLGetGuid(reader, 25).Result;
                            // Ordinal 15 is the refund's ContactID. It has the same PostSummary
                            // effect as in the first query.
                            if (SdlCache.ActiveVenue.PostSummary && mCon.SQLGetId(reader, 15).Result > 0)
                            {
                                pastelContactID = SdlCache.ActiveVenue.PastelGuestControlID;
                                pastelContactGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                            }
                            if (pastelContactID <= 0)
                            {
                                pastelContactID = SdlCache.ActiveVenue.PastelCashSaleID;
                            }
                            if (SdlCache.GuidIsNullOrEmpty(pastelContactGuid))
                            {
                                pastelContactGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
                            }
                            valObj["CustomerId"] = pastelContactID;
                            valObj["CustomerGuid"] = pastelContactGuid;
                            // Ordinal 9 is the transaction's own mapping from TransMappings.
                            // Unlike the first query, there is no XeroAPI override.
                            long pastelTransactionID = mCon.SQLGetLongId(reader, 9).Result;
                            valObj["ID"] = (pastelTransactionID > 0 ? pastelTransactionID : 0); //PastelCompanyTransactionID
                            // Ordinal 23 is the invoice mapping Guid and ordinal 24 the
                            // transaction's own Guid, taken from the InvoiceMappings and
                            // TransMappings CTEs.
                            valObj["InvoiceGuid"] = mCon.SQLGetGuid(reader, 23).Result;
                            valObj["InternalGuid"] = mCon.SQLGetGuid(reader, 24).Result;
                            // These fields describe the original payment: when its export was
                            // closed and when it took effect. They allow the refund to be posted
                            // against the right period. With no matched original, they read as
                            // whatever SQLGetDateTime returns for NULL.
                            valObj["OrigTranCloseDate"] = mCon.SQLGetDateTime(reader, 26).Result;
                            // Ordinal 27 is DateEffective of the row joined on
                            // Refund_TransactionID. Ordinal 26 is set only when
                            // Refund_TransactionID is not NULL, and it is the DateClosed of that
                            // original's export.
                            valObj["OrigTranEffectiveDate"] = mCon.SQLGetDateTime(reader, 27).Result;
                            // Ordinal 28 is the matched original's TransactionID, taken either
                            // from the refund's own Refund_TransactionID or from the earliest
                            // candidate.
                            valObj["RefundID"] = mCon.SQLGetId(reader, 28).Result;
                            // This mirrors IsDeposit: the original counts as a deposit only when
                            // it had a reservation and took effect after the closed accounting
                            // date.
                            valObj["OrigTranIsDeposit"] = (resID > 0 && mCon.SQLGetDateTime(reader, 27).Result > mClosedAccDate);
                            // Ordinal 30. Refund records carry no InvoiceID, IssueDateString or
                            // IsDeposit keys, so code that reads them cannot count on the full key
                            // set of the first query.
                            valObj["PosRevenueID"] = mCon.SQLGetId(reader, 30).Result;
                            pObjList.Add(valObj);
                        }
                    }

                    // Refund-type expenses (granting, plain and debtor refunds). The customer, its
                    // ID and its Guid alike, comes from the venue's own account mapping, not from
                    // the guest, and no cash-sale fallback is applied.
                    query = "SELECT TransactionID,Comments,Amount,BankDate,SdTransactions.ExpenseTypeID,(SELECT NULL),(SELECT NULL),(SELECT NULL),(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Pastel_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=" + SdlCache.ActiveVenue.AccountID.ToString() + "),(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),DateCreated,DateEffective,ReservationID,Quantity,ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT Name FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),(CASE WHEN (SdTransactions.contactid IS NOT NULL) THEN (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + SdContactsTableName + " WHERE " + SdContactsTableName + ".ContactID=SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),SdTransactions.contactid,SdTransactions.AccountID,(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT AccountNumber FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),GLAccount,GLAccountDescription,(SELECT NULL),(SELECT NULL),(SELECT NULL),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID = (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InternalGuid IS NOT NULL AND SdlPastelMappings.AccountID=@VenueAccountID),RevenueCentreID FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID WHERE (SdTransactions.ExpenseTypeID =" + ((int)AccEnums.Granting_Refund).ToString() + " OR SdTransactions.ExpenseTypeID =" + ((int)AccEnums.Refund).ToString() + " OR SdTransactions.ExpenseTypeID = " + ((int)AccEnums.Debtor_Refund).ToString() + ") AND " + getIDString(pStartExportID, pExportID) + (pAccountID > 0 ? " AND SdTransactions.AccountID=" + pAccountID.ToString() : "");

                    // Refund-type expenses use the same upload exclusion on the transaction id.
                    query += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                    mCon.CreateCommand(query);
                    // Added after CreateCommand so that it attaches to this command. Only the Guid
                    // subquery at ordinal 25 uses it. The numeric mapping at ordinal 8 has the
                    // same venue AccountID concatenated into the text.
                    mCon.AddParameter("@VenueAccountID", DbType.Int32, SdlCache.ActiveVenue.AccountID);
                    mCon.SetCommandTimeout(0);
                    // Ordinals match the refund query for columns 1 to 4 and 8 to 19. Ordinal 4 is
                    // ExpenseTypeID here, and 23 to 26 are the invoice Guid, the transaction Guid,
                    // the venue account Guid and the revenue centre.
                    using (DbDataReader reader = mCon.ExecuteReader(true).Result)
                    {
                        while (reader.Read())
                        {
                            valObj = new JObject();
                            valObj["PostSupplierPayment"] = false;
                            valObj["TransactionID"] = mCon.SQLGetId(reader, 0).Result;
                            valObj["Reference"] = mCon.SQLGetString(reader, 1).Result;
                            // The same sign flip as in every block.
                            valObj["Total"] = mCon.SQLGetDecimal(reader, 2).Result * -1;
                            valObj["Date"] = mCon.SQLGetDateTime(reader, 10).Result;
                            valObj["BankDate"] = mCon.SQLGetDateTime(reader, 3).Result;
                            // The query filters to the three refund expense types, so this value
                            // is always one of Granting_Refund, Refund or Debtor_Refund.
                            int expenseTypeID = mCon.SQLGetId(reader, 4).Result;
                            valObj["PaymentTypeID"] = -1;
                            valObj["ExpenseTypeID"] = expenseTypeID;
                            valObj["Discount"] = 0;
                            valObj["Reconciled"] = false;
                            // The cash bank is the starting value. As in the refund block, only
                            // the field that the active system filled during mapping discovery
                            // holds a real value.
                            valObj["BankAccountId"] = mCashPaymentTypeID;
                            valObj["BankAccountGuid"] = bankCashGuid;
                            valObj["DateCreated"] = mCon.SQLGetDateTime(reader, 10).Result;
                            valObj["DateEffective"] = mCon.SQLGetDateTime(reader, 11).Result;
                            // The ResID string is written directly, without keeping an int. This
                            // block sets no IsDeposit or OrigTranIsDeposit.
                            valObj["ResID"] = mCon.SQLGetId(reader, 12).Result.ToString();
                            // Ordinal 13 Quantity, read with GetInt16 like every block, so a NULL
                            // Quantity throws.
                            valObj["Qty"] = reader.GetInt16(13);
                            valObj["Debtor"] = mCon.SQLGetString(reader, 14).Result;
                            valObj["ContactID"] = mCon.SQLGetId(reader, 15).Result.ToString();
                            valObj["AccID"] = mCon.SQLGetId(reader, 16).Result.ToString();
                            valObj["AccountNumber"] = mCon.SQLGetString(reader, 17).Result;
                            valObj["GLCode"] = mCon.SQLGetString(reader, 18).Result;
                            if (string.IsNullOrEmpty(valObj["GLCode"].ToString()))
                            {
                                valObj["GLCode"] = "Undefined";
                            }
                            valObj["GLDesc"] = mCon.SQLGetString(reader, 19).Result;
                            if (string.IsNullOrEmpty(valObj["GLDesc"].ToString()))
                            {
                                valObj["GLDesc"] = "Undefined";
                            }
                            // ResID is parsed back to an int here, as in the other blocks.
                            valObj["Description"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] : "");
                            valObj["Comments"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] + " - " : "") + valObj["Debtor"];
                            PaymentMethods mPaymentMethod = PaymentMethods.Cash;
                            // A plain Refund goes to the credit card bank and a Debtor_Refund to
                            // EFT. A Granting_Refund stays on Cash.
                            if (expenseTypeID == (int)AccEnums.Refund)
                            {
                                valObj["BankAccountId"] = mCreditCardPaymentTypeID;
                                valObj["BankAccountGuid"] = bankCreditCardGuid;
                                mPaymentMethod = PaymentMethods.CreditCard;
                            }
                            else if (expenseTypeID == (int)AccEnums.Debtor_Refund)
                            {
                                valObj["BankAccountId"] = mEFTPaymentTypeID;
                                valObj["BankAccountGuid"] = bankEFTGuid;
                                mPaymentMethod = PaymentMethods.EFT;
                            }
                            valObj["PaymentMethod"] = (int)mPaymentMethod;
                            // If the venue's account has no numeric mapping, CustomerId holds
                            // whatever SQLGetLongId returns for NULL, because this block applies
                            // no fallback.
                            valObj["CustomerId"] = mCon.SQLGetLongId(reader, 8).Result;
                            // Ordinal 25 is the venue account's Guid mapping, found through the
                            // @VenueAccountID parameter.
                            valObj["CustomerGuid"] = mCon.SQLGetGuid(reader, 25).Result;
                            long pastelTransactionID = mCon.SQLGetLongId(reader, 9).Result;
                            // An existing mapping for the transaction is sent as its ID. 0 marks a
                            // new record.
                            valObj["ID"] = (pastelTransactionID > 0 ? pastelTransactionID : 0); //PastelCompanyTransactionID
                            // Ordinal 23 is the invoice Guid and ordinal 24 the transaction's own
                            // Guid.
                            valObj["InvoiceGuid"] = mCon.SQLGetGuid(reader, 23).Result;
                            valObj["InternalGuid"] = mCon.SQLGetGuid(reader, 24).Result;
                            // Ordinal 26, which is one position later than in the first query
                            // because of the extra venue Guid column.
                            valObj["PosRevenueID"] = mCon.SQLGetId(reader, 26).Result;
                            // These records have no InvoiceID, IssueDateString, RefundBankCtrlID
                            // or deposit flag.
                            pObjList.Add(valObj);
                        }
                    }

                    // Supplier expenses. Its ordinals differ from those of the other queries: the
                    // customer mapping is at 6, the transaction mapping at 7 and the Guids at 19
                    // to 21.
                    query = "SELECT TransactionID,Comments,Amount,BankDate,SdTransactions.ExpenseTypeID,(SELECT NULL),isnull((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Pastel_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=SdTransactions.AccountID) ELSE (SELECT NULL) END), (CASE WHEN (SdTransactions.ReservationID IS NOT NULL AND SdTransactions.contactid IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ReservationID=SdTransactions.ReservationID and SdlPastelMappings.contactid=SdTransactions.contactid) ELSE (SELECT NULL) END)),(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),DateCreated,DateEffective,ReservationID,Quantity,ISNULL((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT Name FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),(CASE WHEN (SdTransactions.ContactID IS NOT NULL) THEN (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + SdContactsTableName + " WHERE " + SdContactsTableName + ".ContactID=SdTransactions.ContactID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END)),SdTransactions.contactid,SdTransactions.AccountID,(CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT AccountNumber FROM " + SdAccountsTableName + " WITH (NOLOCK) WHERE " + SdAccountsTableName + ".AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS NVARCHAR)) END),GLAccount,GLAccountDescription,(SELECT NULL),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID = (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WHERE SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")),(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.TransactionID=SdTransactions.TransactionID),isnull((CASE WHEN (SdTransactions.AccountID IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InternalGuid IS NOT NULL AND SdlPastelMappings.AccountID=SdTransactions.AccountID) ELSE (SELECT CAST(NULL AS UniqueIdentifier)) END), (CASE WHEN (SdTransactions.ReservationID IS NOT NULL AND SdTransactions.contactid IS NOT NULL) THEN (SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.ReservationID=SdTransactions.ReservationID and SdlPastelMappings.contactid=SdTransactions.contactid) ELSE (SELECT CAST(NULL AS UniqueIdentifier)) END)),RevenueCentreID FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlGLCodes WITH (NOLOCK) ON SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID WHERE SdTransactions.ExpenseTypeID =" + ((int)AccEnums.Supplier).ToString() + (pAccountID > 0 ? " AND SdTransactions.AccountID=" + pAccountID.ToString() : "") + " AND " + getIDString(pStartExportID, pExportID);

                    // Supplier expenses use the same upload exclusion.
                    query += exludeUploaded("TransactionID", "SdTransactions.TransactionID");

                    mCon.CreateCommand(query);
                    mCon.SetCommandTimeout(0);
                    // Ordinals match the expense query up to 19. After it come 19 the invoice
                    // Guid, 20 the transaction Guid, 21 the customer Guid and 22 the revenue
                    // centre.
                    using (DbDataReader reader = mCon.ExecuteReader(true).Result)
                    {
                        while (reader.Read())
                        {
                            valObj = new JObject();
                            // Even though these are supplier expenses, the flag stays false. Only
                            // the bare POS purchase block sets it to true.
                            valObj["PostSupplierPayment"] = false;
                            valObj["TransactionID"] = mCon.SQLGetId(reader, 0).Result;
                            valObj["Reference"] = mCon.SQLGetString(reader, 1).Result;
                            valObj["Total"] = mCon.SQLGetDecimal(reader, 2).Result * -1;
                            // Ordinal 8 is DateCreated in this query, and it feeds both Date and
                            // DateCreated.
                            valObj["Date"] = mCon.SQLGetDateTime(reader, 8).Result;
                            valObj["BankDate"] = mCon.SQLGetDateTime(reader, 3).Result;
                            // The query filters on the Supplier expense type, so this value is
                            // always that type.
                            int expenseTypeID = mCon.SQLGetId(reader, 4).Result;
                            valObj["PaymentTypeID"] = -1;
                            valObj["ExpenseTypeID"] = expenseTypeID;
                            valObj["Discount"] = 0;
                            valObj["Reconciled"] = false;
                            // The same supplier bank id is used on every row, with no choice made
                            // per row. Under XeroAPI it is -1, and BankAccountGuid carries the
                            // supplier mapping instead.
                            valObj["BankAccountId"] = mSupplierPaymentTypeID;
                            valObj["DateCreated"] = mCon.SQLGetDateTime(reader, 8).Result;
                            valObj["DateEffective"] = mCon.SQLGetDateTime(reader, 9).Result;
                            // Ordinal 10 is ReservationID. This block sets no deposit flag.
                            valObj["ResID"] = mCon.SQLGetId(reader, 10).Result.ToString();
                            // Ordinal 11 Quantity, read with GetInt16 like every block, so a NULL
                            // Quantity throws.
                            valObj["Qty"] = reader.GetInt16(11);
                            valObj["Debtor"] = mCon.SQLGetString(reader, 12).Result;
                            // Ordinal 13 is ContactID. The PostSummary check below reads the same
                            // ordinal again as a number.
                            valObj["ContactID"] = mCon.SQLGetId(reader, 13).Result.ToString();
                            valObj["AccID"] = mCon.SQLGetId(reader, 14).Result.ToString();
                            valObj["AccountNumber"] = mCon.SQLGetString(reader, 15).Result;
                            valObj["GLCode"] = mCon.SQLGetString(reader, 16).Result;
                            if (string.IsNullOrEmpty(valObj["GLCode"].ToString()))
                            {
                                valObj["GLCode"] = "Undefined";
                            }
                            valObj["GLDesc"] = mCon.SQLGetString(reader, 17).Result;
                            if (string.IsNullOrEmpty(valObj["GLDesc"].ToString()))
                            {
                                valObj["GLDesc"] = "Undefined";
                            }
                            valObj["Description"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] : "");
                            valObj["Comments"] = ((int)valObj["ResID"] > 0 ? valObj["ResID"] + " - " : "") + valObj["Debtor"];
                            // Supplier expenses are always sent with the CreditCard payment
                            // method, and their bank is always the supplier mapping.
                            valObj["PaymentMethod"] = (int)PaymentMethods.CreditCard;
                            // Ordinal 6 prefers the account mapping. Unlike the first query, the
                            // reservation fallback here needs both a ReservationID and a contact,
                            // so a contact with no reservation gets NULL and then the cash-sale
                            // fallback.
                            long pastelContactID = mCon.SQLGetLongId(reader, 6).Result;
                            // Ordinal 21 is the Guid form of the same two-step lookup, under the
                            // same rule that both a reservation and a contact must be present.
                            Guid? pastelContactGuid = mCon.SQLGetGuid(reader, 21).Result;
                            if (SdlCache.ActiveVenue.PostSummary && mCon.SQLGetId(reader, 13).Result > 0)
                            {
                                pastelContactID = SdlCache.ActiveVenue.PastelGuestControlID;
                                pastelContactGuid = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                            }
                            if (pastelContactID <= 0)
                            {
                                pastelContactID = SdlCache.ActiveVenue.PastelCashSaleID;
                            }
                            if (SdlCache.GuidIsNullOrEmpty(pastelContactGuid))
                            {
                                pastelContactGuid = SdlCache.ActiveVenue.PastelCashSaleGuid;
                            }
                            valObj["CustomerId"] = pastelContactID;
                            valObj["CustomerGuid"] = pastelContactGuid;
                            // Ordinal 7 is the transaction's own mapping, read with no XeroAPI
                            // override.
                            long pastelTransactionID = mCon.SQLGetLongId(reader, 7).Result;
                            valObj["ID"] = (pastelTransactionID > 0 ? pastelTransactionID : 0); //PastelCompanyTransactionID
                            valObj["BankAccountGuid"] = bankSupplierGuid;
                            // Ordinal 19 is the invoice mapping Guid and ordinal 20 the
                            // transaction's own Guid.
                            valObj["InvoiceGuid"] = mCon.SQLGetGuid(reader, 19).Result;
                            valObj["InternalGuid"] = mCon.SQLGetGuid(reader, 20).Result;
                            // Ordinal 22 is RevenueCentreID, the last column of this query.
                            valObj["PosRevenueID"] = mCon.SQLGetId(reader, 22).Result; 
                            pObjList.Add(valObj);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The exception goes to the log with an empty message string. pMessage is not
                // updated, so the caller sees only what the helpers last wrote.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ToDoError, "", e);
                // The records added before the failure stay in pObjList, so a caller that checks
                // only the list length could mistake a partial run for a complete one.
                return false;
            }
            // Returns true even when every query returns no rows, which gives an empty list. It
            // also returns true when GetMapping or miscSupplier reported a problem through
            // pMessage without throwing.
            return true;
        }
	}
}
