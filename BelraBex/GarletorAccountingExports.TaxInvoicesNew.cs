/*
 * Turns one accounting export into a JSON tax invoice and, for most accounting systems, saves it
 * through the bridge and records the returned ID as a link. The export header goes onto pObjClass
 * first. Every line item's GL code is then checked against the mappings. The items that can be
 * invoiced are filtered out and each becomes a JSON line with rounded amounts, a tax type and
 * optional POS revenue analysis fields, and running totals are summed. Venue settings from
 * GarletorCache.ActiveVenue decide tax handling, whether payments are checked and whether anything
 * is sent. Any exception becomes pMessage plus a log entry, and the method returns false.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Logging;
using Newtonsoft.Json.Linq;

#endregion

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        public static bool TaxInvoicesNew(AccountingPostData pData, List<PastelMapping> pMappings, ref JObject pObjClass, out string pMessage, bool pDoPost = true)
        {
            pMessage = String.Empty;
            try
            {
                // Waits synchronously on the lookup of an existing link for this export. The value
                // is only used later, once the lines are built.
                long sageID = getSageID(pData.ExportID.ToString(), "Post_InvoiceID").Result;
                pObjClass = new JObject();
                pObjClass["InvoiceID"] = pData.ExportID;
                pObjClass["InternalGuid"] = getInternalGuid(pData.ExportID.ToString(), "Post_InvoiceID").Result;
                // Date is copied from DueDate, so both carry the export date.
                pObjClass["DueDate"] = pData.ExportDate;
                pObjClass["Date"] = pObjClass["DueDate"];
                pObjClass["Reference"] = "Post " + pData.ExportID.ToString();

                // The invoice is raised against the venue's control debtor account, not a
                // per-guest customer.
                pObjClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                pObjClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                pObjClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;

                foreach (AccountingLineItem L in pData.LineItems)
                {
                    if (L.IsCreditNote)
                        continue;

                    // When the venue does not exclude payments, their GL codes must also be mapped
                    // here, or the whole export fails before any line is built.
                    if (L.IsPayment && GarletorCache.ActiveVenue.PastelExcludePayments)
                        continue;

                    bool found = false;
                    foreach (PastelMapping P in pMappings)
                    {
                        // A code also counts as mapped when it equals a mapping's GLAccount
                        // followed by " (Credit Note)".
                        if (P.GLAccount == L.GLCode || P.GLAccount + " (Credit Note)" == L.GLCode)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        pMessage = "Could not post data, GlAccount (" + L.GLCode + ") not mapped to accounting system";
                        return false;
                    }

                }
                // Only Sage_Pastel venues let payment-type-31 mappings through the filter below.
                bool includeRetainedCredits = GarletorCache.ActiveVenue.AccountingSystem == Venue.AccountingSystemSage_Pastel;
                

				// A list of Line items to add, removing anything we won't add here, so as not to print every skipped item...
                List<AccountingLineItem> lineItems = pData.LineItems.Where(L => !L.IsPayment && !L.IsCreditNote
                    && pMappings.Any(M => M.GLAccount == L.GLCode && (M.PaymentTypeID <= 0 || M.PaymentTypeID == 31 & includeRetainedCredits && !L.IsDepositPayment)
                                   && !(M.ExpenseTypeID > 0 && (M.ExpenseTypeID == 24 || M.ExpenseTypeID == 19 || M.ExpenseTypeID == 17 || M.ExpenseTypeID == 18 || M.ExpenseTypeID == 6)))).ToList();

                JArray Transactions = new JArray();
                decimal totalAmount = 0, totalTax = 0;
                List<GarletorLookupElement> pastelPosRevenue = SdlCache.LuLookupPOSRevenueIDs.List;
                for (int t = 0; t < lineItems.Count; t++)
                {
                    // Mappings that carry a POS revenue ID are left out, so mapping[0] is always a
                    // GL mapping for the item's code.
                    List<PastelMapping> mapping = pMappings.Where(M => M.GLAccount == lineItems[t].GLCode.ToString() && !(M.PosRevenueID > 0)).ToList();
                    if (GarletorCache.ListIsNullOrEmpty(mapping))
                    {
                        pMessage = "Could not post data, GlAccount (" + lineItems[t].GLCode + ") not mapped to accounting system";
                        return false;
                    }
                    JObject L = new JObject();
                    L["LineType"] = 1; //Item
                    L["Description"] = lineItems[t].GLDescription;
                    if (string.IsNullOrEmpty(L["Description"].ToString()))
                    {
                        L["Description"] = "Undefined";
                    }
                    L["Quantity"] = 1;
                    L["SelectionId"] = mapping[0].Pastel_InternalID;
                    L["SelectionGuid"] = mapping[0].InternalGuid;
                    // Rounds away from zero, so 2.345 becomes 2.35 rather than the banker's 2.34.
                    decimal amt = Math.Round(lineItems[t].Amount, 2, MidpointRounding.AwayFromZero);//3.355 = 3.36 so didnt work. Amount should now sum to 0
                    totalAmount += amt;
                    L["UnitPriceInclusive"] = amt;
                    L["Total"] = L["UnitPriceInclusive"];
                    L["UnitPriceExclusive"] = Math.Round(lineItems[t].AmountExl, 2, MidpointRounding.AwayFromZero);
                    L["Exclusive"] = L["UnitPriceExclusive"];
                    L["Tax"] = Math.Round(lineItems[t].TaxAmount, 2, MidpointRounding.AwayFromZero);
                    L["TaxPercentageNonDivided"] = Convert.ToDouble(lineItems[t].TaxPerc);
                    // Stored as a fraction, so a TaxPerc of 15 becomes 0.15, while
                    // TaxPercentageNonDivided keeps 15.
                    L["TaxPercentage"] = lineItems[t].TaxPerc / 100d;
                    // Expense lines use the venue's expense tax item when the rate is above zero,
                    // and otherwise its zero-tax item with code "NONE". Other lines take their tax
                    // type from the item's TaxTypeID and rate.
                    if (mapping[0].ExpenseTypeID > 0)
                    {
                        if (Convert.ToDouble(L["TaxPercentageNonDivided"]) > 0)
                        {
                            L["TaxTypeId"] = GarletorCache.ActiveVenue.PastelExpensesTaxItemID;
                            L["TaxTypeCode"] = GarletorCache.ActiveVenue.PastelExpensesTaxItemCode;
                        }
                        else
                        {
                            L["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                            L["TaxTypeCode"] = "NONE";
                        }
                    }
                    else
                    {
                        L["TaxTypeId"] = getTaxTypeID(lineItems[t].TaxTypeID, Convert.ToDouble(L["TaxPercentageNonDivided"]));
                        L["TaxTypeCode"] = lineItems[t].TaxTypeCode;
                    }
                    // why are there different flags used for the same thing? essentially checking if there is no tax.
                    bool zeroTaxCode = false;
                    // Sage_Pastel tests the code, Xero and Verify test the unrounded item tax, and
                    // any other system compares the tax type ID with the venue's zero-tax item.
                    if (GarletorCache.ActiveVenue.AccountingSystem == Venue.AccountingSystemSage_Pastel)
                    {
                        zeroTaxCode = L["TaxTypeCode"].GetValue<string>() == "NONE";
                    }
                    else if (GarletorCache.ActiveVenue.AccountingSystem == Venue.AccountingSystemXero || GarletorCache.ActiveVenue.AccountingSystem == Venue.AccountingSystemVerify)
                    {
                        zeroTaxCode = lineItems[t].TaxAmount == 0;
                    }
                    else
                    {
                        zeroTaxCode = (int)L["TaxTypeId"] == GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                    }

                    // A zero-tax line keeps its inclusive price as the exclusive price. A line of
                    // 115 inclusive, 100 exclusive and 15 tax becomes 115 exclusive and 0 tax.
                    if (zeroTaxCode)// zero tax item
                    {
                        L["UnitPriceExclusive"] = L["UnitPriceInclusive"];
                        L["Exclusive"] = L["UnitPriceExclusive"];
                        L["Tax"] = 0M;
                        L["TaxPercentageNonDivided"] = 0.0;
                        L["TaxPercentage"] = 0.0;
                        L["TaxTypeCode"] = "NONE";

                        if(GarletorCache.ActiveVenue.AccountingSystem == Venue.AccountingSystemXero)
                        {
                            L["TaxTypeCode"] = "";
                        }
                    }
                    // Summed after zeroing, so zero-tax lines add nothing to TotalTax.
                    totalTax += Convert.ToDecimal(L["Tax"]);
                    L["ExpenseTypeID"] = mapping[0].ExpenseTypeID;
                    L["PaymentTypeID"] = mapping[0].PaymentTypeID;
                    L["Code"] = lineItems[t].GLCode;
                    // Unlike mapping above, this lookup can return a POS revenue mapping if it
                    // shares the GL code.
                    PastelMapping pMap = pMappings.FirstOrDefault(M => M.GLAccount == lineItems[t].GLCode);
                    bool pIsAccom = false;
                    // The first positive ID among product, category and subcategory decides the
                    // accommodation flag. If none is positive, the line is not accommodation.
                    if (pMap.ProductID > 0)
                        pIsAccom = !SdhProduct.IsNonAccommodation(pMap.ProductID);
                    else if (pMap.CategoryID > 0)
                        pIsAccom = !SdhProductType.IsTypeNonAccommodation(pMap.CategoryID);
                    else if(pMap.SubCategoryID > 0)
                        pIsAccom = !SubCategory.IsSubCategoryNonAccommodation(pMap.SubCategoryID);

                    L["pIsAccom"] = pIsAccom;

                    L["IsCharge"] = true;
                    L["TaxID"] = lineItems[t].TaxID;
                    if (string.IsNullOrEmpty(L["Code"].ToString()))
                    {
                        L["Code"] = "Undefined";
                    }
                    // An opening balance line without a GL code gets the venue's create-item code,
                    // or "Open Bal" when that setting is empty.
                    if (lineItems[t].GLDescription == "Opening Balance" && L["Code"].ToString() == "Undefined")
                    {
                        L["Code"] = !string.IsNullOrEmpty(GarletorCache.ActiveVenue.PastelCreateItemCode) ? GarletorCache.ActiveVenue.PastelCreateItemCode : "Open Bal";
                        L["OpeningBalanceItem"] = true;
                    }
                    // When a POS revenue mapping exists, its Pastel ID and guid are sent.
                    // Otherwise the revenue centre name comes from the POS revenue lookup list,
                    // with zero and empty IDs.
                    if (lineItems[t].PosRevenueID > 0)
                    {
                        PastelMapping P = pMappings.Find(M => M.PosRevenueID == lineItems[t].PosRevenueID);
                        if(P.PosRevenueID > 0)
                        {
                            L["AnalysisCategoryId1"] = P.Pastel_InternalID <= 0 ? 0 : P.Pastel_InternalID; //should always be the internal Pastel ID for sanity checks in the bridge.
                            L["TrackingOptionID"] = GarletorCache.GuidIsNullOrEmpty(P.InternalGuid) ? Guid.Empty : P.InternalGuid;
                            L["PosRevenueID"] = P.PosRevenueID <= 0 ? -1 : P.PosRevenueID;
                            L["RevCentre"] = P.PosRevenueID <= 0 ? string.Empty : P.GLAccount;
                        }
                        else
                        {
                            GarletorLookupElement posRevElem = pastelPosRevenue.Find(E => E.ID == lineItems[t].PosRevenueID);
                            L["AnalysisCategoryId1"] = 0;
                            L["TrackingOptionID"] = Guid.Empty;
                            L["PosRevenueID"] = lineItems[t].PosRevenueID;
                            L["RevCentre"] = posRevElem.name;
                        }

                        L["AccountingAnalysisTypeID"] = GarletorCache.ActiveVenue.AccountingAnalysisTypeID;
                        L["AccAnalysisTypeDescription"] = GarletorCache.ActiveVenue.AccAnalysisTypeDescription;
                    }
                    Transactions.Add(L);
                }
                // With no lines, pObjClass keeps only the header fields and nothing is sent.
                if (Transactions.Count <= 0) //nothing to insert. Also skip doing anything else because of this
                    return true;

                pObjClass["ID"] = sageID; //if sage, 0 will be passed and we want to add new
                if (pDoPost)
                {
                    // A Sage export that already has a link is not sent again, and its lines are
                    // not attached to pObjClass.
                    if(GarletorCache.ActiveVenue.AccountingSystem == Venue.AccountingSystemSage)
                    {
                        if (sageID > 0) //if sage, linkage has been made. Quite sure this is safe
                            return true;
                    }
                }
                // Total is the sum of rounded inclusive amounts, and TotalTax is the sum of the
                // line taxes after zero-tax handling.
                pObjClass["Lines"] = Transactions;
                pObjClass["Total"] = totalAmount;
                pObjClass["TotalTax"] = totalTax;

                string result = "";
                // When pDoPost is false, the complete invoice stays in pObjClass and nothing is
                // sent.
                if (pDoPost)
                {
                    // Sage_Pastel invoices are never sent here and are returned to the caller in
                    // pObjClass.
                    if (GarletorCache.ActiveVenue.AccountingSystem != Venue.AccountingSystemSage_Pastel)
                    {
                        // On failure, the bridge response text becomes pMessage.
                        if (!getWebResponse("TaxInvoice/Save", fixSageQTYBug(pObjClass), ref result, Convert.ToInt32(pObjClass["InvoiceID"])))
                        {
                            pMessage = result;
                            return false;
                        }
                        // The built invoice is replaced by the saved one from the response, whose
                        // ID is then linked to this export.
                        pObjClass = JObject.Parse(result);
                        AddLinkStruct s = initStruct();
                        s.UpdateFieldName = "Pastel_InternalID";
                        s.Pastel_InternalID = (long)pObjClass["ID"];
                        s.Post_InvoiceID = pData.ExportID;
                        if (!addLink(s))
                        {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                // The log entry goes under the active venue's ID with the PastelError type.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.PastelError, "", ex);
                return false;
            }
            return true;
        }
    }
}
