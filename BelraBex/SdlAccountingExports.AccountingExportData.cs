/*
 * Turns one export batch into the data an accounting export needs. GetAccountingExportData calls
 * the batch loaders in a fixed order: tax invoices, retained credits, payments, payment
 * allocations, expense allocations, credit notes, supplier invoices, supplier credit notes,
 * suppliers, taxes and debtors. For most of them it copies each raw JObject into a named JArray of
 * the out bundle, and it maps records or their lines into AccountingTransStruct rows appended to
 * result.Transactions. Supplier invoices and supplier credit notes are instead summed per document
 * into AccountingGRVInvoices and joined to goods received or returned details by order number.
 * Every step writes into the same result and bundle, so the row order in Transactions follows the
 * loader order.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Builds the full accounting export for one export batch: a flat list of transaction rows
        /// for the accounting package, grouped supplier invoice and credit note totals, and a JSON
        /// bundle of the raw documents. Every loader is called with the same export ID as both
        /// bounds, so only that one batch is read. Any exception is logged and thrown on to the
        /// caller, as SdlMonthEnds.GetAcountingSummaryData's are, so no partly filled result is
        /// returned.
        /// </summary>
        public static AccountingExportStruct GetAccountingExportData(int pExportID, AccountingExportBalances pBalances, out JObject pAccountingData)
        {
            // The result is filled step by step inside the try; on an exception the method throws
            // before returning it, so a caller never sees a partly built result.
            AccountingExportStruct result = new AccountingExportStruct();
            // Assigned before the try block, so that the caller's variable holds the bundle as far
            // as it was filled when an exception is thrown on.
            pAccountingData = new JObject();

            // One try wraps every loader; apart from the issue-date parsing below, which catches
            // its own errors, any failure in a loader or a field conversion ends the whole export.
            try
            {
                List<JObject> lTaxInvObjs = new List<JObject>();
                // Balances are passed through untouched; nothing in this method reads or changes
                // them.
                result.Transactions = new List<AccountingTransStruct>();
                result.Balances = pBalances;

                string lErrorInfo;
                // TaxInvoices fills lTaxInvObjs through ref; the same list feeds both the
                // TaxInvoices bundle array and the rows built from invoice lines below.
                TaxInvoices(false, ref lTaxInvObjs, true, pExportID, pExportID, out lErrorInfo, -1);

                // Wrapping the list in a JArray stores it under one named bundle key; an empty
                // list gives an empty array rather than a missing key.
                JArray lTaxInvoices = new JArray();
                foreach (var lObj in lTaxInvObjs)
                {
                    lTaxInvoices.Add(lObj);
                }
                pAccountingData["TaxInvoices"] = lTaxInvoices;

                // Each line of each invoice becomes one row, with InvoiceID, DueDate and Debtor
                // from the header repeated on every line, so an invoice with three lines gives
                // three rows. An object with no Lines entry makes the inner foreach throw, which
                // the outer catch logs and throws on.
                foreach (var lObj in lTaxInvObjs)
                {
                    var lLines = lObj["Lines"];
                    foreach (var lLine in lLines)
                    {
                        AccountingTransStruct lTransaction = new AccountingTransStruct();
                        // Every field mapping here follows one pattern: a missing key gives -1 for
                        // IDs, DateTime.MinValue for dates, 0 for amounts and percentages and an
                        // empty string for text, while a value that is present but cannot be
                        // converted to the target type throws.
                        lTransaction.InvoiceID = lObj["InvoiceID"] != null ? Convert.ToInt32(lObj["InvoiceID"]) : -1;
                        // InvoiceDate takes the header's DueDate, not an issue date.
                        lTransaction.InvoiceDate = lObj["DueDate"] != null ? Convert.ToDateTime(lObj["DueDate"]) : DateTime.MinValue;
                        lTransaction.CreatedDate = lLine["Created"] != null ? Convert.ToDateTime(lLine["Created"]) : DateTime.MinValue;
                        lTransaction.BankDate = lLine["BankDate"] != null ? Convert.ToDateTime(lLine["BankDate"]) : DateTime.MinValue;
                        lTransaction.EffectiveDate = lLine["Effective"] != null ? Convert.ToDateTime(lLine["Effective"]) : DateTime.MinValue;
                        // For tax invoice rows Description carries the debtor name; payment rows
                        // further down put the debtor in CompanyName instead.
                        lTransaction.Description = lObj["Debtor"] != null ? lObj["Debtor"].ToString() : string.Empty;
                        lTransaction.GLCode = lLine["Code"] != null ? lLine["Code"].ToString() : string.Empty;
                        lTransaction.GLDescription = lLine["Description"] != null ? lLine["Description"].ToString() : string.Empty;
                        // Tax and Total are read per line, so a row's Amount is that line's total
                        // and not the invoice total.
                        lTransaction.TaxAmount = lLine["Tax"] != null ? Convert.ToDecimal(lLine["Tax"]) : 0;
                        lTransaction.TaxPercentage = lLine["TaxPercentageNonDivided"] != null ? Convert.ToDouble(lLine["TaxPercentageNonDivided"]) : 0;
                        lTransaction.Amount = lLine["Total"] != null ? Convert.ToDecimal(lLine["Total"]) : 0;
                        lTransaction.ExpenseTypeID = lLine["ExpenseTypeID"] != null ? Convert.ToInt32(lLine["ExpenseTypeID"]) : -1;
                        lTransaction.PaymentTypeID = lLine["PaymentTypeID"] != null ? Convert.ToInt32(lLine["PaymentTypeID"]) : -1;
                        lTransaction.TransactionID = lLine["TransactionID"] != null ? Convert.ToInt32(lLine["TransactionID"]) : -1;
                        lTransaction.LevyID = lLine["LevyID"] != null ? Convert.ToInt32(lLine["LevyID"]) : -1;
                        lTransaction.TaxID = lLine["TaxID"] != null ? Convert.ToInt32(lLine["TaxID"]) : -1;
                        lTransaction.ProductID = lLine["ProductID"] != null ? Convert.ToInt32(lLine["ProductID"]) : -1;
                        lTransaction.CategoryID = lLine["CategoryID"] != null ? Convert.ToInt32(lLine["CategoryID"]) : -1;
                        lTransaction.SubCategoryID = lLine["SubCategoryID"] != null ? Convert.ToInt32(lLine["SubCategoryID"]) : -1;
                        lTransaction.PosRevenueID = lLine["PosRevenueID"] != null ? Convert.ToInt32(lLine["PosRevenueID"]) : -1;
                        // The flag is read from the key "pIsAccom" exactly as spelled; a line
                        // without that key gives false.
                        lTransaction.IsAccom = lLine["pIsAccom"] != null ? Convert.ToBoolean(lLine["pIsAccom"]) : false;

                        // Tax invoice rows keep their sign and are marked ExcludeFromOthers; both
                        // flags are acted on by whatever later reads the Transactions list.
                        lTransaction.AdjustNegativeAmount = false;
                        lTransaction.ExcludeFromOthers = true;
                        result.Transactions.Add(lTransaction);
                    }
                }

                // Retained credits are not placed in the bundle, and each record maps to exactly
                // one row because these records carry no Lines array.
                List<JObject> lCreditNoteRefunds = new List<JObject>();
                RetainedCredits(false, ref lCreditNoteRefunds, pExportID, pExportID, out lErrorInfo, -1);
                foreach (var lCreditNoteRefund in lCreditNoteRefunds)
                {
                    AccountingTransStruct lTransaction = new AccountingTransStruct();

                    lTransaction.InvoiceID = lCreditNoteRefund["InvoiceID"] != null ? Convert.ToInt32(lCreditNoteRefund["InvoiceID"]) : -1;
                    lTransaction.InvoiceDate = lCreditNoteRefund["DueDate"] != null ? Convert.ToDateTime(lCreditNoteRefund["DueDate"]) : DateTime.MinValue;
                    lTransaction.EffectiveDate = lCreditNoteRefund["DateEffective"] != null ? Convert.ToDateTime(lCreditNoteRefund["DateEffective"]) : DateTime.MinValue;
                    // BankDate and CreatedDate both come from DateCreated, so the two are equal on
                    // every retained-credit row.
                    lTransaction.BankDate = lCreditNoteRefund["DateCreated"] != null ? Convert.ToDateTime(lCreditNoteRefund["DateCreated"]) : DateTime.MinValue;
                    lTransaction.CreatedDate = lCreditNoteRefund["DateCreated"] != null ? Convert.ToDateTime(lCreditNoteRefund["DateCreated"]) : DateTime.MinValue;
                    lTransaction.Description = lCreditNoteRefund["Debtor"] != null ? lCreditNoteRefund["Debtor"].ToString() : string.Empty;
                    lTransaction.GLCode = lCreditNoteRefund["GLCode"] != null ? lCreditNoteRefund["GLCode"].ToString() : string.Empty;
                    lTransaction.GLDescription = lCreditNoteRefund["GLDesc"] != null ? lCreditNoteRefund["GLDesc"].ToString() : string.Empty;
                    // Tax and amount use the ReportTax and ReportTotal keys, not the Tax and Total
                    // keys read by the other loaders.
                    lTransaction.TaxAmount = lCreditNoteRefund["ReportTax"] != null ? Convert.ToDecimal(lCreditNoteRefund["ReportTax"]) : 0;
                    lTransaction.TaxPercentage = lCreditNoteRefund["TaxPercentageNonDivided"] != null ? Convert.ToDouble(lCreditNoteRefund["TaxPercentageNonDivided"]) : 0;
                    lTransaction.Amount = lCreditNoteRefund["ReportTotal"] != null ? Convert.ToDecimal(lCreditNoteRefund["ReportTotal"]) : 0;
                    lTransaction.ExpenseTypeID = lCreditNoteRefund["ExpenseTypeID"] != null ? Convert.ToInt32(lCreditNoteRefund["ExpenseTypeID"]) : -1;
                    lTransaction.PaymentTypeID = lCreditNoteRefund["PaymentTypeID"] != null ? Convert.ToInt32(lCreditNoteRefund["PaymentTypeID"]) : -1;
                    // IsReFund is set to false here whatever the payment type.
                    lTransaction.IsReFund = false;
                    lTransaction.TransactionID = lCreditNoteRefund["TransactionID"] != null ? Convert.ToInt32(lCreditNoteRefund["TransactionID"]) : -1;
                    lTransaction.PosRevenueID = lCreditNoteRefund["PosRevenueID"] != null ? Convert.ToInt32(lCreditNoteRefund["PosRevenueID"]) : -1;
                    // The && form lets a missing key short-circuit to false without calling
                    // Convert.
                    lTransaction.OrigTranIsDeposit = lCreditNoteRefund["OrigTranIsDeposit"] != null && Convert.ToBoolean(lCreditNoteRefund["OrigTranIsDeposit"]);
                    lTransaction.AdjustNegativeAmount = false;
                    lTransaction.ExcludeFromOthers = false;
                    result.Transactions.Add(lTransaction);
                }

                // The bundle's Payments array holds every loaded record, including those that the
                // loop below turns into no row.
                List<JObject> lPayments = new List<JObject>();
                Payments(false, ref lPayments, pExportID, pExportID, out lErrorInfo, -1);
                JArray lPaymnetsArr = new JArray();
                foreach (var lPayment in lPayments)
                {
                    lPaymnetsArr.Add(lPayment);
                }
                pAccountingData["Payments"] = lPaymnetsArr;

                // Records are split by type: a PaymentTypeID above zero makes a payment row,
                // otherwise an ExpenseTypeID above zero makes an expense row, and a record with
                // neither above zero is left out of Transactions. Convert.ToInt32 on a missing key
                // gets a null object and returns 0, so such a record falls through to the next
                // test.
                foreach (var lPayment in lPayments)
                {
                    if (Convert.ToInt32(lPayment["PaymentTypeID"]) > 0) // payment
                    {

                        AccountingTransStruct lTransaction = new AccountingTransStruct();
                        lTransaction.InvoiceID = lPayment["InvoiceID"] != null ? Convert.ToInt32(lPayment["InvoiceID"]) : -1;

                        #region Issue Date Conversion
                        // The issue date is a slash-separated string read day first: part 0 is the
                        // day, part 1 the month and part 2 the year, so parts d, m and y give new
                        // DateTime(y, m, d), and any fourth part is ignored. A missing key or
                        // fewer than three parts gives MinValue.
                        try
                        {
                            if (lPayment["IssueDateString"] != null)
                            {
                                var lArrDate = lPayment["IssueDateString"].ToString().Split('/');
                                if (lArrDate != null && lArrDate.Length > 2)
                                {
                                    int lYear = !string.IsNullOrEmpty(lArrDate[2]) ? Convert.ToInt32(lArrDate[2]) : 0;
                                    int lMonth = !string.IsNullOrEmpty(lArrDate[1]) ? Convert.ToInt32(lArrDate[1]) : 0;
                                    int lDay = !string.IsNullOrEmpty(lArrDate[0]) ? Convert.ToInt32(lArrDate[0]) : 0;

                                    // An empty part becomes 0, and a zero year, month or day is
                                    // treated as no date instead of being passed to the DateTime
                                    // constructor, which would throw on it.
                                    if (lYear > 0 && lMonth > 0 && lDay > 0)
                                    {
                                        lTransaction.InvoiceDate = new DateTime(lYear, lMonth, lDay);
                                    }
                                    else
                                    {
                                        lTransaction.InvoiceDate = DateTime.MinValue;
                                    }
                                }
                                else
                                {
                                    lTransaction.InvoiceDate = DateTime.MinValue;
                                }
                            }
                            else
                            {
                                lTransaction.InvoiceDate = DateTime.MinValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A non-numeric part or an impossible date, such as day 31 in a 30-day
                            // month, throws inside the try. The catch logs it against the active
                            // venue and does not throw on, so only this field is blanked and the
                            // row is still added.
                            lTransaction.InvoiceDate = DateTime.MinValue;
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LogError, "", ex);
                        }
                        #endregion

                        // BankDate comes from the record's Date key and CreatedDate from
                        // DateCreated, so a payment row can carry two different dates.
                        lTransaction.EffectiveDate = lPayment["DateEffective"] != null ? Convert.ToDateTime(lPayment["DateEffective"]) : DateTime.MinValue;
                        lTransaction.BankDate = lPayment["Date"] != null ? Convert.ToDateTime(lPayment["Date"]) : DateTime.MinValue;
                        lTransaction.CreatedDate = lPayment["DateCreated"] != null ? Convert.ToDateTime(lPayment["DateCreated"]) : DateTime.MinValue;
                        // On payment rows the debtor goes to CompanyName, and Description holds
                        // the payment's Reference text.
                        lTransaction.CompanyName = lPayment["Debtor"] != null ? lPayment["Debtor"].ToString() : string.Empty;
                        lTransaction.Description = lPayment["Reference"] != null ? lPayment["Reference"].ToString() : string.Empty;
                        lTransaction.GLCode = lPayment["GLCode"] != null ? lPayment["GLCode"].ToString() : string.Empty;
                        lTransaction.GLDescription = lPayment["GLDesc"] != null ? lPayment["GLDesc"].ToString() : string.Empty;
                        lTransaction.TaxAmount = lPayment["Tax"] != null ? Convert.ToDecimal(lPayment["Tax"]) : 0;
                        lTransaction.Amount = lPayment["Total"] != null ? Convert.ToDecimal(lPayment["Total"]) : 0;
                        lTransaction.PaymentTypeID = lPayment["PaymentTypeID"] != null ? Convert.ToInt32(lPayment["PaymentTypeID"]) : -1;
                        // IsReFund is decided by SdlPaymentType.IsRefund on the payment type ID
                        // once that ID is above zero.
                        lTransaction.IsReFund = lTransaction.PaymentTypeID > 0 && SdlPaymentType.IsRefund(lTransaction.PaymentTypeID);
                        lTransaction.ReservationID = lPayment["ResID"] != null ? Convert.ToInt32(lPayment["ResID"]) : -1;
                        lTransaction.TransactionID = lPayment["TransactionID"] != null ? Convert.ToInt32(lPayment["TransactionID"]) : -1;
                        lTransaction.TaxID = lPayment["TaxID"] != null ? Convert.ToInt32(lPayment["TaxID"]) : -1;
                        // The Orig* fields and RefundID are copied only on payment rows; records
                        // without them get MinValue, -1 and false.
                        lTransaction.OrigTranCloseDate = lPayment["OrigTranCloseDate"] != null ? Convert.ToDateTime(lPayment["OrigTranCloseDate"]) : DateTime.MinValue;
                        lTransaction.OrigTranEffectiveDate = lPayment["OrigTranEffectiveDate"] != null ? Convert.ToDateTime(lPayment["OrigTranEffectiveDate"]) : DateTime.MinValue;
                        lTransaction.RefundID = lPayment["RefundID"] != null ? Convert.ToInt32(lPayment["RefundID"]) : -1;
                        lTransaction.OrigTranIsDeposit = lPayment["OrigTranIsDeposit"] != null && Convert.ToBoolean(lPayment["OrigTranIsDeposit"]);
                        lTransaction.PosRevenueID = lPayment["PosRevenueID"] != null ? Convert.ToInt32(lPayment["PosRevenueID"]) : -1;

                        // Payment rows are flagged AdjustNegativeAmount, like expense rows and
                        // payment allocation rows, so a consumer can treat their negative amounts
                        // as the expense branch's own note describes.
                        lTransaction.AdjustNegativeAmount = true;
                        result.Transactions.Add(lTransaction);

                    }
                    else if (Convert.ToInt32(lPayment["ExpenseTypeID"]) > 0) // expense
                    {
                        // Expense rows share the issue-date parsing above but set no BankDate or
                        // PaymentTypeID, and they put the debtor in Description rather than
                        // CompanyName.
                        AccountingTransStruct lTransaction = new AccountingTransStruct();
                        lTransaction.InvoiceID = lPayment["InvoiceID"] != null ? Convert.ToInt32(lPayment["InvoiceID"]) : -1;

                        #region Issue Date Conversion
                        try
                        {
                            if (lPayment["IssueDateString"] != null)
                            {
                                var lArrDate = lPayment["IssueDateString"].ToString().Split('/');
                                if (lArrDate != null && lArrDate.Length > 2)
                                {
                                    int lYear = !string.IsNullOrEmpty(lArrDate[2]) ? Convert.ToInt32(lArrDate[2]) : 0;
                                    int lMonth = !string.IsNullOrEmpty(lArrDate[1]) ? Convert.ToInt32(lArrDate[1]) : 0;
                                    int lDay = !string.IsNullOrEmpty(lArrDate[0]) ? Convert.ToInt32(lArrDate[0]) : 0;

                                    if (lYear > 0 && lMonth > 0 && lDay > 0)
                                    {
                                        lTransaction.InvoiceDate = new DateTime(lYear, lMonth, lDay);
                                    }
                                    else
                                    {
                                        lTransaction.InvoiceDate = DateTime.MinValue;
                                    }
                                }
                                else
                                {
                                    lTransaction.InvoiceDate = DateTime.MinValue;
                                }
                            }
                            else
                            {
                                lTransaction.InvoiceDate = DateTime.MinValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            lTransaction.InvoiceDate = DateTime.MinValue;
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LogError, "", ex);
                        }
                        #endregion

                        lTransaction.EffectiveDate = lPayment["DateEffective"] != null ? Convert.ToDateTime(lPayment["DateEffective"]) : DateTime.MinValue;
                        lTransaction.CreatedDate = lPayment["DateCreated"] != null ? Convert.ToDateTime(lPayment["DateCreated"]) : DateTime.MinValue;
                        lTransaction.Description = lPayment["Debtor"] != null ? lPayment["Debtor"].ToString() : string.Empty;
                        lTransaction.GLCode = lPayment["GLCode"] != null ? lPayment["GLCode"].ToString() : string.Empty;
                        lTransaction.GLDescription = lPayment["GLDesc"] != null ? lPayment["GLDesc"].ToString() : string.Empty;
                        lTransaction.TaxAmount = lPayment["Tax"] != null ? Convert.ToDecimal(lPayment["Tax"]) : 0;
                        lTransaction.Amount = lPayment["Total"] != null ? Convert.ToDecimal(lPayment["Total"]) : 0;
                        lTransaction.ExpenseTypeID = lPayment["ExpenseTypeID"] != null ? Convert.ToInt32(lPayment["ExpenseTypeID"]) : -1;
                        lTransaction.TransactionID = lPayment["TransactionID"] != null ? Convert.ToInt32(lPayment["TransactionID"]) : -1;

                        lTransaction.AdjustNegativeAmount = true;//set this to true to make negative amounts positive in pastel!!
                        lTransaction.TaxID = lPayment["TaxID"] != null ? Convert.ToInt32(lPayment["TaxID"]) : -1;
                        lTransaction.ExcludeFromOthers = lTransaction.IsReFund;
                        lTransaction.PosRevenueID = lPayment["PosRevenueID"] != null ? Convert.ToInt32(lPayment["PosRevenueID"]) : -1;

                        result.Transactions.Add(lTransaction);
                    }
                }

                #region Payment Allocations

                // lPayments is pointed at a new list for allocations, so the earlier payment
                // records are kept only in the Payments bundle array.
                lPayments = new List<JObject>();
                // When the venue's PastelExcludePayments setting is on, PaymentAllocations is
                // never called and the list stays empty, so the bundle gets an empty
                // PaymentAllocations array and no allocation rows are added.
                if (!SdlCache.ActiveVenue.PastelExcludePayments) {
                    PaymentAllocations(false, ref lPayments, pExportID, pExportID, out lErrorInfo, -1);
                }

                // A new array is made for each bundle key, so PaymentAllocations and
                // ExpenseAllocations hold separate arrays.
                JArray lPaymentsArr = new JArray();
                foreach (var lPayment in lPayments)
                {
                    lPaymentsArr.Add(lPayment);
                }
                pAccountingData["PaymentAllocations"] = lPaymentsArr;

                foreach (var lPayment in lPayments)
                {
                    // Only allocations with a positive PaymentTypeID become rows; the rest still
                    // appear in the bundle. Allocation rows read no IsReFund or Orig* fields and
                    // leave InvoiceDate unset.
                    if (Convert.ToInt32(lPayment["PaymentTypeID"]) > 0) // payment
                    {
                        AccountingTransStruct lTransaction = new AccountingTransStruct();
                        lTransaction.InvoiceID = lPayment["InvoiceID"] != null ? Convert.ToInt32(lPayment["InvoiceID"]) : -1;
                        lTransaction.EffectiveDate = lPayment["DateEffective"] != null ? Convert.ToDateTime(lPayment["DateEffective"]) : DateTime.MinValue;
                        lTransaction.BankDate = lPayment["Date"] != null ? Convert.ToDateTime(lPayment["Date"]) :
                            (lPayment["Date"] != null ? Convert.ToDateTime(lPayment["Date"]) : DateTime.MinValue);
                        lTransaction.CreatedDate = lPayment["DateCreated"] != null ? Convert.ToDateTime(lPayment["DateCreated"]) : DateTime.MinValue;
                        lTransaction.CompanyName = lPayment["Debtor"] != null ? lPayment["Debtor"].ToString() : string.Empty;
                        // Description takes the allocation's Comments key, and the debtor goes to
                        // CompanyName.
                        lTransaction.Description = lPayment["Comments"] != null ? lPayment["Comments"].ToString() : string.Empty;
                        lTransaction.GLCode = lPayment["GLCode"] != null ? lPayment["GLCode"].ToString() : string.Empty;
                        lTransaction.GLDescription = lPayment["GLDesc"] != null ? lPayment["GLDesc"].ToString() : string.Empty;
                        lTransaction.TaxAmount = lPayment["Tax"] != null ? Convert.ToDecimal(lPayment["Tax"]) : 0;
                        lTransaction.Amount = lPayment["Total"] != null ? Convert.ToDecimal(lPayment["Total"]) : 0;
                        lTransaction.PaymentTypeID = lPayment["PaymentTypeID"] != null ? Convert.ToInt32(lPayment["PaymentTypeID"]) : -1;
                        lTransaction.ReservationID = lPayment["ResID"] != null ? Convert.ToInt32(lPayment["ResID"]) : -1;
                        lTransaction.TransactionID = lPayment["TransactionID"] != null ? Convert.ToInt32(lPayment["TransactionID"]) : -1;
                        lTransaction.TaxID = lPayment["TaxID"] != null ? Convert.ToInt32(lPayment["TaxID"]) : -1;
                        lTransaction.PosRevenueID = lPayment["PosRevenueID"] != null ? Convert.ToInt32(lPayment["PosRevenueID"]) : -1;
                        lTransaction.AdjustNegativeAmount = true;

                        result.Transactions.Add(lTransaction);
                    }

                }

                #endregion

                #region Expense Allocations

                lPayments = new List<JObject>();
                // Expense allocations are loaded whatever PastelExcludePayments is set to.
                ExpenseAllocations(false, ref lPayments, pExportID, pExportID, out lErrorInfo, -1);

                lPaymentsArr = new JArray();
                foreach (var lPayment in lPayments)
                {
                    lPaymentsArr.Add(lPayment);
                }
                pAccountingData["ExpenseAllocations"] = lPaymentsArr;

                // Every expense allocation becomes a row; there is no type filter as there is for
                // payments.
                foreach (var lPayment in lPayments)
                {
                    AccountingTransStruct lTransaction = new AccountingTransStruct();
                    lTransaction.EffectiveDate = lPayment["DateEffective"] != null ? Convert.ToDateTime(lPayment["DateEffective"]) : DateTime.MinValue;
                    lTransaction.InvoiceID = lPayment["InvoiceID"] != null ? Convert.ToInt32(lPayment["InvoiceID"]) : -1;
                    // InvoiceDate and CreatedDate both come from the record's Date key.
                    lTransaction.InvoiceDate = lPayment["Date"] != null ? Convert.ToDateTime(lPayment["Date"]) : DateTime.MinValue;
                    lTransaction.Description = lPayment["Debtor"] != null ? lPayment["Debtor"].ToString() : string.Empty;
                    lTransaction.GLCode = lPayment["GLCode"] != null ? lPayment["GLCode"].ToString() : string.Empty;
                    lTransaction.GLDescription = lPayment["GLDesc"] != null ? lPayment["GLDesc"].ToString() : string.Empty;
                    lTransaction.TaxAmount = lPayment["Tax"] != null ? Convert.ToDecimal(lPayment["Tax"]) : 0;
                    lTransaction.TaxPercentage = lPayment["TaxPercentageNonDivided"] != null ? Convert.ToDouble(lPayment["TaxPercentageNonDivided"]) : 0;
                    lTransaction.Amount = lPayment["Total"] != null ? Convert.ToDecimal(lPayment["Total"]) : 0;
                    lTransaction.CreatedDate = lPayment["Date"] != null ? Convert.ToDateTime(lPayment["Date"]) : DateTime.MinValue;
                    lTransaction.ExpenseTypeID = lPayment["ExpenseTypeID"] != null ? Convert.ToInt32(lPayment["ExpenseTypeID"]) : -1;
                    lTransaction.TransactionID = lPayment["TransactionID"] != null ? Convert.ToInt32(lPayment["TransactionID"]) : -1;
                    lTransaction.TaxID = lPayment["TaxID"] != null ? Convert.ToInt32(lPayment["TaxID"]) : -1;
                    lTransaction.PosRevenueID = lPayment["PosRevenueID"] != null ? Convert.ToInt32(lPayment["PosRevenueID"]) : -1;

                    // Unlike expense rows, expense allocation rows keep their sign.
                    lTransaction.AdjustNegativeAmount = false;
                    lTransaction.ExcludeFromOthers = false;
                    result.Transactions.Add(lTransaction);
                }

                #endregion

                List<JObject> lCreditNoteObjs = new List<JObject>();
                List<JObject> lCreditNoteObjsRefund = new List<JObject>();
                // CreditNotes fills its lists through ref; both the CreditNotes bundle array and
                // the rows below come from lCreditNoteObjs.
                CreditNotes(false, ref lCreditNoteObjs, ref lCreditNoteObjsRefund, true, pExportID, pExportID, out lErrorInfo, -1);
                JArray lCreditNotes = new JArray();
                foreach (var lCreditNoteObj in lCreditNoteObjs)
                {
                    lCreditNotes.Add(lCreditNoteObj);
                }
                pAccountingData["CreditNotes"] = lCreditNotes;

                // As with tax invoices, each credit note line becomes its own row under the
                // header's InvoiceID, DueDate and Debtor.
                foreach (var lCreditNoteObj in lCreditNoteObjs)
                {
                    var lLines = lCreditNoteObj["Lines"];
                    foreach (var lLine in lLines)
                    {
                        AccountingTransStruct lTransaction = new AccountingTransStruct();
                        lTransaction.InvoiceID = lCreditNoteObj["InvoiceID"] != null ? Convert.ToInt32(lCreditNoteObj["InvoiceID"]) : -1;
                        lTransaction.InvoiceDate = lCreditNoteObj["DueDate"] != null ? Convert.ToDateTime(lCreditNoteObj["DueDate"]) : DateTime.MinValue;
                        // The effective date is read from the line's "Effective" field; a line
                        // without it gets MinValue.
                        lTransaction.EffectiveDate = lLine["Effective"] != null ? Convert.ToDateTime(lLine["Effective"]) : DateTime.MinValue;
                        lTransaction.Description = lCreditNoteObj["Debtor"] != null ? lCreditNoteObj["Debtor"].ToString() : string.Empty;
                        // The suffix is added only when the key exists: a line with Code 4000
                        // gives "4000 (Credit Note)", which sets these rows apart from tax invoice
                        // rows with the same code, while a missing code stays an empty string.
                        lTransaction.GLCode = lLine["Code"] != null ? lLine["Code"].ToString() + " (Credit Note)" : string.Empty;
                        lTransaction.GLDescription = lLine["Description"] != null ? lLine["Description"].ToString() + " (Credit Note)" : string.Empty;
                        lTransaction.TaxAmount = lLine["Tax"] != null ? Convert.ToDecimal(lLine["Tax"]) : 0;
                        lTransaction.TaxPercentage = lLine["TaxPercentageNonDivided"] != null ? Convert.ToDouble(lLine["TaxPercentageNonDivided"]) : 0;
                        lTransaction.Amount = lLine["Total"] != null ? Convert.ToDecimal(lLine["Total"]) : 0;
                        lTransaction.CreatedDate = lLine["Created"] != null ? Convert.ToDateTime(lLine["Created"]) : DateTime.MinValue;

                        // A missing ExpenseTypeID, or one of zero or below, falls back to 24, so
                        // every credit note row carries a positive expense type.
                        lTransaction.ExpenseTypeID = lLine["ExpenseTypeID"] != null && Convert.ToInt32(lLine["ExpenseTypeID"]) > 0 ? Convert.ToInt32(lLine["ExpenseTypeID"]) : 24;


                        // TransactionID is read from the credit note header, whereas tax invoice
                        // rows take it from each line, so all rows of one credit note share it.
                        lTransaction.TransactionID = lCreditNoteObj["TransactionID"] != null ? Convert.ToInt32(lCreditNoteObj["TransactionID"]) : -1;
                        lTransaction.LevyID = lLine["LevyID"] != null ? Convert.ToInt32(lLine["LevyID"]) : -1;
                        lTransaction.TaxID = lLine["TaxID"] != null ? Convert.ToInt32(lLine["TaxID"]) : -1;
                        lTransaction.PosRevenueID = lLine["PosRevenueID"] != null ? Convert.ToInt32(lLine["PosRevenueID"]) : -1;
                        lTransaction.IsAccom = lLine["pIsAccom"] != null ? Convert.ToBoolean(lLine["pIsAccom"]) : false;
                        
                        // Credit note rows are flagged AdjustNegativeAmount, unlike tax invoice
                        // rows.
                        lTransaction.AdjustNegativeAmount = true;
                        lTransaction.ExcludeFromOthers = false;

                        result.Transactions.Add(lTransaction);
                    }
                }

                List<JObject> lBillObjs = new List<JObject>();
                // Supplier invoices add nothing to Transactions; each document is summed into one
                // AccountingGRVInvoices instead.
                SupplierInvoices(false, ref lBillObjs, pExportID, pExportID, out lErrorInfo, -1);
                JArray lBillItems = new JArray();
                foreach (var lObj in lBillObjs)
                {
                    lBillItems.Add(lObj);
                }
                pAccountingData["SupplierInvoices"] = lBillItems;

                List<AccountingGRVInvoices> lGRVsInvoices = new List<AccountingGRVInvoices>();
                List<string> lIds = new List<string>();
                // lIds collects each document's Reference in document order so that the details
                // loader below can be called once for all of them.
                foreach (var lObj in lBillObjs)
                {
                    decimal lTotal = 0;
                    decimal lExcl = 0;
                    decimal lTax = 0;

                    var lLines = lObj["Lines"];
                    // Totals, exclusive amounts and tax are summed over the lines; a line missing
                    // one of these keys adds 0 to it, because Convert returns 0 for a null object.
                    foreach (var lLine in lLines)
                    {
                        lTotal += Convert.ToDecimal(lLine["Total"]);
                        lExcl += Convert.ToDecimal(lLine["Exclusive"]);
                        lTax += Convert.ToDecimal(lLine["Tax"]);
                    }

                    AccountingGRVInvoices lGRV = new AccountingGRVInvoices();
                    // The header's discount, delivery fee and delivery fee tax are copied as read
                    // and are not folded into the summed line totals.
                    lGRV.Discount = lObj["Discount"] != null ? Convert.ToDecimal(lObj["Discount"]) : 0;
                    lGRV.DeliveryFee = lObj["DeliveryFee"] != null ? Convert.ToDecimal(lObj["DeliveryFee"]) : 0;
                    lGRV.DiscountIncTax = lObj["DiscountIncTax"] != null ? Convert.ToBoolean(lObj["DiscountIncTax"]) : false;
                    lGRV.DeliveryFeeTax = lObj["DeliveryFeeTax"] != null ? Convert.ToDecimal(lObj["DeliveryFeeTax"]) : 0;
                    lGRV.Amount = lTotal;
                    lGRV.TaxAmount = lTax;
                    // TaxPerc is worked back from the sums: a total of 115 and tax of 15 give 115
                    // / 15 = 7.667, minus 1 is 6.667, and 100 / 6.667 = 15. Zero tax gives 0
                    // instead of dividing.
                    lGRV.TaxPerc = (lTax != 0) ? (100 / ((lTotal / lTax) - 1)) : 0;
                    // Reference carries the document's OrderNumber, and the struct's OrderNumber
                    // carries its InvoiceNumber; the details join below matches on Reference.
                    lGRV.Reference = lObj["OrderNumber"] != null ? lObj["OrderNumber"].ToString() : string.Empty;
                    lGRV.SupplierName = lObj["SupplierName"] != null ? lObj["SupplierName"].ToString() : string.Empty;
                    lGRV.InvoiceDate = lObj["Date"] != null ? Convert.ToDateTime(lObj["Date"]) : DateTime.MinValue;
                    lGRV.OrderNumber = lObj["InvoiceNumber"] != null ? lObj["InvoiceNumber"].ToString() : string.Empty;
                    // AccID is read as a 32-bit value and SupplierID as a 64-bit value; both
                    // default to -1.
                    lGRV.AccID = lObj["AccID"] != null ? Convert.ToInt32(lObj["AccID"]) : -1;
                    lGRV.SupplierID = lObj["SupplierId"] != null ? Convert.ToInt64(lObj["SupplierId"]) : -1;
                    lIds.Add(lGRV.Reference);
                    lGRVsInvoices.Add(lGRV);

                }
                // GRVInvoices is always set to a new list, so with no supplier invoices it stays
                // empty and the details loader is not called.
                result.GRVInvoices = new List<AccountingGRVInvoices>();
                if (lGRVsInvoices != null && lGRVsInvoices.Count > 0)
                {
                    // All goods received details for the collected references are fetched in one
                    // call, and .Result blocks until the task ends; a failure in the task surfaces
                    // here as an AggregateException, which the outer catch logs and throws on.
                    List<DetailsStruct> lDetailsStructs = GoodsReceived.GoodsReceivedDetails.LoadGoodsReceivedDetails(lIds).Result;
                    for (int i = 0; i < lGRVsInvoices.Count; i++)
                    {
                        AccountingGRVInvoices iInvoice = lGRVsInvoices[i];
                        iInvoice.Details = new List<DetailsStruct>();
                        if (lDetailsStructs != null && lDetailsStructs.Count > 0)
                        {
                            
                            // Every detail whose OrderNumber equals the invoice's Reference is
                            // attached, each marked IsGeneralExpense by
                            // SdhProduct.IsGeneralExpense on its product. The scan compares every
                            // invoice with every detail, so two invoices sharing a Reference both
                            // receive the same details.
                            for (int j = 0; j < lDetailsStructs.Count; j++)
                            {
                                if (lDetailsStructs[j].OrderNumber == lGRVsInvoices[i].Reference)
                                {
                                    DetailsStruct iDetails = lDetailsStructs[j];
                                    iDetails.IsGeneralExpense = SdhProduct.IsGeneralExpense(iDetails.ProductID);
                                    iInvoice.Details.Add(iDetails);
                                }
                            }
                        }

                        // Each invoice is added once whether or not any detail matched, so an
                        // invoice without goods received details keeps an empty Details list.
                        result.GRVInvoices.Add(iInvoice);
                    }
                }

                List<JObject> lBillCreditNoteObjs = new List<JObject>();
                // Supplier credit notes go through the same summing and join as supplier invoices,
                // with three differences: CreditnoteID is copied, details come from the goods
                // returned loader, and SupplierName gets a Credit Note suffix.
                SupplierCreditNotes(false, ref lBillCreditNoteObjs, pExportID, pExportID, out lErrorInfo, -1);
                JArray lBillCreditNoteItems = new JArray();
                foreach (var lObj in lBillCreditNoteObjs)
                {
                    lBillCreditNoteItems.Add(lObj);
                }
                pAccountingData["SupplierCreditNotes"] = lBillCreditNoteItems;

                List<AccountingGRVInvoices> lGRVsCreditNote = new List<AccountingGRVInvoices>();
                List<string> lIds2 = new List<string>();
                foreach (var lObj in lBillCreditNoteObjs)
                {
                    decimal lTotal = 0;
                    decimal lExcl = 0;
                    decimal lTax = 0;

                    var lLines = lObj["Lines"];
                    foreach (var lLine in lLines)
                    {
                        lTotal += Convert.ToDecimal(lLine["Total"]);
                        lExcl += Convert.ToDecimal(lLine["Exclusive"]);
                        lTax += Convert.ToDecimal(lLine["Tax"]);
                    }

                    AccountingGRVInvoices lGRV = new AccountingGRVInvoices();
                    lGRV.Discount = lObj["Discount"] != null ? Convert.ToDecimal(lObj["Discount"]) : 0;
                    lGRV.DeliveryFee = lObj["DeliveryFee"] != null ? Convert.ToDecimal(lObj["DeliveryFee"]) : 0;
                    lGRV.DiscountIncTax = lObj["DiscountIncTax"] != null ? Convert.ToBoolean(lObj["DiscountIncTax"]) : false;
                    lGRV.DeliveryFeeTax = lObj["DeliveryFeeTax"] != null ? Convert.ToDecimal(lObj["DeliveryFeeTax"]) : 0;
                    lGRV.Amount = lTotal;
                    lGRV.TaxAmount = lTax;
                    lGRV.TaxPerc = (lTax != 0) ? (100 / ((lTotal / lTax) - 1)) : 0;
                    lGRV.Reference = lObj["OrderNumber"] != null ? lObj["OrderNumber"].ToString() : string.Empty;
                    lGRV.SupplierName = lObj["SupplierName"] != null ? lObj["SupplierName"].ToString() : string.Empty;
                    lGRV.InvoiceDate = lObj["Date"] != null ? Convert.ToDateTime(lObj["Date"]) : DateTime.MinValue;
                    lGRV.OrderNumber = lObj["InvoiceNumber"] != null ? lObj["InvoiceNumber"].ToString() : string.Empty;
                    lGRV.AccID = lObj["AccID"] != null ? Convert.ToInt32(lObj["AccID"]) : -1;
                    lGRV.SupplierID = lObj["SupplierId"] != null ? Convert.ToInt64(lObj["SupplierId"]) : -1;
                    // CreditnoteID is the one field that the supplier invoice mapping above does
                    // not set.
                    lGRV.CreditnoteID = lObj["CreditNoteID"] != null ? Convert.ToInt32(lObj["CreditNoteID"]) : -1;
                    lIds2.Add(lGRV.Reference);
                    lGRVsCreditNote.Add(lGRV);

                }
                result.GRVCreditNotes = new List<AccountingGRVInvoices>();
                if (lGRVsCreditNote != null && lGRVsCreditNote.Count > 0)
                {
                    // Details here come from LoadGoodsReturnedDetails, also waited on with .Result
                    // and matched on Reference as above.
                    List<DetailsStruct> lDetailsStructs = GoodsReceived.GoodsReturnedDetails.LoadGoodsReturnedDetails(lIds2).Result;
                    for (int i = 0; i < lGRVsCreditNote.Count; i++)
                    {
                        AccountingGRVInvoices iInvoice = lGRVsCreditNote[i];
                        iInvoice.Details = new List<DetailsStruct>();
                        // The suffix is appended to the name, so a supplier N shows as "N (Credit
                        // Note)", and a missing name becomes the suffix alone with a leading
                        // space.
                        iInvoice.SupplierName += " (Credit Note)";
                        if (lDetailsStructs != null && lDetailsStructs.Count > 0)
                        {
                            for (int j = 0; j < lDetailsStructs.Count; j++)
                            {
                                if (lDetailsStructs[j].OrderNumber == lGRVsCreditNote[i].Reference)
                                {
                                    DetailsStruct iDetails = lDetailsStructs[j];
                                    iDetails.IsGeneralExpense = SdhProduct.IsGeneralExpense(iDetails.ProductID);
                                    iInvoice.Details.Add(iDetails);
                                }
                            }
                        }

                        // As with invoices, every credit note is added whether or not any detail
                        // matched.
                        result.GRVCreditNotes.Add(iInvoice);
                    }
                }

                List<JObject> liSuppliers = new List<JObject>();
                // Suppliers takes ReportAccountingType.Full as its last argument where the other
                // loaders take -1, and its objects go only into the bundle.
                Suppliers(false, ref liSuppliers, pExportID, pExportID, out lErrorInfo, ReportAccountingType.Full);
                JArray liSupplierObjs = new JArray();
                foreach (var lObj in liSuppliers)
                {
                    liSupplierObjs.Add(lObj);
                }
                pAccountingData["Suppliers"] = liSupplierObjs;

                JArray lTaxArr = new JArray();
                // Taxes takes no export ID, fills lTaxArr directly as a JArray and writes its
                // error text through ref rather than out.
                Taxes(ref lTaxArr, ref lErrorInfo, false);
                pAccountingData["Taxes"] = lTaxArr;

                List<JObject> lInvoiceObjs2 = new List<JObject>();
                JArray lDebtors = new JArray();
                // Debtors are loaded for the same batch but only stored in the bundle, not turned
                // into rows.
                Debtors(false, ref lInvoiceObjs2, pExportID, pExportID, out lErrorInfo);
                foreach (var lObj in lInvoiceObjs2)
                {
                    lDebtors.Add(lObj);
                }
                pAccountingData["Debtors"] = lDebtors;

                // These three keys describe the bundle itself: SetExportDate is always false here,
                // ExportID repeats the batch ID, and AccountingType stores the enum as its integer
                // value.
                pAccountingData["SetExportDate"] = false;
                pAccountingData["ExportID"] = pExportID;
                pAccountingData["AccountingType"] = (int)ReportAccountingType.Full;
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue's ID, and the bare throw keeps the
                // original stack trace for the caller.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LogError, "", ex);
                throw;
            }

            // Reached only when every step finished, so a returned result always has Transactions,
            // GRVInvoices and GRVCreditNotes set to lists, possibly empty.
            return result;
        }
    }
}
