/*
 * Turns the credit-note items of an accounting export into one customer-return document and can
 * post it. CreditNotesNew picks the credit-note items and asks GetCreditNoteTransactions to load
 * the other live transactions on each credited invoice. It then groups those rows by tax ID and
 * percentage, by mapped GL account and, when the venue maps them, by POS revenue centre, summing
 * amounts and tax. The groups become JSON lines under one header built from the export and the
 * active venue's settings. The document is returned through pObjList and is sent to
 * CustomerReturn/Save unless posting is off or the venue uses VISION.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Twilio;
using QRCoder;

using Logging;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using Ionic.Zip;


namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true when there is nothing to export, or when the document was built and every
        /// post that applied succeeded. Otherwise it returns false, with pMessage set to the
        /// endpoint's response or the exception message. pObjList is replaced with a new list
        /// before any other work, so a caller's list contents never survive the call.
        /// </summary>
        public static bool CreditNotesNew(AccountingPostData pData, List<PastelMapping> pMappings,
            ref List<JObject> pObjList, out String pMessage, Boolean pDoPost = true)
        {
            pMessage = "";

            JObject aJObject = new JObject();
            JObject aMainJObject = new JObject();
            pObjList = new List<JObject>();

            try
            {
                List<JObject> aCreditNotes = new List<JObject>();
                // Only items flagged IsCreditNote take part. If there are none, the method skips
                // everything and returns true with an empty pObjList.
                List<AccountingLineItem> isCN = pData.LineItems.Where(x => x.IsCreditNote).ToList();
                List<AccountingLineItem> creditNotes = new List<AccountingLineItem>();
                if (!SdlCache.ListIsNullOrEmpty(isCN))
                {
                    List<AccountingTransStruct> trans = new List<AccountingTransStruct>();
                    List<AccountingLineItem> taxes = new List<AccountingLineItem>();
                    // Blocks on the asynchronous loader. The rows it returns are other
                    // transactions on the credited invoices, not the credit-note items themselves.
                    trans = GetCreditNoteTransactions(isCN).Result;
                    //BUILD TAX LINES
                    if (!SdlCache.ListIsNullOrEmpty(trans))
                    {
                        //MAKE SURE TAXES INCLUDED
                        for (int a = 0; a < trans.Count; a++)
                        {
                            // Builds one tax entry per distinct (TaxPercentage, TaxID) pair. For
                            // example, rows with (0.15, 2), (0.15, 2) and (0, 5) give two entries.
                            // Each entry's TaxTypeID comes from getTaxTypeID applied to the
                            // getSageTaxID result and the raw percentage.
                            if (!taxes.Any(x => x.TaxPerc == trans[a].TaxPercentage && x.TaxID == trans[a].TaxID))
                            {
                                taxes.Add(new AccountingLineItem
                                {
                                    TaxPerc = trans[a].TaxPercentage,
                                    TaxTypeID = getTaxTypeID(getSageTaxID(trans[a].TaxID).Result, trans[a].TaxPercentage),
                                    TaxID = trans[a].TaxID,
                                });
                            }
                        }
                        //ADD IN A ZERO IF NONE PRESENT
                        if (!taxes.Any(x => x.TaxPerc == 0))
                        {
                            // Guarantees a zero-percent entry that carries the venue's zero-tax
                            // item ID and TaxID -1. Like every entry, it yields lines only for
                            // transactions whose TaxID and percentage both match it.
                            taxes.Add(new AccountingLineItem
                            {
                                TaxPerc = 0.0,
                                TaxTypeID = SdlCache.ActiveVenue.PastelZeroTaxItemID,
                                TaxID = -1
                            });
                        }



                        //FILTER OUT TAX LINES BY RC AND TAX
                        List<KeyValuePair<int, double>> done = new List<KeyValuePair<int, double>>();
                        // With revenue-centre mapping off, a single pseudo-centre with ID -1
                        // stands in, so each GL group collapses into one line. With mapping on,
                        // every POS revenue centre from the lookup is tried.
                        List<SdlLookupElement> revCentres = SdlCache.ActiveVenue.MapRevCentres ? SdlCache.LuLookupPOSRevenueIDs.List : 
                            new List<SdlLookupElement>() { new SdlLookupElement() { ID = -1 } };

                        // Outer pass over the tax entries. For each entry, every loaded
                        // transaction with the same percentage and TaxID is resolved to a GL
                        // account through pMappings, and lines are built per account.
                        for (int d = 0; d < taxes.Count; d++)
                        {
                            // done records each expanded (TaxID, TaxPerc) pair, so a pair is
                            // processed once even if it were listed twice.
                            if (!done.Any(x => x.Key == taxes[d].TaxID && x.Value == taxes[d].TaxPerc)) //ONLY ONCE PER TAX
                            {
                                // codesForTax is reset for each tax entry. The same GL account can
                                // therefore yield lines under several tax entries, but only one
                                // set of lines within each entry, however many transactions share
                                // that account.
                                List<string> codesForTax = new List<string>();
                                for (int c = 0; c < trans.Count; c++)
                                {
                                    List<PastelMapping> tmp = new List<PastelMapping>();
                                    if (trans[c].TaxPercentage == taxes[d].TaxPerc && trans[c].TaxID == taxes[d].TaxID) //FILTER MATCHING TAX
                                    {
                                        // The mapping source is chosen in priority order:
                                        // ProductID first, then LevyID, then ExpenseTypeID. Only
                                        // the first matching mapping in pMappings is used.
                                        if (trans[c].ProductID > 0)
                                        {
                                            tmp = pMappings.Where(x => x.ProductID == trans[c].ProductID).ToList();
                                            if (!SdlCache.ListIsNullOrEmpty(tmp))
                                            {
                                                // The first transaction that reaches a GL account
                                                // builds lines for every transaction on that account
                                                // and tax. Later transactions with the same account
                                                // are then skipped here.
                                                if (codesForTax.Contains(tmp[0].GLAccount) == false)
                                                {
                                                    // The revGrp grouping matches on the GL code read
                                                    // from the database for each transaction, not on the
                                                    // mapping that selected it. Product, levy and
                                                    // expense rows that share the account and tax are
                                                    // therefore summed together.
                                                    codesForTax.Add(tmp[0].GLAccount);

                                                    //GROUP BY GL CODES 
                                                    List<AccountingTransStruct> revGrp = trans.Where(x => x.GLCode == tmp[0].GLAccount && x.TaxPercentage == taxes[d].TaxPerc && x.TaxID == taxes[d].TaxID).ToList();
                                                    if (!SdlCache.ListIsNullOrEmpty(revGrp))
                                                    {
                                                        foreach (SdlLookupElement revCentre in revCentres)
                                                        {
                                                            // A centre with a positive ID gets a line only if
                                                            // some grouped row carries that PosRevenueID. A
                                                            // centre with an ID of zero or less always gets a
                                                            // line summing every grouped row. Rows whose
                                                            // PosRevenueID matches no positive centre are thus
                                                            // counted only by such a non-positive centre.
                                                            if(!(revCentre.ID > 0) || revGrp.Any(x => x.PosRevenueID == revCentre.ID))
                                                            {
                                                                // The line starts at zero and takes its tax fields
                                                                // from the current tax entry and its GL,
                                                                // description, internal ID and expense type from the
                                                                // chosen mapping.
                                                                var tmpl = new AccountingLineItem
                                                                {
                                                                    Amount = 0,
                                                                    TaxAmount = 0,
                                                                    TaxID = taxes[d].TaxID,
                                                                    TaxTypeID = taxes[d].TaxTypeID,
                                                                    GLCode = tmp[0].GLAccount,
                                                                    GLDescription = tmp[0].GLAccountDescription,
                                                                    Pastel_InternalID = tmp[0].Pastel_InternalID,
                                                                    TaxPerc = trans[c].TaxPercentage,
                                                                    ExpenseTypeID = tmp[0].ExpenseTypeID,
                                                                    PosRevenueID = revCentre.ID
                                                                };
                                                                // Example: rows of 115 (tax 15) in centre 3 and 230
                                                                // (tax 30) in centre 5, with centres 3, 5 and 7,
                                                                // give a 115/15 line for centre 3, a 230/30 line for
                                                                // centre 5 and none for centre 7. With the ID -1
                                                                // pseudo-centre the same rows give one line of 345
                                                                // with tax 45.
                                                                for (int b = 0; b < revGrp.Count; b++)
                                                                {
                                                                    if (revCentre.ID > 0 && revGrp[b].PosRevenueID != revCentre.ID)
                                                                        continue;
                                                                    tmpl.TaxAmount += revGrp[b].TaxAmount;
                                                                    tmpl.Amount += revGrp[b].Amount;
                                                                }
                                                                // Amount is treated as tax-inclusive, so the
                                                                // exclusive amount is the difference, for example
                                                                // 345 - 45 = 300.
                                                                tmpl.AmountExl = tmpl.Amount - tmpl.TaxAmount;
                                                                creditNotes.Add(tmpl);
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        else if (trans[c].LevyID > 0)
                                        {
                                            // Same grouping as the product branch, with the
                                            // mapping chosen by LevyID. It runs only when
                                            // ProductID is not positive.
                                            tmp = pMappings.Where(x => x.LevyID == trans[c].LevyID).ToList();
                                            if (!SdlCache.ListIsNullOrEmpty(tmp))
                                            {
                                                if (codesForTax.Contains(tmp[0].GLAccount) == false)
                                                {
                                                    codesForTax.Add(tmp[0].GLAccount);


                                                    //GROUP BY GL CODES 
                                                    List<AccountingTransStruct> revGrp = trans.Where(x => x.GLCode == tmp[0].GLAccount && x.TaxPercentage == taxes[d].TaxPerc && x.TaxID == taxes[d].TaxID).ToList();
                                                    if (!SdlCache.ListIsNullOrEmpty(revGrp))
                                                    {
                                                        foreach (SdlLookupElement revCentre in revCentres)
                                                        {
                                                            if (!(revCentre.ID > 0) || revGrp.Any(x => x.PosRevenueID == revCentre.ID))
                                                            {
                                                                var tmpl = new AccountingLineItem
                                                                {
                                                                    Amount = 0,
                                                                    TaxAmount = 0,
                                                                    TaxID = taxes[d].TaxID,
                                                                    TaxTypeID = taxes[d].TaxTypeID,
                                                                    GLCode = tmp[0].GLAccount,
                                                                    GLDescription = tmp[0].GLAccountDescription,
                                                                    Pastel_InternalID = tmp[0].Pastel_InternalID,
                                                                    TaxPerc = trans[c].TaxPercentage,
                                                                    ExpenseTypeID = tmp[0].ExpenseTypeID,
                                                                    PosRevenueID = revCentre.ID
                                                                };

                                                                for (int b = 0; b < revGrp.Count; b++)
                                                                {
                                                                    if (revCentre.ID > 0 && revGrp[b].PosRevenueID != revCentre.ID)
                                                                        continue;
                                                                    tmpl.TaxAmount += revGrp[b].TaxAmount;
                                                                    tmpl.Amount += revGrp[b].Amount;
                                                                }
                                                                tmpl.AmountExl = tmpl.Amount - tmpl.TaxAmount;
                                                                creditNotes.Add(tmpl);
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        else if (trans[c].ExpenseTypeID > 0)
                                        {
                                            // Reached only when neither ProductID nor LevyID is
                                            // positive. The empty and already-seen checks share
                                            // one condition, but the grouping is the same as
                                            // above.
                                            tmp = pMappings.Where(x => x.ExpenseTypeID == trans[c].ExpenseTypeID).ToList();
                                            if (!SdlCache.ListIsNullOrEmpty(tmp) && codesForTax.Contains(tmp[0].GLAccount) == false)
                                            {
                                                codesForTax.Add(tmp[0].GLAccount);

                                                //GROUP BY GL CODES 
                                                List<AccountingTransStruct> revGrp = trans.Where(x => x.GLCode == tmp[0].GLAccount && x.TaxPercentage == taxes[d].TaxPerc && x.TaxID == taxes[d].TaxID).ToList();
                                                if (!SdlCache.ListIsNullOrEmpty(revGrp))
                                                {
                                                    foreach (SdlLookupElement revCentre in revCentres)
                                                    {
                                                        if (!(revCentre.ID > 0) || revGrp.Any(x => x.PosRevenueID == revCentre.ID))
                                                        {
                                                            var tmpl = new AccountingLineItem
                                                            {
                                                                Amount = 0,
                                                                TaxAmount = 0,
                                                                TaxID = taxes[d].TaxID,
                                                                TaxTypeID = taxes[d].TaxTypeID,
                                                                GLCode = tmp[0].GLAccount,
                                                                GLDescription = tmp[0].GLAccountDescription,
                                                                Pastel_InternalID = tmp[0].Pastel_InternalID,
                                                                TaxPerc = trans[c].TaxPercentage,
                                                                ExpenseTypeID = tmp[0].ExpenseTypeID,
                                                                PosRevenueID = revCentre.ID
                                                            };

                                                            for (int b = 0; b < revGrp.Count; b++)
                                                            {
                                                                if (revCentre.ID > 0 && revGrp[b].PosRevenueID != revCentre.ID)
                                                                    continue;
                                                                tmpl.TaxAmount += revGrp[b].TaxAmount;
                                                                tmpl.Amount += revGrp[b].Amount;
                                                            }
                                                            tmpl.AmountExl = tmpl.Amount - tmpl.TaxAmount;
                                                            creditNotes.Add(tmpl);
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                                // The pair is marked only after every transaction has been scanned
                                // for it.
                                done.Add(new KeyValuePair<int, double>(taxes[d].TaxID, taxes[d].TaxPerc));
                            }
                        }
                    }
                    else return true;

                    // Reached only when transactions were loaded. An empty load returns true
                    // before this point without adding anything to pObjList.
                    JArray creditLines = new JArray();

                    // One header covers all credit lines. Its Date and DueDate are both the export
                    // date, its reference is the trimmed export ID, and its customer and debtor
                    // come from the venue's control account settings.
                    aMainJObject = new JObject();
                    aMainJObject["Date"] = pData.ExportDate;
                    aMainJObject["DueDate"] = aMainJObject["Date"];
                    aMainJObject["Reference"] = trimName(pData.ExportID.ToString());
                    aMainJObject["CustomerId"] = SdlCache.ActiveVenue.PastelGuestControlID;
                    aMainJObject["Debtor"] = SdlCache.ActiveVenue.PastelDebtorControlAccount;
                    aMainJObject["CustomerGuid"] = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                    aMainJObject["ID"] = 0;
                    aMainJObject["Inclusive"] = true;
                    aMainJObject["Lines"] = new JArray();
                    // The full POS revenue lookup is used later to name centres that have no
                    // mapping, whatever MapRevCentres is set to.
                    List<SdlLookupElement> revenueCentres = SdlCache.LuLookupPOSRevenueIDs.List;

                    for (int i = 0; i < creditNotes.Count; i++)
                    {
                        // Each grouped credit line becomes a ledger line with quantity 1, so the
                        // grouped total is carried as the unit price.
                        aJObject = new JObject();  //IS ACCOM 
                                                   //LINE TYPE : 1 FOR LEDGER TX, 2 LEDGER ACCOUNT TX, 3, COMMENT
                                                   //QUANTY IS POSITIVE! UnitPriceInclusive as total
                        aJObject["LineType"] = 1;
                        aJObject["Description"] = creditNotes[i].GLDescription;
                        // A missing GL description is replaced with "Undefined" so that the line
                        // is never sent without one.
                        if (string.IsNullOrEmpty(aJObject["Description"].ToString()))
                            aJObject["Description"] = "Undefined";
                        aJObject["Quantity"] = 1;
                        Int64 taxAccSageID = creditNotes[i].TaxTypeID;
                        aJObject["SelectionId"] = creditNotes[i].Pastel_InternalID;
                        aJObject["SelectionGuid"] = creditNotes[i].InternalGuid;
                        aJObject["UnitPriceInclusive"] = creditNotes[i].Amount;
                        // Total and Exclusive mirror the unit prices because the quantity is
                        // always 1.
                        aJObject["Total"] = aJObject["UnitPriceInclusive"];
                        aJObject["UnitPriceExclusive"] = creditNotes[i].AmountExl;
                        aJObject["Exclusive"] = aJObject["UnitPriceExclusive"];
                        aJObject["Tax"] = creditNotes[i].TaxAmount;
                        // The percentage is scaled up and then divided back. TaxPerc 0.15 gives
                        // TaxPercentageNonDivided 15 and TaxPercentage 0.15.
                        aJObject["TaxPercentageNonDivided"] = Convert.ToDouble(creditNotes[i].TaxPerc) * 100.0; 
                        aJObject["TaxPercentage"] = Convert.ToDouble(aJObject["TaxPercentageNonDivided"]) / 100.0; 
                        // The tax type is recomputed from the tax entry's TaxTypeID and the scaled
                        // percentage. This value also decides the zero-tax fallback below.
                        aJObject["TaxTypeId"] = getTaxTypeID(taxAccSageID, Convert.ToDouble(aJObject["TaxPercentageNonDivided"]));
                        aJObject["TaxTypeCode"] = creditNotes[i].TaxTypeCode;
                        aJObject["Code"] = creditNotes[i].GLCode;
                        aJObject["ExpenseTypeID"] = creditNotes[i].ExpenseTypeID;
                        // Finds the mapping by GL account and expense type. pIsExpense is then
                        // derived from its ProductID, else its CategoryID, else its SubCategoryID,
                        // and stays false when none of these is positive.
                        PastelMapping aMap = pMappings.FirstOrDefault(x => x.GLAccount == creditNotes[i].GLCode &&
                            x.ExpenseTypeID == creditNotes[i].ExpenseTypeID);
                        Boolean pIsExpense = false;
                        if (aMap.ProductID > 0)
                        {
                            // pIsExpense holds the negation of the non-accommodation check and is
                            // written out under the key pIsAccom.
                            pIsExpense = !SdhProduct.IsNonAccommodation(aMap.ProductID);
                        }
                        else if (aMap.CategoryID > 0)
                        {
                            pIsExpense = !SdhProductType.IsTypeNonAccommodation(aMap.CategoryID);
                        }
                        else if (aMap.SubCategoryID > 0)
                        {
                            pIsExpense = !SubCategory.IsSubCategoryNonAccommodation(aMap.SubCategoryID);
                        }

                        aJObject["pIsAccom"] = pIsExpense;

                        aJObject["IsCharge"] = true;
                        aJObject["TaxID"] = creditNotes[i].TaxID;
                        //FIXED FOR SAGE SA
                        Boolean zeroTax = false;
                        // The zero-tax test depends on the system. VISION uses the NONE tax code,
                        // SAGE50 and SAGE use a zero tax amount, and any other system compares the
                        // tax type with the venue's zero-tax item ID.
                        if (SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystemEnum.VISION && creditNotes[i].TaxTypeCode == "NONE")
                            zeroTax = true;
                        else if ((SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystemEnum.SAGE50 || SdlCache.ActiveVenue.AccountingSystem == (int)AccountingSystemEnum.SAGE) && creditNotes[i].TaxAmount == 0)
                            zeroTax = true;
                        else
                            zeroTax = (int)aJObject["TaxTypeId"] == SdlCache.ActiveVenue.PastelZeroTaxItemID;
                        // A zero-tax line is rewritten as fully inclusive with no tax, overriding
                        // the values set above. For example, Amount 100 becomes exclusive 100 with
                        // Tax 0, both percentages 0 and code NONE.
                        if (zeroTax)
                        {
                            aJObject["UnitPriceExclusive"] = aJObject["UnitPriceInclusive"];
                            aJObject["Exclusive"] = aJObject["UnitPriceExclusive"];
                            aJObject["Tax"] = 0m;
                            aJObject["TaxPercentageNonDivided"] = 0.0;
                            aJObject["TaxPercentage"] = 0.0;
                            aJObject["TaxTypeCode"] = "NONE";
                        }
                        // An empty GL code is replaced with "Undefined" rather than being sent
                        // blank.
                        if (string.IsNullOrEmpty(aJObject["Code"].ToString())) aJObject["Code"] = "Undefined";
                        // Revenue-centre fields are added only for lines tied to a positive
                        // centre. Lines from the ID -1 pseudo-centre carry none of them.
                        if (creditNotes[i].PosRevenueID > 0)
                        {
                            //FIND A MATCHING MAP
                            PastelMapping aRevCentreMaping = pMappings.Find(p => p.PosRevenueID == creditNotes[i].PosRevenueID);
                            // A mapping counts as found only if its PosRevenueID is positive. Its
                            // internal ID then becomes the analysis category (negative values
                            // become 0), its GL account the centre name, and its Guid the tracking
                            // option (empty stays Guid.Empty).
                            if (aRevCentreMaping.PosRevenueID > 0)
                            {
                                aJObject["AnalysisCategoryId1"] = aRevCentreMaping.Pastel_InternalID <= 0 ? 0 : aRevCentreMaping.Pastel_InternalID;
                                aJObject["PosRevenueID"] = aRevCentreMaping.PosRevenueID <= 0 ? -1 : aRevCentreMaping.PosRevenueID;
                                aJObject["RevCentre"] = aRevCentreMaping.PosRevenueID <= 0 ? string.Empty : aRevCentreMaping.GLAccount;
                                aJObject["TrackingOptionID"] = SdlCache.GuidIsNullOrEmpty(aRevCentreMaping.InternalGuid) ? Guid.Empty : aRevCentreMaping.InternalGuid;
                            }
                            else
                            {
                                // Without a mapping, the centre is named from the POS revenue
                                // lookup, and the analysis and tracking IDs are left at 0 and
                                // Guid.Empty.
                                SdlLookupElement newRC = revenueCentres.Find(rc => rc.ID == creditNotes[i].PosRevenueID);
                                aJObject["AnalysisCategoryId1"] = 0;
                                aJObject["TrackingOptionID"] = Guid.Empty;
                                aJObject["PosRevenueID"] = creditNotes[i].PosRevenueID;
                                aJObject["RevCentre"] = newRC.name;
                            }
                            // The venue's analysis type ID and description are attached to every
                            // line that has a revenue centre, whichever path set its other fields.
                            aJObject["AccountingAnalysisTypeID"] = SdlCache.ActiveVenue.AccountingAnalysisTypeID;
                            aJObject["AccAnalysisTypeDescription"] = SdlCache.ActiveVenue.AccAnalysisTypeDescription;
                        }
                        creditLines.Add(aJObject);
                    }

                    aMainJObject["Lines"] = creditLines;

                    // The header is added even when no lines were built. Such a document is
                    // returned to the caller but not posted, because of the line-count check
                    // below.
                    pObjList.Add(aMainJObject);


                    // Posting is skipped when pDoPost is false or the venue uses VISION. pObjList
                    // still holds the built document for the caller.
                    if (pDoPost && SdlCache.ActiveVenue.AccountingSystem != (int)AccountingSystemEnum.VISION)
                    {
                        foreach (JObject content in pObjList)
                        {
                            if (((JArray)content["Lines"]).Count > 0)
                            {
                                String strResponse = "";
                                // Each document with lines passes through fixSageQTYBug before
                                // being posted to CustomerReturn/Save. The first failed post stops
                                // the loop and returns false, with the response text as pMessage.
                                if (!getWebResponse("CustomerReturn/Save", fixSageQTYBug(content), ref strResponse, pData.ExportID))
                                {
                                    pMessage = strResponse;
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged against the active venue and reported through pMessage.
                // pObjList keeps whatever was added to it before the failure.
                pMessage = ex.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaError, "", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty list for null or empty input. Credit-note transaction IDs are
        /// deduplicated across all lines, but result rows are not. A transaction returned for two
        /// credit-note IDs on the same invoice therefore appears twice, each copy tagged with its
        /// own CreditNoteID.
        /// </summary>
        public static async Task<List<AccountingTransStruct>> GetCreditNoteTransactions(List<AccountingLineItem> creditNoteLines)
        {
            if (SdlCache.ListIsNullOrEmpty(creditNoteLines))
            {
                return new List<AccountingTransStruct>();
            }

            var trans = new List<AccountingTransStruct>();
            List<int> done = new List<int>();
            // One database handle serves every query. Each pass calls CreateCommand and then adds
            // its three parameters before executing.
            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                for (int l = 0; l < creditNoteLines.Count; l++)
                {
                    if (!SdlCache.ListIsNullOrEmpty(creditNoteLines[l].TransIds))
                    {
                        for (int j = 0; j < creditNoteLines[l].TransIds.Count; j++)
                        {
                            if (!done.Contains(creditNoteLines[l].TransIds[j].TransactionID))
                            {
                                done.Add(creditNoteLines[l].TransIds[j].TransactionID);

                                string SQLStr = null;

                                // The two scalar subqueries take the GL account and description
                                // from SdlGLCodes by whichever of ProductID, ExpenseTypeID or
                                // LevyID the transaction has. These become columns 8 and 9.
                                SQLStr = "SELECT T.TransactionID,T.Tax1_TaxID,T.Tax1Perc,T.Tax1,T.Amount,T.ProductID,T.LevyID,T.ExpenseTypeID,(SELECT G.GLAccount ";
                                SQLStr += "    FROM SdlGLCodes G WITH (NOLOCK) WHERE ((T.ProductID IS NOT NULL) AND (T.ProductID=G.ProductID)) OR ((T.ExpenseTypeID IS NOT NULL) AND (T.ExpenseTypeID=G.ExpenseTypeID)) OR ((T.LevyID IS NOT NULL) AND (T.LevyID=G.LevyID))),";
                                SQLStr += "    (SELECT G.GLAccountDescription FROM SdlGLCodes G WITH (NOLOCK) WHERE ((T.ProductID IS NOT NULL) AND (T.ProductID=G.ProductID)) OR ((T.ExpenseTypeID IS NOT NULL) AND (T.ExpenseTypeID=G.ExpenseTypeID)) OR ((T.LevyID IS NOT NULL) AND (T.LevyID=G.LevyID))),";
                                // Column 12 is the POS revenue ID expression built by
                                // GetPosRevIDString for the alias T.
                                SQLStr += "    T.DateEffective,T.DateCreated,(SELECT " + GetPosRevIDString("T") + "),T.RevenueCentreID,T.MainCategoryID,T.MainSubCategoryID ";
                                SQLStr += "    FROM SdTransactions T WITH (NOLOCK) INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID=T.TransactionID WHERE";

                                // Excludes cancelled transactions and the credit-note transaction
                                // itself. It keeps product and levy rows, plus expense rows other
                                // than the accommodation, revenue, room balance and room sales
                                // types. Boolean literals are formatted by
                                // DatabaseHandler.SQLBoolean.
                                SQLStr += " T.Cancel_TransactionID IS NULL AND T.TransactionID <> (@TransactionID) AND (";

                                //FILTER ON ACCEPTED TRANS TYPES
                                SQLStr += " (T.ProductID IS NOT NULL) OR (T.LevyID IS NOT NULL) OR " +
                                    "((T.ExpenseTypeID IS NOT NULL) AND T.ExpenseTypeID<>" + (int)Infrastructure.Common.Enums.ExpenseTypes.ACCOMMODATION +
                                    " AND T.ExpenseTypeID<>" + (int)Infrastructure.Common.Enums.ExpenseTypes.REVENUE +
                                    " AND T.ExpenseTypeID<>" + (int)Infrastructure.Common.Enums.ExpenseTypes.ROOM_BALANCE_CF +
                                    " AND T.ExpenseTypeID<>" + (int)Infrastructure.Common.Enums.ExpenseTypes.ROOM_BALANCE_BF +
                                    " AND T.ExpenseTypeID<>" + (int)Infrastructure.Common.Enums.ExpenseTypes.ROOM_SALES +
                                    ")) AND X.IsCancelled = " + DatabaseHandler.SQLBoolean(false)
                                    + " AND ((X.IsAllocated = " + DatabaseHandler.SQLBoolean(false) + ") OR ((X.IsAllocated = " + DatabaseHandler.SQLBoolean(true)
                                        + ") AND (X.DateCreated <= @DateCreated)))";

                                // Restricts rows to the credited invoice. Together with the
                                // allocation test, this keeps invoice links that are unallocated
                                // or were created no later than the credit note's CreatedDate.
                                SQLStr += " AND X.InvoiceID=@InvoiceID";

                                DB.CreateCommand(SQLStr);

                                // The credit note's own transaction ID, creation date and invoice
                                // ID feed the exclusion, allocation and invoice filters.
                                DB.AddParameter("@TransactionID", DbType.Int32, creditNoteLines[l].TransIds[j].TransactionID, ParameterDirection.Input);
                                DB.AddParameter("@DateCreated", DbType.DateTime, creditNoteLines[l].TransIds[j].CreatedDate, ParameterDirection.Input);
                                DB.AddParameter("@InvoiceID", DbType.Int32, creditNoteLines[l].TransIds[j].InvoiceID, ParameterDirection.Input);

                                using (var SQLdta = await DB.ExecuteReader(true))
                                {
                                    while (await SQLdta.ReadAsync())
                                    {
                                        AccountingTransStruct tmp = new AccountingTransStruct();

                                        tmp.TransactionID = await DB.SQLGetId(SQLdta, 0);
                                        tmp.TaxID = await DB.SQLGetId(SQLdta, 1);
                                        // The tax percentage is checked for DBNull before
                                        // GetDouble, so a missing value becomes 0 instead of
                                        // throwing.
                                        bool IsNull = await SQLdta.IsDBNullAsync(2);

                                        tmp.TaxPercentage = Convert.ToDouble(IsNull ? 0 : SQLdta.GetDouble(2));
                                        decimal d_tax = await DB.SQLGetDecimal(SQLdta, 3);
                                        tmp.TaxAmount = d_tax;
                                        decimal d_amt = await DB.SQLGetDecimal(SQLdta, 4);
                                        tmp.Amount = d_amt;
                                        tmp.ProductID = await DB.SQLGetId(SQLdta, 5);
                                        tmp.LevyID = await DB.SQLGetId(SQLdta, 6);
                                        tmp.ExpenseTypeID = await DB.SQLGetId(SQLdta, 7);
                                        string glCode = await DB.SQLGetString(SQLdta, 8);
                                        tmp.GLCode = glCode;
                                        string glDesc = await DB.SQLGetString(SQLdta, 9);
                                        tmp.GLDescription = glDesc;

                                        // CreditNoteID records which credit-note transaction
                                        // produced this row. InvoiceID likewise comes from the
                                        // credit-note entry rather than from the query.
                                        tmp.CreditNoteID = creditNoteLines[l].TransIds[j].TransactionID;
                                        DateTime date2 = await DB.SQLGetDateTime(SQLdta, 10);
                                        tmp.EffectiveDate = date2;
                                        DateTime date3 = await DB.SQLGetDateTime(SQLdta, 11);
                                        tmp.CreatedDate = date3;

                                        // Reads indexes 12, 14 and 15, which hold the POS revenue
                                        // ID, the main category and the main subcategory.
                                        int posRevCentre = await DB.SQLGetId(SQLdta, 12);
                                        int catID = await DB.SQLGetId(SQLdta, 14);
                                        int subCatID = await DB.SQLGetId(SQLdta, 15);

                                        tmp.PosRevenueID = posRevCentre;
                                        tmp.CategoryID = catID;
                                        tmp.SubCategoryID = subCatID;

                                        tmp.InvoiceID = creditNoteLines[l].TransIds[j].InvoiceID;
                                        // Non-positive revenue IDs are normalised to -1. With
                                        // revenue-centre mapping on, such rows match no positive
                                        // centre in CreditNotesNew.
                                        if (tmp.PosRevenueID <= 0) tmp.PosRevenueID = -1;
                                        trans.Add(tmp);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return trans;
        }


    }
}
