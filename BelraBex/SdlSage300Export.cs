/*
 * Writes the comma-separated import files for one accounting export: debtor and supplier master
 * rows, and sale, receipt and supplier-invoice transaction rows. The constructor loads the
 * export's closed accounting date, which names the files and dates some rows. DoExport writes one
 * row per invoice line, credit, payment and expense, while DoExportSummary writes rows built from
 * mapped summary totals plus balancing control-account rows. Both open the writers through
 * createWriters, read JSON records from SdlAccountingExports, pass each record through addCustomer
 * or addTransaction, which fill a shared cursor struct and write it as one quoted line, then close
 * the writers and save the posting date on a first run. DownloadZipFile zips the resulting folder
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

using Logging;
using Newtonsoft.Json.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// All writers and both row cursors are instance fields, so an instance carries one export at a
    /// time; two exports running on the same instance would interleave their rows in the same
    /// files.
    /// </summary>
    public class SdlSage300Export
    {
        // Classes
        SdlGLCode mGLCode = new SdlGLCode();
        /// <summary>
        /// Built from SdlCache.ActiveVenue.VenueID when the object is created, so the active venue
        /// has to be loaded before construction.
        /// </summary>
        SdlContactModel mCustomer = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
        SdlAccountModel mAccount = new SdlAccountModel();
        /// <summary>
        /// Supplies the export folder and the file housekeeping: createWriters takes its path and
        /// deletes earlier files through it, and DownloadZipFile zips the folder through it.
        /// </summary>
        PastelSageFileHandler mExportFileHandler = new PastelSageFileHandler(); 

        //structure
        struct CustomerStruct
        {
            /// <summary>
            /// writeCustomerFile emits all 54 fields in this declaration order, one quoted column
            /// each, and addCustomer assigns every one of them on each call, so no value carries
            /// over from the previous master row.
            /// </summary>
            public string tInfo01; 
            public string tInfo02;
            /// <summary>
            /// tInfo031 to tInfo035 take the five address lines, each cut to 30 characters by
            /// addCustomer.
            /// </summary>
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
            /// <summary>
            /// tInfo111 to tInfo115, like tInfo211 to tInfo215 further down, are always written as
            /// empty columns.
            /// </summary>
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

        enum TranType
        {
            /// <summary>
            /// Debtor and Supplier choose the master-row writer in addCustomer; Sale, Receipt and
            /// Supplier choose the transaction writer in addTransaction. Supplier is the only value
            /// that both methods act on.
            /// </summary>
            Debtor = 0,
            Sale,
            Receipt,
            Supplier
        }

        /// <summary>
        /// Holds one transaction row, which writeTransactionFile emits as 29 columns in declaration
        /// order. addTransaction assigns only some fields; the others are never assigned in this
        /// class and keep their defaults, 0 for int and null for string, and concatenation writes a
        /// null as an empty column.
        /// </summary>
        struct TransactionStruct
        {
            /// <summary>
            /// Never assigned, so the first column of every transaction row is 0.
            /// </summary>
            public int tInfo01;
            public string tInfo02;
            public string tInfo03; 
            /// <summary>
            /// tInfo04, tInfo07, tInfo10, tInfo13, tInfo18, tInfo19, tInfo21 and tInfo23 to tInfo25
            /// and tInfo28 are never assigned, so those columns are always empty.
            /// </summary>
            public string tInfo04;
            public int tInfo05;
            public string tInfo06;
            public string tInfo07;
            /// <summary>
            /// tInfo08 and tInfo11 both carry the row amount, negated for supplier rows.
            /// decimal.ToString() follows the current culture, so the decimal separator written to
            /// the file depends on the machine's culture settings.
            /// </summary>
            public decimal tInfo08;
            public decimal tInfo09;
            public string tInfo10;
            public decimal tInfo11;
            public string tInfo12;
            public string tInfo13;
            public string tInfo14;
            /// <summary>
            /// tInfo15 and tInfo22 both hold the row date in dd/MM/yyyy form.
            /// </summary>
            public string tInfo15;
            public int tInfo16;
            public int tInfo17;
            public string tInfo18;
            public string tInfo19;
            public string tInfo20;
            public string tInfo21;
            public string tInfo22;
            public string tInfo23;
            public string tInfo24;
            public string tInfo25;
            public int tInfo26;
            public int tInfo27;
            public string tInfo28;
            public int tInfo29;
        }

        /// <summary>
        /// Passed as both range arguments to every SdlAccountingExports read, used in the
        /// posted-check queries, written into tInfo02 of every transaction row, and used as the
        /// reference of the summary balancing receipts.
        /// </summary>
        private int mExportID;
        /// <summary>
        /// Set only by the two-argument constructor. DoExportSummary uses it to choose the
        /// posted-check table, the summary data source, the supplier query type and the
        /// posting-date type.
        /// </summary>
        private int mAccountingType;
        /// <summary>
        /// The closed accounting date: it names the files in createWriters, separates deposits from
        /// other payments in DoExport, and dates the summary balancing receipts.
        /// </summary>
        private DateTime mExportDate;
        /// <summary>
        /// Reused row buffers: each addCustomer or addTransaction call fills the cursor and writes
        /// it straight away, so a row must be written before the next call overwrites it.
        /// </summary>
        private CustomerStruct mCustomerCursor;
        private TransactionStruct mTransactionCursor;
        /// <summary>
        /// mCustomerSR receives the Debtors file and mSupplierSR the Suppliers file, both filled by
        /// addCustomer.
        /// </summary>
        private StreamWriter mCustomerSR;
        /// <summary>
        /// mSupplierSR and mSupplierInvoiceSR stay null when the venue excludes suppliers, so any
        /// new write to them needs the same PastelExludeSuppliersGRVs check around it.
        /// </summary>
        private StreamWriter mSupplierSR;
        /// <summary>
        /// mChargeSR receives Sale rows in the Sales file and mPaymentSR receives Receipt rows in
        /// the Receipts file.
        /// </summary>
        private StreamWriter mChargeSR;
        private StreamWriter mPaymentSR;
        private StreamWriter mSupplierInvoiceSR;        

        public SdlSage300Export(int pExportID)
        {
            mExportID = pExportID;
            // .Result blocks this thread until the closed date loads. mAccountingType stays 0 on
            // this path, so DoExportSummary matches none of the accounting types.
            mExportDate = SdlAccountingExports.GetClosedAccountingDate(pExportID, (int)Infrastructure.Common.Enums.ReportAccountingType.AccountingExportType).Result;
            // The field initializers have already created these objects, so these null checks only
            // run if the initializers change.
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
        /// Stores pAccountingType and asks for the closed date of that type, so the date in file
        /// names and balancing rows belongs to the chosen month-end, reconciliation or export run.
        /// </summary>
        public SdlSage300Export(int pExportID, int pAccountingType)
        {
            mExportID = pExportID;
            mAccountingType = pAccountingType;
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
        /// Opens the three writers that every run uses and, unless suppliers are excluded, the two
        /// supplier writers. rootPath is joined to each file name by plain concatenation, so
        /// GetExportPath has to return a path ending in a directory separator for the files to land
        /// inside the folder.
        /// </summary>
        private void createWriters()
        {
            string rootPath = mExportFileHandler.GetExportPath();
            // CreateDirectory also builds any missing parent folders, so only the first run for a
            // path creates anything.
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }

            // Day and month go through alterDate, so 5 becomes "05"; the year is written as it
            // stands, giving four digits for ordinary dates.
            string d = alterDate(mExportDate.Day);
            string m = alterDate(mExportDate.Month);
            string y = mExportDate.Year.ToString();

            string edate = d+m+y;

            // DateTime.Hour runs from 0 to 23, so the time part is in 24-hour form, and a closed
            // date with no time of day gives "000000".
            string h = alterDate(mExportDate.Hour);
            string mi = alterDate(mExportDate.Minute);
            string s = alterDate(mExportDate.Second);

            string etime = h+mi+s;

            // Earlier export files are deleted before the new writers open, so the folder holds
            // only this run. The writers append, so rerunning within the same second would
            // otherwise add to the same file names.
            this.mExportFileHandler.DeleteExportFiles();

            // File names are ddMMyyyy + kind + HHmmss taken from the closed accounting date. For 5
            // March 2024 at 09:07:03 this gives "05032024Debtors090703.csv".
            mCustomerSR = new StreamWriter(rootPath + edate.Trim() + "Debtors" + etime.Trim() + ".csv", true);
            mChargeSR = new StreamWriter(rootPath + edate.Trim() + "Sales" + etime.Trim() + ".csv", true);
            mPaymentSR = new StreamWriter(rootPath + edate.Trim() + "Receipts" + etime.Trim() + ".csv", true);

            // The supplier writers exist only when suppliers are not excluded. closeWriters and
            // every supplier write check the same venue flag, so that flag must not change during
            // an export.
            if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                //suppliers file
                mSupplierSR = new StreamWriter(rootPath + edate.Trim() + "Suppliers" + etime.Trim() + ".csv", true);
                //supplier invoicefile
                mSupplierInvoiceSR = new StreamWriter(rootPath + edate.Trim() + "SupplierInvoices" + etime.Trim() + ".csv", true);
            }
        }

        private void closeWriters()
        {
            // Closing flushes each file. This runs only on the success path, so an exception
            // leaves the writers open until they are collected.
            mCustomerSR.Close();
            mChargeSR.Close();
            mPaymentSR.Close();
            if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                mSupplierSR.Close();
                mSupplierInvoiceSR.Close();
            }
        }

        /// <summary>
        /// Writes the detailed export and returns true, or logs and throws; it never returns false.
        /// Sections run in a fixed order: debtors, invoice lines, retained credits, credit notes
        /// and cancellations, payments, expense allocations, then suppliers and supplier invoices.
        /// A read that returns false skips only its own section, and the errMsg it sets is
        /// overwritten by the next read and is not returned.
        /// </summary>
        public async Task<bool> DoExport()
        {
            string errMsg = "";
            try
            {
                // Checked before any writing so that a second export of an already posted period
                // keeps its original posting date.
                bool updatePostingDate = await DBUtils.Exists("SdlAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + this.mExportID.ToString());
                // Old files are deleted and the writers open before any data is read, so if a
                // later read throws, the earlier files are already gone.
                createWriters();

                //read all debtors
                List<JObject> data = new List<JObject>();
                if(SdlAccountingExports.Debtors(false, ref data, mExportID, mExportID, out errMsg))
                {
                    foreach (JObject debtorArray in data)
                    {
                        // The indexer on a missing JSON field returns null, so a debtor without
                        // any of these fields throws NullReferenceException and the whole export
                        // fails.
                        addCustomer(TranType.Debtor,
                                  debtorArray["AccountNumber"].ToString(), debtorArray["Name"].ToString(),
                                  debtorArray["PostalAddress01"].ToString(), debtorArray["PostalAddress02"].ToString(),
                                  debtorArray["PostalAddress03"].ToString(), debtorArray["PostalAddress04"].ToString(), 
                                  debtorArray["PostalAddress05"].ToString(), debtorArray["Telephone"].ToString(),
                                  debtorArray["Fax"].ToString(), debtorArray["TaxReference"].ToString(),
                                  debtorArray["Mobile"].ToString(), debtorArray["Email"].ToString(), true);
                    }
                }

                //// read charges
                data = new List<JObject>();
                // Each tax invoice record holds header fields and a Lines array; every line
                // becomes one row, dated with the invoice DueDate and referenced by InvoiceID.
                if (SdlAccountingExports.TaxInvoices(false, ref data, false, mExportID, mExportID, out errMsg))
                {
                    foreach (JObject jObj in data)
                    {
                        // Convert.ToInt32 of a missing field receives null and returns 0, so an
                        // invoice without ResID gets no reference prefix and one without AccID
                        // posts to the guest control account.
                        Int32 resID = Convert.ToInt32(jObj["ResID"]);
                        Int32 accID = Convert.ToInt32(jObj["AccID"]);
                        // Every invoice needs a Lines array; a missing one makes the foreach
                        // throw, and the whole export fails.
                        foreach (JToken jt in jObj["Lines"])
                        {                           
                           // IsCharge decides whether a line goes to Sales or Receipts. Invoices
                           // without an account (AccID <= 0) post to the venue guest control
                           // account. A positive ResID is prefixed to the description, for example
                           // "1234 - Dinner".
                           addTransaction ((Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt),
                                Convert.ToDateTime(jObj["DueDate"]),
                                (accID > 0 ? jObj["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount),
                                jObj["InvoiceID"].ToString(),
                                (resID > 0 ? resID.ToString() + " - " : "")  + jt["Description"]?.ToString(), 
                                Convert.ToDecimal(jt["Total"]), Convert.ToInt32(jt["TaxID"]),
                                Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]), 
                                jt["Code"].ToString(), 
                                Convert.ToBoolean(jt["pIsAccom"]), false, jt["RevCentre"].GetValue<string>());
                        }
                    }
                }
                
                // Each section replaces data with a new list before its read, so no records from
                // the previous section are written again.
                data = new List<JObject>();
                // Retained credits are skipped when the venue excludes payments; the left operand
                // keeps the query from running in that case.
                if (!SdlCache.ActiveVenue.PastelExcludePayments && SdlAccountingExports.RetainedCredits(false, ref data, mExportID, mExportID, out errMsg))
                {
                    // Retained credits are written whole, one Sale row per record, with the
                    // positive ReportTotal and ReportTax and the record's own GLCode.
                    foreach (JObject jObj in data)
                    {
                        Int32 resID = Convert.ToInt32(jObj["ResID"]);
                        Int32 accID = Convert.ToInt32(jObj["AccID"]);
                        addTransaction (TranType.Sale, Convert.ToDateTime(jObj["Date"]),
                                accID > 0 ? jObj["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
                                jObj["InvoiceID"].ToString(), (resID > 0 ? resID.ToString() + " - " : "") + jObj["Description"]?.ToString(),
                                Convert.ToDecimal(jObj["ReportTotal"]), Convert.ToInt32(jObj["TaxID"]),
                                Convert.ToDouble(jObj["TaxPercentageNonDivided"]), Convert.ToDecimal(jObj["ReportTax"]),
                                jObj["GLCode"].ToString(), false, false, jObj["RevCentre"].GetValue<string>());
                    }
                }

                // CreditNotes fills two lists: credit note headers with their lines in data, and
                // cancelled items in cancelData. Both are written only when the call returns true.
                data = new List<JObject>();
                List<JObject> cancelData = new List<JObject>();
                //read credit notes
                if (SdlAccountingExports.CreditNotes(false, ref data, ref cancelData, false, mExportID, mExportID, out errMsg))
                {
                    foreach (JObject jObj in data)
                    {
                        Int32 resID = Convert.ToInt32(jObj["ResID"]);
                        Int32 accID = Convert.ToInt32(jObj["AccID"]);
                        // Credit note lines mirror invoice lines with Total and Tax negated, so a
                        // line of 200.00 is written as -200.00. The revenue centre is read from
                        // the credit note header, not from the line.
                        foreach (JToken jt in jObj["Lines"])
                        {
                           addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt,
                                Convert.ToDateTime(jObj["DueDate"]),
                                accID > 0 ? jObj["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
                                jObj["InvoiceID"].ToString(),
                                (resID > 0 ? resID.ToString() + " - " : "") + jt["Description"]?.ToString(),
                                Convert.ToDecimal(jt["Total"]) * -1, Convert.ToInt32(jt["TaxID"]),
                                Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]) * -1, 
                                jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, jObj["RevCentre"].GetValue<string>());
                        }                           
                    }

                    // Cancelled items are written as receipts with a negated total, no tax (tax ID
                    // -1, 0%), and the GL description in place of a line description.
                    foreach (JObject jObj in cancelData)
                    {
                        Int32 resID = Convert.ToInt32(jObj["ResID"]);
                        Int32 accID = Convert.ToInt32(jObj["AccID"]);
                        addTransaction(TranType.Receipt, Convert.ToDateTime(jObj["Date"]),
                                accID > 0 ? jObj["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
                                 jObj["InvoiceID"].ToString(),
                                (resID > 0 ? resID.ToString() + " - " : "") + jObj["GLDesc"]?.ToString(),
                                Convert.ToDecimal(jObj["Total"]) * -1, -1, 0, 0,
                                jObj["GLCode"].ToString(), false, false, jObj["RevCentre"].GetValue<string>());
                    }
                }

                data = new List<JObject>();
                //read payments
                if (SdlAccountingExports.Payments(false, ref data, mExportID, mExportID, out errMsg))
                {
                    foreach (JObject jObj in data)
                    {
                        // The payment reference is the ResID alone, not the InvoiceID used by
                        // invoices and credits.
                        Int32 resID = Convert.ToInt32(jObj["ResID"]);
                        Int32 accID = Convert.ToInt32(jObj["AccID"]);
                        string reportGLCode = jObj["GLCode"].ToString();
                        string reportGLDesc = jObj["GLDesc"].ToString();
                        // Payments not tied to an account fall back to the guest control account
                        // here, and the deposit branch below may replace the debtor again.
                        string reportDebtor = accID > 0 ? jObj["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount;
                        // A payment effective after the closed date is treated as a deposit. The
                        // venue deposit description and deposit code replace the defaults only
                        // when they are set.
                        if (Convert.ToDateTime(jObj["DateEffective"]) > mExportDate)   //if deposit apply the mapped accounts
                        {
                            reportGLDesc = string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositDescription) ? reportGLDesc : SdlCache.ActiveVenue.PastelGLDepositDescription;
                            if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode)) reportDebtor = SdlCache.ActiveVenue.PastelGLDepositCode;
                        }
                        // Payment totals are negated and carry no tax, so a payment of 500.00
                        // appears as -500.00 in the Receipts file.
                        addTransaction(TranType.Receipt, Convert.ToDateTime(jObj["Date"]),
                                reportDebtor,
                                resID > 0 ? resID.ToString() : "",
                                reportGLDesc,
                                Convert.ToDecimal(jObj["Total"]) * -1, -1, 0, 0,
                                reportGLCode, false, false);
                    }
                }

                data = new List<JObject>();
                //read expense transactions
                if (SdlAccountingExports.ExpenseAllocations(false, ref data, mExportID, mExportID, out errMsg))
                {
                    foreach (JObject jObj in data)
                    {
                        Int32 resID = Convert.ToInt32(jObj["ResID"]);
                        Int32 accID = Convert.ToInt32(jObj["AccID"]);
                        // Expense allocations are Sale rows with their positive Total and Tax,
                        // referenced by ResID only and described by GLDesc alone.
                        addTransaction(TranType.Sale, Convert.ToDateTime(jObj["Date"]),
                                accID > 0 ? jObj["AccountNumber"].ToString() : SdlCache.ActiveVenue.PastelGuestControlAccount,
                                resID > 0 ? resID.ToString() : "",
                                jObj["GLDesc"].ToString(),
                                Convert.ToDecimal(jObj["Total"]), Convert.ToInt32(jObj["TaxID"]), Convert.ToDouble(jObj["TaxPercentageNonDivided"]), Convert.ToDecimal(jObj["Tax"]),
                                jObj["GLCode"].ToString(), false, false);
                    }
                }

                if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    //read suppliers
                    data = new List<JObject>();
                    if (SdlAccountingExports.Suppliers(false, ref data, mExportID, mExportID, out errMsg, Infrastructure.Common.Enums.ReportAccountingType.AccountingExportType))
                    {
                        foreach (JObject jObj in data)
                        {
                            addCustomer(TranType.Supplier,
                                      jObj["AccountNumber"].ToString(), jObj["Name"].ToString(),
                                      jObj["PostalAddress01"].ToString(), jObj["PostalAddress02"].ToString(),
                                      jObj["PostalAddress03"].ToString(), jObj["PostalAddress04"].ToString(),
                                      jObj["PostalAddress05"].ToString(), jObj["Telephone"].ToString(),
                                      jObj["Fax"].ToString(), jObj["TaxReference"].ToString(),
                                      jObj["Mobile"].ToString(), jObj["Email"].ToString(), true);
                        }
                    }

                    //read supplier invoice lines
                    data = new List<JObject>();
                    if (SdlAccountingExports.SupplierInvoices(false, ref data, mExportID, mExportID, out errMsg))
                    {
                        foreach (JObject jObj in data)
                        {
                            foreach (JToken jt in jObj["Lines"])                                                                                
                            {
                                // Supplier invoice lines put SupplierName in the debtor column and
                                // OrderNumber in the reference, and every line takes the venue's
                                // PastelSupplierTaxID; addTransaction negates the amount.
                                addTransaction (TranType.Supplier, Convert.ToDateTime(jObj["Date"]),
                                    jObj["SupplierName"].ToString(),
                                    jObj["OrderNumber"].ToString(),
                                    jt["Description"].ToString(),
                                    Convert.ToDecimal(jt["Total"]), SdlCache.ActiveVenue.PastelSupplierTaxID, Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                    jt["Code"].ToString(),
                                    false, true);
                                
                            }
                        }
                    }
                }

                closeWriters();

                // The posting date is saved only after the files are closed and only on the first
                // export, so a failed run leaves the period unposted.
                if (!updatePostingDate)
                {
                    // Runs only when updatePostingDate is false, which means no DateExported was
                    // found for this export at the start.
                    await SdlAccountingExports.SavePostingDate(mExportID, Infrastructure.Common.Enums.ReportAccountingType.AccountingExportType);
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the venue ID and the exception, with an empty message.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                // The original exception is logged and then wrapped, so callers see one message
                // and the cause stays in InnerException.
                throw new Exception("Could not export details!", ex);
            }
            return true;
        }

        /// <summary>
        /// Besides the two early returns of false, it returns true after a full run, or logs and
        /// throws on any exception. Unlike DoExport, every section also checks that its list or
        /// object is not empty before writing.
        /// </summary>
        public async Task<bool> DoExportSummary()
        {
            // Summary export runs only for venues set to post summary totals. Otherwise it returns
            // false and creates no files.
            if (!SdlCache.ActiveVenue.PostSummaryTotals) return false;
            string errMsg = "";
            try
            {
                // The table checked depends on the accounting type. Any other type counts as not
                // yet posted, so the posting date would be saved.
                bool updatePostingDate =
                        mAccountingType == (int)Infrastructure.Common.Enums.ReportAccountingType.AccountingExportType ? DBUtils.Exists("SdlAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + this.mExportID.ToString()).Result :
                        mAccountingType == (int)Infrastructure.Common.Enums.ReportAccountingType.MonthEnd ? DBUtils.Exists("SdlMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + this.mExportID.ToString()).Result :
                        mAccountingType == (int)Infrastructure.Common.Enums.ReportAccountingType.SalesReconciliation ? DBUtils.Exists("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + this.mExportID.ToString()).Result : false;
                // The same mapping is passed to TaxInvoicesNew, CreditNotesNew, PaymentsNew and
                // both supplier reads below.
                var mapping = SdlAccountingExports.GetMapping(out errMsg);

                // Without mapping codes the method returns false before any file is created.
                // errMsg is local, so the message is not passed to the caller.
                if (mapping == null || mapping.Count <= 0)
                {
                    if (string.IsNullOrEmpty(errMsg)) errMsg = "Error loading mapping codes";
                    return false;
                }

                createWriters();

                Infrastructure.Common.Structs.AccountingExportStruct aes = new Infrastructure.Common.Structs.AccountingExportStruct();
                JObject lastExportData = null;

                // Export runs take their summary from the export store; month-end and
                // reconciliation runs take it from SdlMonthEnds with their own type.
                if (mAccountingType == (int)Infrastructure.Common.Enums.ReportAccountingType.AccountingExportType )
                {                    
                    aes = SdlAccountingExports.GetAccountingExportData(mExportID, out lastExportData);
                }
                else if (mAccountingType == (int)Infrastructure.Common.Enums.ReportAccountingType.MonthEnd)
                {
                    aes = SdlMonthEnds.GetAcountingSummaryData(Infrastructure.Common.Enums.ReportAccountingType.MonthEnd, mExportID);
                }
                else if (mAccountingType == (int)Infrastructure.Common.Enums.ReportAccountingType.SalesReconciliation)
                {
                    aes = SdlMonthEnds.GetAcountingSummaryData(Infrastructure.Common.Enums.ReportAccountingType.SalesReconciliation, mExportID);
                }

                // apd carries the run's ID, type and the close date from the summary balances; the
                // file names still come from mExportDate.
                Infrastructure.Common.Structs.AccountingPostData apd = new Infrastructure.Common.Structs.AccountingPostData() { ExportID = mExportID, ExportDate = aes.Balances.CloseDate, ReportAccountingType = (Infrastructure.Common.Enums.ReportAccountingType)mAccountingType };
                // LineItems are computed once here, and apd then goes to every *New read below.
                apd.LineItems = SdlAccountingExports.DoSummaryTotals(aes, (Infrastructure.Common.Enums.ReportAccountingType)mAccountingType, mExportID);

                List<JObject> data = new List<JObject>();
                // ListIsNullOrEmpty guards the loop, so a successful read that returns no records
                // writes no rows.
                if (SdlAccountingExports.Debtors(false, ref data, mExportID, mExportID, out errMsg) && !SdlCache.ListIsNullOrEmpty(data))
                {
                    foreach (JObject jObj in data)
                    {
                        addCustomer(TranType.Debtor,
                                  jObj["AccountNumber"].ToString(), jObj["Name"].ToString(),
                                  jObj["PostalAddress01"].ToString(), jObj["PostalAddress02"].ToString(),
                                  jObj["PostalAddress03"].ToString(), jObj["PostalAddress04"].ToString(),
                                  jObj["PostalAddress05"].ToString(), jObj["Telephone"].ToString(),
                                  jObj["Fax"].ToString(), jObj["TaxReference"].ToString(),
                                  jObj["Mobile"].ToString(), jObj["Email"].ToString(), true);
                    }
                }

                data = new List<JObject>();
                JObject jsonRevLines = new JObject();
                // jsonRevLines is one invoice-like object: header fields DueDate, Debtor,
                // InvoiceID, Total and TotalTax, plus a Lines array. Each line is written with
                // Total and Tax negated, so a 250.00 line becomes -250.00, the opposite of the
                // detailed export, where invoice lines keep their sign.
                if (SdlAccountingExports.TaxInvoicesNew(apd, mapping, ref jsonRevLines, out errMsg) && !jsonRevLines.IsNullOrEmpty() && !jsonRevLines["Lines"].IsNullOrEmpty())
                {
                    foreach (JToken jt in jsonRevLines["Lines"])
                    {                                                
                        addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt,
                            Convert.ToDateTime(jsonRevLines["DueDate"]),
                            jsonRevLines["Debtor"].ToString(),
                            jsonRevLines["InvoiceID"].ToString(),
                            jt["Description"].ToString(),
                            - Convert.ToDecimal(jt["Total"]), Convert.ToInt32(jt["TaxID"]),
                            Convert.ToDouble(jt["TaxPercentageNonDivided"]), - Convert.ToDecimal(jt["Tax"]),
                            jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, jt["RevCentre"].GetValue<string>(),
                            jt["TaxTypeCode"].GetValue<string>());                        
                    }
                }

                //read credits           
                data = new List<JObject>();
                List<JObject> cancelData = new List<JObject>();
                // Summary credit note lines are written with the sign they arrive with, while the
                // detailed export negates its credit note lines.
                if (SdlAccountingExports.CreditNotesNew(apd, mapping, ref data, out errMsg) && !SdlCache.ListIsNullOrEmpty(data))
                {
                    foreach (JObject jObj in data)
                    {
                        if (!jObj.IsNullOrEmpty() && !jObj["Lines"].IsNullOrEmpty())
                        {
                            // Totals start from the revenue totals and are written back after each
                            // credit note, so they build up across all credit notes.
                            decimal
                                total = jsonRevLines != null ? Convert.ToDecimal(jsonRevLines["Total"]) : 0,
                                totalTax = jsonRevLines != null ? Convert.ToDecimal(jsonRevLines["TotalTax"]) : 0;
                            foreach (JToken jt in jObj["Lines"])
                            {                                
                                // Each credit note's rows use its own Debtor and Reference rather
                                // than the revenue header's.
                                addTransaction(Convert.ToBoolean(jt["IsCharge"]) ? TranType.Sale : TranType.Receipt,
                                Convert.ToDateTime(jObj["DueDate"]),
                                            jObj["Debtor"].ToString(),
                                            jObj["Reference"].ToString(),
                                            jt["Description"].ToString(),
                                            Convert.ToDecimal(jt["Total"]), Convert.ToInt32(jt["TaxID"]),
                                            Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                            jt["Code"].ToString(), Convert.ToBoolean(jt["pIsAccom"]), false, jt["RevCentre"].GetValue<string>(),
                                            jt["TaxTypeCode"].GetValue<string>());
                                // Only charge lines reduce the control totals. For example, Total
                                // 1000 and a credit charge line of 200 give 800.
                                if (Convert.ToBoolean(jt["IsCharge"]))
                                {
                                    total += Convert.ToDecimal(jt["Total"]) * -1;
                                    totalTax += Convert.ToDecimal(jt["Tax"]) * -1;
                                }
                            }
                            if (jsonRevLines != null)
                            {
                                jsonRevLines["Total"] = total;
                                jsonRevLines["TotalTax"] = totalTax;
                            }
                        }
                    }
                }

                // jsonRevLines is created above, so this control line is always written, even when
                // there is no revenue. With no "Total" field the amount is 0.
                if (jsonRevLines != null)
                {
                    string taxDesc = "";
                    int taxID = -1;
                    double taxPerc = 0;
                    // A non-zero tax total takes the default tax rate for the balancing line.
                    // Otherwise the line carries no tax (ID -1, 0%, empty description).
                    if (Convert.ToDecimal(jsonRevLines["TotalTax"]) != 0)
                    {
                        // GetDefaultTaxID picks the rate for the balancing line, and taxDesc joins
                        // the tax name and percentage, so a tax named Standard at 15 gives
                        // "Standard - 15".
                        taxID = SdhTaxes.GetDefaultTaxID();
                        Infrastructure.Common.Structs.TaxInfo taxInfo = SdhTaxes.GetTaxInfo(taxID);
                        if (!string.IsNullOrEmpty(taxInfo.mName)) taxDesc = taxInfo.mName + " - " + taxInfo.mPercentage.ToString();
                        taxPerc = taxInfo.mPercentage;
                    }

                    // The control row uses PastelDebtorControlAccount as both description and GL
                    // account, the header Total and TotalTax as they stand, and an empty revenue
                    // centre. After credit charge lines of 100 and 50 against a Total of 1000, it
                    // carries 850.
                    addTransaction(TranType.Sale, Convert.ToDateTime(jsonRevLines["DueDate"]),
                            jsonRevLines["Debtor"].ToString(),
                            jsonRevLines["InvoiceID"].ToString(),
                            SdlCache.ActiveVenue.PastelDebtorControlAccount,
                            Convert.ToDecimal(jsonRevLines["Total"]),
                            taxID, taxPerc,
                            Convert.ToDecimal(jsonRevLines["TotalTax"]),
                            SdlCache.ActiveVenue.PastelDebtorControlAccount,
                            false, false, "", taxDesc);
                }
                
                //read payments                
                data = new List<JObject>();
                if (SdlAccountingExports.PaymentsNew(apd, mapping, ref data, out errMsg) && !SdlCache.ListIsNullOrEmpty(data))
                {
                    // Balancing receipts for these sums are dated with mExportDate and referenced
                    // by the export ID, with the account code repeated as debtor, description and
                    // GL account.
                    decimal totalSale = 0, totalDepo = 0;
                    foreach (JObject jsonRevLine in data)
                    {
                        string reportGLCode = jsonRevLine["GLCode"].ToString();
                        string reportGLDesc = jsonRevLine["GLDesc"].ToString();
                        string reportDebtor = jsonRevLine["Debtor"].ToString();
                        // totalSale and totalDepo add this value before the write-time negation,
                        // so each balancing receipt has the opposite sign to its payment rows. Two
                        // ordinary payments with Total 100 and 50 are written as 100 and 50,
                        // totalSale becomes -150, and the balancing receipt is written as -150.
                        decimal total = Convert.ToDecimal(jsonRevLine["Total"]);
                        
                        // Amounts are negated for every type except Deposit, then negated again
                        // when written. Deposits therefore end up as -Total and other payments as
                        // +Total.
                        if (jsonRevLine["PaymentTypeID"] == null || (int)jsonRevLine["PaymentTypeID"] != (int)Infrastructure.Common.Enums.PaymentType.Deposit) total *= -1;
                        // IsDeposit is read separately from PaymentTypeID: the sign follows the
                        // payment type, while the description, debtor and running total follow
                        // IsDeposit.
                        if (Convert.ToBoolean(jsonRevLine["IsDeposit"]))   //if deposit apply the mapped accounts
                        {
                            reportGLDesc = string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositDescription) ? reportGLDesc : SdlCache.ActiveVenue.PastelGLDepositDescription;
                            if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelGLDepositCode)) reportDebtor = SdlCache.ActiveVenue.PastelGLDepositCode;
                            totalDepo += total;
                        }
                        else totalSale += total;

                        addTransaction(TranType.Receipt, Convert.ToDateTime(jsonRevLine["Date"]),
                                reportDebtor,
                                jsonRevLine["InvoiceID"].ToString(),
                                reportGLDesc,
                                total * -1, -1, 0, 0,
                                reportGLCode,
                                false, false);
                    }

                    // Balancing receipts move the sum of the non-deposit and deposit payments to
                    // the debtor control account and the deposit code. Each is written only when
                    // its sum is non-zero.
                    if (totalSale != 0)
                        addTransaction(TranType.Receipt, mExportDate,
                                SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                mExportID.ToString(),
                                SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                totalSale, -1, 0, 0,
                                SdlCache.ActiveVenue.PastelDebtorControlAccount,
                                false, false);
                    
                    // This balancing line uses PastelGLDepositCode even when it is empty.
                    if (totalDepo != 0)
                        addTransaction(TranType.Receipt, mExportDate,
                                SdlCache.ActiveVenue.PastelGLDepositCode,
                                mExportID.ToString(),
                                SdlCache.ActiveVenue.PastelGLDepositCode,
                                totalDepo, -1, 0, 0,
                                SdlCache.ActiveVenue.PastelGLDepositCode,
                                false, false);
                }

                if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    //read suppliers
                    data = new List<JObject>();
                    // Summary suppliers use the run's own accounting type, while the detailed
                    // export always uses the export type.
                    if (SdlAccountingExports.Suppliers(false, ref data, mExportID, mExportID, out errMsg, (Infrastructure.Common.Enums.ReportAccountingType)mAccountingType) && !SdlCache.ListIsNullOrEmpty(data))
                    {
                        foreach (JObject jObj in data)
                        {
                            addCustomer(TranType.Supplier,
                                      jObj["AccountNumber"].ToString(), jObj["Name"].ToString(),
                                      jObj["PostalAddress01"].ToString(), jObj["PostalAddress02"].ToString(),
                                      jObj["PostalAddress03"].ToString(), jObj["PostalAddress04"].ToString(),
                                      jObj["PostalAddress05"].ToString(), jObj["Telephone"].ToString(),
                                      jObj["Fax"].ToString(), jObj["TaxReference"].ToString(),
                                      jObj["Mobile"].ToString(), jObj["Email"].ToString(), true);
                        }
                    }

                    //read supplier invoice lines
                    data = new List<JObject>();
                    // Summary supplier invoice lines take the GL account from GLAccount and the
                    // tax ID from each line, where the detailed export uses Code and the venue
                    // supplier tax ID. addTransaction still negates every supplier amount.
                    if (SdlAccountingExports.SupplierInvoicesNew(apd, mapping, aes, ref data, out errMsg) && !SdlCache.ListIsNullOrEmpty(data))
                    {
                        foreach (JObject jObj in data)
                        {
                            if (!jObj.IsNullOrEmpty() && !jObj["Lines"].IsNullOrEmpty())
                            {
                                foreach (JToken jt in jObj["Lines"])
                                {                                    
                                    addTransaction(TranType.Supplier, Convert.ToDateTime(jObj["Date"]),
                                        jObj["SupplierName"].ToString(),
                                        jObj["OrderNumber"].ToString(),
                                        jt["Description"].ToString(),
                                        Convert.ToDecimal(jt["Total"]), Convert.ToInt32(jt["TaxID"]), Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                        jt["GLAccount"].ToString(),
                                        false, false, jt["TaxTypeCode"].GetValue<string>());
                                }
                            }
                        }
                    }

                    //read supplier credit note lines
                    data = new List<JObject>();
                    // Supplier credit note lines have the same shape as supplier invoice lines and
                    // go to the same SupplierInvoices file, so their final sign depends on the
                    // sign they are delivered with.
                    if (SdlAccountingExports.SupplierCreditNotesNew(apd, mapping, aes, ref data, out errMsg) && !SdlCache.ListIsNullOrEmpty(data))
                    {
                        foreach (JObject jObj in data)
                        {
                            if (!jObj.IsNullOrEmpty() && !jObj["Lines"].IsNullOrEmpty())
                            {
                                foreach (JToken jt in jObj["Lines"])
                                {
                                    addTransaction(TranType.Supplier, Convert.ToDateTime(jObj["Date"]),
                                       jObj["SupplierName"].ToString(),
                                       jObj["OrderNumber"].ToString(),
                                       jt["Description"].ToString(),
                                       Convert.ToDecimal(jt["Total"]), Convert.ToInt32(jt["TaxID"]), Convert.ToDouble(jt["TaxPercentageNonDivided"]), Convert.ToDecimal(jt["Tax"]),
                                       jt["GLAccount"].ToString(),
                                       false, false, jt["TaxTypeCode"].GetValue<string>());                                    
                                }
                            }
                        }
                    }
                }

                closeWriters();

                if (!updatePostingDate)
                {
                    // The posting date is saved for the run's own type, matching the table checked
                    // at the start.
                    await SdlAccountingExports.SavePostingDate(mExportID, (Infrastructure.Common.Enums.ReportAccountingType)mAccountingType);
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw new Exception("Could not export details!", ex);
            }
            return true;
        }


        /// <summary>
        /// Builds one master row for a debtor or supplier and writes it at once. Most columns are
        /// fixed values; only the account code, name, addresses, phone, fax, tax reference, cell
        /// number, email and venue category come from input, each passed through getSubstring.
        /// </summary>
        private void addCustomer(TranType pTranType, string mFolio, string mCustDetails, string mAddress1,
            string mAddress2, string mAddress3, string mAddress4, string mAddress5, string mTelNo, string mFaxNo, string mVatno, string mCelno, string mEmail, bool pIsCompany)
        {
            // The account code is upper-cased, trimmed and cut to 6 characters. Two codes that
            // share their first six characters end up identical in the file.
            mCustomerCursor.tInfo01 = getSubstring(mFolio.ToUpper(), 6);
            // Commas are replaced in the name before truncation, so the 40-character limit counts
            // the replaced text. The address lines below keep their commas; they stay inside the
            // quoted field.
            mCustomerCursor.tInfo02 = getSubstring(mCustDetails.Replace(",", " "), 40);
            // Addresses are cut to 30 characters and phone and fax numbers to 16, after trimming,
            // so "  12 Long Street  " is written as "12 Long Street".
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
            // PastelCategory is turned into text and cut to its first two characters, so a
            // category of 123 is written as "12".
            mCustomerCursor.tInfo17 = getSubstring(SdlCache.ActiveVenue.PastelCategory.ToString(), 2);
            mCustomerCursor.tInfo18 = "00";
            mCustomerCursor.tInfo19 = "30";
            mCustomerCursor.tInfo20 = "999000";
            mCustomerCursor.tInfo211 = "";
            mCustomerCursor.tInfo212 = "";
            mCustomerCursor.tInfo213 = "";
            mCustomerCursor.tInfo214 = "";
            mCustomerCursor.tInfo215 = "";
            // The tax reference is cut to 20 characters, the cell number to 16 and the email to
            // 52.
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
            // Every caller passes true for pIsCompany, so this column is always "N".
            mCustomerCursor.tInfo38 = pIsCompany ? "N" : "Y";
            mCustomerCursor.tInfo39 = "";
            mCustomerCursor.tInfo40 = "";
            mCustomerCursor.tInfo41 = "";
            mCustomerCursor.tInfo42 = "";

            // Debtors go to the Debtors file and suppliers to the Suppliers file. Any other type
            // builds the cursor but writes nothing.
            if (pTranType == TranType.Debtor) writeCustomerFile(mCustomerSR);

            else if (pTranType == TranType.Supplier) writeCustomerFile(mSupplierSR);
        }

        private int getPeriod(DateTime pEffDate)
        {
            int getPeriod;
            // Maps a calendar month to a period counted from the month after YearEnd. With YearEnd
            // 2, March is period 1, February is 12 and January is 11.
            if (pEffDate.Month <= SdlCache.ActiveVenue.YearEnd)
            {
                // With YearEnd 12 every month takes this branch and the period equals the month
                // number, so January is 1.
                getPeriod = pEffDate.Month + 12 - SdlCache.ActiveVenue.YearEnd;
            }
            else
            {
                // Months after YearEnd count up from 1; with YearEnd 6, July is 1 and December is
                // 6.
                getPeriod = pEffDate.Month - SdlCache.ActiveVenue.YearEnd;
            }
            return getPeriod;
        }

        /// <summary>
        /// Fills the shared transaction cursor and writes it to the file chosen by pTranType. Per
        /// row, only the export ID, reference, GL account, amount, currency code, dates and
        /// description change; tInfo05, tInfo09, tInfo16, tInfo17, tInfo26, tInfo27 and tInfo29 are
        /// always the same constants.
        /// </summary>
        private void addTransaction(TranType pTranType, DateTime pDate, string pDebtor, string pInvResID,
            string pDescription, decimal pAmount, int pVatID, double pVatPerc, decimal pVatAmount, string pGLAccount, bool pIsAccom, bool pIsWriteOff,
            string pRevCentre = "", string pTaxAccount = "")
        {
            // Currency code lookup runs for every row. With no match, both currency fields are
            // written empty.
            CurrencyCodes.CurrencyCodes ES = new CurrencyCodes.CurrencyCodes();
            CurrencyCodes.CurrencyCode CCurrencyCode = ES.GetCurrencyCode(SdlCache.ActiveVenue.CurrencyNumber);
            // Every row carries the export ID, including the summary balancing rows.
            mTransactionCursor.tInfo02 = mExportID.ToString();

            // The reference is always "<pInvResID>-<pDescription>", so an empty pInvResID still
            // leaves a leading dash, for example "-Room charge".
            mTransactionCursor.tInfo03 = pInvResID + "-" + pDescription;
            
            mTransactionCursor.tInfo05 = 0;
            // pGLAccount is written as given, with no trimming or length limit.
            mTransactionCursor.tInfo06 = pGLAccount;            
            // Supplier amounts are negated here as well as in tInfo11, so callers pass supplier
            // totals with the same sign they use for sales. For example, a supplier line of 150.00
            // is written as -150.00.
            mTransactionCursor.tInfo08 = pTranType == TranType.Supplier ? decimal.MinusOne * pAmount : pAmount;
            // tInfo09 is always 0.00, and tInfo05 just above is always 0.
            mTransactionCursor.tInfo09 = 0.00m;

            mTransactionCursor.tInfo11 = pTranType == TranType.Supplier ? decimal.MinusOne * pAmount : pAmount;
            mTransactionCursor.tInfo12 = CCurrencyCode != null ? CCurrencyCode.Code : "";
            mTransactionCursor.tInfo14 = CCurrencyCode != null ? CCurrencyCode.Code : "";
            // For 5 March 2024 both date columns read "05/03/2024"; the time of day in pDate is
            // dropped.
            mTransactionCursor.tInfo15 = alterDate(pDate.Day) + "/" + alterDate(pDate.Month) + "/" + pDate.Year.ToString();
            mTransactionCursor.tInfo16 = 1;
            mTransactionCursor.tInfo17 = 0;
            // The description is written in full, commas included; only the quotes around the
            // field keep those commas inside one column.
            mTransactionCursor.tInfo20 = pDescription;
            mTransactionCursor.tInfo22 = alterDate(pDate.Day) + "/" + alterDate(pDate.Month) + "/" + pDate.Year.ToString();
            mTransactionCursor.tInfo26 = 0;
            mTransactionCursor.tInfo27 = 0;
            mTransactionCursor.tInfo29 = 0;

            // The row goes to the Sales, Receipts or SupplierInvoices writer by type. A Debtor
            // type writes nothing, and a Supplier row needs mSupplierInvoiceSR, which
            // createWriters opens only when suppliers are not excluded.
            if (pTranType == TranType.Sale) writeTransactionFile(mChargeSR);
            else if (pTranType == TranType.Receipt) writeTransactionFile(mPaymentSR);
            else if (pTranType == TranType.Supplier) writeTransactionFile(mSupplierInvoiceSR);
        }

        /// <summary>
        /// Writes the 54 master fields as one line, each wrapped in double quotes and separated by
        /// commas, for example "ABC123","Name","12 Long Street",... Only the name has its commas
        /// replaced; every other field is written as addCustomer left it.
        /// </summary>
        private void writeCustomerFile(StreamWriter sr)
        {
            sr.WriteLine("\"" + mCustomerCursor.tInfo01 + stringQuotes() + mCustomerCursor.tInfo02 + stringQuotes()
                + stringNA(mCustomerCursor.tInfo031) + stringQuotes() + stringNA(mCustomerCursor.tInfo032) + stringQuotes() 
                + stringNA(mCustomerCursor.tInfo033) + stringQuotes() + stringNA(mCustomerCursor.tInfo034) + stringQuotes() + stringNA(mCustomerCursor.tInfo035) 
                + stringQuotes() + stringNA(mCustomerCursor.tInfo04) + stringQuotes() + stringNA(mCustomerCursor.tInfo05) + stringQuotes() + stringNA(mCustomerCursor.tInfo06) + stringQuotes()
                + mCustomerCursor.tInfo07 + stringQuotes() + mCustomerCursor.tInfo08 + stringQuotes()
                + mCustomerCursor.tInfo09 + stringQuotes() + mCustomerCursor.tInfo10 + stringQuotes()
                + mCustomerCursor.tInfo111 + stringQuotes() + mCustomerCursor.tInfo112 + stringQuotes()
                + mCustomerCursor.tInfo113 + stringQuotes() + mCustomerCursor.tInfo114 + stringQuotes()
                + mCustomerCursor.tInfo115 + stringQuotes() + mCustomerCursor.tInfo12 + stringQuotes()
                + mCustomerCursor.tInfo13 + stringQuotes() + mCustomerCursor.tInfo14 + stringQuotes()
                + mCustomerCursor.tInfo15 + stringQuotes() + mCustomerCursor.tInfo16 + stringQuotes()
                + mCustomerCursor.tInfo17 + stringQuotes() + mCustomerCursor.tInfo18 + stringQuotes()
                + mCustomerCursor.tInfo19 + stringQuotes() + mCustomerCursor.tInfo20 + stringQuotes()
                + mCustomerCursor.tInfo211 + stringQuotes() + mCustomerCursor.tInfo212 + stringQuotes()
                + mCustomerCursor.tInfo213 + stringQuotes() + mCustomerCursor.tInfo214 + stringQuotes()
                + mCustomerCursor.tInfo215 + stringQuotes() + mCustomerCursor.tInfo22 + stringQuotes()
                + mCustomerCursor.tInfo23 + stringQuotes() + mCustomerCursor.tInfo24 + stringQuotes()
                + mCustomerCursor.tInfo25 + stringQuotes() + mCustomerCursor.tInfo26 + stringQuotes()
                + mCustomerCursor.tInfo27 + stringQuotes() + mCustomerCursor.tInfo28 + stringQuotes()
                + mCustomerCursor.tInfo29 + stringQuotes() + mCustomerCursor.tInfo30 + stringQuotes()
                + mCustomerCursor.tInfo31 + stringQuotes() + mCustomerCursor.tInfo32 + stringQuotes()
                + mCustomerCursor.tInfo33 + stringQuotes() + mCustomerCursor.tInfo34 + stringQuotes()
                + mCustomerCursor.tInfo35 + stringQuotes() + mCustomerCursor.tInfo36 + stringQuotes()
                + mCustomerCursor.tInfo37 + stringQuotes() + mCustomerCursor.tInfo38 + stringQuotes()
                + mCustomerCursor.tInfo39 + stringQuotes() + mCustomerCursor.tInfo40 + stringQuotes()
                + mCustomerCursor.tInfo41 + stringQuotes() + mCustomerCursor.tInfo42 + "\"");
        }

        private void writeTransactionFile(StreamWriter sr)
        {
            // Each row is written as one quoted field list: an opening quote, fields joined by
            // stringQuotes(), and a closing quote. Field values are not escaped, so a value
            // holding a double quote or a line break changes the row's shape.
            sr.WriteLine("\"" + mTransactionCursor.tInfo01.ToString() + stringQuotes() + mTransactionCursor.tInfo02 + stringQuotes()
                + mTransactionCursor.tInfo03 + stringQuotes() + mTransactionCursor.tInfo04 + stringQuotes()
                + mTransactionCursor.tInfo05.ToString() + stringQuotes() + mTransactionCursor.tInfo06 + stringQuotes()
                + mTransactionCursor.tInfo07 + stringQuotes() + mTransactionCursor.tInfo08.ToString() + stringQuotes()
                + mTransactionCursor.tInfo09.ToString() + stringQuotes() + mTransactionCursor.tInfo10 + stringQuotes()
                + mTransactionCursor.tInfo11.ToString() + stringQuotes() + mTransactionCursor.tInfo12 + stringQuotes()
                + mTransactionCursor.tInfo13 + stringQuotes()
                + mTransactionCursor.tInfo14 + stringQuotes() + mTransactionCursor.tInfo15 + stringQuotes()
                + mTransactionCursor.tInfo16.ToString() + stringQuotes() + mTransactionCursor.tInfo17.ToString() + stringQuotes()
                + mTransactionCursor.tInfo18 + stringQuotes() + mTransactionCursor.tInfo19 + stringQuotes()
                + mTransactionCursor.tInfo20 + stringQuotes() + mTransactionCursor.tInfo21 + stringQuotes()
                + mTransactionCursor.tInfo22 + stringQuotes() + mTransactionCursor.tInfo23 + stringQuotes()
                + mTransactionCursor.tInfo24 + stringQuotes() + mTransactionCursor.tInfo25 + stringQuotes()
                + mTransactionCursor.tInfo26.ToString() + stringQuotes() + mTransactionCursor.tInfo27.ToString() + stringQuotes()
                + mTransactionCursor.tInfo28 + stringQuotes() + mTransactionCursor.tInfo29.ToString() + "\"");
        }

        /// <summary>
        /// Returns the trimmed string cut to at most lenght characters. A length of 0 gives an
        /// empty string, and a negative length makes Substring throw.
        /// </summary>
        private string getSubstring(string tStr, int lenght)
        {
            string result;
            // Trims first, then cuts to at most lenght characters, so a null tStr throws here. For
            // example, "  ABCDEFGH " with length 6 gives "ABCDEF".
            if (tStr.Trim().Length > lenght)
            {
                result = tStr.Trim().Substring(0, lenght);
            }
            else
            {
                result = tStr.Trim();
            }
            // The last Trim matters when the cut ends on a space: "AB CD" cut to 3 gives "AB " and
            // is returned as "AB".
            return result.Trim();
        }

        private string stringNA(string pString)
        {
            // Turns null into "" so the address and phone fields never concatenate a null.
            if (string.IsNullOrEmpty(pString)) return "";
            return pString;
        }

        /// <summary>
        /// The separator closes the current field, adds the comma and opens the next one, so each
        /// writer adds only the first and last quote of a row.
        /// </summary>
        private string stringQuotes()
        {
            return "\",\"";
        }

        /// <summary>
        /// This method adds a prefix of "0" to numbers under 10
        /// </summary>
        /// <param name="pDte"></param>
        /// <returns></returns>
        private string alterDate(int pDte)
        {
            string result;
            // Pads only single digits, so 7 becomes "07" and 12 stays "12". Negative values are
            // not padded to two digits.
            if (pDte < 10) result = "0" + pDte.ToString();
            else result = pDte.ToString();
            return result;
        }

        public byte[] DownloadZipFile()
        {
            // Zips whatever createWriters left in the export folder, so this should be called
            // after DoExport or DoExportSummary has finished.
            return mExportFileHandler.GetExportAsZipFileBytes("AccountingPastelExport.zip");
        }

    }
}
