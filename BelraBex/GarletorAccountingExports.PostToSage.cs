/*
 * Sends one export to a Sage Pastel accounting API in two phases: first the export's tax types are
 * saved inside a database transaction that is rolled back on any failure, then customers,
 * suppliers and documents are posted through web calls. Document JSON for tax invoices, retained
 * credits, payments, supplier invoices and credit notes, credit notes, and payment and expense
 * allocations is built on background tasks started together. Posting then happens on the calling
 * thread in a fixed order, each step waiting for its own task and stopping at the first failure.
 * Venue settings in GarletorCache.ActiveVenue decide which groups are built and posted, and the
 * static mIsPost and mRePost flags are set for the run. A helper builds SQL filters on
 * Pastel_ExportID, and Debtors creates the guest and deposit control customers and stores the IDs
 * the API returns in the venue settings.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net;using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region PASTEL EXPORT CODE

        /// <summary>
        /// Posts an export to Sage Pastel Api
        /// </summary>
        /// <param name="pExportID">Export ID of the exports that needs to be sent to Sage</param>
        /// <param name="pMessage">A string variable retunred by reference for the user to see</param>
        /// <returns>Returns true if successfull</returns>
        public static bool PostToSage(int pExportID, out string pMessage)
        {
            // The message starts empty so every exit path leaves a defined value; each later step
            // overwrites it with its own result or error text.
            pMessage = string.Empty;

            // Touches the venue property only for its side effect, so the cached venue is loaded
            // from the database before anything below reads GarletorCache.ActiveVenue.
            _ = GarletorCache.ActiveVenueFromDB;
            // The handler and transaction cover only the tax-type step; everything posted to the
            // API afterwards runs outside any transaction, so a later failure does not undo the
            // saved tax types.
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                // Declared outside the try so the catch and finally blocks can reach it; it stays
                // null if opening the transaction throws, hence the null-conditional calls.
                DbTransaction tr = null;
                try
                {
                    // BeginTransaction returns a task; reading Result blocks this thread until the
                    // transaction is open, and any failure lands in the catch below.
                    tr = DB.BeginTransaction().Result;
                    // setTaxTypeID works through the same handler and transaction, so its writes
                    // become permanent only on Commit.
                    if (setTaxTypeID(pExportID, DB, tr, true, ref pMessage))
                    {
                        tr?.Commit();
                    }
                    else
                    {
                        // A false result is turned into an exception so rollback, logging and flag
                        // reset happen in one place; the message setTaxTypeID set by reference is
                        // replaced by this text.
                        throw new Exception("Could not save taxes");
                    }
                }
                catch (Exception ex)
                {
                    tr?.Rollback();
                    pMessage = ex.Message;
                    // Both static flags are cleared on failure so no later code sees this run as
                    // in progress.
                    mRePost = mIsPost = false;
                    // Logging reads ActiveVenue, which the venue property touched above has
                    // already loaded.
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.BelraBex_Sage, "", ex);
                    return false;
                }
                finally
                {
                    tr?.Dispose();
                }
            }

            try
            {
                pMessage = "";
                // mIsPost is set for the posting run and cleared at the end of the success path
                // and in the catch.
                mIsPost = true;
                // A re-post is an export with an ID above 1 whose GarletorAccountingExports row
                // already has DateExported set. For example, export 7 exported before gives
                // mRePost true, so only debtors, tax invoices and retained credits are sent and no
                // posting date is saved; export 1 is never a re-post.
                mRePost = pExportID > 1 && DBUtils.Exists("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pExportID).Result;

                // ObjList is handed to the debtor and supplier calls; each document task below
                // fills its own local list instead.
                List<JObject> ObjList = new List<JObject>();
                List<JObject> PayObjList = new List<JObject>();

                //Post all Debtors
                if (!Debtors(true, ref ObjList, pExportID, pExportID, out pMessage))
                {
                    // Debtors sets pMessage itself, so a false result is returned with its text
                    // unchanged; the later Post calls follow the same pattern.
                    return false;
                }

                //Post all Suppliers
                if (!mRePost && pExportID > 1 && !GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs && !Suppliers(true, ref ObjList, pExportID, pExportID, out pMessage, ReportAccountingType.Tax))
                {
                    // The && order means Suppliers is called only for first exports with an ID
                    // above 1 whose venue does not exclude suppliers and GRVs.
                    return false;
                }


                #region Start JSON tasks
                //first get the JSON for all area's we will post later
                //get tax invoice JSON
                Task<AccountingTaskStruct> TaxTask = Task.Run(() => 
                {
                    // Each task fills a local list and returns it with the success flag and
                    // message in an AccountingTaskStruct, so results are read later through Result
                    // without the tasks sharing any list.
                    var Objects = new List<JObject>();
                    // The tax invoice task is started on every run, whatever the venue settings or
                    // re-post state, because tax invoices are always posted.
                    var success = TaxInvoices(true, ref Objects, false, pExportID, pExportID, out var message);
                    return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                });

                //get retained credit notes JSOn
                Task<AccountingTaskStruct> RetainedCreditsTask = null;
                // Retained credits are built only when payments are not excluded; otherwise the
                // task stays null and the posting step skips it.
                if (!GarletorCache.ActiveVenue.PastelExcludePayments)
                {
                    RetainedCreditsTask = Task.Run(() =>
                    {
                        var Objects = new List<JObject>();
                        var success = RetainedCredits(true, ref Objects, pExportID, pExportID, out var message);
                        return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                    });
                }

                // These tasks stay null unless their branch below starts them, and every posting
                // step checks for null before waiting.
                Task<AccountingTaskStruct> PaymentTask = null;
                Task<AccountingTaskStruct> SupplierInvoiceTask = null;
                Task<AccountingTaskStruct> SupplierCreditNoteTask = null;
                Task<AccountingTaskStruct> CreditNoteTask = null;
                Task<AccountingTaskStruct> PaymentAllocationTask = null;
                Task<AccountingTaskStruct> ExpenseAllocationTask = null;
                // On a re-post none of these tasks start, so payments, supplier documents, credit
                // notes and allocations are sent only while the export has no DateExported.
                if (!mRePost)
                {
                    if (!GarletorCache.ActiveVenue.PastelExcludePayments)
                    {
                        //get payment JSON
                        PaymentTask = Task.Run(() =>
                        {
                            var Objects = new List<JObject>();
                            var success = Payments(true, ref Objects, pExportID, pExportID, out var message);
                            return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                        });
                    }

                    // Supplier documents, credit notes and allocations are built only for export
                    // IDs above 1, matching the same check in the posting section.
                    if (pExportID > 1)
                    {

                        //get supplier invoice and credit notes JSON
                        if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
                        {
                            // Supplier invoices and supplier credit notes share one exclusion
                            // setting, so both are built or neither is.
                            SupplierInvoiceTask = Task.Run(() =>
                            {
                                var Objects = new List<JObject>();
                                var success = SupplierInvoices(true, ref Objects, pExportID, pExportID, out var message);
                                return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                            });
                        }

                        if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
                        {
                            SupplierCreditNoteTask = Task.Run(() =>
                            {
                                var Objects = new List<JObject>();
                                var success = SupplierCreditNotes(true, ref Objects, pExportID, pExportID, out var message);
                                return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                            });
                        }
                        //get credit notes JSON
                        CreditNoteTask = Task.Run(() => 
                        {
                            var Objects = new List<JObject>();
                            var payObjs = new List<JObject>();
                            // CreditNotes fills two lists; its first ref argument is returned as
                            // ObjList and its second as PayObjList, and PostCreditNotes later
                            // takes them in that same order.
                            var success = CreditNotes(true, ref payObjs, ref Objects, false, pExportID, pExportID, out var message);
                            return new AccountingTaskStruct { Success = success, ObjList = payObjs, PayObjList = Objects, Message = message };
                        });
                        // Payment allocations follow the payment exclusion, while expense
                        // allocations below are built whenever the export ID is above 1 on a first
                        // export.
                        if (!GarletorCache.ActiveVenue.PastelExcludePayments)
                        {
                            //get payment allocations JSON
                            PaymentAllocationTask = Task.Run(() =>
                            {
                                var Objects = new List<JObject>();
                                var success = PaymentAllocations(true, ref Objects, pExportID, pExportID, out var message);
                                return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                            });
                        }
                        //get expense allocations JSON
                        ExpenseAllocationTask = Task.Run(() =>
                        {
                            var Objects = new List<JObject>();
                            var success = ExpenseAllocations(true, ref Objects, pExportID, pExportID, out var message);
                            return new AccountingTaskStruct { Success = success, ObjList = Objects, Message = message };
                        });
                    }
                }
                #endregion

                //Wait for Tax invoices to be generated
                TaxTask.Wait();
                // Posting runs in a fixed order starting with tax invoices, even though the tasks
                // may finish in any order. If a task threw rather than returning false, Wait
                // raises an AggregateException that the outer catch handles.
                if (!TaxTask.Result.Success)
                {
                    // A failed build stops the run with the task's own message, and nothing after
                    // this point is posted.
                    pMessage = TaxTask.Result.Message;
                    return false;
                }

                //POST Tax Invoices
                if (!PostTaxInvoices(TaxTask.Result.ObjList, pExportID, out pMessage))
                {
                    return false;
                }

                #region POST RetainedCredits
                // Repeating the exclusion check alongside the null test keeps this step skipped
                // whenever the retained credits task was never started.
                if (!GarletorCache.ActiveVenue.PastelExcludePayments && RetainedCreditsTask != null)
                {
                    
                    //Wait for the JSON to be created
                    RetainedCreditsTask.Wait();
                    if (!RetainedCreditsTask.Result.Success)
                    {
                        pMessage = RetainedCreditsTask.Result.Message;
                        return false;
                    }
                    if (!PostRetainedCredits(RetainedCreditsTask.Result.ObjList, pExportID, pExportID, out pMessage))
                    {
                        return false;
                    }
                }
                #endregion

                #region POST Payments & Supplier invoices / creditnotes

                // This block runs only for first exports; a re-post goes straight to clearing the
                // flags and saves no posting date.
                if (!mRePost)
                {


                    // Payments are posted before supplier documents, credit notes and allocations.
                    if (!GarletorCache.ActiveVenue.PastelExcludePayments && PaymentTask != null)
                    {
                        //Wait for the JSON to be created
                        PaymentTask.Wait();
                        if (!PaymentTask.Result.Success)
                        {
                            pMessage = PaymentTask.Result.Message;
                            return false;
                        }
                        if (!PostPayments(PaymentTask.Result.ObjList, pExportID, pExportID, out pMessage))
                        {
                            return false;
                        }
                    }

                    if (pExportID > 1)
                    {
                        //Supplier invoices
                        if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs && SupplierInvoiceTask != null)
                        {
                            // Each wait happens just before its own post, so later tasks keep
                            // building while earlier documents are being sent.
                            SupplierInvoiceTask.Wait();
                            if (!SupplierInvoiceTask.Result.Success)
                            {
                                pMessage = SupplierInvoiceTask.Result.Message;
                                return false;
                            }
                            if (!PostSupplierInvoices(SupplierInvoiceTask.Result.ObjList, pExportID, pExportID, out pMessage))
                            {
                                return false;
                            }
                        }

                        //Supplier CN's
                        if (!GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs && SupplierCreditNoteTask != null)
                        {
                            SupplierCreditNoteTask.Wait();
                            if (!SupplierCreditNoteTask.Result.Success)
                            {
                                pMessage = SupplierCreditNoteTask.Result.Message;
                                return false;
                            }
                            if (!PostSupplierCreditNotes(SupplierCreditNoteTask.Result.ObjList, pExportID, pExportID, out pMessage))
                            {
                                return false;
                            }
                        }

                        //Wait for the JSON to be created
                        if (CreditNoteTask != null)
                        {
                            CreditNoteTask.Wait();
                            if (!CreditNoteTask.Result.Success)
                            {
                                pMessage = CreditNoteTask.Result.Message;
                                return false;
                            }
                            // The false argument matches the one passed to CreditNotes when the
                            // JSON was built.
                            if (!PostCreditNotes(CreditNoteTask.Result.ObjList, CreditNoteTask.Result.PayObjList, false, pExportID, pExportID, out pMessage))
                            {
                                return false;
                            }
                        }
                        // Allocations are posted only after the credit notes, and expense
                        // allocations come last.
                        if (!GarletorCache.ActiveVenue.PastelExcludePayments && PaymentAllocationTask != null)
                        {
                            PaymentAllocationTask.Wait();
                            if (!PaymentAllocationTask.Result.Success)
                            {
                                pMessage = PaymentAllocationTask.Result.Message;
                                return false;
                            }

                            //POST Payment Allocations
                            if (!PostPaymentAllocations(PaymentAllocationTask.Result.ObjList, pExportID, pExportID, out pMessage))
                            {
                                return false;
                            }
                        }

                        if (ExpenseAllocationTask != null)
                        {
                            ExpenseAllocationTask.Wait();
                            if (!ExpenseAllocationTask.Result.Success)
                            {
                                pMessage = ExpenseAllocationTask.Result.Message;
                                return false;
                            }

                            //POST expense Allocations
                            if (!PostExpenseAllocations(ExpenseAllocationTask.Result.ObjList, pExportID, pExportID, out pMessage))
                            {
                                return false;
                            }
                        }
                    }
                    
                    //Update the database successfully exported
                    SavePostingDate(pExportID, ReportAccountingType.Tax).Wait();
                }
                #endregion
                // Reached only when every enabled step succeeded; for first exports the posting
                // date has been saved by this point, for re-posts it has not.
                mRePost = mIsPost = false;
            }
            catch (Exception ex)
            {
                // Exceptions from the web calls, JSON parsing, the database or a faulted task land
                // here; a task fault arrives wrapped in AggregateException, and its message is
                // what the caller receives.
                pMessage = ex.Message;
                mRePost = mIsPost = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.BelraBex_Sage, "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same filter as the overload below, with no table prefix.
        /// </summary>
        static string getIDString(int pStartExportID, int pExportID)
        {
            return getIDString("", pStartExportID, pExportID);
        }

        /// <summary>
        /// Returns a SQL condition on Pastel_ExportID: equality when start and end match, otherwise
        /// an inclusive range. For example, ("inv", 4, 4) gives "inv.Pastel_ExportID=4" and ("", 2,
        /// 5) gives "Pastel_ExportID &gt;= 2 AND Pastel_ExportID &lt;= 5".
        /// </summary>
        static string getIDString(string pTable, int pStartExportID, int pExportID)
        {
            // A null or empty table name means no prefix; null becomes an empty string so the
            // concatenation below adds nothing.
            if (string.IsNullOrEmpty(pTable))
            {
                pTable = "";
            }
            else
            {
                pTable += ".";
            }

            if (pStartExportID == pExportID)
            {
                return pTable + "Pastel_ExportID=" + pExportID;
            }
            else
            {
                return pTable + "Pastel_ExportID >= " + pStartExportID + " AND " + pTable + "Pastel_ExportID <= " + pExportID;
            }
        }

        #region DEBTORS
        /// <summary>
        /// Builds the guest control customer, and for KeVaMaSoft venues also the deposit control
        /// customer. Unless the venue uses SAGE it posts each to Customer/Save and stores the
        /// returned ID in the venue settings; for SAGE venues the objects are only returned in
        /// pObjList. API failures return false with the response text as the message; parsing and
        /// conversion errors are not caught here.
        /// </summary>
        public static bool Debtors(int pExportID, ref List<JObject> pObjList, out string pMessage)
        {
            string Resp = pMessage = string.Empty;

            JObject Obj = new JObject();
            // The caller's variable is pointed at a new list, so whatever it referred to before is
            // no longer part of the result.
            pObjList = new List<JObject>();

            // A guest category ID of zero or less is created first, since the customer objects
            // below refer to it by ID; SAGE venues skip this. The ID in the response is stored on
            // the venue and persisted at once.
            if (GarletorCache.ActiveVenue.PastelCustomerCatGuest <= 0 && GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystemLookup.SAGE)
            {
                Resp = "";
                Obj = new JObject { { "ID", GarletorCache.ActiveVenue.PastelCustomerCatGuest }, { "Description", "Guest" } };
                if (!getWebResponse("CustomerCategory/Save", Obj, ref Resp, pExportID))
                {
                    pMessage = Resp;
                    return false;
                }

                Obj = JObject.Parse(Resp);
                GarletorCache.ActiveVenue.PastelCustomerCatGuest = (long)Obj["ID"];
                saveVenueDetail().Wait();
            }

            // ID is the stored guest control ID when positive, otherwise 0. The control flags
            // steer how the response is handled below, and AccountID and ReservationID of -1 keep
            // this object out of the link branch.
            Obj = new JObject {
                { "CashSale", false },
                { "GuestControl", true },
                { "DepositControl", false },
                { "AccountID", -1 },
                { "ReservationID", -1 },
                { "ContactID", -1 },
                { "ContactName",  GarletorCache.ActiveVenue.PastelDebtorControlAccount},
                { "Category", new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatGuest)) },
                { "ID",  (GarletorCache.ActiveVenue.PastelGuestControlID > 0 ? GarletorCache.ActiveVenue.PastelGuestControlID : 0) },
                { "InternalGuid",  GarletorCache.ActiveVenue.PastelDebtorControlGuid },
                { "Active", true },
                { "EnableCustomerZone", false },
                { "AutoAllocateToOldestInvoice", false },
                { "CommunicationMethod", 1 },
                { "Name", GarletorCache.ActiveVenue.PastelDebtorControlAccount },
                { "AccountNumber", ""},
                { "TaxReference", "" },
                { "Email", "" },
                { "Mobile", "" },
                { "Telephone", "" },
                { "Fax", "" },
                { "PostalAddress01", "" },
                { "PostalAddress02", "" },
                { "PostalAddress03", "" },
                { "PostalAddress04", "" },
                { "PostalAddress05", "" },
            };
            // The guest control customer is always first in the list.
            pObjList.Add(Obj);

            if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystemLookup.KeVaMaSoft)
            {
                // The deposit category is created the same way as the guest one when its ID is
                // zero or less.
                if (GarletorCache.ActiveVenue.PastelCatDeposit <= 0)
                {
                    Resp = "";
                    Obj = new JObject { { "ID", GarletorCache.ActiveVenue.PastelCatDeposit }, { "Description", "Deposit" } };
                    if (!getWebResponse("CustomerCategory/Save", Obj, ref Resp, pExportID))
                    {
                        pMessage = Resp;
                        return false;
                    }

                    Obj = JObject.Parse(Resp);
                    GarletorCache.ActiveVenue.PastelCatDeposit = (long)Obj["ID"];
                    saveVenueDetail().Wait();
                }

                // The deposit customer is named after PastelGLDepositCode and sends the stored
                // deposit ID when positive, otherwise 0; unlike the guest object it sends no
                // InternalGuid.
                Obj = new JObject {
                    { "CashSale", false },
                    { "GuestControl", false },
                    { "DepositControl", true },
                    { "AccountID", -1 },
                    { "ReservationID", -1 },
                    { "ContactID", -1 },
                    { "ContactName",  GarletorCache.ActiveVenue.PastelGLDepositCode},
                    { "Category", new JObject(new JProperty("ID", GarletorCache.ActiveVenue.PastelCustomerCatGuest)) },
                    { "ID", (GarletorCache.ActiveVenue.PastelDepositID > 0 ? GarletorCache.ActiveVenue.PastelDepositID : 0) },
                    { "Active", true },
                    { "EnableCustomerZone", false },
                    { "AutoAllocateToOldestInvoice", false },
                    { "CommunicationMethod", 1 },
                    { "Name", GarletorCache.ActiveVenue.PastelGLDepositCode },
                    { "AccountNumber", ""},
                    { "TaxReference", "" },
                    { "Email", "" },
                    { "Mobile", "" },
                    { "Telephone", "" },
                    { "Fax", "" },
                    { "PostalAddress01", "" },
                    { "PostalAddress02", "" },
                    { "PostalAddress03", "" },
                    { "PostalAddress04", "" },
                    { "PostalAddress05", "" },
                };
                pObjList.Add(Obj);
            }

            // Objects are saved in list order; a failed save stops the loop, and IDs stored by
            // earlier successful saves stay on the venue.
            if (GarletorCache.ActiveVenue.AccountingSystem != (int)AccountingSystemLookup.SAGE)
            {
                foreach (JObject _obj in pObjList)
                {
                    Resp = "";
                    if (!getWebResponse("Customer/Save", _obj, ref Resp, pExportID))
                    {
                        pMessage = Resp;
                        return false;
                    }

                    Obj = JObject.Parse(Resp);
                    // The flags are checked in the order GuestControl, DepositControl, CashSale,
                    // so an object with several set is handled by the first match; each match
                    // stores the returned ID in its venue field and persists it.
                    if ((bool)_obj["GuestControl"])
                    {
                        GarletorCache.ActiveVenue.PastelGuestControlID = (long)Obj["ID"];
                        saveVenueDetail().Wait();
                    }
                    else if ((bool)_obj["DepositControl"])
                    {
                        GarletorCache.ActiveVenue.PastelDepositID = (long)Obj["ID"];
                        saveVenueDetail().Wait();
                    }
                    else if ((bool)_obj["CashSale"])
                    {
                        GarletorCache.ActiveVenue.PastelCashSaleID = (long)Obj["ID"];
                        saveVenueDetail().Wait();
                    }
                    else
                    {
                        // Objects with no control flag are linked to local records: an AccountID
                        // above zero maps by account, otherwise a ReservationID above zero maps by
                        // contact and reservation; with neither, the returned ID is not recorded.
                        if ((int)_obj["AccountID"] > 0)
                        {
                            AddLinkStruct objStruct = initStruct();
                            objStruct.UpdateFieldName = "Pastel_InternalID";
                            objStruct.Pastel_InternalID = (long)Obj["ID"];
                            objStruct.AccountID = (int)_obj["AccountID"];
                            if (!addLink(objStruct))
                            {
                                pMessage = "Could not map object";
                                return false;
                            }
                        }
                        else if ((int)_obj["ReservationID"] > 0)
                        {
                            AddLinkStruct objStruct = initStruct();
                            objStruct.UpdateFieldName = "Pastel_InternalID";
                            objStruct.Pastel_InternalID = (long)Obj["ID"];
                            objStruct.ContactID = (int)_obj["ContactID"];
                            objStruct.ReservationID = (int)_obj["ReservationID"];
                            if (!addLink(objStruct))
                            {
                                pMessage = "Could not map object";
                                return false;
                            }
                        }
                    }
                }
            }



            return true;
        }
        #endregion

        #endregion
    }
}
