/*
 * Turns the line items of one accounting export into JSON payment records and, when asked, posts
 * them to an accounting web service. PaymentsNew splits pData.LineItems into six lists by their
 * flags. For each item that has a matching PastelMapping, it builds a JObject with bank account,
 * GL, customer and reference fields, taking venue-wide accounts from GarletorCache.ActiveVenue and
 * existing IDs and GUIDs from the getSageID, getInternalGUID and getInternalGuid lookups. If
 * posting is on and the venue is not on accounting system 2, each record without a positive ID is
 * sent through getWebResponse. The ID in each reply is linked back to the record's transactions
 * through addLink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DatabaseHandlers;
using System;
using System.Web;
using System.Collections.Generic;
using Logging;
using Microsoft.CSharp.RuntimeBinder;
using AutoMapper;
using Infrastructure.Common;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true when every record was built and, if pDoPost is set, every needed post and
        /// link succeeded; otherwise it returns false with the reason in pMessage. pObjList is
        /// replaced by a new list, so anything the caller passed in is dropped, and after a failure
        /// it still holds the records built up to that point. With pDoPost false nothing is sent,
        /// and every matched item is added to the list whether or not it already has an ID.
        /// </summary>
        public static bool PaymentsNew(AccountingPostData pData, List<PastelMapping> pMappings, ref List<JObject> pObjList, out string pMessage, bool pDoPost = true)
        {
            // Shared by all six loops and overwritten per item. The receipt, supplier and retained
            // credit loops take it from the first matching mapping, the refund loop takes it from
            // the line item itself, and the gratuity and commission loops leave it untouched.
            int wPayCtrlID = -1;
            // Set to -1 in the receipt, supplier, retained credit and refund loops. In the
            // gratuity and commission loops it comes from the first mapping, and in the gratuity
            // loop it also picks the bank account.
            int wExpenseType = -1;
            pMessage = "";
            JObject wSupPayData = new JObject();
            // The list is replaced before the exclusion check below, so a skipped run also hands
            // back an empty list.
            pObjList = new List<JObject>();

            // Venues with payments excluded get false with pMessage still empty and no records;
            // nothing is looked up or posted.
            if (GarletorCache.ActiveVenue.PastelExcludePayments) return false;
            
            try
            {
                // The receipts list takes only items with none of the five flags set. Each other
                // list filters on a single flag, so an item carrying two flags, such as
                // IsPaymentMade and IsRefund, lands in both lists and yields two records. Retained
                // credits stay empty on accounting systems 1 and 2, so their loop only runs for
                // other systems.
                PaymentsStruct wPayData = new PaymentsStruct()
                {
                    payments = pData.LineItems.Where(x => x.IsPaymentMade == false && x.IsRefund == false && x.IsTipPayout == false && x.IsXeroCommissionPayout == false && x.IsSpecialDiscount == false).ToList(),
                    supplierPayments = pData.LineItems.Where(x => x.IsPaymentMade == true).ToList(),
                    refunds = pData.LineItems.Where(x => x.IsRefund == true).ToList(),
                    retCredits = (GarletorCache.ActiveVenue.AccountingSystem != 1 && GarletorCache.ActiveVenue.AccountingSystem != 2) ? pData.LineItems.Where(x => x.IsSpecialDiscount == true).ToList() : new List<AccountingLineItem>(),
                    gratuities = pData.LineItems.Where(x => x.IsTipPayout == true).ToList(),
                    commissions = pData.LineItems.Where(x => x.IsXeroCommissionPayout == true).ToList()
                };

                // Each of these four lists keeps mappings whose PaymentTypeID or RefundPayTypeID
                // equals one enum member. Only the first entry of each list is used, as a fallback
                // bank account. When a list is empty the record gets BankAccountId -1 and an empty
                // GUID instead.
                List<PastelMapping> wSSMaps = pMappings.Where(x => x.PaymentTypeID == (int)PaymentMethods.SnapScan || x.RefundPayTypeID == (int)PaymentMethods.SnapScan).ToList();
                List<PastelMapping> wFNBMaps = pMappings.Where(x => x.PaymentTypeID == (int)PaymentMethods.ZappperCC || x.RefundPayTypeID == (int)PaymentMethods.ZappperCC).ToList();
                List<PastelMapping> wZapperMaps = pMappings.Where(x => x.PaymentTypeID == (int)PaymentMethods.ZapperEFT || x.RefundPayTypeID == (int)PaymentMethods.ZapperEFT).ToList();
                List<PastelMapping> wZiGoMaps = pMappings.Where(x => x.PaymentTypeID == (int)PaymentMethods.APartyZiGoMoGo || x.RefundPayTypeID == (int)PaymentMethods.APartyZiGoMoGo).ToList();

                // Ordinary receipts. Each matched item becomes one record routed to
                // CustomerReceipt/Save when posted.
                for (int i = 0; i < wPayData.payments.Count; i++)
                {
                    // A mapping matches on TransType and Source, and on a payment type that equals
                    // PayMethodID or one of two aliases. For example, an item with PayMethodID 12
                    // matches mappings with PaymentTypeID 12 or 2, and 13 matches 13 or 8. Which
                    // of several matches comes first depends only on the order of pMappings.
                    var wPayCtrls = pMappings.Where(x => x.Transtype == wPayData.payments[i].TransType && x.Source == wPayData.payments[i].TransSource && (x.PaymentTypeID == wPayData.payments[i].PayMethodID || (wPayData.payments[i].PayMethodID == 12 && x.PaymentTypeID == 2) || (wPayData.payments[i].PayMethodID == 13 && x.PaymentTypeID == 8))).ToList();
                    // Items with no matching mapping are passed over with no record and no
                    // message.
                    if (wPayCtrls != null && wPayCtrls.Count > 0)
                    {
                        // The type comes from the mapping, not the item. Under the aliasing above,
                        // an item with PayMethodID 12 matched through a PaymentTypeID 2 mapping
                        // carries 2 from here on, and 2 is what picks the PaymentMethod below.
                        wPayCtrlID = wPayCtrls[0].PaymentTypeID;
                        // Add the Payments Details
                        wSupPayData = new JObject();
                        // The transaction IDs are stored as a string. The posting phase parses
                        // this string back into a JArray to write one link per transaction, so the
                        // format written here must round-trip through ConvertStringToJson.
                        wSupPayData["TransactionIDs"] = ConvertJsonToString(wPayData.payments[i].TransIds.Select(x => x.TransactionID).ToList());
                        // False makes the posting phase send this record to CustomerReceipt/Save
                        // rather than SupplierPayment/Save.
                        wSupPayData["PostSupplierPayment"] = false;
                        if (wPayData.payments[i].IsPaymentMade)
                        {
                            wSupPayData["BankAccountId"] = wSSMaps != null && wSSMaps.Count > 0 ? wSSMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wSSMaps != null && wSSMaps.Count > 0 ? wSSMaps[0].InternalGuid : Guid.Empty;
                        }
                        else
                        {
                            // A positive RefundBankCtrlID on the first mapping redirects the bank
                            // account to a second mapping: same TransType, Source NONE, and a
                            // PaymentTypeID equal to the first mapping's RefundPayTypeID. Find
                            // returns the first such mapping in list order.
                            if (wPayCtrls[0].RefundBankCtrlID > 0)
                            {
                                PastelMapping wExists = pMappings.Find(x => x.Transtype == wPayData.payments[i].TransType && x.Source == TransactionSource.NONE &&
                                        x.PaymentTypeID == wPayCtrls[0].RefundPayTypeID); // Have to use the Refund bank defined on the mapping for CCards/ECards RefundBankCtrl (debit or bond accounts)
                                wSupPayData["BankAccountId"] = wExists.Pastel_InternalID;
                                wSupPayData["BankAccountGuid"] = wExists.InternalGuid;
                            }
                            else
                            {
                                // With no refund bank set, the bank account is the matched
                                // mapping's own account.
                                wSupPayData["BankAccountId"] = wPayCtrls[0].Pastel_InternalID;
                                wSupPayData["BankAccountGuid"] = wPayCtrls[0].InternalGuid;
                            }
                        }
                        // Reference, Total and Date are copied straight from the line item, with
                        // no fallback for a minimum date as the refund loop has.
                        wSupPayData["Reference"] = wPayData.payments[i].GLDescription;
                        wSupPayData["Total"] = wPayData.payments[i].Amount;
                        wSupPayData["Date"] = wPayData.payments[i].DateCreated;
                        wSupPayData["PaymentTypeID"] = wPayCtrlID;
                        wExpenseType = -1; // Expense Types only used for Tip Payouts and Xero Commissions - here we just have to pass '-1'
                        wSupPayData["ExpenseTypeID"] = wExpenseType;
                        wSupPayData["Discount"] = 0;
                        wSupPayData["Reconciled"] = false;
                        // Invoice Information
                        wSupPayData["InvoiceID"] = pData.ExportID;
                        // Result blocks until the lookup finishes. A fault in the task is rethrown
                        // as an AggregateException, which the catch at the end turns into a false
                        // return with its message.
                        wSupPayData["InvoiceGuid"] = getInternalGuid(pData.ExportID.ToString(), "InvoiceID").Result;
                        wSupPayData["GLCode"] = wPayData.payments[i].GLCode;
                        // An empty GL code becomes "Undefined". Description, LineItemXeroRef and
                        // XeroReference are all built from the stored value, so they pick up the
                        // fallback too.
                        if (string.IsNullOrEmpty(wSupPayData["GLCode"].ToString()))
                            wSupPayData["GLCode"] = "Undefined";
                        wSupPayData["GLDesc"] = wPayData.payments[i].GLDescription;
                        if (string.IsNullOrEmpty(wSupPayData["GLDesc"].ToString()))
                            wSupPayData["GLDesc"] = "Undefined";
                        // Only a line made of exactly one transaction can count as a reversal. A
                        // grouped line is never treated as one, even if some of its transactions
                        // are reversals.
                        bool wPayIsReversal = wPayData.payments[i].TransIds.Count == 1 && wPayData.payments[i].TransIds[0].IsReversal;
                        wSupPayData["Description"] = wSupPayData["GLDesc"];
                        // With GLDesc "Cash", one transaction 1234 gives "Cash - 1234". Several
                        // transactions in export 55 give "Cash S-INV-55" instead.
                        if (wPayData.payments[i].TransIds.Count == 1)
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " - " + wPayData.payments[i].TransIds[0].TransactionID;
                        else
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " S-INV-" + pData.ExportID;
                        wSupPayData["Comments"] = wPayData.payments[i].Debtor;
                        // A reversal takes its deposit flag from the original transaction, so
                        // reversing a deposit is still booked against the deposit accounts below.
                        wSupPayData["IsDeposit"] = wPayIsReversal ? wPayData.payments[i].TransIds[0].OrigTranIsDeposit : wPayData.payments[i].IsDepositPayment;
                        wSupPayData["IsPayOut"] = wPayData.payments[i].IsPaymentMade;
                        // The suffix marks deposits and payouts in XeroReference. For example,
                        // GLDesc "Cash" on a deposit in export 55 gives "Cash (Deposit) - 55".
                        string wTmpGLDesc = wSupPayData["GLDesc"].ToString();
                        if (wPayData.payments[i].IsDepositPayment)
                            wTmpGLDesc += " (Deposit)";
                        else if (wPayData.payments[i].IsPaymentMade)
                            wTmpGLDesc += " (PayOut)";
                        wSupPayData["XeroReference"] = wTmpGLDesc + " - " + pData.ExportID;

                        // Cash is the default, and the chain below maps the mapping's payment type
                        // onto one of four methods. Any type not listed, say 99, stays Cash.
                        PaymentMethods wPaymentType = PaymentMethods.Cash;

                        // Several types share a method. For example, 2, 7, 12 and 17 all give
                        // CreditCard, while 4, 8, 9 and 13 give EFT.
                        if (wPayCtrlID == 4)
                            wPaymentType = PaymentMethods.EFT;
                        else if (wPayCtrlID == 1)
                            wPaymentType = PaymentMethods.Cash;
                        else if (wPayCtrlID == 3)
                            wPaymentType = PaymentMethods.Cheque;
                        else if (wPayCtrlID == 2)
                            wPaymentType = PaymentMethods.CreditCard;
                        else if (wPayCtrlID == 7)
                            wPaymentType = PaymentMethods.CreditCard;
                        else if (wPayCtrlID == 14)
                            wPaymentType = PaymentMethods.Cash;
                        else if (wPayCtrlID == 15)
                            wPaymentType = PaymentMethods.Cheque;
                        else if (wPayCtrlID == 12)
                            wPaymentType = PaymentMethods.CreditCard;
                        else if (wPayCtrlID == 8)
                            wPaymentType = PaymentMethods.EFT;
                        else if (wPayCtrlID == 17)
                            wPaymentType = PaymentMethods.CreditCard;
                        else if (wPayCtrlID == 13)
                            wPaymentType = PaymentMethods.EFT;
                        else if (wPayCtrlID == 5)
                            wPaymentType = PaymentMethods.Cheque;
                        else if (wPayCtrlID == 9)
                            wPaymentType = PaymentMethods.EFT;
                        else if (wPayCtrlID == 20)
                            wPaymentType = PaymentMethods.Cash;

                        // Stored as the enum's integer value, not its name.
                        wSupPayData["PaymentMethod"] = (Int32)wPaymentType;

                        // Make sure we have a valid Customer ID for the Payment
                        wSupPayData["CustomerId"] = wPayData.payments[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelDepositID : GarletorCache.ActiveVenue.PastelGuestControlID;

                        // Only accounting system 1 routes deposits to a different debtor account.
                        // Every other system books all receipts against the debtor control
                        // account.
                        if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                        {
                            // For Deposits, we need to debit the Suspense Control Account in stead of the Debtors Control
                            wSupPayData["Debtor"] = wPayData.payments[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }
                        else
                        {
                            wSupPayData["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }

                        // CustomerGuid is the debtor control GUID even when CustomerId points at
                        // the deposit customer.
                        wSupPayData["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                        wSupPayData["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                        // Looks up an ID already recorded for these transactions in this export.
                        // The posting phase treats a positive value as already posted and skips
                        // the send.
                        long wSageReturnID = getSageID(wPayData.payments[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        wSupPayData["ID"] = wSageReturnID;
                        // Posting on system 1 drops records that already have an ID, so they
                        // neither post nor appear in pObjList. On other systems, or when not
                        // posting, they are kept, and the check in the posting phase skips them
                        // instead.
                        if (!pDoPost || GarletorCache.ActiveVenue.AccountingSystem != 1 || wSageReturnID <= 0)
                        {
                            // In this loop, and only here, the GUID and reversal lookups run just
                            // for records that are kept.
                            wSupPayData["InternalGuid"] = getInternalGUID(wPayData.payments[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                            wSupPayData["IsReversal"] = wPayIsReversal;
                            if (wPayIsReversal)
                                wSupPayData["ReversalPayID"] = getInternalGUID(wPayData.payments[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", wPayData.payments[i].TransIds[0].OrigTranReconID).Result;
                            pObjList.Add(wSupPayData);
                        }
                    }
                }

                JObject wResp = new JObject();
                // miscSupplier runs once before the supplier loop when there is at least one
                // payout. Its first argument is true when the venue has no payout supplier account
                // ID. Its out message stays in pMessage unless a later failure replaces it, and
                // wResp is attached to every payout record below.
                if (!wPayData.supplierPayments.ListIsNullOrEmpty())
                {
                    miscSupplier(GarletorCache.ActiveVenue.PastelPayoutSuppAccountID <= 0, pData.ExportID, out pMessage, out wResp);
                }

                // Supplier payouts. These go to SupplierPayment/Save and carry their own nested
                // bank account and supplier objects.
                for (int i = 0; i < wPayData.supplierPayments.Count; i++)
                {
                    // Unlike receipts, payouts match a mapping on TransType and Source alone, so
                    // the first such mapping supplies both the bank account and the payment type.
                    var wPayCtrls = pMappings.Where(x => x.Transtype == wPayData.supplierPayments[i].TransType && x.Source == wPayData.supplierPayments[i].TransSource).ToList();
                    if (wPayCtrls != null && wPayCtrls.Count > 0)
                    {
                        wPayCtrlID = wPayCtrls[0].PaymentTypeID;
                        // Add the Payments Details
                        wSupPayData = new JObject();
                        wSupPayData["TransactionIDs"] = ConvertJsonToString(wPayData.supplierPayments[i].TransIds.Select(x => x.TransactionID).ToList());
                        wSupPayData["PostSupplierPayment"] = true;
                        // Every payout goes to the venue's single payout supplier account.
                        wSupPayData["SupplierId"] = GarletorCache.ActiveVenue.PastelPayoutSuppAccountID;
                        wSupPayData["BankAccountId"] = wPayCtrls[0].Pastel_InternalID;
                        wSupPayData["BankAccountGuid"] = wPayCtrls[0].InternalGuid;
                        wSupPayData["Reference"] = wPayData.supplierPayments[i].GLDescription;
                        wSupPayData["Total"] = wPayData.supplierPayments[i].Amount;
                        wSupPayData["Date"] = wPayData.supplierPayments[i].DateCreated;
                        wSupPayData["PaymentTypeID"] = wPayCtrlID;
                        wExpenseType = -1; // Expense Types only used for Tip Payouts and Xero Commissions - here we just have to pass '-1'
                        wSupPayData["ExpenseTypeID"] = wExpenseType;
                        wSupPayData["Discount"] = 0;
                        wSupPayData["Reconciled"] = false;
                        // Invoice Information
                        wSupPayData["InvoiceID"] = pData.ExportID;
                        wSupPayData["InvoiceGuid"] = getInternalGuid(pData.ExportID.ToString(), "InvoiceID").Result;
                        // Both flags are fixed here, even though every item in this list has
                        // IsPaymentMade set.
                        wSupPayData["IsDeposit"] = false;
                        wSupPayData["IsPayOut"] = false;
                        wSupPayData["GLCode"] = wPayData.supplierPayments[i].GLCode;
                        if (string.IsNullOrEmpty(wSupPayData["GLCode"].ToString()))
                            wSupPayData["GLCode"] = "Undefined";
                        wSupPayData["GLDesc"] = wPayData.supplierPayments[i].GLDescription;
                        if (string.IsNullOrEmpty(wSupPayData["GLDesc"].ToString()))
                            wSupPayData["GLDesc"] = "Undefined";
                        wSupPayData["Description"] = wSupPayData["GLDesc"];
                        wSupPayData["Comments"] = wPayData.supplierPayments[i].Debtor;
                        string wTmpGLDesc = wSupPayData["GLDesc"].ToString();
                        // Every item here has IsPaymentMade set, so a non-deposit payout always
                        // gets the suffix. For example, "Wages" in export 55 gives "Wages (PayOut)
                        // - 55".
                        if (wPayData.supplierPayments[i].IsDepositPayment)
                            wTmpGLDesc += " (Deposit)";
                        else if (wPayData.supplierPayments[i].IsPaymentMade)
                            wTmpGLDesc += " (PayOut)";
                        wSupPayData["XeroReference"] = wTmpGLDesc + " - " + pData.ExportID;
                        if (wPayData.supplierPayments[i].TransIds.Count == 1)
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " - " + wPayData.supplierPayments[i].TransIds[0].TransactionID;
                        else
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " S-INV-" + pData.ExportID;

                        // Payouts are always sent with the Cash method, whatever the mapping's
                        // payment type.
                        PaymentMethods wPaymentType = PaymentMethods.Cash;
                        wSupPayData["PaymentMethod"] = (Int32)wPaymentType;

                        // Payouts always use the guest control customer and the debtor control
                        // account, with no deposit branch.
                        wSupPayData["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                        wSupPayData["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        wSupPayData["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;

                        long wSageReturnID = getSageID(wPayData.supplierPayments[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        wSupPayData["ID"] = wSageReturnID;
                        // Unlike the receipt loop, the GUID is looked up for every matched payout,
                        // including ones dropped by the check below.
                        wSupPayData["InternalGuid"] = getInternalGUID(wPayData.supplierPayments[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;

                        if (!pDoPost || GarletorCache.ActiveVenue.AccountingSystem != 1 || wSageReturnID <= 0)
                        {
                            // The nested bank account object is built from the GL code, which
                            // serves as Name, XeroCode and BankName. Its ID is the first mapping's
                            // account, so it agrees with BankAccountId above.
                            JObject wBankAccData = new JObject();
                            wBankAccData["Name"] = wSupPayData["GLCode"];
                            wBankAccData["XeroCode"] = wBankAccData["Name"];
                            wBankAccData["Description"] = wSupPayData["GLDesc"];
                            wBankAccData["BankName"] = wBankAccData["Name"];
                            wBankAccData["Active"] = true;
                            wBankAccData["Default"] = false;
                            wBankAccData["ID"] = wPayCtrls[0].Pastel_InternalID;
                            wSupPayData["BankAccount"] = wBankAccData;
                            // Every payout record gets the supplier object returned by the single
                            // miscSupplier call.
                            wSupPayData["Supplier"] = wResp;
                            pObjList.Add(wSupPayData);
                        }
                    }
                }// Pay Outs

                // Retained credits. This list is only filled when the system is neither 1 nor 2,
                // so the system-1 branches and the drop rule in this loop never apply.
                for (int i = 0; i < wPayData.retCredits.Count; i++)
                {
                    // Matches on TransType and Source only, like payouts.
                    var wPayCtrls = pMappings.Where(x => x.Transtype == wPayData.retCredits[i].TransType && x.Source == wPayData.retCredits[i].TransSource).ToList();
                    if (wPayCtrls != null && wPayCtrls.Count > 0)
                    {
                        wPayCtrlID = wPayCtrls[0].PaymentTypeID;
                        // Add the Payments Details
                        wSupPayData = new JObject();
                        wSupPayData["TransactionIDs"] = ConvertJsonToString(wPayData.retCredits[i].TransIds.Select(x => x.TransactionID).ToList());
                        wSupPayData["PostSupplierPayment"] = false;
                        // The bank account starts from the first entry of wSSMaps and is
                        // overridden below for payment types 28 and 29.
                        wSupPayData["BankAccountId"] = wSSMaps != null && wSSMaps.Count > 0  ? wSSMaps[0].Pastel_InternalID : -1;
                        wSupPayData["BankAccountGuid"] = wSSMaps != null && wSSMaps.Count > 0 ? wSSMaps[0].InternalGuid : Guid.Empty;
                        wSupPayData["Reference"] = wPayData.retCredits[i].GLDescription;
                        wSupPayData["Total"] = wPayData.retCredits[i].Amount;
                        // A minimum EffectiveDate falls back to the export date. This loop dates
                        // by EffectiveDate, while receipts and payouts use DateCreated.
                        wSupPayData["Date"] = isDateMinValue(wPayData.retCredits[i].EffectiveDate) ? pData.ExportDate : wPayData.retCredits[i].EffectiveDate;
                        wSupPayData["PaymentTypeID"] = wPayCtrlID;
                        wExpenseType = -1; // Expense Types only used for Tip Payouts and Xero Commissions - here we just have to pass '-1'
                        wSupPayData["ExpenseTypeID"] = wExpenseType;
                        wSupPayData["Discount"] = 0;
                        wSupPayData["Reconciled"] = false;
                        // Invoice Information
                        wSupPayData["InvoiceID"] = pData.ExportID;
                        wSupPayData["IsDeposit"] = wPayData.retCredits[i].IsDepositPayment;
                        wSupPayData["IsPayOut"] = false;
                        // Marked as not a refund explicitly, so this record and a refund record
                        // differ by this key alone.
                        wSupPayData["IsRefund"] = false;
                        wSupPayData["GLCode"] = wPayData.retCredits[i].GLCode;
                        if (string.IsNullOrEmpty(wSupPayData["GLCode"].ToString()))
                            wSupPayData["GLCode"] = "Undefined";
                        wSupPayData["GLDesc"] = wPayData.retCredits[i].GLDescription;
                        if (string.IsNullOrEmpty(wSupPayData["GLDesc"].ToString()))
                            wSupPayData["GLDesc"] = "Undefined";
                        wSupPayData["Description"] = wSupPayData["GLDesc"];
                        wSupPayData["Comments"] = wPayData.retCredits[i].Debtor;
                        string wTmpGLDesc = wSupPayData["GLDesc"].ToString();
                        if (wPayData.retCredits[i].IsDepositPayment)
                            wTmpGLDesc += " (Deposit)";
                        else if (wPayData.retCredits[i].IsPaymentMade)
                            wTmpGLDesc += " (PayOut)";
                        wSupPayData["XeroReference"] = wTmpGLDesc + " - " + pData.ExportID;
                        if (wPayData.retCredits[i].TransIds.Count == 1)
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " - " + wPayData.retCredits[i].TransIds[0].TransactionID;
                        else
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " S-INV-" + pData.ExportID;

                        PaymentMethods wPaymentType = PaymentMethods.Cash;
                        // The type picks bank account and method together. For example, 28 takes
                        // the first entry of wFNBMaps and CreditCard, 29 takes the first entry of
                        // wZapperMaps and EFT, and any other type keeps the wSSMaps account and
                        // Cash.
                        if (wPayCtrlID == 28)
                        {
                            wSupPayData["BankAccountId"] = wFNBMaps != null && wFNBMaps.Count > 0 ? wFNBMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wFNBMaps != null && wFNBMaps.Count > 0 ? wFNBMaps[0].InternalGuid : Guid.Empty;
                            wPaymentType = PaymentMethods.CreditCard;
                        }
                        else if (wPayCtrlID == 29)
                        {
                            wSupPayData["BankAccountId"] = wZapperMaps != null && wZapperMaps.Count > 0 ? wZapperMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wZapperMaps != null && wZapperMaps.Count > 0 ? wZapperMaps[0].InternalGuid : Guid.Empty;
                            wPaymentType = PaymentMethods.EFT;
                        }

                        wSupPayData["PaymentMethod"] = (Int32)wPaymentType;

                        wSupPayData["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;

                        if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                        {
                            // For Deposits, we need to debit the Suspense Control Account in stead of the Debtors Control
                            wSupPayData["Debtor"] = wPayData.retCredits[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }
                        else
                        {
                            wSupPayData["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }

                        wSupPayData["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                        wSupPayData["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                        // On the systems that reach this loop, the system-1 drop rule cannot
                        // apply, so every matched credit is added. If posting is on, a credit with
                        // a positive ID is then skipped in the posting phase.
                        long wSageReturnID = getSageID(wPayData.retCredits[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        wSupPayData["ID"] = wSageReturnID;
                        wSupPayData["InternalGuid"] = getInternalGUID(wPayData.retCredits[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;

                        if (!pDoPost || GarletorCache.ActiveVenue.AccountingSystem != 1 || wSageReturnID <= 0)
                        {
                            pObjList.Add(wSupPayData);
                        }
                    }
                } // Retained Credits

                // Gratuity payouts. These are identified by an expense type instead of a payment
                // type, so PaymentTypeID is sent as -1.
                for (int i = 0; i < wPayData.gratuities.Count; i++)
                {
                    // Matches on TransType and Source only. wPayCtrlID is not updated in this
                    // loop.
                    var wPayCtrls = pMappings.Where(x => x.Transtype == wPayData.gratuities[i].TransType && x.Source == wPayData.gratuities[i].TransSource).ToList();
                    if (wPayCtrls != null && wPayCtrls.Count > 0)
                    {
                        // Add the Payments Details
                        wSupPayData = new JObject();
                        wSupPayData["TransactionIDs"] = ConvertJsonToString(wPayData.gratuities[i].TransIds.Select(x => x.TransactionID).ToList());
                        wSupPayData["PostSupplierPayment"] = false;
                        wSupPayData["Reference"] = wPayData.gratuities[i].GLDescription;
                        wSupPayData["Total"] = wPayData.gratuities[i].Amount;
                        wSupPayData["Date"] = wPayData.gratuities[i].DateCreated;
                        // The mapping's expense type goes into the record and picks the bank
                        // account and method below.
                        wExpenseType = wPayCtrls[0].ExpenseTypeID;
                        wSupPayData["PaymentTypeID"] = -1;
                        wSupPayData["ExpenseTypeID"] = wExpenseType;
                        wSupPayData["Discount"] = 0;
                        wSupPayData["Reconciled"] = false;
                        // Invoice Information
                        wSupPayData["InvoiceID"] = pData.ExportID;
                        wSupPayData["IsDeposit"] = wPayData.gratuities[i].IsDepositPayment;
                        wSupPayData["IsPayOut"] = false;
                        // The bank account defaults to the first entry of wSSMaps, and expense
                        // types 18 and 19 replace it below.
                        wSupPayData["BankAccountId"] = wSSMaps != null && wSSMaps.Count > 0  ? wSSMaps[0].Pastel_InternalID : -1;
                        wSupPayData["BankAccountGuid"] = wSSMaps != null && wSSMaps.Count > 0  ? wSSMaps[0].InternalGuid : Guid.Empty;
                        wSupPayData["GLCode"] = wPayData.gratuities[i].GLCode;
                        if (string.IsNullOrEmpty(wSupPayData["GLCode"].ToString()))
                            wSupPayData["GLCode"] = "Undefined";
                        wSupPayData["GLDesc"] = wPayData.gratuities[i].GLDescription;
                        if (string.IsNullOrEmpty(wSupPayData["GLDesc"].ToString()))
                            wSupPayData["GLDesc"] = "Undefined";
                        wSupPayData["Description"] = wSupPayData["GLDesc"];
                        wSupPayData["Comments"] = wPayData.gratuities[i].Debtor;
                        string wTmpGLDesc = wSupPayData["GLDesc"].ToString();
                        if (wPayData.gratuities[i].IsDepositPayment)
                            wTmpGLDesc += " (Deposit)";
                        else if (wPayData.gratuities[i].IsPaymentMade)
                            wTmpGLDesc += " (PayOut)";
                        wSupPayData["XeroReference"] = wTmpGLDesc + " - " + pData.ExportID;
                        if (wPayData.gratuities[i].TransIds.Count == 1)
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " - " + wPayData.gratuities[i].TransIds[0].TransactionID;
                        else
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " S-INV-" + pData.ExportID;

                        PaymentMethods wPaymentType = PaymentMethods.Cash;
                        // For example, expense type 18 gives the first entry of wFNBMaps and
                        // CreditCard, 19 gives the first entry of wZapperMaps and EFT, and any
                        // other type keeps the wSSMaps account and Cash.
                        if (wExpenseType == 18)
                        {
                            wSupPayData["BankAccountId"] = wFNBMaps != null && wFNBMaps.Count > 0 ? wFNBMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wFNBMaps != null && wFNBMaps.Count > 0 ? wFNBMaps[0].InternalGuid : Guid.Empty;
                            wPaymentType = PaymentMethods.CreditCard;
                        }
                        else if (wExpenseType == 19)
                        {
                            wSupPayData["BankAccountId"] = wZapperMaps != null && wZapperMaps.Count > 0 ? wZapperMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wZapperMaps != null && wZapperMaps.Count > 0 ? wZapperMaps[0].InternalGuid : Guid.Empty;
                            wPaymentType = PaymentMethods.EFT;
                        }
                        
                        wSupPayData["PaymentMethod"] = (Int32)wPaymentType;

                        wSupPayData["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                        // Same debtor rule as receipts: on system 1 a deposit line debits the
                        // deposit GL code.
                        if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                        {
                            // For Deposits, we need to debit the Suspense Control Account in stead of the Debtors Control
                            wSupPayData["Debtor"] = wPayData.gratuities[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }
                        else
                        {
                            wSupPayData["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }

                        wSupPayData["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                        wSupPayData["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                        // As in the other loops, a positive ID on system 1 with posting on drops
                        // the record from the list.
                        long wSageReturnID = getSageID(wPayData.gratuities[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        wSupPayData["ID"] = wSageReturnID;
                        wSupPayData["InternalGuid"] = getInternalGUID(wPayData.gratuities[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        if (!pDoPost || GarletorCache.ActiveVenue.AccountingSystem != 1 || wSageReturnID <= 0)
                        {
                            pObjList.Add(wSupPayData);
                        }
                    }
                } // Gratuity Payouts

                // Commission payouts. These also send PaymentTypeID -1 with the mapping's expense
                // type, but the bank account always comes from the first entry of wZiGoMaps, not
                // from the expense type.
                for (int i = 0; i < wPayData.commissions.Count; i++)
                {
                    var wPayCtrls = pMappings.Where(x => x.Transtype == wPayData.commissions[i].TransType && x.Source == wPayData.commissions[i].TransSource).ToList();
                    if (wPayCtrls != null && wPayCtrls.Count > 0)
                    {
                        // Add the Payments Details
                        wSupPayData = new JObject();
                        wSupPayData["TransactionIDs"] = ConvertJsonToString(wPayData.commissions[i].TransIds.Select(x => x.TransactionID).ToList());
                        wSupPayData["PostSupplierPayment"] = false;
                        wSupPayData["Reference"] = wPayData.commissions[i].GLDescription;
                        wSupPayData["Total"] = wPayData.commissions[i].Amount;
                        wSupPayData["Date"] = wPayData.commissions[i].DateCreated;
                        wExpenseType = wPayCtrls[0].ExpenseTypeID;
                        wSupPayData["PaymentTypeID"] = -1;
                        wSupPayData["ExpenseTypeID"] = wExpenseType;
                        wSupPayData["Discount"] = 0;
                        wSupPayData["Reconciled"] = false;
                        // Invoice Information
                        wSupPayData["InvoiceID"] = pData.ExportID;
                        wSupPayData["IsDeposit"] = wPayData.commissions[i].IsDepositPayment;
                        wSupPayData["IsPayOut"] = false;
                        // If no mapping references that payment method, BankAccountId is -1 and
                        // the GUID is empty.
                        wSupPayData["BankAccountId"] = wZiGoMaps != null && wZiGoMaps.Count > 0 ? wZiGoMaps[0].Pastel_InternalID : -1;
                        wSupPayData["BankAccountGuid"] = wZiGoMaps != null && wZiGoMaps.Count > 0 ? wZiGoMaps[0].InternalGuid : Guid.Empty;
                        wSupPayData["GLCode"] = wPayData.commissions[i].GLCode;
                        if (string.IsNullOrEmpty(wSupPayData["GLCode"].ToString()))
                            wSupPayData["GLCode"] = "Undefined";
                        wSupPayData["GLDesc"] = wPayData.commissions[i].GLDescription;
                        if (string.IsNullOrEmpty(wSupPayData["GLDesc"].ToString()))
                            wSupPayData["GLDesc"] = "Undefined";
                        wSupPayData["Description"] = wSupPayData["GLDesc"];
                        wSupPayData["Comments"] = wPayData.commissions[i].Debtor;
                        string wTmpGLDesc = wSupPayData["GLDesc"].ToString();
                        if (wPayData.commissions[i].IsDepositPayment)
                            wTmpGLDesc += " (Deposit)";
                        else if (wPayData.commissions[i].IsPaymentMade)
                            wTmpGLDesc += " (PayOut)";
                        wSupPayData["XeroReference"] = wTmpGLDesc + " - " + pData.ExportID;

                        if (wPayData.commissions[i].TransIds.Count == 1)
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " - " + wPayData.commissions[i].TransIds[0].TransactionID;
                        else
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " S-INV-" + pData.ExportID;
                        // The method is the raw integer 4, not cast from the enum, and it is the
                        // same for every commission.
                        wSupPayData["PaymentMethod"] = 4;

                        wSupPayData["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;

                        if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                        {
                            // For Deposits, we need to debit the Suspense Control Account in stead of the Debtors Control
                            wSupPayData["Debtor"] = wPayData.commissions[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }
                        else
                        {
                            wSupPayData["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }

                        wSupPayData["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                        wSupPayData["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                        // The same ID lookup and drop rule as the other loops decide whether the
                        // record is kept.
                        long wSageReturnID = getSageID(wPayData.commissions[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        wSupPayData["ID"] = wSageReturnID;
                        wSupPayData["InternalGuid"] = getInternalGUID(wPayData.commissions[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        if (!pDoPost || GarletorCache.ActiveVenue.AccountingSystem != 1 || wSageReturnID <= 0)
                        {
                            pObjList.Add(wSupPayData);
                        }
                    }
                } // Xero commission Payouts

                // Refunds. These pick the bank account in priority order and may negate the amount
                // before the record is kept.
                for (int i = 0; i < wPayData.refunds.Count; i++)
                {
                    // Matches on TransType and Source only. The payment type below does not come
                    // from this mapping.
                    var wPayCtrls = pMappings.Where(x => x.Transtype == wPayData.refunds[i].TransType && x.Source == wPayData.refunds[i].TransSource).ToList();
                    if (wPayCtrls != null && wPayCtrls.Count > 0)
                    {
                        // The payment type comes from the refund line item itself, not from the
                        // mapping. It drives both the bank account choice and the method.
                        wPayCtrlID = wPayData.refunds[i].PaymentTypeID;
                        // Add the Payments Details
                        wSupPayData = new JObject();
                        wSupPayData["TransactionIDs"] = ConvertJsonToString(wPayData.refunds[i].TransIds.Select(x => x.TransactionID).ToList());
                        wSupPayData["PostSupplierPayment"] = false;
                        // The first entry of wSSMaps is the fallback. The checks below run in
                        // priority order: the mapping's refund bank, then type 28, then type 29.
                        wSupPayData["BankAccountId"] = wSSMaps != null && wSSMaps.Count > 0  ? wSSMaps[0].Pastel_InternalID : -1;
                        wSupPayData["BankAccountGuid"] = wSSMaps != null && wSSMaps.Count > 0 ? wSSMaps[0].InternalGuid : Guid.Empty;
                        // A positive refund bank on the first mapping wins even when the type is
                        // 28 or 29. In that case the bank comes from the refund mapping while the
                        // method below still follows the type.
                        if (wPayCtrls[0].RefundBankCtrlID > 0)
                        {
                            PastelMapping wExists = pMappings.Find(x => x.Transtype == wPayData.refunds[i].TransType && x.Source == TransactionSource.NONE &&
                                    x.PaymentTypeID == wPayCtrls[0].RefundPayTypeID); // Have to use the Refund bank defined on the mapping for CCards/ECards RefundBankCtrl (debit or bond accounts)
                            wSupPayData["BankAccountId"] = wExists.Pastel_InternalID;
                            wSupPayData["BankAccountGuid"] = wExists.InternalGuid;
                        }
                        else if (wPayCtrlID == 28)
                        {
                            wSupPayData["BankAccountId"] = wFNBMaps != null && wFNBMaps.Count > 0 ? wFNBMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wFNBMaps != null && wFNBMaps.Count > 0 ? wFNBMaps[0].InternalGuid : Guid.Empty;
                        }
                        else if (wPayCtrlID == 29)
                        {
                            wSupPayData["BankAccountId"] = wZapperMaps != null && wZapperMaps.Count > 0 ? wZapperMaps[0].Pastel_InternalID : -1;
                            wSupPayData["BankAccountGuid"] = wZapperMaps != null && wZapperMaps.Count > 0 ? wZapperMaps[0].InternalGuid : Guid.Empty;
                        }

                        // For Xero we have to add the date and the transaction IDs to the reference
                        if (GarletorCache.ActiveVenue.AccountingSystem == 2)
                            wSupPayData["Reference"] = wPayData.refunds[i].GLDescription + " " + (isDateMinValue(wPayData.refunds[i].EffectiveDate) ? pData.ExportDate : wPayData.refunds[i].EffectiveDate) + wSupPayData["TransactionIDs"].ToString().Replace('[', '(').Replace(']', ')');
                        else
                            wSupPayData["Reference"] = wPayData.refunds[i].GLDescription;

                        // The date falls back to the export date when DateCreated is the minimum
                        // value, while the reference above uses EffectiveDate with the same
                        // fallback. The two dates can therefore differ on one record.
                        wSupPayData["Date"] = isDateMinValue(wPayData.refunds[i].DateCreated) ? pData.ExportDate : wPayData.refunds[i].DateCreated;
                        // With PostRefundsToRefundCtrl set, the sign flips. For example, an Amount
                        // of 150 is sent as -150, and without the setting as 150.
                        wSupPayData["Total"] = GarletorCache.ActiveVenue.PostRefundsToRefundCtrl ? -wPayData.refunds[i].Amount : wPayData.refunds[i].Amount;
                        wSupPayData["PaymentTypeID"] = wPayCtrlID;
                        wExpenseType = -1;
                        wSupPayData["ExpenseTypeID"] = wExpenseType;
                        wSupPayData["Discount"] = 0;
                        wSupPayData["Reconciled"] = false;
                        // Invoice Information
                        wSupPayData["InvoiceID"] = pData.ExportID;
                        wSupPayData["IsDeposit"] = wPayData.refunds[i].IsDepositPayment;
                        wSupPayData["IsPayOut"] = false;
                        // Marks the record as a refund, in contrast to the false that retained
                        // credits send.
                        wSupPayData["IsRefund"] = true;
                        wSupPayData["GLCode"] = wPayData.refunds[i].GLCode;
                        if (string.IsNullOrEmpty(wSupPayData["GLCode"].ToString()))
                            wSupPayData["GLCode"] = "Undefined";
                        wSupPayData["GLDesc"] = wPayData.refunds[i].GLDescription;
                        if (string.IsNullOrEmpty(wSupPayData["GLDesc"].ToString()))
                            wSupPayData["GLDesc"] = "Undefined";
                        wSupPayData["Description"] = wSupPayData["GLDesc"];
                        wSupPayData["Comments"] = wPayData.refunds[i].Debtor;
                        string wTmpGLDesc = wSupPayData["GLDesc"].ToString();
                        if (wPayData.refunds[i].IsDepositPayment)
                            wTmpGLDesc += " (Deposit)";
                        else if (wPayData.refunds[i].IsPaymentMade)
                            wTmpGLDesc += " (PayOut)";
                        wSupPayData["XeroReference"] = wTmpGLDesc + " - " + pData.ExportID;
                        if (wPayData.refunds[i].TransIds.Count == 1)
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " - " + wPayData.refunds[i].TransIds[0].TransactionID;
                        else
                            wSupPayData["LineItemXeroRef"] = wSupPayData["GLDesc"] + " S-INV-" + pData.ExportID;

                        PaymentMethods wPaymentType = PaymentMethods.Cash;
                        // Same method mapping as retained credits: 28 gives CreditCard, 29 gives
                        // EFT, and everything else gives Cash.
                        if (wPayCtrlID == 28)
                            wPaymentType = PaymentMethods.CreditCard;
                        else if (wPayCtrlID == 29)
                            wPaymentType = PaymentMethods.EFT;

                        wSupPayData["PaymentMethod"] = (Int32)wPaymentType;
                        // On system 1 this customer is overwritten below, so deposit refunds go to
                        // the deposit customer, as deposit receipts do.
                        wSupPayData["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;

                        if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                        {
                            // For Deposits, we need to debit the Suspense Control Account in stead of the Debtors Control
                            wSupPayData["CustomerId"] = wPayData.refunds[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelDepositID : GarletorCache.ActiveVenue.PastelGuestControlID;
                            wSupPayData["Debtor"] = wPayData.refunds[i].IsDepositPayment ? GarletorCache.ActiveVenue.PastelGLDepositCode : GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }
                        else
                        {
                            wSupPayData["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;
                        }

                        wSupPayData["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                        wSupPayData["DepositAccount"] = GarletorCache.ActiveVenue.PastelGLDepositCode;
                        long wSageReturnID = getSageID(wPayData.refunds[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        wSupPayData["ID"] = wSageReturnID;
                        wSupPayData["InternalGuid"] = getInternalGUID(wPayData.refunds[i].TransIds.Select(x => x.TransactionID).ToList(), "TransactionID", pData.ExportID).Result;
                        // Unlike the other lookups, this one receives the full transaction entries
                        // rather than just their IDs.
                        wSupPayData["RefundedPayIDs"] = getRefundedPayments(wPayData.refunds[i].TransIds, pData.ExportID).Result;
                        // Same keep rule as the other loops: on system 1 with posting on, a refund
                        // that already has an ID is left out of the list.
                        if (!pDoPost || GarletorCache.ActiveVenue.AccountingSystem != 1 || wSageReturnID <= 0)
                        {
                            pObjList.Add(wSupPayData);
                        }
                    }
                } // Refunds

                // Now post all the data
                if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != 2)
                {
                    // Records are posted in list order: receipts, payouts, retained credits,
                    // gratuities, commissions, refunds. Records sent before a failure stay posted
                    // and linked, because nothing is rolled back.
                    foreach (JObject wPayment in pObjList)
                    {
                        // Check if the posting already has an ID, so that we do not post again
                        if ((long)wPayment["ID"] <= 0)
                        {
                            // Filled by getWebResponse with either the reply body or the error
                            // text.
                            string wResponse = "";
                            // The PostSupplierPayment flag picks the endpoint, and a record
                            // without the key goes to CustomerReceipt/Save. The first failed send
                            // stops the whole run, so later records stay unposted.
                            if (!getWebResponse(wPayment["PostSupplierPayment"] != null && Convert.ToBoolean(wPayment["PostSupplierPayment"]) ? "SupplierPayment/Save" : "CustomerReceipt/Save", wPayment, ref wResponse, pData.ExportID, false))
                            {
                                // If we fail on a single line, we don't do the rest, we just return the error and exit
                                pMessage = wResponse;
                                return false;
                            }
                            else
                            {
                                // We have to add the Internal Pastel ID into the Sage Link Table so that we can use it with the update
                                wSupPayData = JObject.Parse(wResponse);
                                // The reply is parsed into the shared variable, whose ID becomes
                                // the link target. Records without transaction IDs are posted but
                                // not linked.
                                if (!wPayment["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(wPayment["TransactionIDs"].ToString()))
                                {
                                    // Parses back the string stored when the record was built,
                                    // giving one array entry per transaction.
                                    JArray wTransIDs = (JArray)ConvertStringToJson(wPayment["TransactionIDs"].ToString());
                                    if (!wTransIDs.IsNullOrEmpty())
                                    {
                                        // Every transaction link is attempted even after one
                                        // fails. The failure is reported only after the loop, so a
                                        // partial set of links can exist.
                                        bool wReturn = true;
                                        for (int i = 0; i < wTransIDs.Count; i++)
                                        {
                                            // Each link ties one transaction and this export's
                                            // close ID to the ID returned by the post. getSageID
                                            // then finds that ID on a later run, and the record is
                                            // skipped instead of posted again.
                                            AddLinkStruct wLinkData = initStruct();
                                            wLinkData.UpdateFieldName = "Pastel_InternalID";
                                            wLinkData.Pastel_InternalID = (long)wSupPayData["ID"];
                                            wLinkData.TransactionID = (int)wTransIDs[i];
                                            wLinkData.CloseID = pData.ExportID;

                                            // A false from addLink is only recorded here, and the
                                            // run fails after all links for this record were
                                            // tried.
                                            if (!addLink(wLinkData))
                                            {
                                                wReturn = false;
                                            }
                                        }

                                        if (!wReturn)
                                        {
                                            // Ends the run before the remaining records are
                                            // posted, with this fixed message in place of the
                                            // service reply.
                                            pMessage = "Could not map object";
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception, including one from a blocked lookup, ends the run with its
                // message. pObjList keeps the records added before the throw.
                pMessage = e.Message;
                // The exception is logged as a problem for the active venue before false is
                // returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Problem, "", e);
                return false;
            }

            // Reached when every needed post and link succeeded, or when nothing had to be posted.
            return true;
        }

    }
}
