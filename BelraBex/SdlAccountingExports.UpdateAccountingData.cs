/*
 * Takes the results of an accounting export as a JSON object and records them locally. It first
 * unwraps a payload that may sit under a "pAccountingData" property, either as an object or as an
 * escaped JSON string, then logs it and reparses it. It then walks a fixed series of named arrays.
 * Each qualifying row either sets one of the active venue's accounting fields on
 * SdlCache.ActiveVenue, stored at once by saveVenueDetail, or is turned into an AddLinkStruct
 * built by initStruct and passed to addLink. Sections run in a fixed order, and the first failing
 * row ends the call with false and pMessage set, so SavePostingDate runs only after every section
 * got through.
 */
using System;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true only when the payload was parsed and every applicable row was handled. On
        /// false, pMessage holds either an exception message or a fixed "Could not map ... object"
        /// text naming the section; on true it is empty. The parameter is reassigned to the
        /// reparsed object, and all sections below read that reparsed object.
        /// </summary>
        public static bool UpdateAccountingData(JObject pAccountingData, out string pMessage)
        {
            // The unwrapping below works on text, so it can search for the wrapper property by
            // name. This call sits outside the try, so a failure here propagates to the caller
            // instead of producing false.
            var jsonString = JsonConvert.SerializeObject(pAccountingData);

            try
            {
            // Only text that contains "pAccountingData" is unwrapped. Other payloads are parsed
            // back from the serialized text as they are. Position 0 would be the opening brace of
            // the serialized object, so a real match is always later.
            var index = jsonString.IndexOf("pAccountingData");
            if (index > 0)
            {
                // Trace for the object form {"pAccountingData":{"A":1}}: cutting from the name
                // gives pAccountingData":{"A":1}}, and cutting from the first brace gives
                // {"A":1}}. The two LastIndexOf cuts below then yield {"A":1}.
                jsonString = jsonString.Substring(index);
                jsonString = jsonString.Substring(jsonString.IndexOf("{"));
                // Two cuts are needed. The first drops the outer object's closing brace, and the
                // second drops whatever trails the inner one, such as the closing quote of the
                // string form. For example, {\"A\":1}"} becomes {\"A\":1}" and then {\"A\":1}.
                jsonString = jsonString.Substring(0, jsonString.LastIndexOf("}"));
                jsonString = jsonString.Substring(0, jsonString.LastIndexOf("}") + 1);
                // Unescaping the string form turns it into plain JSON: {\"A\":1} becomes {"A":1}.
                // The nested-object form already starts with {" and is kept as it stands.
                if (!jsonString.StartsWith("{\""))
                    jsonString = JsonConvert.DeserializeObject<string>("\"" + jsonString + "\"");
            }

            // The unwrapped text is written to the Accounting log before it is parsed, so it is
            // recorded even when the parse below then fails.
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, jsonString);
            // If the text is not a JSON object this throws, and the catch returns false with the
            // parser's message.
            pAccountingData = JsonConvert.DeserializeObject<JObject>(jsonString);
            }
            catch (Exception ex)
            {
                // Unwrap and parse failures report the raw exception message and log it under the
                // General type with the exception attached.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, string.Empty, ex);
                return false;
            }

            // Cleared so that a successful run returns an empty message. Every failure path below
            // overwrites it before returning false.
            pMessage = string.Empty;

            try
            {
                #region Debtor Links

                // Each section runs only when its key is present. Rows without an InternalGuid are
                // skipped, and no venue field or link is touched for them.
                if (pAccountingData["Debtors"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["Debtors"];
                    // Elements are cast to JObject by the foreach, so every Debtors element must
                    // be an object or the cast throws and the outer catch returns false.
                    foreach (JObject rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null)
                        {
                            // GuestControl and CashSale are read with a plain bool cast, so once
                            // InternalGuid is present GuestControl must exist, and CashSale must
                            // exist whenever GuestControl is false. A missing flag throws. A
                            // flagged row sets a venue-wide guid, saves the venue, and creates no
                            // link.
                            if ((bool)rowObject["GuestControl"])
                            {
                                SdlCache.ActiveVenue.PastelDebtorControlGuid = (Guid)rowObject["InternalGuid"];
                                // Wait blocks until the venue is stored before the next row is
                                // read. A failed save surfaces as an AggregateException that the
                                // outer catch turns into false.
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["CashSale"])
                            {
                                SdlCache.ActiveVenue.PastelCashSaleGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            // AccountID takes precedence over ReservationID. A row with AccountID
                            // 5 and ReservationID 9 links by account only. The reservation branch
                            // runs only when AccountID is 0 or less, and rows where both are 0 or
                            // less are skipped without error. AccountID must be present on every
                            // unflagged row.
                            if ((int)rowObject["AccountID"] > 0)
                            {
                                var objStruct = initStruct();

                                objStruct.UpdateFieldName = "InternalGuid";
                                objStruct.AccountID = (int)rowObject["AccountID"];
                                objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];

                                // The first failed link logs the offending row and ends the whole
                                // call. Links and venue saves already made for earlier rows are
                                // not undone by this method.
                                if (!addLink(objStruct))
                                {
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                    pMessage = "Could not map Debtors object";
                                    return false;
                                }
                            }
                            else if ((int)rowObject["ReservationID"] > 0)
                            {
                                // Reservation links also carry ContactID, which must therefore be
                                // present whenever ReservationID is positive.
                                var objStruct2 = initStruct();

                                objStruct2.UpdateFieldName = "InternalGuid";
                                objStruct2.ContactID = (int)rowObject["ContactID"];
                                objStruct2.ReservationID = (int)rowObject["ReservationID"];
                                objStruct2.InternalGuid = (Guid)rowObject["InternalGuid"];

                                if (!addLink(objStruct2))
                                {
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                    pMessage = "Could not map Debtors object";
                                    return false;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Payment Links

                // Unlike most later sections, invoice rows are filtered only on the presence of
                // InternalGuid, not on its value.
                if (pAccountingData["TaxInvoices"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["TaxInvoices"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null)
                        {
                            // A cancellation-fee invoice is linked once per transaction ID listed
                            // in TransactionIDs, each link carrying the invoice's InternalGuid.
                            // Every other invoice, including rows without the IsCancellationFee
                            // key or with an empty TransactionIDs, gets one link on its InvoiceID.
                            // For example, TransactionIDs "[11,12]" gives two addLink calls, with
                            // TransactionID 11 and 12.
                            if (rowObject["IsCancellationFee"] != null && (bool)rowObject["IsCancellationFee"] && !rowObject["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(rowObject["TransactionIDs"].ToString()))
                            {
                                // The text form of TransactionIDs is passed through
                                // ConvertStringToJson and cast to JArray, so it must produce an
                                // array. Each element is then cast to int.
                                JArray pTransactionIDs = (JArray)ConvertStringToJson(rowObject["TransactionIDs"].ToString());

                                for (int i = 0; i < pTransactionIDs.Count; i++)
                                {
                                    AddLinkStruct objStruct = initStruct();

                                    objStruct.UpdateFieldName = "InternalGuid";
                                    objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                                    objStruct.TransactionID = (int)pTransactionIDs[i];

                                    if (!addLink(objStruct))
                                    {
                                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                        pMessage = "Could not map TaxInvoices object";
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                // On this path InvoiceID is required, and a missing key throws.
                                var objStruct3 = initStruct();

                                objStruct3.UpdateFieldName = "InternalGuid";
                                objStruct3.InternalGuid = (Guid)rowObject["InternalGuid"];
                                objStruct3.Post_InvoiceID = (int)rowObject["InvoiceID"];

                                if (!addLink(objStruct3))
                                {
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                    pMessage = "Could not map TaxInvoices object";
                                    return false;
                                }
                            }
                        }
                    }

                }

                // A payment row takes one of two routes: refund rows go through their
                // RefundedPayIDs entries, and other rows go through their TransactionIDs. Rows
                // that match neither route are skipped.
                if (pAccountingData["Payments"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["Payments"];
                    foreach (var rowObject in jsonRows)                    
                    {
                        // payIDs first holds the refunded list. When that list is absent or empty,
                        // it is reused for the transaction list in the second branch.
                        JArray payIDs = null;
                        if (!rowObject["RefundedPayIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(rowObject["RefundedPayIDs"].ToString()))
                        {
                            payIDs = (JArray)ConvertStringToJson(rowObject["RefundedPayIDs"].ToString());
                        }

                        if (!payIDs.IsNullOrEmpty())
                        {
                            // Unlike the other sections, failures here are gathered in isValid.
                            // Every entry of the row is attempted before the row is reported as
                            // failed.
                            var isValid = true;

                            for (int i = 0; i < payIDs.Count; i++)
                            {
                                // An entry with its own non-empty InternalGuid is linked with that
                                // guid and with its own PaymentTypeID and TransactionID. IsDeposit
                                // falls back to false when the key is absent, and ExpenseTypeID is
                                // set to -1. The invoice and GL code still come from the parent
                                // row, so InvoiceID and GLCode must exist there.
                                if (payIDs[i]["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)payIDs[i]["InternalGuid"]))
                                {
                                    AddLinkStruct objStruct = initStruct();

                                    objStruct.UpdateFieldName = "InternalGuid";
                                    objStruct.InternalGuid = (Guid)payIDs[i]["InternalGuid"];
                                    objStruct.IsDeposit = payIDs[i]["IsDeposit"] != null && (bool)payIDs[i]["IsDeposit"];
                                    objStruct.CloseID = (int)rowObject["InvoiceID"];
                                    objStruct.GLAccount = rowObject["GLCode"].ToString();
                                    objStruct.PaymentTypeID = (int)payIDs[i]["PaymentTypeID"];
                                    objStruct.ExpenseTypeID = -1;
                                    objStruct.TransactionID = payIDs[i]["TransactionID"].GetValue<int>();

                                    if (!addLink(objStruct))
                                    {
                                        isValid = false;
                                    }
                                }
                                else if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                                {
                                    // When the entry has no usable guid, the parent row's guid,
                                    // IsDeposit, payment type and expense type are used.
                                    // TransactionID still comes from the entry. Here IsDeposit and
                                    // ExpenseTypeID must be present on the row. An entry with
                                    // neither guid is skipped without counting as a failure.
                                    AddLinkStruct objStruct = initStruct();

                                    objStruct.UpdateFieldName = "InternalGuid";
                                    objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                                    objStruct.IsDeposit = (bool)rowObject["IsDeposit"];
                                    objStruct.CloseID = (int)rowObject["InvoiceID"];
                                    objStruct.GLAccount = rowObject["GLCode"].ToString();
                                    objStruct.PaymentTypeID = (int)rowObject["PaymentTypeID"];
                                    objStruct.ExpenseTypeID = (int)rowObject["ExpenseTypeID"];
                                    objStruct.TransactionID = payIDs[i]["TransactionID"].GetValue<int>();

                                    if (!addLink(objStruct))
                                    {
                                        isValid = false;
                                    }
                                }
                            }

                            // A failed row is logged once, after all of its entries were tried,
                            // and then the call stops.
                            if (!isValid)
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map Payments object";
                                return false;
                            }
                        }
                        else if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]) && !rowObject["TransactionIDs"].IsNullOrEmpty() && !string.IsNullOrEmpty(rowObject["TransactionIDs"].ToString()))
                        {
                            // Non-refund payments get one link per transaction ID, all sharing the
                            // row's guid, invoice, GL code, payment type and expense type. For
                            // example, TransactionIDs "[7]" with InvoiceID 30 gives a single link
                            // with TransactionID 7 and CloseID 30.
                            payIDs = (JArray)ConvertStringToJson(rowObject["TransactionIDs"].ToString());

                            // An empty list produces no links and no failure, so the row passes
                            // silently.
                            if (!payIDs.IsNullOrEmpty())
                            {
                                var isValid = true;

                                for (int i = 0; i < payIDs.Count; i++)
                                {
                                    AddLinkStruct objStruct = initStruct();

                                    objStruct.UpdateFieldName = "InternalGuid";
                                    objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                                    // IsDeposit defaults to false here, but PaymentTypeID,
                                    // ExpenseTypeID, InvoiceID and GLCode are all required.
                                    objStruct.IsDeposit = rowObject["IsDeposit"] != null && (bool)rowObject["IsDeposit"];
                                    objStruct.CloseID = (int)rowObject["InvoiceID"];
                                    objStruct.GLAccount = rowObject["GLCode"].ToString();
                                    objStruct.PaymentTypeID = (int)rowObject["PaymentTypeID"];
                                    objStruct.ExpenseTypeID = (int)rowObject["ExpenseTypeID"];
                                    objStruct.TransactionID = (int)payIDs[i];

                                    if (!addLink(objStruct))
                                    {
                                        isValid = false;
                                    }
                                }

                                if (!isValid)
                                {
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                    pMessage = "Could not map Payments object";
                                    return false;
                                }
                            }
                        }
                    }
                }
                #endregion
                #region Purchase/Supplier Links

                // Rows whose InternalGuid is missing, or which SdlCache.GuidIsNullOrEmpty reports
                // as empty, are skipped. Supplier links use the update field name
                // Pastel_Supplier_InternalGuid instead of InternalGuid, and AccountID is required.
                if (pAccountingData["Suppliers"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["Suppliers"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            AddLinkStruct objStruct = initStruct();

                            objStruct.UpdateFieldName = "Pastel_Supplier_InternalGuid";
                            objStruct.AccountID = (int)rowObject["AccountID"];
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map Suppliers object";
                                return false;
                            }
                        }
                    }
                }

                // Supplier invoices are identified by OrderNumber. ToString on a missing key
                // throws a NullReferenceException, which ends the call through the outer catch.
                if (pAccountingData["SupplierInvoices"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["SupplierInvoices"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            AddLinkStruct objStruct = initStruct();

                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.OrderNumber = rowObject["OrderNumber"].ToString();
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map SupplierInvoices object";
                                return false;
                            }
                        }
                    }
                }

                // Supplier credit notes carry both OrderNumber and CreditNoteID next to the guid,
                // and both keys must be present.
                if (pAccountingData["SupplierCreditNotes"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["SupplierCreditNotes"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            AddLinkStruct objStruct = initStruct();

                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.OrderNumber = rowObject["OrderNumber"].ToString();
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                            objStruct.GRV_CreditNoteID = (int)rowObject["CreditNoteID"];

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map SupplierInvoices object";
                                return false;
                            }
                        }
                    }
                }

                // Credit notes without a TransactionID key are skipped rather than failing, so
                // only rows with a guid and a transaction are linked.
                if (pAccountingData["CreditNotes"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["CreditNotes"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]) && rowObject["TransactionID"] != null)
                        {
                            AddLinkStruct objStruct = initStruct();

                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.TransactionID = (int)rowObject["TransactionID"];
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map CreditNotes object";
                                return false;
                            }
                        }
                    }
                }

                // Taxes are matched on a non-empty InternalCode string instead of a guid, and the
                // link stores that code.
                if (pAccountingData["Taxes"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["Taxes"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalCode"] != null && !string.IsNullOrEmpty(rowObject["InternalCode"].ToString()))
                        {
                            // The flags are tested in this order, the first true one wins, and
                            // each flag that is reached must exist. For example, a row with
                            // AccommodationTaxItem false and PurchasesTaxItem true sets only
                            // PastelPurchasesTaxItemCode, and ExpensesTaxItem and LongStayTaxItem
                            // are never read.
                            if ((bool)rowObject["AccommodationTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelAccommodationTaxItemCode = rowObject["InternalCode"].ToString();
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["PurchasesTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelPurchasesTaxItemCode = rowObject["InternalCode"].ToString();
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["ExpensesTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelExpensesTaxItemCode = rowObject["InternalCode"].ToString();
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["LongStayTaxItem"])
                            {
                                SdlCache.ActiveVenue.PastelLongStayTaxItemCode = rowObject["InternalCode"].ToString();
                                saveVenueDetail().Wait();
                                continue;
                            }

                            // Rows without a TaxID, and rows whose Name is exactly "Zero Tax", are
                            // skipped. Name must exist whenever TaxID does. IsTax marks the link
                            // as a tax mapping, updated on InternalCode.
                            if (rowObject["TaxID"] != null && rowObject["Name"].ToString() != "Zero Tax")
                            {
                                AddLinkStruct objStruct = initStruct();

                                objStruct.TaxID = (int)rowObject["TaxID"];
                                objStruct.IsTax = true;
                                objStruct.UpdateFieldName = "InternalCode";
                                objStruct.InternalCode = rowObject["InternalCode"].ToString();

                                if (!addLink(objStruct))
                                {
                                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                    pMessage = "Could not map Taxes object";
                                    return false;
                                }
                            }
                        }
                    }
                }

                // Categories link a PosRevenueID to a guid, with Description passed as GLAccount.
                // The top-level AnalysisTypeID and AnalysisType values are read only when the
                // AnalysisCategories key is present.
                if (pAccountingData["AnalysisCategories"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["AnalysisCategories"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            AddLinkStruct objStruct = initStruct();

                            objStruct.PosRevenueID = (int)rowObject["PosRevenueID"];
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                            objStruct.GLAccount = rowObject["Description"].ToString();
                            objStruct.UpdateFieldName = "InternalGuid";

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map AnalysisCategories object";
                                return false;
                            }
                        }
                    }

                    if (pAccountingData["AnalysisTypeID"] != null)
                    {
                        string pAnalysisTypeID = (string)pAccountingData["AnalysisTypeID"];
                        // The venue is saved only when the new value is non-empty and differs from
                        // the stored one. A repeated export with the same value therefore causes
                        // no save, and an empty value never clears the field.
                        if (!string.IsNullOrEmpty(pAnalysisTypeID) && pAnalysisTypeID != SdlCache.ActiveVenue.AccountingAnalysisTypeID)
                        {
                            SdlCache.ActiveVenue.AccountingAnalysisTypeID = pAnalysisTypeID;
                            saveVenueDetail().Wait();
                        }
                    }

                    if (pAccountingData["AnalysisType"] != null)
                    {
                        string pAnalysisType = (string)pAccountingData["AnalysisType"];
                        if (!string.IsNullOrEmpty(pAnalysisType) && pAnalysisType != SdlCache.ActiveVenue.AccAnalysisTypeDescription)
                        {
                            SdlCache.ActiveVenue.AccAnalysisTypeDescription = pAnalysisType;
                            saveVenueDetail().Wait();
                        }
                    }
                }

                // Flagged product rows set venue-wide supplier item, discount and delivery guids.
                // Other rows are linked with Name as GLAccount, and -1 is used for any ID key that
                // is absent. For example, ProductID 40 with no CategoryID key gives ProductID 40
                // and CategoryID -1. A key that is present with a JSON null value still goes
                // through the int cast and throws.
                if (pAccountingData["Products"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["Products"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            if ((bool)rowObject["SupplierItem"])
                            {
                                SdlCache.ActiveVenue.PastelSupplierItemGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["SupplierDiscItem"])
                            {
                                SdlCache.ActiveVenue.PastelSupDiscGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["SupplierDelItem"])
                            {
                                SdlCache.ActiveVenue.PastelDeliveryGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            AddLinkStruct objStruct = initStruct();

                            objStruct.GLAccount = rowObject["Name"].ToString();
                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                            objStruct.ProductID = rowObject["ProductID"] != null ? (int)rowObject["ProductID"] : -1;
                            objStruct.CategoryID = rowObject["CategoryID"] != null ? (int)rowObject["CategoryID"] : -1;
                            objStruct.SubCategoryID = rowObject["SubCategoryID"] != null ? (int)rowObject["SubCategoryID"] : -1;
                            objStruct.LevyID = rowObject["LevyID"] != null ? (int)rowObject["LevyID"] : -1;
                            objStruct.PosRevenueID = rowObject["PosRevenueID"] != null ? (int)rowObject["PosRevenueID"] : -1;

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map Products object";
                                return false;
                            }
                        }
                    }
                }

                // Expense-type rows flagged OpeningBalanceItem or DepositControlAccount set a
                // venue guid instead of a link. Both flags are required until one is true.
                if (pAccountingData["ExpenseTypes"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["ExpenseTypes"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            if ((bool)rowObject["OpeningBalanceItem"])
                            {
                                SdlCache.ActiveVenue.PastelCreateItemGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["DepositControlAccount"])
                            {
                                SdlCache.ActiveVenue.PastelDepositGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            AddLinkStruct objStruct = initStruct();

                            objStruct.GLAccount = rowObject["Name"].ToString();
                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                            objStruct.ExpenseTypeID = rowObject["ExpenseTypeID"] != null ? (int)rowObject["ExpenseTypeID"] : -1;
                            objStruct.PosRevenueID = rowObject["PosRevenueID"] != null ? (int)rowObject["PosRevenueID"] : -1;

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map ExpenseTypes object";
                                return false;
                            }
                        }
                    }
                }

                // Payment types have no flagged rows: every row with a usable guid is linked, with
                // -1 for an absent PaymentTypeID or ExpenseTypeID.
                if (pAccountingData["PaymentTypes"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["PaymentTypes"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            AddLinkStruct objStruct = initStruct();

                            objStruct.GLAccount = rowObject["Name"].ToString();
                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                            objStruct.PaymentTypeID = rowObject["PaymentTypeID"] != null ? (int)rowObject["PaymentTypeID"] : -1;
                            objStruct.ExpenseTypeID = rowObject["ExpenseTypeID"] != null ? (int)rowObject["ExpenseTypeID"] : -1;

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map PaymentTypes object";
                                return false;
                            }
                        }
                    }
                }

                // Uses the same three flags and the same venue fields as Products. Because it runs
                // later, a flagged Purchases row overwrites the value that a Products row set in
                // the same call. Unflagged rows link through the Purchase_ ID keys, with -1 for
                // absent ones.
                if (pAccountingData["Purchases"] != null)
                {
                    var jsonRows = (JArray)pAccountingData["Purchases"];
                    foreach (var rowObject in jsonRows)
                    {
                        if (rowObject["InternalGuid"] != null && !SdlCache.GuidIsNullOrEmpty((Guid?)rowObject["InternalGuid"]))
                        {
                            if ((bool)rowObject["SupplierItem"])
                            {
                                SdlCache.ActiveVenue.PastelSupplierItemGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["SupplierDiscItem"])
                            {
                                SdlCache.ActiveVenue.PastelSupDiscGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            if ((bool)rowObject["SupplierDelItem"])
                            {
                                SdlCache.ActiveVenue.PastelDeliveryGuid = (Guid)rowObject["InternalGuid"];
                                saveVenueDetail().Wait();
                                continue;
                            }

                            AddLinkStruct objStruct = initStruct();

                            objStruct.GLAccount = rowObject["Name"].ToString();
                            objStruct.UpdateFieldName = "InternalGuid";
                            objStruct.InternalGuid = (Guid)rowObject["InternalGuid"];
                            objStruct.Purchase_ProductID = rowObject["Purchase_ProductID"] != null ? (int)rowObject["Purchase_ProductID"] : -1;
                            objStruct.Purchase_CategoryID = rowObject["Purchase_CategoryID"] != null ? (int)rowObject["Purchase_CategoryID"] : -1;
                            objStruct.Purchase_SubCategoryID = rowObject["Purchase_SubCategoryID"] != null ? (int)rowObject["Purchase_SubCategoryID"] : -1;

                            if (!addLink(objStruct))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map Purchases object";
                                return false;
                            }
                        }
                    }
                }

                // This is the only section that checks the token type, so a non-array value here
                // is ignored instead of failing the cast.
                if (pAccountingData["DepositsToAllocate"] != null && pAccountingData["DepositsToAllocate"].Type == JTokenType.Array)
                {
                    var jsonRows = (JArray)pAccountingData["DepositsToAllocate"];
                    foreach (var rowObject in jsonRows)
                    {
                        // Rows missing ExportID or DepStillToAllocate are skipped.
                        if (rowObject["ExportID"] != null && rowObject["DepStillToAllocate"] != null)
                        {
                            // Result blocks on the update. The top-level AccountingType is cast to
                            // int and then to ReportAccountingType, so it must be present once any
                            // row qualifies. A false result stops the call like a failed link.
                            var result = updateDepStillToAllocate((int)rowObject["ExportID"], Convert.ToDecimal(rowObject["DepStillToAllocate"]), (ReportAccountingType)(int)pAccountingData["AccountingType"]).Result;
                            if (!result)
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, "obj - " + ConvertJsonToString(rowObject));
                                pMessage = "Could not map DepositsToAllocate object";
                                return false;
                            }
                        }
                    }

                }

                // Convert.ToBoolean returns false for a missing key, so the posting date is saved
                // only when SetExportDate is present and converts to true. Because this runs last,
                // it happens only after every section succeeded, and it needs the top-level
                // ExportID and AccountingType.
                if (Convert.ToBoolean(pAccountingData["SetExportDate"]))
                {
                    SavePostingDate((int)pAccountingData["ExportID"], (ReportAccountingType)(int)pAccountingData["AccountingType"]).Wait();
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Ends the call for any thrown error in the sections, such as a missing required
                // key, a failed cast or a failed Wait or Result. Errors from Wait and Result
                // arrive wrapped, so pMessage then carries the AggregateException message.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, string.Empty, ex);
                return false;
            }

            // Reached only when no section returned early, which includes a payload in which none
            // of the section keys appear.
            return true;
        }
    }
}
