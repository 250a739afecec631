/*
 * Turns one accounting export into a set of quoted CSV files for an external accounting package,
 * in one of two modes: DoExport writes one row per invoice line, credit, payment and supplier
 * document, while DoExportSummary writes rows built from summary totals and a code mapping. Both
 * modes call createWriters first to open one writer per output file, then fetch record lists from
 * SdlAccountingExports and pass each record to addCustomer or addTransaction. Those two methods
 * fill a shared cursor struct and write it at once through writeCustomerFile or
 * writeTransactionFile, so a row must be written before the next add call overwrites the cursor.
 * After the last row closeWriters releases the files, and the posting date is saved only if the
 * export had no DateExported yet. DownloadZipFile then hands the written files back as zip bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Data;
using Newtonsoft.Json.Linq;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    using Utils;

    /// <summary>
    /// Holds the export ID, closing date, open writers and row cursors for a single run, so each
    /// instance serves one export and its writers are reopened on every DoExport or DoExportSummary
    /// call.
    /// </summary>
    public class SdlPastelSageExport
    {
        /// <summary>
        /// Compared with each summary payment's PaymentTypeID in DoExportSummary: payments of this
        /// type keep their sign, while every other payment, including one with no type, is negated.
        /// </summary>
        private const int DepositAccountPaymentTypeID = 31;

        /// <summary>
        /// Passed as both bounds of every SdlAccountingExports fetch, as the DateExported lookup
        /// key, and as the reference on the summary balancing rows.
        /// </summary>
        private int mExportID;
        /// <summary>
        /// Stays zero when the one-argument constructor is used; DoExportSummary picks its data
        /// source from this value and casts it to ReportAccountingType.
        /// </summary>
        private int mAccountingType; // 1=month, 2=year, 3=day
        /// <summary>
        /// Closing date of the export, which sets the file-name stamp, the period of every
        /// transaction row, the deposit test in the detailed payments loop, and the date of the
        /// summary balancing rows.
        /// </summary>
        private DateTime mExportDate;

        /// <summary>
        /// One writer per output file. Under accounting system 3 the customer writer is never
        /// created, and the two supplier writers are not created when suppliers are excluded, so
        /// every use must sit behind the same venue flags.
        /// </summary>
        private StreamWriter mCustomerSR, mSupplierSR, mChargeSR, mPaymentSR, mSupplierInvoiceSR;

        /// <summary>
        /// Scratch row reused by every addCustomer call; each call overwrites all its fields and
        /// writes it at once, so it never carries values from one record to the next.
        /// </summary>
        private SdlPastelSageExport.CustomerStruct mCustomerCursor;
        /// <summary>
        /// Scratch row reused by every addTransaction call. Each call sets tInfo01 to tInfo20 and
        /// writes them before returning, which is why no earlier values survive between rows.
        /// </summary>
        private SdlPastelSageExport.TransactionStruct mTransactionCursor;

        private SdlGLCode mGLCode = new SdlGLCode();
        private SdlContactModel mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
        private SdlAccountModel mAccount = new SdlAccountModel();

        /// <summary>
        /// Provides the export folder path, deletes earlier export files, and builds the zip
        /// returned by DownloadZipFile.
        /// </summary>
        private PastelSageFileHandler mExportFileHandler = new PastelSageFileHandler();

        /// <summary>
        /// Looks up the closing date with accounting type 3 and waits on the task's Result
        /// synchronously. mAccountingType stays zero here, so this constructor suits DoExport,
        /// which does not read that field.
        /// </summary>
        public SdlPastelSageExport(int pExportID)
        {
            mExportID = pExportID;
            mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, 3).Result;

            if (mCustomer == null)
            {
                mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
            }
            if (mAccount == null)
            {
                mAccount = new SdlAccountModel();
            }
            if (mGLCode == null)
            {
                mGLCode = new SdlGLCode();
            }

        }
        /// <summary>
        /// Stores the accounting type that DoExportSummary uses to choose between the day, month
        /// and year summary sources, and uses the same type for the closing-date lookup.
        /// </summary>
        public SdlPastelSageExport(int pExportID, int pAccountingType)
        {
            mExportID = pExportID;
            mAccountingType = pAccountingType;
            // Reads Result on the lookup task, so the constructor blocks until the closing date is
            // known.
            mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, pAccountingType).Result;

            if (mCustomer == null)
            {
                mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
            }
            if (mAccount == null)
            {
                mAccount = new SdlAccountModel();
            }
            if (mGLCode == null)
            {
                mGLCode = new SdlGLCode();
            }

        }
        /// <summary>
        /// Opens the output files in the export folder, naming each as a date stamp, a file kind
        /// and a time stamp, all taken from mExportDate.
        /// </summary>
        private void createWriters()
        {
            string mPath = mExportFileHandler.GetExportPath();
            if (!Directory.Exists(mPath))
            {
                Directory.CreateDirectory(mPath);
            }

            string mDate = "";
            string mTrnNo = "";
            // alterDate pads to two digits, so day 5 of month 3 gives "05" and "03", and the date
            // stamp becomes "0503" followed by the four-digit year.
            string _Day = alterDate(mExportDate.Day);
            string _Month = alterDate(mExportDate.Month);
            string _Year = mExportDate.Year.ToString();
            mDate = _Day + _Month + _Year;
            // The time stamp is built the same way, so a closing time of 14:07:09 gives "140709",
            // and the debtor file name ends "Debtors140709.csv".
            string _Hour = alterDate(mExportDate.Hour);
            string _Minute = alterDate(mExportDate.Minute);
            string _Second = alterDate(mExportDate.Second);
            mTrnNo = _Hour + _Minute + _Second;

            // Runs before any writer opens. The writers below pass true for append, so a file with
            // the same name still present would be extended rather than replaced.
            mExportFileHandler.DeleteExportFiles();

            // Accounting system 3 gets no debtor file. closeWriters and addCustomer must skip the
            // same writer, which is null in that mode.
            if (SdlCache.ActiveVenue.AccountingSystem != 3)
            {
                mCustomerSR = new StreamWriter(mPath + mDate.Trim() + "Debtors" + mTrnNo.Trim() + ".csv", true);
            }
            // The sales and receipts files are opened in every mode, since addTransaction routes
            // Sale rows and Receipt rows to them without checking any flag.
            mChargeSR = new StreamWriter(mPath + mDate.Trim() + "Sales" + mTrnNo.Trim() + ".csv", true);
            mPaymentSR = new StreamWriter(mPath + mDate.Trim() + "Receipts" + mTrnNo.Trim() + ".csv", true);
            // The supplier master file and the supplier document file are opened only when the
            // venue does not exclude suppliers and GRVs. The same flag guards closeWriters and the
            // supplier sections of both export methods.
            if (!(SdlCache.ActiveVenue.PastelExludeSuppliersGRVs))
            {
                mSupplierSR = new StreamWriter(mPath + mDate.Trim() + "Suppliers" + mTrnNo.Trim() + ".csv", true);
                mSupplierInvoiceSR = new StreamWriter(mPath + mDate.Trim() + "SupplierInvoices" + mTrnNo.Trim() + ".csv", true);
            }
        }
        /// <summary>
        /// Closes the writers under the same two venue conditions createWriters used to open them,
        /// so those flags must not change between the two calls.
        /// </summary>
        private void closeWriters()
        {
            if (SdlCache.ActiveVenue.AccountingSystem != 3)
            {
                mCustomerSR.Close();
            }
            mChargeSR.Close();
            mPaymentSR.Close();
            if (!(SdlCache.ActiveVenue.PastelExludeSuppliersGRVs))
            {
                mSupplierSR.Close();
                mSupplierInvoiceSR.Close();
            }
        }

        /// <summary>
        /// Writes the detailed export. It returns true once every section has run; any exception is
        /// logged and rethrown wrapped, so this method never returns false. A fetch that reports
        /// failure only skips its own section.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DoExport()
        {
            string Ret = "";
            try
            {

                // The check runs before any file is written, and its result decides at the end
                // whether a posting date is saved for this export ID.
                bool isClosed = await DBUtils.Exists("SdlAccountingExports", string.Format("WHERE DateExported IS NOT NULL AND AccountingExportID={0}", mExportID));
                createWriters();

                List<JObject> debtors = new List<JObject> { };
                // Each fetch gets mExportID as both its lower and upper bound, so only this one
                // export is read.
                if (SdlAccountingExports.Debtors(false, ref debtors, mExportID, mExportID, out Ret))
                {
                    foreach (JObject acc in debtors)
                    {
                        // Every debtor is passed with pIsCompany true, and addCustomer writes
                        // debtor rows only when the accounting system is not 3.
                        addCustomer(TranType.Debtor, acc["AccountNumber"].ToString(), acc["Name"].ToString(), acc["PostalAddress01"].ToString(), acc["PostalAddress02"].ToString(), acc["PostalAddress03"].ToString(), acc["PostalAddress04"].ToString(), acc["PostalAddress05"].ToString(), acc["Telephone"].ToString(), acc["Fax"].ToString(), acc["TaxReference"].ToString(), acc["Mobile"].ToString(), acc["Email"].ToString(), true);
                    }
                }

                List<JObject> taxInvoices = new List<JObject> { };
                if (SdlAccountingExports.TaxInvoices(false, ref taxInvoices, false, mExportID, mExportID, out Ret))
                {
                    foreach (JObject taxInvoice in taxInvoices)
                    {
                        // An rID above zero is put in front of each line description with " - ",
                        // and an aID of zero or less sends the row to the venue's guest control
                        // account instead of the record's AccountNumber.
                        int rID = Convert.ToInt32(taxInvoice["ResID"]);
                        int aID = Convert.ToInt32(taxInvoice["AccID"]);
                        foreach (JToken item in taxInvoice["Lines"])
                        {
                            // IsCharge chooses the file: charge lines become Sale rows in the
                            // sales file, and other lines become Receipt rows in the receipts
                            // file.
                            addTransaction(Convert.ToBoolean(item["IsCharge"]) ? TranType.Sale : TranType.Receipt, Convert.ToDateTime(taxInvoice["DueDate"]), aID > 0 ? taxInvoice["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount, taxInvoice["InvoiceID"].ToString(), (rID > 0 ? rID.ToString() + " - " : "") + item["Description"], Convert.ToDecimal(item["Total"]), Convert.ToInt32(item["TaxID"]), Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]), item["Code"].ToString(), Convert.ToBoolean(item["pIsAccom"]), false, item["RevCentre"].GetValue<string>());
                        }
                    }
                }

                List<JObject> credits = new List<JObject> { };
                // Retained credits are exported only when the venue does not exclude payments, and
                // they are posted as Sale rows using ReportTotal and ReportTax.
                if (!SdlCache.ActiveVenue.PastelExcludePayments)
                {
                    if (SdlAccountingExports.RetainedCredits(false, ref credits, mExportID, mExportID, out Ret))
                    {
                        foreach (JObject credit in credits)
                        {
                            int rID = Convert.ToInt32(credit["ResID"]);
                            int aID = Convert.ToInt32(credit["AccID"]);
                            addTransaction(TranType.Sale, Convert.ToDateTime(credit["Date"]), aID > 0 ? credit["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount, credit["InvoiceID"].ToString(), (rID > 0 ? rID.ToString() + " - " : "") + credit["Description"], Convert.ToDecimal(credit["ReportTotal"]), Convert.ToInt32(credit["TaxID"]), Convert.ToDouble(credit["TaxPercentageNonDivided"]), Convert.ToDecimal(credit["ReportTax"]), credit["GLCode"].ToString(), false, false, credit["RevCentre"].GetValue<string>());
                        }
                    }
                }


                List<JObject> crdTrns = new List<JObject> { };
                List<JObject> crdUsed = new List<JObject> { };
                // Credit-note lines reuse the invoice line layout with Total and Tax multiplied by
                // -1, so a line of 115 with tax 15 is written as -115 with tax -15.
                if (SdlAccountingExports.CreditNotes(false, ref crdTrns, ref crdUsed, false, mExportID, mExportID, out Ret))
                {
                    foreach (JObject crdTrn in crdTrns)
                    {
                        int rID = Convert.ToInt32(crdTrn["ResID"]);
                        int aID = Convert.ToInt32(crdTrn["AccID"]);
                        foreach (JToken item in crdTrn["Lines"])
                        {
                            addTransaction(Convert.ToBoolean(item["IsCharge"]) ? TranType.Sale : TranType.Receipt, Convert.ToDateTime(crdTrn["DueDate"]), aID > 0 ? crdTrn["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount, crdTrn["InvoiceID"].ToString(), (rID > 0 ? rID.ToString() + " - " : "") + item["Description"], Convert.ToDecimal(item["Total"]) * -1, Convert.ToInt32(item["TaxID"]), Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]) * -1, item["Code"].ToString(), Convert.ToBoolean(item["pIsAccom"]), false, crdTrn["RevCentre"].GetValue<string>());
                        }
                    }
                    // Used credits become Receipt rows with a negated Total and a tax ID of -1, so
                    // addTransaction keeps the venue's zero-rated tax code for them.
                    foreach (JObject crdUse in crdUsed)
                    {
                        int rID = Convert.ToInt32(crdUse["ResID"]);
                        int aID = Convert.ToInt32(crdUse["AccID"]);
                        addTransaction(TranType.Receipt, Convert.ToDateTime(crdUse["Date"]), aID > 0 ? crdUse["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount, crdUse["InvoiceID"].ToString(), (rID > 0 ? rID.ToString() + " - " : "") + crdUse["GLDesc"], Convert.ToDecimal(crdUse["Total"]) * -1, -1, 0, 0, crdUse["GLCode"].ToString(), false, false, crdUse["RevCentre"].GetValue<string>());
                    }
                }




                List<JObject> payments = new List<JObject> { };
                if (SdlAccountingExports.Payments(false, ref payments, mExportID, mExportID, out Ret))
                {
                    foreach (JObject paymnt in payments)
                    {
                        int rID = Convert.ToInt32(paymnt["ResID"]);
                        int aID = Convert.ToInt32(paymnt["AccID"]);
                        string glCode = paymnt["GLCode"].ToString(), glDesc = paymnt["GLDesc"].ToString();
                        string glAcc = aID > 0 ? paymnt["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount;
                        // A payment whose effective date falls after the closing date is treated
                        // as a deposit. Its description and account switch to the venue's deposit
                        // settings, but only for whichever of the two is configured.
                        if (Convert.ToDateTime(paymnt["DateEffective"]) > mExportDate)
                        {
                            glDesc = string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositDescription) ? glDesc : SdlCache.ActiveVenue.PastelGLDepositDescription;
                            if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode))
                            {
                                glAcc = SdlCache.ActiveVenue.PastelGLDepositCode;
                            }
                        }
                        // The reference is rID when above zero and empty otherwise, and the total
                        // is negated, so a payment of 500 is written as -500.
                        addTransaction(TranType.Receipt, Convert.ToDateTime(paymnt["Date"]), glAcc, rID > 0 ? rID.ToString() : "", glDesc, Convert.ToDecimal(paymnt["Total"]) * -1, -1, 0, 0, glCode, false, false);
                    }
                }

                List<JObject> exps = new List<JObject> { };
                if (SdlAccountingExports.ExpenseAllocations(false, ref exps, mExportID, mExportID, out Ret))
                {
                    foreach (JObject exp in exps)
                    {
                        int rID = Convert.ToInt32(exp["ResID"]);
                        int aID = Convert.ToInt32(exp["AccID"]);
                        // Expense allocations go to the sales file with their sign unchanged and
                        // use their own tax ID.
                        addTransaction(TranType.Sale, Convert.ToDateTime(exp["Date"]), aID > 0 ? exp["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount, rID > 0 ? rID.ToString() : "", exp["GLDesc"].ToString(), Convert.ToDecimal(exp["Total"]), Convert.ToInt32(exp["TaxID"]), Convert.ToDouble(exp["TaxPercentageNonDivided"]), Convert.ToDecimal(exp["Tax"]), exp["GLCode"].ToString(), false, false);
                    }
                }

                if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    List<JObject> suppliers = new List<JObject> { };
                    // The supplier list is always requested with day accounting type here,
                    // whatever mAccountingType holds.
                    if (SdlAccountingExports.Suppliers(false, ref suppliers, mExportID, mExportID, out Ret, ReportAccountingType.Day))
                    {
                        foreach (JObject sup in suppliers)
                        {
                            addCustomer(TranType.Supplier, sup["AccountNumber"].ToString(), sup["Name"].ToString(), sup["PostalAddress01"].ToString(), sup["PostalAddress02"].ToString(), sup["PostalAddress03"].ToString(), sup["PostalAddress04"].ToString(), sup["PostalAddress05"].ToString(), sup["Telephone"].ToString(), sup["Fax"].ToString(), sup["TaxReference"].ToString(), sup["Mobile"].ToString(), sup["Email"].ToString(), true);
                        }
                    }

                    List<JObject> invoices = new List<JObject> { };
                    if (SdlAccountingExports.SupplierInvoices(false, ref invoices, mExportID, mExportID, out Ret))
                    {
                        foreach (JObject invoice in invoices)
                        {
                            foreach (JToken item in invoice["Lines"])
                            {
                                // Supplier invoice lines use the supplier name as the account and
                                // the venue's supplier tax ID rather than the line's tax ID. They
                                // also pass pIsWriteOff true, so when that tax ID is above zero,
                                // addTransaction picks the bad-debt tax code.
                                addTransaction(TranType.Supplier, Convert.ToDateTime(invoice["Date"]), invoice["SupplierName"].ToString(), invoice["OrderNumber"].ToString(), item["Description"].ToString(), Convert.ToDecimal(item["Total"]), SdlCache.ActiveVenue.PastelSupplierTaxID, Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]), item["Code"].ToString(), false, true);
                            }
                        }
                    }

                    List<JObject> crdNotes = new List<JObject> { };
                    if (SdlAccountingExports.SupplierCreditNotes(false, ref crdNotes, mExportID, mExportID, out Ret))
                    {
                        foreach (JObject crdNote in crdNotes)
                        {
                            foreach (JToken item in crdNote["Lines"])
                            {
                                // Supplier credit notes use the same call as invoices with Total
                                // and Tax left unnegated; addTransaction still negates every
                                // Supplier row.
                                addTransaction(TranType.Supplier, Convert.ToDateTime(crdNote["Date"]), crdNote["SupplierName"].ToString(), crdNote["OrderNumber"].ToString(), item["Description"].ToString(), Convert.ToDecimal(item["Total"]), SdlCache.ActiveVenue.PastelSupplierTaxID, Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]), item["Code"].ToString(), false, true);
                            }
                        }
                    }
                }

                // Closing happens before the posting date is saved, so an export is recorded as
                // posted only after all its rows are written.
                closeWriters();                
                if (!isClosed)
                {
                    await SdlAccountingExports.SavePostingDate(mExportID, ReportAccountingType.Day);
                }

            }
            catch (Exception ex)
            {
                // Logs the original exception against the active venue, then rethrows it as the
                // inner exception of a generic message.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataInconsistency, "", ex);
                throw new Exception("Could not export details!", ex);
            }

            return true;
        }

        /// <summary>
        /// Writes the summary export. It returns false when the venue does not post summary totals,
        /// when no mapping codes load, or when system 3 tax setup fails. It otherwise returns true
        /// or throws a wrapped exception.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DoExportSummary()
        {

            if (!SdlCache.ActiveVenue.PostSummaryTotals)
            {
                return false;
            }

            string Ret = "";
            try
            {
                bool isClosed = await DBUtils.Exists("SdlAccountingExports", string.Format("WHERE DateExported IS NOT NULL AND AccountingExportID={0}", mExportID));
                createWriters();

                AccountingExportStruct accountingExport = new AccountingExportStruct();
                JObject exportData;
                // Values 3, 1 and 2 select the day export data, the month summary and the year
                // summary. Any other value leaves the freshly constructed struct in place.
                if (mAccountingType == 3)
                {
                    accountingExport = SdlAccountingExports.GetAccountingExportData(mExportID, out exportData);
                }
                else if (mAccountingType == 1)
                {
                    accountingExport = SdlMonthEnds.GetAcountingSummaryData(ReportAccountingType.Month, mExportID);
                }
                else if (mAccountingType == 2)
                {
                    accountingExport = SdlMonthEnds.GetAcountingSummaryData(ReportAccountingType.Year, mExportID);
                }
                // Gathers the export ID, the summary close date, the accounting type and the
                // summary line items into one object that every *New fetch below receives.
                AccountingPostData accPostData = new AccountingPostData()
                {
                    ExportID = mExportID,
                    ExportDate = accountingExport.Balances.CloseDate,
                    ReportAccountingType = (ReportAccountingType)mAccountingType,
                    LineItems = SdlAccountingExports.DoSummaryTotals(accountingExport, (ReportAccountingType)mAccountingType, mExportID)
                };
                // The mapping list goes to each *New fetch. Ret is reused as the error text of
                // every call that follows, so it holds only the last call's message.
                List<SdlAccountingExports.PastelMapping> mappings = SdlAccountingExports.GetMapping(out Ret, "");
                // An empty or failed mapping load stops the export before any rows are written,
                // and closes the writers already opened.
                if (mappings == null || mappings.Count <= 0)
                {
                    if (string.IsNullOrEmpty(Ret))
                    {
                        Ret = "Error loading mapping codes";
                    }
                    closeWriters();
                    return false;
                }
                try
                {
                    // Under accounting system 3, SetTaxTypeID updates accPostData before any rows
                    // are written. A false result throws into the catch below, which logs, closes
                    // the writers and returns false without saving a posting date.
                    if (SdlCache.ActiveVenue.AccountingSystem == 3)
                    {
                        JArray taxLines = new JArray();
                        if (!SdlAccountingExports.SetTaxTypeID(ref accPostData, true, ref taxLines, ref Ret))
                        {
                            throw new Exception("Could not save taxes" + (string.IsNullOrEmpty(Ret) ? "" : "\n" + Ret));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ret = ex.Message;
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataInconsistency, "", ex);
                    closeWriters();
                    return false;
                }

                List<JObject> debtors = new List<JObject> { };
                if (SdlAccountingExports.Debtors(false, ref debtors, mExportID, mExportID, out Ret))
                {
                    // Unlike DoExport, each summary section checks its list for null or empty
                    // before looping.
                    if (!SdlCache.ListIsNullOrEmpty(debtors))
                    {
                        foreach (JObject acc in debtors)
                        {
                            addCustomer(TranType.Debtor, acc["AccountNumber"].ToString(), acc["Name"].ToString(), acc["PostalAddress01"].ToString(), acc["PostalAddress02"].ToString(), acc["PostalAddress03"].ToString(), acc["PostalAddress04"].ToString(), acc["PostalAddress05"].ToString(), acc["Telephone"].ToString(), acc["Fax"].ToString(), acc["TaxReference"].ToString(), acc["Mobile"].ToString(), acc["Email"].ToString(), true);
                        }
                    }
                }

                List<JObject> taxInvoices = new List<JObject> { };
                JObject totalsInvoice = new JObject();
                // TaxInvoicesNew fills a single totals invoice rather than a list. Its lines carry
                // a TaxTypeCode, which is passed to addTransaction as the tax account column.
                if (SdlAccountingExports.TaxInvoicesNew(accPostData, mappings, ref totalsInvoice, out Ret))
                {
                    if (!totalsInvoice.IsNullOrEmpty() && !totalsInvoice["Lines"].IsNullOrEmpty())
                    {
                        foreach (JToken item in totalsInvoice["Lines"])
                        {
                            addTransaction(Convert.ToBoolean(item["IsCharge"]) ? TranType.Sale : TranType.Receipt, Convert.ToDateTime(totalsInvoice["DueDate"]), totalsInvoice["Debtor"].ToString(), totalsInvoice["InvoiceID"].ToString(), item["Description"].ToString(), Convert.ToDecimal(item["Total"]), Convert.ToInt32(item["TaxID"]), Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]), item["Code"].ToString(), Convert.ToBoolean(item["pIsAccom"]), false, item["RevCentre"].GetValue<string>(), item["TaxTypeCode"].GetValue<string>());
                        }
                    }
                }

                List<JObject> crdTrns = new List<JObject> { };
                List<JObject> crdUsed = new List<JObject> { };
                if (SdlAccountingExports.CreditNotesNew(accPostData, mappings, ref crdTrns, out Ret))
                {
                    if (!SdlCache.ListIsNullOrEmpty(crdTrns))
                    {
                        foreach (JObject crdTrn in crdTrns)
                        {
                            if (!crdTrn.IsNullOrEmpty() && !crdTrn["Lines"].IsNullOrEmpty())
                            {
                                // The running totals are reloaded from totalsInvoice for each
                                // credit note, and totalsInvoice is written back after each one,
                                // so reductions add up across notes. Example: a Total of 1000 with
                                // credit charge lines of 100 and 50 ends at 850.
                                decimal invoiceTotal = totalsInvoice != null ? Convert.ToDecimal(totalsInvoice["Total"]) : 0;
                                decimal invoiceTax = totalsInvoice != null ? Convert.ToDecimal(totalsInvoice["TotalTax"]) : 0;
                                foreach (JToken item in crdTrn["Lines"])
                                {
                                    addTransaction(Convert.ToBoolean(item["IsCharge"]) ? TranType.Sale : TranType.Receipt, Convert.ToDateTime(crdTrn["DueDate"]), crdTrn["Debtor"].ToString(), crdTrn["Reference"].ToString(), item["Description"].ToString(), Convert.ToDecimal(item["Total"]) * -1, Convert.ToInt32(item["TaxID"]), Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]) * -1, item["Code"].ToString(), Convert.ToBoolean(item["pIsAccom"]), false, item["RevCentre"].GetValue<string>(), item["TaxTypeCode"].GetValue<string>());
                                    // Only charge lines under accounting system 3 reduce the
                                    // running totals; the credit row itself is written for every
                                    // line in every mode.
                                    if (SdlCache.ActiveVenue.AccountingSystem == 3 && Convert.ToBoolean(item["IsCharge"]))
                                    {
                                        invoiceTotal += Convert.ToDecimal(item["Total"]) * -1;
                                        invoiceTax += Convert.ToDecimal(item["Tax"]) * -1;
                                    }
                                }
                                // Writing back before the next credit note is what lets the GL
                                // sales row below use the net figure after all credits.
                                if (SdlCache.ActiveVenue.AccountingSystem == 3 && totalsInvoice != null)
                                {
                                    totalsInvoice["Total"] = invoiceTotal;
                                    totalsInvoice["TotalTax"] = invoiceTax;
                                }
                            }
                        }
                    }
                }

                //GL sales process
                if (SdlCache.ActiveVenue.AccountingSystem == 3 && totalsInvoice != null)
                {                    
                    string accCode = "";
                    int accTaxID = -1;
                    double accPerc = 0;
                    // A zero total tax keeps tax ID -1, an empty tax account and a zero
                    // percentage. Otherwise the venue's default tax is used, and a tax named "VAT"
                    // at 15 gives the tax account "VAT - 15".
                    if(Convert.ToDecimal(totalsInvoice["TotalTax"])!= 0)
                    {
                        accTaxID = SdhTaxes.GetDefaultTaxID();
                        TaxInfo taxInfo = SdhTaxes.GetTaxInfo(accTaxID);
                        if (!string.IsNullOrEmpty(taxInfo.mName))
                        {
                            accCode = taxInfo.mName + " - " + taxInfo.mPercentage.ToString();
                        }
                        accPerc = taxInfo.mPercentage;
                    }
                    addTransaction(TranType.Sale, Convert.ToDateTime(totalsInvoice["DueDate"]), totalsInvoice["Debtor"].ToString(), totalsInvoice["InvoiceID"].ToString(), SdlCache.ActiveVenue.PastelDebtorControlAccount, Convert.ToDecimal(totalsInvoice["Total"]),accTaxID, accPerc, Convert.ToDecimal(totalsInvoice["TotalTax"]), SdlCache.ActiveVenue.PastelDebtorControlAccount, false, false, "", accCode);
                }

                List<JObject> payments = new List<JObject> { };
                // The block runs only when the fetch succeeds and returns at least one payment; an
                // empty list writes no balancing rows.
                if (SdlAccountingExports.PaymentsNew(accPostData, mappings, ref payments, out Ret) && !SdlCache.ListIsNullOrEmpty(payments))
                {
                    
                    decimal depositTrnAmt = 0;
                    decimal depAllocAmt = 0;
                    foreach (JObject paymnt in payments)
                    {
                        string accCode = paymnt["GLCode"].ToString();
                        string accDesc = paymnt["GLDesc"].ToString();
                        string debtorTrn = paymnt["Debtor"].ToString();
                        decimal amt = Convert.ToDecimal(paymnt["Total"]);
                        // Payments of the deposit account type keep their sign and all others are
                        // negated, so a normal payment of 500 becomes -500.
                        if (paymnt["PaymentTypeID"] == null || (paymnt["PaymentTypeID"] != null && (int)paymnt["PaymentTypeID"] != DepositAccountPaymentTypeID))
                        {
                            amt = amt * -1;
                        }
                        // Deposit payments take the deposit description and code where these are
                        // set, and their amounts add up in depAllocAmt. All other payments add up
                        // in depositTrnAmt.
                        if (Convert.ToBoolean(paymnt["IsDeposit"]))
                        {
                            accDesc = string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositDescription) ? accDesc : SdlCache.ActiveVenue.PastelGLDepositDescription;
                            if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode))
                            {
                                debtorTrn = SdlCache.ActiveVenue.PastelGLDepositCode;
                            }
                            depAllocAmt += amt;
                        }
                        else
                        {
                            depositTrnAmt += amt;
                        }

                        // Summary payment rows take their reference from InvoiceID, whereas the
                        // detailed export uses rID.
                        addTransaction(TranType.Receipt, Convert.ToDateTime(paymnt["Date"]), debtorTrn, paymnt["InvoiceID"].ToString(), accDesc, amt, -1, 0, 0, accCode, false, false);
                    }
                    // Under accounting system 3, each running sum is posted as one extra Receipt
                    // row, dated at the closing date with the export ID as reference. Example:
                    // non-deposit payments of -500 and -200 give one -700 debtor control row
                    // flagged "N", while each individual row of a negative amount is flagged "Y".
                    if (SdlCache.ActiveVenue.AccountingSystem == 3)
                    {
                        // A sum of zero writes no balancing row, so that row is absent whenever
                        // nothing is outstanding.
                        if(depositTrnAmt!=0)
                        {
                            addTransaction(TranType.Receipt, mExportDate, SdlCache.ActiveVenue.PastelDebtorControlAccount, mExportID.ToString(), SdlCache.ActiveVenue.PastelDebtorControlAccount, depositTrnAmt, -1, 0, 0, SdlCache.ActiveVenue.PastelDebtorControlAccount, false, false);
                        }
                        if(depAllocAmt!=0)
                        {
                            // Account, description and GL code are all the deposit code, which
                            // puts the row on the control-account branch of the posting-direction
                            // test.
                            addTransaction(TranType.Receipt, mExportDate, SdlCache.ActiveVenue.PastelGLDepositCode, mExportID.ToString(), SdlCache.ActiveVenue.PastelGLDepositCode, depAllocAmt, -1, 0, 0, SdlCache.ActiveVenue.PastelGLDepositCode, false, false);
                        }
                        
                    }
                }

                if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    List<JObject> suppliers = new List<JObject> { };
                    // Unlike DoExport, the supplier list here uses the instance's accounting type.
                    if (SdlAccountingExports.Suppliers(false, ref suppliers, mExportID, mExportID, out Ret, (ReportAccountingType)mAccountingType))
                    {
                        if (!SdlCache.ListIsNullOrEmpty(suppliers))
                        {
                            foreach (JObject sup in suppliers)
                            {
                                addCustomer(TranType.Supplier, sup["AccountNumber"].ToString(), sup["Name"].ToString(), sup["PostalAddress01"].ToString(), sup["PostalAddress02"].ToString(), sup["PostalAddress03"].ToString(), sup["PostalAddress04"].ToString(), sup["PostalAddress05"].ToString(), sup["Telephone"].ToString(), sup["Fax"].ToString(), sup["TaxReference"].ToString(), sup["Mobile"].ToString(), sup["Email"].ToString(), true);
                            }
                        }
                    }

                    List<JObject> invoices = new List<JObject> { };
                    if (SdlAccountingExports.SupplierInvoicesNew(accPostData, mappings, accountingExport, ref invoices, out Ret))
                    {
                        if (!SdlCache.ListIsNullOrEmpty(invoices))
                        {
                            foreach (JObject invoice in invoices)
                            {
                                if (!invoice.IsNullOrEmpty() && !invoice["Lines"].IsNullOrEmpty())
                                {
                                    foreach (JToken item in invoice["Lines"])
                                    {
                                        // Summary supplier lines take the line's own TaxID and
                                        // GLAccount and pass pIsWriteOff false, so their tax code
                                        // comes from the rule match in addTransaction and not from
                                        // the bad-debt code.
                                        addTransaction(TranType.Supplier, Convert.ToDateTime(invoice["Date"]), invoice["SupplierName"].ToString(), invoice["OrderNumber"].ToString(), item["Description"].ToString(), Convert.ToDecimal(item["Total"]), Convert.ToInt32(item["TaxID"]), Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]), item["GLAccount"].ToString(), false, false, item["TaxTypeCode"].GetValue<string>());
                                    }
                                }
                            }
                        }
                    }

                    List<JObject> crdNotes = new List<JObject> { };
                    if (SdlAccountingExports.SupplierCreditNotesNew(accPostData, mappings, accountingExport, ref crdNotes, out Ret))
                    {
                        if (!SdlCache.ListIsNullOrEmpty(crdNotes))
                        {
                            foreach (JObject crdNote in crdNotes)
                            {
                                if (!crdNote.IsNullOrEmpty() && !crdNote["Lines"].IsNullOrEmpty())
                                {
                                    foreach (JToken item in crdNote["Lines"])
                                    {
                                        // Credit-note lines go through the same call as invoice
                                        // lines with unnegated amounts; addTransaction applies the
                                        // Supplier sign change to both.
                                        addTransaction(TranType.Supplier, Convert.ToDateTime(crdNote["Date"]), crdNote["SupplierName"].ToString(), crdNote["OrderNumber"].ToString(), item["Description"].ToString(), Convert.ToDecimal(item["Total"]), Convert.ToInt32(item["TaxID"]), Convert.ToDouble(item["TaxPercentageNonDivided"]), Convert.ToDecimal(item["Tax"]), item["GLAccount"].ToString(), false, false, item["TaxTypeCode"].GetValue<string>());
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only when every section has run; the early returns above close the
                // writers themselves.
                closeWriters();
                if (!isClosed)
                {
                    // Saves the posting date with the instance's accounting type, whereas DoExport
                    // always saves it with day type.
                    await SdlAccountingExports.SavePostingDate(mExportID, (ReportAccountingType)mAccountingType);
                }

            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DataInconsistency, "", ex);
                throw new Exception("Could not export details!", ex);
            }

            return true;
        }

        #region Structs

        /// <summary>
        /// writeCustomerFile emits these fields in declared order, one quoted column each. The
        /// groups 031 to 035, 111 to 115 and 211 to 215 are runs of five consecutive columns.
        /// </summary>
        private struct CustomerStruct
        {
            public string tInfo01;
            public string tInfo02;
            public string tInfo031;
            public string tInfo032;
            public string tInfo033;
            public string tInfo034;
            public string tInfo035;
            public string tInfo04;
            public string tInfo05;
            public string tInfo06;
            public string tInfo07;
            public string tInfo08;
            public string tInfo09;
            public string tInfo10;
            public string tInfo111;
            public string tInfo112;
            public string tInfo113;
            public string tInfo114;
            public string tInfo115;
            public string tInfo12;
            public string tInfo13;
            public string tInfo14;
            public string tInfo15;
            public string tInfo16;
            public string tInfo17;
            public string tInfo18;
            public string tInfo19;
            public string tInfo20;
            public string tInfo211;
            public string tInfo212;
            public string tInfo213;
            public string tInfo214;
            public string tInfo215;
            public string tInfo22;
            public string tInfo23;
            public string tInfo24;
            public string tInfo25;
            public string tInfo26;
            public string tInfo27;
            public string tInfo28;
            public string tInfo29;
            public string tInfo30;
            public string tInfo31;
            public string tInfo32;
            public string tInfo33;
            public string tInfo34;
            public string tInfo35;
            public string tInfo36;
            public string tInfo37;
            public string tInfo38;
            public string tInfo39;
            public string tInfo40;
            public string tInfo41;
            public string tInfo42;
        }

        /// <summary>
        /// Picks the target file in addCustomer and addTransaction, the type letter in tInfo03, and
        /// whether amounts are negated.
        /// </summary>
        private enum TranType
        {
            Debtor,
            Sale,
            Receipt,
            Supplier
        }

        /// <summary>
        /// tInfo01 to tInfo18 form the row written outside accounting system 3. The system 3 rows
        /// use a subset of them together with tInfo19 and tInfo20.
        /// </summary>
        private struct TransactionStruct
        {
            public int tInfo01;
            public string tInfo02;
            public string tInfo03;
            public string tInfo04;
            public string tInfo05;
            public string tInfo06;
            public decimal tInfo07;
            public int tInfo08;
            public decimal tInfo09;
            public string tInfo10;
            public string tInfo11;
            public string tInfo12;
            public decimal tInfo13;
            public decimal tInfo14;
            public int tInfo15;
            public int tInfo16;
            public decimal tInfo17;
            public decimal tInfo18;
            public string tInfo19;
            public string tInfo20;
        }
        #endregion

        /// <summary>
        /// Trims each value and cuts it to its column width, and sets the remaining columns to
        /// fixed values. Debtor rows are written only outside accounting system 3, Supplier rows go
        /// to the supplier file, and any other type fills the cursor but writes nothing.
        /// </summary>
        private void addCustomer(TranType pTranType, string mFolio, string mCustDetails, string mAddress1, string mAddress2, string mAddress3, string mAddress4, string mAddress5, string mTelNo, string mFaxNo, string mVatno, string mCelno, string mEmail, bool pIsCompany)
        {
            // The account code is upper-cased and cut to six characters, so "abc1234" becomes
            // "ABC123".
            mCustomerCursor.tInfo01 = getSubstring(mFolio.ToUpper(), 6);
            // Commas in the name are replaced with spaces before the name is cut to 40 characters.
            mCustomerCursor.tInfo02 = getSubstring(mCustDetails.Replace(",", " "), 40);
            mCustomerCursor.tInfo031 = getSubstring(mAddress1, 30);
            mCustomerCursor.tInfo032 = getSubstring(mAddress2, 30);
            mCustomerCursor.tInfo033 = getSubstring(mAddress3, 30);
            mCustomerCursor.tInfo034 = getSubstring(mAddress4, 30);
            mCustomerCursor.tInfo035 = getSubstring(mAddress5, 30);
            mCustomerCursor.tInfo04 = getSubstring(mTelNo, 16);
            mCustomerCursor.tInfo05 = getSubstring(mFaxNo, 16);
            mCustomerCursor.tInfo06 = "";
            mCustomerCursor.tInfo07 = "0";
            mCustomerCursor.tInfo08 = "00";
            mCustomerCursor.tInfo09 = "1";
            mCustomerCursor.tInfo10 = "";
            mCustomerCursor.tInfo111 = "";
            mCustomerCursor.tInfo112 = "";
            mCustomerCursor.tInfo113 = "";
            mCustomerCursor.tInfo114 = "";
            mCustomerCursor.tInfo115 = "";
            mCustomerCursor.tInfo12 = "N";
            mCustomerCursor.tInfo13 = "0";
            mCustomerCursor.tInfo14 = "Y";
            mCustomerCursor.tInfo15 = "1";
            mCustomerCursor.tInfo16 = "Y";
            // Only the first two characters of the venue's category are kept.
            mCustomerCursor.tInfo17 = getSubstring(SdlCache.ActiveVenue.PastelCategory.ToString(), 2);
            mCustomerCursor.tInfo18 = "00";
            mCustomerCursor.tInfo19 = "30";
            mCustomerCursor.tInfo20 = "999000";
            mCustomerCursor.tInfo211 = "";
            mCustomerCursor.tInfo212 = "";
            mCustomerCursor.tInfo213 = "";
            mCustomerCursor.tInfo214 = "";
            mCustomerCursor.tInfo215 = "";
            mCustomerCursor.tInfo22 = getSubstring(mVatno, 20);
            mCustomerCursor.tInfo23 = "N";
            mCustomerCursor.tInfo24 = getSubstring(mCelno, 16);
            mCustomerCursor.tInfo25 = getSubstring(mEmail, 52);
            mCustomerCursor.tInfo26 = "3";
            mCustomerCursor.tInfo27 = "1";
            mCustomerCursor.tInfo28 = "";
            mCustomerCursor.tInfo29 = "";
            mCustomerCursor.tInfo30 = "";
            mCustomerCursor.tInfo31 = "0";
            mCustomerCursor.tInfo32 = "N";
            mCustomerCursor.tInfo33 = "N";
            mCustomerCursor.tInfo34 = "";
            mCustomerCursor.tInfo35 = "";
            mCustomerCursor.tInfo36 = "";
            mCustomerCursor.tInfo37 = "";
            // Every caller in the export methods passes true, which yields "N".
            mCustomerCursor.tInfo38 = pIsCompany ? "N" : "Y";
            mCustomerCursor.tInfo39 = "";
            mCustomerCursor.tInfo40 = "";
            mCustomerCursor.tInfo41 = "";
            mCustomerCursor.tInfo42 = "";

            // The debtor check repeats createWriters' system 3 condition, which keeps this write
            // away from the customer writer that is never opened in that mode.
            if (pTranType == TranType.Debtor && SdlCache.ActiveVenue.AccountingSystem != 3)
            {
                writeCustomerFile(mCustomerSR);
            }
            else if (pTranType == TranType.Supplier)
            {
                writeCustomerFile(mSupplierSR);
            }
        }
        /// <summary>
        /// Converts a month into a period number counted from the month after the venue's YearEnd.
        /// With YearEnd 2, March gives 1, February gives 2 + 12 - 2 = 12, and January gives 11.
        /// </summary>
        private int getPeriod(DateTime pEffDate)
        {
            int mPagePeriod;
            if (pEffDate.Month <= SdlCache.ActiveVenue.YearEnd)
            {
                mPagePeriod = pEffDate.Month + 12 - SdlCache.ActiveVenue.YearEnd;
            }
            else
            {
                mPagePeriod = pEffDate.Month - SdlCache.ActiveVenue.YearEnd;
            }
            return mPagePeriod;
        }
        /// <summary>
        /// Fills the transaction cursor from one posting and writes it to the file matching
        /// pTranType. A pVatID of zero or less skips the tax-rule lookup, and pTaxAccount fills
        /// only the tax account column of system 3 rows.
        /// </summary>
        private void addTransaction(TranType pTranType, DateTime pDate, string pDebtor, string pInvResID, string pDescription, decimal pAmount, int pVatID, double pVatPerc, decimal pVatAmount, string pGLAccount, bool pIsAccom, bool pIsWriteOff, string pRevCentre = "", string pTaxAccount = "")
        {
            // The period comes from the closing date, not from pDate, so every row in one run
            // shares a period.
            mTransactionCursor.tInfo01 = getPeriod(mExportDate);
            // The date is written as two-digit day and month with a four-digit year, joined by
            // slashes.
            mTransactionCursor.tInfo02 = alterDate(pDate.Day) + "/" + alterDate(pDate.Month) + "/" + pDate.Year.ToString();
            if (pTranType == TranType.Sale)
            {
                mTransactionCursor.tInfo03 = "D";
            }
            else if (pTranType == TranType.Receipt)
            {
                // A receipt is typed "G" only when its account equals a configured deposit code;
                // every other receipt, and every sale, is typed "D".
                mTransactionCursor.tInfo03 = !string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode) && pDebtor == SdlCache.ActiveVenue.PastelGLDepositCode ? "G" : "D";
            }
            else if (pTranType == TranType.Supplier)
            {
                mTransactionCursor.tInfo03 = "C";
            }
            // The amount net of tax, so an amount of 115 with tax 15 gives 100.
            decimal discVal = pAmount - pVatAmount;
            // Accounting system 4 keeps seven characters for the deposit code account, while every
            // other account is cut to six.
            if (SdlCache.ActiveVenue.AccountingSystem == 4 && !string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode) && pDebtor == SdlCache.ActiveVenue.PastelGLDepositCode)
            {
                mTransactionCursor.tInfo04 = getSubstring(pDebtor.ToUpper(), 7);
            }
            else
            {
                mTransactionCursor.tInfo04 = getSubstring(pDebtor.ToUpper(), 6);
            }
            mTransactionCursor.tInfo05 = getSubstring(pInvResID, 8);
            mTransactionCursor.tInfo06 = getSubstring(pDescription, 36);
            if (SdlCache.ActiveVenue.AccountingSystem == 3)//take off vat amount for sales accounting
            {
                // Supplier amounts are negated in both branches: a supplier line of 115 with tax
                // 15 is written as -100 under system 3 and as -115 otherwise.
                mTransactionCursor.tInfo07 = pTranType == TranType.Supplier ? Convert.ToInt32(-1) * discVal : discVal;
            }
            else
            {
                mTransactionCursor.tInfo07 = pTranType == TranType.Supplier ? Convert.ToInt32(-1) * pAmount : pAmount;
            }
            // The zero-rated code is the default, and it stays when pVatID is zero or less.
            // Otherwise accommodation lines get the standard accommodation code, or the long-stay
            // code when the percentage matches the tax rule or equals 8.4. Write-offs get the
            // bad-debt code, a matching rule with a positive reference uses that reference, and
            // anything else gets the primary code.
            int pVatNum = SdlCache.ActiveVenue.ZeroRatedTaxCode;
            if (pVatID > 0)
            {
                Infrastructure.Common.Structs.TaxInfo tax = SdhTaxes.GetTaxInfo(pVatID);
                if (pIsAccom)
                {
                    pVatNum = SdlCache.ActiveVenue.StandardAccommodationTaxCode;
                    if (tax.mRulePercentage == pVatPerc || pVatPerc == Convert.ToDouble(8.4))
                    {
                        pVatNum = SdlCache.ActiveVenue.LongStayTaxCode;
                    }
                }
                else if (pIsWriteOff)
                {
                    pVatNum = SdlCache.ActiveVenue.BadDebtTaxCode;
                }
                else if (tax.mRulePercentage == pVatPerc && tax.mRuleRefNumber > 0)
                {
                    pVatNum = tax.mRuleRefNumber;
                }
                else
                {
                    pVatNum = SdlCache.ActiveVenue.PrimaryTaxCode;
                }
            }
            mTransactionCursor.tInfo08 = pVatNum;
            // The tax amount is negated for suppliers in the same way as the amount columns.
            mTransactionCursor.tInfo09 = pTranType == TranType.Supplier ? Convert.ToInt32(-1) * pVatAmount : pVatAmount;
            mTransactionCursor.tInfo10 = "";
            mTransactionCursor.tInfo11 = pRevCentre;
            mTransactionCursor.tInfo12 = getSubstring(pGLAccount, 7);
            mTransactionCursor.tInfo13 = 1;
            mTransactionCursor.tInfo14 = 1;
            mTransactionCursor.tInfo15 = 0;
            mTransactionCursor.tInfo16 = 0;
            mTransactionCursor.tInfo17 = 0;
            // Gross amount, negated for suppliers; outside system 3 it repeats the value already
            // in tInfo07.
            mTransactionCursor.tInfo18 = pTranType == TranType.Supplier ? Convert.ToInt32(-1) * pAmount : pAmount;
            mTransactionCursor.tInfo19 = pTaxAccount;
            // Control and deposit rows, whose GL account and description both equal the control or
            // deposit code, are flagged "Y" when a non-supplier amount is positive. All other rows
            // get the reverse, so a sale of 100 is "N" and a control row of 100 is "Y". Supplier
            // rows test for a negative amount instead, and a zero amount takes the last choice of
            // either branch.
            if ((pGLAccount == SdlCache.ActiveVenue.PastelDebtorControlAccount && pDescription == SdlCache.ActiveVenue.PastelDebtorControlAccount) || (pGLAccount == SdlCache.ActiveVenue.PastelGLDepositCode && pDescription == SdlCache.ActiveVenue.PastelGLDepositCode))
            {
                mTransactionCursor.tInfo20 = pTranType == TranType.Supplier ? pAmount < 0 ? "Y" : "N" : pAmount > 0 ? "Y" : "N";
            }
            else
            {
                mTransactionCursor.tInfo20 = pTranType == TranType.Supplier ? pAmount < 0 ? "N" : "Y" : pAmount > 0 ? "N" : "Y";
            }

            if (pTranType == TranType.Sale)
            {
                writeTransactionFile(mChargeSR);
            }
            else if (pTranType == TranType.Receipt)
            {
                writeTransactionFile(mPaymentSR);
            }
            else if (pTranType == TranType.Supplier)
            {
                // Under accounting system 3, supplier rows are built here instead of in
                // writeTransactionFile, starting with a "GRV" column and using the unnegated net
                // amount. An empty column sits before the tax type.
                if (SdlCache.ActiveVenue.AccountingSystem == 3)
                {
                    string mSageCRLn;
                    mSageCRLn = "\"" + "GRV" + stringQuotes() + mTransactionCursor.tInfo04 + //Creditor Account
                stringQuotes() + mTransactionCursor.tInfo06 + //Reference
                stringQuotes() + mTransactionCursor.tInfo02 + //Transaction Date
                stringQuotes() + "1" + //Transaction Type
                stringQuotes() + mTransactionCursor.tInfo05 + //Document Number
                stringQuotes() + mTransactionCursor.tInfo12 + //Account Code
                stringQuotes() + "1" + //Posting Flag
                stringQuotes() + (pAmount - pVatAmount) + //Amount
                stringQuotes() + stringQuotes() + mTransactionCursor.tInfo08 + //Tax Type
                "\"";
                    mSupplierInvoiceSR.WriteLine(mSageCRLn);
                }
                else
                {
                    writeTransactionFile(mSupplierInvoiceSR);
                }
            }
        }

        /// <summary>
        /// Writes every customer column wrapped in double quotes and separated by commas. stringNA
        /// turns null address, phone, fax and tInfo06 values into empty strings.
        /// </summary>
        private void writeCustomerFile(StreamWriter sr)
        {
            sr.WriteLine("\"" + mCustomerCursor.tInfo01 + stringQuotes() + mCustomerCursor.tInfo02 + stringQuotes() + stringNA(mCustomerCursor.tInfo031) + stringQuotes() + stringNA(mCustomerCursor.tInfo032) + stringQuotes() + stringNA(mCustomerCursor.tInfo033) + stringQuotes() + stringNA(mCustomerCursor.tInfo034) + stringQuotes() + stringNA(mCustomerCursor.tInfo035) + stringQuotes() + stringNA(mCustomerCursor.tInfo04) + stringQuotes() + stringNA(mCustomerCursor.tInfo05) + stringQuotes() + stringNA(mCustomerCursor.tInfo06) + stringQuotes() + mCustomerCursor.tInfo07 + stringQuotes() + mCustomerCursor.tInfo08 + stringQuotes() + mCustomerCursor.tInfo09 + stringQuotes() + mCustomerCursor.tInfo10 + stringQuotes() + mCustomerCursor.tInfo111 + stringQuotes() + mCustomerCursor.tInfo112 + stringQuotes() + mCustomerCursor.tInfo113 + stringQuotes() + mCustomerCursor.tInfo114 + stringQuotes() + mCustomerCursor.tInfo115 + stringQuotes() + mCustomerCursor.tInfo12 + stringQuotes() + mCustomerCursor.tInfo13 + stringQuotes() + mCustomerCursor.tInfo14 + stringQuotes() + mCustomerCursor.tInfo15 + stringQuotes() + mCustomerCursor.tInfo16 + stringQuotes() + mCustomerCursor.tInfo17 + stringQuotes() + mCustomerCursor.tInfo18 + stringQuotes() + mCustomerCursor.tInfo19 + stringQuotes() + mCustomerCursor.tInfo20 + stringQuotes() + mCustomerCursor.tInfo211 + stringQuotes() + mCustomerCursor.tInfo212 + stringQuotes() + mCustomerCursor.tInfo213 + stringQuotes() + mCustomerCursor.tInfo214 + stringQuotes() + mCustomerCursor.tInfo215 + stringQuotes() + mCustomerCursor.tInfo22 + stringQuotes() + mCustomerCursor.tInfo23 + stringQuotes() + mCustomerCursor.tInfo24 + stringQuotes() + mCustomerCursor.tInfo25 + stringQuotes() + mCustomerCursor.tInfo26 + stringQuotes() + mCustomerCursor.tInfo27 + stringQuotes() + mCustomerCursor.tInfo28 + stringQuotes() + mCustomerCursor.tInfo29 + stringQuotes() + mCustomerCursor.tInfo30 + stringQuotes() + mCustomerCursor.tInfo31 + stringQuotes() + mCustomerCursor.tInfo32 + stringQuotes() + mCustomerCursor.tInfo33 + stringQuotes() + mCustomerCursor.tInfo34 + stringQuotes() + mCustomerCursor.tInfo35 + stringQuotes() + mCustomerCursor.tInfo36 + stringQuotes() + mCustomerCursor.tInfo37 + stringQuotes() + mCustomerCursor.tInfo38 + stringQuotes() + mCustomerCursor.tInfo39 + stringQuotes() + mCustomerCursor.tInfo40 + stringQuotes() + mCustomerCursor.tInfo41 + stringQuotes() + mCustomerCursor.tInfo42 + "\"");

        }
        private void writeTransactionFile(StreamWriter sr)
        {
            // System 3 rows hold twelve quoted columns followed by an empty thirteenth column. The
            // split-line flag is "N" only when the tax code equals the zero-rated code.
            if (SdlCache.ActiveVenue.AccountingSystem == 3)
            {
                //Post to GL
                string mSageGLLn;
                mSageGLLn = "\"" + mTransactionCursor.tInfo02 + //transaction date
                stringQuotes() + mTransactionCursor.tInfo06 + //reference
                stringQuotes() + mTransactionCursor.tInfo05 + //summary ref
                stringQuotes() + mTransactionCursor.tInfo07 + //source amount
                stringQuotes() + (mTransactionCursor.tInfo08 == SdlCache.ActiveVenue.ZeroRatedTaxCode ? "N" : "Y") + //split line
                stringQuotes() + mTransactionCursor.tInfo08 + //Tax type
                stringQuotes() + mTransactionCursor.tInfo19 + //Tax account
                stringQuotes() + mTransactionCursor.tInfo09 + //tax amount
                stringQuotes() + mTransactionCursor.tInfo11 + //centre code
                stringQuotes() + mTransactionCursor.tInfo12 + //account code   
                stringQuotes() + mTransactionCursor.tInfo20 + //posting direction
                stringQuotes() + "\"";
                sr.WriteLine(mSageGLLn);
            }
            else
            {
                string mSageTrLn;
                // All other systems write the eighteen numbered cursor fields in order, each
                // quoted.
                mSageTrLn = "\"" + mTransactionCursor.tInfo01.ToString() + stringQuotes() + mTransactionCursor.tInfo02 + stringQuotes() + mTransactionCursor.tInfo03 + stringQuotes() + mTransactionCursor.tInfo04 + stringQuotes() + mTransactionCursor.tInfo05 + stringQuotes() + mTransactionCursor.tInfo06 + stringQuotes() + mTransactionCursor.tInfo07 + stringQuotes() + mTransactionCursor.tInfo08 + stringQuotes() + mTransactionCursor.tInfo09 + stringQuotes() + mTransactionCursor.tInfo10 + stringQuotes() + mTransactionCursor.tInfo11 + stringQuotes() + mTransactionCursor.tInfo12 + stringQuotes() + mTransactionCursor.tInfo13 + stringQuotes() + mTransactionCursor.tInfo14 + stringQuotes() + mTransactionCursor.tInfo15 + stringQuotes() + mTransactionCursor.tInfo16 + stringQuotes() + mTransactionCursor.tInfo17 + stringQuotes() + mTransactionCursor.tInfo18 + "\"";

                sr.WriteLine(mSageTrLn);
            }

        }
        /// <summary>
        /// Trims, cuts to the given length, and trims again, so "  abcdefgh " with length 6 gives
        /// "abcdef". A null input throws on Trim, which is why callers pass ToString() results.
        /// </summary>
        private string getSubstring(string tStr, int lenght)
        {
            string getSubstring;
            if (tStr.Trim().Length > lenght)
            {
                getSubstring = tStr.Trim().Substring(0, lenght);
            }
            else
            {
                getSubstring = tStr.Trim();
            }
            return getSubstring.Trim();
        }
        /// <summary>
        /// Returns an empty string for null or empty input and the input otherwise, so null fields
        /// add nothing to a row.
        /// </summary>
        private string stringNA(string pString)
        {
            if (string.IsNullOrEmpty(pString))
            {
                return "";
            }
            return pString;
        }
        /// <summary>
        /// Returns the closing quote, comma and opening quote between columns, so a leading quote,
        /// "a", this value, "b" and a closing quote give "a","b".
        /// </summary>
        private string stringQuotes()
        {
            return ("\",\"");
        }
        /// <summary>
        /// Pads values below 10 with a leading zero, so 7 gives "07" and 12 stays "12".
        /// </summary>
        private string alterDate(int pDte)
        {
            string mDte;
            if (pDte < 10)
            {
                mDte = ("0" + pDte.ToString());
            }
            else
            {
                mDte = pDte.ToString();
            }
            return mDte;
        }

        /// <summary>
        /// Returns the export as zip bytes named AccountingPastelExport.zip. Both export methods
        /// close their writers before returning true, so the rows are flushed by the time this
        /// runs.
        /// </summary>
        public byte[] DownloadZipFile()
        {
            return mExportFileHandler.GetExportAsZipFileBytes("AccountingPastelExport.zip");
        }
    }
}
