/*
 * Saves a batch of charge lines as transactions and reports the outcome in a ResponseStruct. The
 * first line supplies the reservation and the quote. For fiscal device 10, a buyer exemption tax
 * is looked up once and shared by every line. Each accepted non-levy line goes through the same
 * steps: build a transaction model, pick and compute its first tax, and save it against a quote, a
 * reservation, an account or as a cash sale. After the save it updates either minibar stock or
 * recipe sales data. With repeat charges this runs once per date of the stay, otherwise once per
 * line, and shared result and failed flags plus a list of cash-sale saves decide the response and
 * the final invoice.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Only the first line's reservation, quote and buyer details are read. They are assumed to
        /// apply to every line.
        /// </summary>
        public async static Task<ResponseStruct> SaveCackeSale(List<ChargeProductTransStruct> pProdInfos, int pTerminalNo, int pActiveUserID, int pAccountID, int pContactID, bool pRepeatCharges)
        {
            // The response starts as a failure with ID -1 and empty texts. It is returned as it is
            // unless the success block near the end runs, so an empty list, a null date list or
            // any unsaved line all give this default back to the caller.
            ResponseStruct response = new ResponseStruct();
            response.ID = -1;
            response.Result = false;
            response.MessageText = String.Empty;
            response.CaptionText = String.Empty;

            // Collects only the transactions saved as cash sales, plus their levy transactions in
            // the single-date pass. The list becomes the invoice's transactions when no quote,
            // reservation or account is given.
            List<SdhTransactionModel> trans = new List<SdhTransactionModel>();

            // With an empty list, the default failed response is returned and nothing is saved.
            if (pProdInfos.Count > 0)
            {
                // assume theres only one record in ProdInfo
                bool result = false;
                // failed is or-ed with each saved model's Saved flag, so one unsaved line fails
                // the whole call even if the others were saved. For example, with three lines
                // where only the second is not saved, failed stays true after the third succeeds.
                // result is overwritten by each quote or reservation save, so on those paths it
                // reflects the last line, while the account and cash paths only ever set it to
                // true.
                bool failed = false;
                // qty and cost are shared across loop iterations and are reset at the top of each
                // line before the quantity check assigns them.
                int qty = 0;
                decimal cost = 0;

                // Holds the model for the line being processed. The quote path replaces it with
                // the model InsertQuote returns, and the reservation save can replace it through
                // its ref parameter, so later steps read whichever model came back.
                SdhTransactionModel tModel = null;

                // check if we have a resrvation
                SdhReservationModel resModel;
                // A positive ID loads the stored reservation. Otherwise a new model for the active
                // venue is used, and later steps read its ReservationID, dates and conference
                // flags either way.
                if (pProdInfos[0].ReservationID > 0)
                {
                    resModel = await SdhReservation.Load(pProdInfos[0].ReservationID);
                }
                else
                {
                    // The venue comes from the cached active venue, which every new model in this
                    // method also uses.
                    resModel = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                }

                // check if we have a Quote
                SdhQuoteModel quoteModel = null;
                // quoteModel stays null without a positive quote ID. Whether it is null decides
                // the quote save path, the date source for repeat charges, the tax dates in the
                // single-date pass and the activity log message.
                if (pProdInfos[0].QuoteID > 0)
                {
                    // The quote is loaded for the cashiering application type.
                    quoteModel = await SdhQuote.Load(pProdInfos[0].QuoteID, ShAppTypes.HRC_CASHIERING);
                }

                // retrieve any exlusive tax info

                TaxInfo exclTaxInfo = new TaxInfo();
                // Buyer exemptions are worked out only for fiscal device 10. Invoice type 2 maps
                // to tax category "E" and type 3 to category "B". An account takes precedence over
                // a contact, and a contact over the buyer details on the lines themselves.
                if(SdlCache.Interfaces.ESDDeviceID == 10)
                {
                    // Both flags start false, so a buyer type other than 2 or 3, or no buyer at
                    // all, leaves exclTaxInfo as the new TaxInfo created above.
                    bool isTaxZero = false;
                    bool isTaxZeroForEnotPaid = false;
                    if (pAccountID > 0)
                    {
                        // .Result blocks on the load instead of awaiting it.
                        SdlAccountModel accountModel = SdlAccount.Load(pAccountID).Result;
                        // Both flags compare the same BuyerInvoiceType value, so at most one of
                        // them can be true.
                        isTaxZero = accountModel.BuyerInvoiceType == 2;
                        isTaxZeroForEnotPaid = accountModel.BuyerInvoiceType == 3;
                    }
                    else if (pContactID > 0)
                    {

                        SdlContactModel contactModel = SdlContact.Load(pContactID).Result;
                        isTaxZero = contactModel.BuyerInvoiceType == 2;
                        isTaxZeroForEnotPaid = contactModel.BuyerInvoiceType == 3;
                    }
                    else
                    {

                        // FirstOrDefault on a struct returns a default value when nothing matches,
                        // not null. In that case ProductID is zero, so the check below skips it
                        // and the buyer stays taxable.
                        ChargeProductTransStruct buyerDetails = pProdInfos.FirstOrDefault(info => info.BuyerInvoiceType > 0 && info.BuyerInvoiceType != 1);
                        if (buyerDetails.ProductID > 0)
                        {
                            isTaxZero = buyerDetails.BuyerInvoiceType == 2;
                            isTaxZeroForEnotPaid = buyerDetails.BuyerInvoiceType == 3;
                        }
                    }
                    // isTaxZero is tested first. Since both flags come from one invoice type
                    // value, the else branch runs only for type 3.
                    if (isTaxZero)
                    {
                        // The lookup searches the cached tax list and takes the first tax whose
                        // category code matches.
                        var allTax = SdlCache.Taxes;
                        // If no cached tax has the category code, exclTaxInfo becomes null, and
                        // reading mTaxID later would throw.
                        exclTaxInfo = allTax.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "E");
                    }
                    else if (isTaxZeroForEnotPaid)
                    {
                        var allTax = SdlCache.Taxes;
                        // Type 3 looks up category B in the same way. The tax found is applied to
                        // lines later, wherever its mTaxID is positive.
                        exclTaxInfo = allTax.FirstOrDefault(tax => tax.mESDTaxCategoryCode == "B");
                    }
                }

                // Every save, tax lookup and invoice step below sits inside this try, so lines
                // saved before a failure are not undone by this method when the wrapped exception
                // is thrown.
                try
                {
                    // With repeat charges, every product line is saved once per date between
                    // arrival and departure. Without it, each line is saved once on its own
                    // effective date.
                    if (pRepeatCharges)
                    {
                        // convert arrival and departure dates to a list of dates
                        var isGroupBooking = resModel.IsConference || resModel.IsConfRoom;
                        // When GetDates returns null, nothing is saved, result stays false and the
                        // default failed response is returned.
                        List<DateTime> dates = null;
                        // Dates come from the quote when there is one, otherwise from the
                        // reservation. When the reservation ID is not positive, the reservation is
                        // a new blank model for the venue.
                        if (quoteModel != null)
                        {
                            // The group-booking flag comes from the reservation even when the
                            // dates come from the quote.
                            dates = SdlCache.GetDates(quoteModel.DateArrival, quoteModel.DateDeparture, isGroupBooking);
                        }
                        else
                        {
                            dates = SdlCache.GetDates(resModel.DateArrival, resModel.DateDeparture, isGroupBooking);
                        }

                        if (dates != null)
                        {
                            // Dates form the outer loop and lines the inner one, so the saves run
                            // date by date. For example, three dates and two lines give six
                            // transactions: both lines for the first date, then both for the
                            // second, and so on.
                            for (int i = 0; i < dates.Count; i++)
                            {
                                foreach (var info in pProdInfos)
                                {
                                    // Levy lines are never saved directly here. Levies come back
                                    // from the save calls as LevyTrans.
                                    if (info.LevyID <= 0)
                                    {
                                        qty = 0;
                                        cost = 0;
                                        if (info.ExpenseTypeID > 0)
                                        {
                                            // Lines with an expense type are created as petty-cash
                                            // transactions.
                                            tModel = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.PettyCashTrans);
                                        }
                                        else
                                        {
                                            tModel = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID);
                                        }
                                        // IDs that are zero or negative are stored as -1. The tax
                                        // lookup and save steps below test these fields with > 0.
                                        tModel.ReservationID = (info.ReservationID > 0 ? info.ReservationID : -1);
                                        tModel.ProductID = (info.ProductID > 0 ? info.ProductID : -1);
                                        tModel.PackageID = (info.PackageID > 0 ? info.PackageID : -1);
                                        tModel.LevyID = (info.LevyID > 0 ? info.LevyID : -1);
                                        tModel.ExpenseTypeID = (info.ExpenseTypeID > 0 ? info.ExpenseTypeID : -1);
                                        // PaymentTypeID is copied without normalizing, so a zero
                                        // stays zero.
                                        tModel.PaymentTypeID = info.PaymentTypeID;
                                        // Each repeated transaction takes the current loop date.
                                        // The line's own EffectiveDate is not read in this pass.
                                        tModel.DateEffective = dates[i];
                                        tModel.Comments = (!String.IsNullOrEmpty(info.Comments) ? info.Comments : string.Empty);
                                        tModel.OriginalReservationID = info.OriginalReservationID > 0 ? info.OriginalReservationID : -1;
                                        // The four counts are zeroed first, so any count the
                                        // fall-through below does not reach stays at zero.
                                        tModel.Adults = Convert.ToInt16(0);
                                        tModel.Child1 = Convert.ToInt16(0);
                                        tModel.Child2 = Convert.ToInt16(0);
                                        tModel.Child3 = Convert.ToInt16(0);
                                        // Only this repeated pass copies OwnerCommissionPerc onto
                                        // the model.
                                        tModel.OwnerCommissionPerc = info.OwnerCommissionPerc;

                                        short val;
                                        // Guest counts fall through in order: Adults, then Child1,
                                        // then Child2, then Child3. Only the first positive value
                                        // is kept by this parse.
                                        short.TryParse(info.Adults.ToString(), out val);
                                        // TryParse on the value's string gives the same number
                                        // when it fits a short and zero when it does not parse.
                                        // For example, Adults 2 stores 2 and skips the child
                                        // counts, while Adults 0 and Child1 3 stores Child1 as 3.
                                        tModel.Adults = val;
                                        if (val <= 0)
                                        {
                                            short.TryParse(info.Child1.ToString(), out short val1);
                                            tModel.Child1 = val1;

                                            if (tModel.Child1 <= 0)
                                            {
                                                short.TryParse(info.Child2.ToString(), out short val2);
                                                tModel.Child2 = val2;

                                                if (tModel.Child2 <= 0)
                                                {
                                                    short.TryParse(info.Child3.ToString(), out short val3);
                                                    tModel.Child3 = val3;
                                                }
                                            }
                                        }

                                        // Tip IDs are set only when positive. Otherwise the model
                                        // keeps whatever its constructor gave it.
                                        if (info.Tip_UserID > 0)
                                        {
                                            tModel.Tip_UserID = info.Tip_UserID;
                                        }

                                        if (info.Tip_AccountID > 0)
                                        {
                                            tModel.Tip_AccountID = info.Tip_AccountID;
                                        }

                                        // When there are no adults, this overwrites the child
                                        // counts with every positive child value from the line.
                                        // That undoes the fall-through above for the children.
                                        if (tModel.Adults <= 0)
                                        {
                                            // For example, with Adults 0, Child1 2 and Child2 1,
                                            // the fall-through sets only Child1 to 2. These lines
                                            // then set Child1 to 2 and Child2 to 1.
                                            tModel.Child1 = (info.Child1 > 0 ? info.Child1 : System.Convert.ToInt16(0));
                                            tModel.Child2 = (info.Child2 > 0 ? info.Child2 : System.Convert.ToInt16(0));
                                            tModel.Child3 = (info.Child3 > 0 ? info.Child3 : System.Convert.ToInt16(0));
                                        }

                                        // Rate, storage area, category and subcategory follow the
                                        // same -1 rule. StorageAreaID later decides between the
                                        // minibar stock update and recipe sales data.
                                        tModel.RateNameID = info.RateNameID > 0 ? info.RateNameID : -1;
                                        tModel.StorageAreaID = info.StorageAreaID > 0 ? info.StorageAreaID : -1;
                                        tModel.CategoryID = info.CategoryID > 0 ? info.CategoryID : -1;
                                        tModel.SubCategoryID = info.SubCategoryID > 0 ? info.SubCategoryID : -1;
                                        // In the repeated pass a line needs a positive quantity.
                                        // An amount of zero or more is accepted, or any amount
                                        // when it has an expense or payment type.
                                        if (info.Quantity > 0 && (info.Amount > -1 || info.ExpenseTypeID > 0 || info.PaymentTypeID > 0))
                                        {
                                            // Lines that fail this check leave result and failed
                                            // untouched. A batch where every line is skipped
                                            // therefore returns the default failed response.
                                            qty = info.Quantity;
                                            cost = info.Amount;
                                            // Amount is a unit price, so the stored amount is the
                                            // line total. For example, 3 at 25.00 gives 75.00.
                                            // AmountInclLevies is scaled the same way, as in the
                                            // single-date pass.
                                            if (qty > 0)
                                            {
                                                cost *= qty;
                                            }

                                            tModel.Amount = cost;
                                            // For example, a line of 3 with AmountInclLevies 30.00
                                            // stores 90.00.
                                            tModel.AmountInclLevies = info.AmountInclLevies * qty;

                                            // Starting from an empty list means a line with
                                            // neither a product nor an expense type gets no tax
                                            // from the loop below.
                                            var taxInfos = new List<TaxInfo>();
                                            if (tModel.ProductID > 0)
                                            {
                                                // A positive category ID on the line is used as the
                                                // type, and the product's type is looked up only
                                                // without one. The type decides which tax lookup
                                                // applies.
                                                var typeID = (tModel.CategoryID > 0) ? tModel.CategoryID : SdhProduct.GetProductTypeID(tModel.ProductID);

                                                // In this pass isForSingle comes straight from
                                                // IsMainCategory. The single-date pass may clear it
                                                // for packaged non-accommodation products.
                                                var isForSingle = info.IsMainCategory;
                                                // When the venue forces tax selection, a line tied
                                                // to a quote gets the quote's own accommodation
                                                // taxes for accommodation types. Every other case
                                                // asks GetTaxInfos with the reservation ID. The
                                                // quote ID here is read from each line, not only
                                                // from the first.
                                                if (SdlCache.ActiveVenue.ForceTaxSelection)
                                                {
                                                    if (info.QuoteID > 0)
                                                    {
                                                        if (SdhProduct.IsTypeAccommodation(typeID))
                                                        {
                                                            taxInfos = await SdhTaxes.GetQuoteAccomTaxInfos(info.QuoteID, tModel.ProductID);
                                                        }
                                                        else
                                                        {
                                                            taxInfos = await SdhTaxes.GetTaxInfos(typeID, resModel.ReservationID, isForSingle);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        taxInfos = await SdhTaxes.GetTaxInfos(typeID, resModel.ReservationID, isForSingle);
                                                    }
                                                }
                                                else
                                                {
                                                    // Without forced selection, the reservation ID is
                                                    // passed, or -1 when there is no reservation model.
                                                    taxInfos = await SdhTaxes.GetTaxInfos(typeID, (resModel != null ? resModel.ReservationID : -1), isForSingle);
                                                }
                                            }
                                            else if (tModel.LevyID > 0)
                                            {
                                                taxInfos = await SdhTaxes.GetLevyTaxInfos(tModel.LevyID);
                                            }
                                            else if (tModel.ExpenseTypeID > 0)
                                            {
                                                // Expense taxes come from a synchronous call, unlike
                                                // the awaited product and levy lookups.
                                                taxInfos = SdhTaxes.GetExpenseTaxInfos(tModel.ExpenseTypeID);
                                                // This terminal is set before the ??= below, so
                                                // freight-insurance expense lines keep the default
                                                // terminal instead of pTerminalNo.
                                                if (tModel.ExpenseTypeID == (int)ExpenseTypes.IntlFreightInsurance) { tModel.TerminalID = DefaultTerminalNo.One.ToString(); }
                                            }
                                            if (taxInfos != null && taxInfos.Count > 0)
                                            {
                                                // Only the first tax entry is used. Any further
                                                // entries are ignored.
                                                for (int j = 0; j < taxInfos.Count; j++)
                                                {
                                                    if (j == 0)
                                                    {
                                                        // An inactive first entry leaves the tax fields as
                                                        // the constructor set them, even if later entries
                                                        // are active.
                                                        if (taxInfos[j].mIsActive)
                                                        {
                                                            tModel.Tax1ID = taxInfos[j].mTaxID;
                                                            // C# cannot pass a property by ref, so the label
                                                            // goes through a local that CalculateTax may change,
                                                            // and it is copied back afterwards.
                                                            var taxlabel = tModel.TaxLabel;
                                                            // In this pass the tax is worked out for the single
                                                            // effective date with the force-long-stay flag off.
                                                            // The single-date pass instead gives the quote or
                                                            // reservation arrival and departure.
                                                            tModel.Tax1 = SdhTaxes.CalculateTax(out bool isLongStay, tModel.Amount, taxInfos[j].mTaxID, tModel.ProductID, tModel.DateEffective, ref taxlabel, tModel.Quantity, false, tModel.RateNameID);
                                                            tModel.TaxLabel = taxlabel;
                                                            // The rule percentage replaces the normal one when
                                                            // CalculateTax reports a long stay.
                                                            tModel.Tax1Perc = isLongStay ? taxInfos[j].mRulePercentage : taxInfos[j].mPercentage;
                                                            tModel.IsLongStay = isLongStay;

                                                            // if buyer representitive name , TIN, and LPO number is entered we zero rate the transactions
                                                            if (!String.IsNullOrEmpty(info.BuyerLPONumber))
                                                            {
                                                                // The zero rate for an LPO number applies only to
                                                                // fiscal device 2. The tax is taken out of the
                                                                // amount, so for example Amount 116 with Tax1 16
                                                                // becomes Amount 100 with no tax.
                                                                if (SdlCache.Interfaces.ESDDeviceID == 2)
                                                                {
                                                                    tModel.Amount -= tModel.Tax1;
                                                                    tModel.Tax1 = 0;
                                                                    tModel.Tax1Perc = 0;
                                                                    tModel.TaxLabel = TaxLabels.ExemptZeroRate.ToString();
                                                                }
                                                            }

                                                            if (SdlCache.Interfaces.ESDDeviceID == 10)
                                                            {
                                                                // A tax found for the buyer's invoice type replaces
                                                                // whichever first tax was picked above, including
                                                                // the zero rate set for an LPO number. It only
                                                                // applies when the first entry in taxInfos is
                                                                // active, because this block sits inside that check.
                                                                if(exclTaxInfo.mTaxID > 0)
                                                                {
                                                                    tModel.Tax1ID = exclTaxInfo.mTaxID;
                                                                    tModel.Tax1Perc = exclTaxInfo.mPercentage;
                                                                    // The label becomes the category code of the tax
                                                                    // found at the top, E or B.
                                                                    tModel.TaxLabel = exclTaxInfo.mESDTaxCategoryCode;
                                                                    // Backs the tax out of a tax-inclusive amount rather
                                                                    // than adding it on top. For example, an amount of
                                                                    // 116 at 16 percent gives 116 * 16 / 116 = 16, so
                                                                    // the net is 100.
                                                                    tModel.Tax1= (tModel.Amount * Convert.ToDecimal(exclTaxInfo.mPercentage)) / (100 + Convert.ToDecimal(exclTaxInfo.mPercentage));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Account and contact come from the parameters, so
                                            // every line in the batch shares them.
                                            tModel.AccountID = pAccountID;
                                            tModel.ContactID = pContactID;
                                            // Quantity is set only after the tax calls, so
                                            // CalculateTax sees the model's earlier quantity, not
                                            // this line's. The cast to short truncates quantities
                                            // above 32767.
                                            tModel.Quantity = (short)qty;
                                            // A terminal set above for the expense type stays.
                                            tModel.TerminalID ??= pTerminalNo.ToString();

                                            // Only conference reservations pass a conference
                                            // reservation ID. Conference rooms affect the group
                                            // flag for dates but not this ID.
                                            if (resModel != null && resModel.IsConference)
                                            {
                                                tModel.ConfResID = resModel.ConfResID;
                                            }

                                            if (quoteModel != null)
                                            {
                                                // The quote path is dated with the current date, and
                                                // the model it returns replaces tModel. result and
                                                // the failed check then read that returned model's
                                                // Saved flag.
                                                tModel = await InsertQuote(tModel, Methods.GetCurrentDate(), tModel.AccountID, tModel.ReservationID, pActiveUserID);
                                                result = tModel.Saved;
                                            }
                                            else
                                            {
                                                // The save target has a fixed precedence: quote
                                                // first, then reservation, then account, and
                                                // otherwise a cash sale. Only cash-sale results are
                                                // gathered for the invoice.
                                                if (resModel.ReservationID > 0)
                                                {
                                                    // tModel is passed by ref, so the failed check below
                                                    // reads the model as the save left it.
                                                    result = SdhTransaction.SaveReservationTransaction(ref tModel, pActiveUserID);
                                                }
                                                else
                                                {
                                                    if (pAccountID > 0)
                                                    {
                                                        // Account charges are saved without a reservation or
                                                        // payment type and are not flagged as a cash sale.
                                                        var saveTransResult = await SaveNewTransaction(tModel, pAccountID, -1, tModel.ProductID, -1, false, pActiveUserID);
                                                        // A non-null return counts as success, and a null
                                                        // leaves result as it was.
                                                        if (saveTransResult != null)
                                                        {
                                                            result = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (SdlCache.Interfaces.ESDDeviceID == 10)
                                                        {
                                                            if (exclTaxInfo.mTaxID > 0)
                                                            {
                                                                tModel.Tax1ID = exclTaxInfo.mTaxID;
                                                                tModel.Tax1Perc = exclTaxInfo.mPercentage;
                                                                tModel.TaxLabel = exclTaxInfo.mESDTaxCategoryCode;
                                                                // This is the same tax-inclusive back-calculation
                                                                // done earlier in this pass. Here it runs again just
                                                                // before a cash sale is saved, so the result is
                                                                // unchanged unless something in between altered
                                                                // Amount.
                                                                tModel.Tax1 = (tModel.Amount * Convert.ToDecimal(exclTaxInfo.mPercentage)) / (100 + Convert.ToDecimal(exclTaxInfo.mPercentage));
                                                            }
                                                        }

                                                        // The cash-sale flag is set on the model and is also
                                                        // passed explicitly to either save call.
                                                        tModel.IsCashSale = true;
                                                        SdhTransactionModel saveTransResult;
                                                        // When an exemption tax was found, the cash sale
                                                        // goes through SaveExcludeLevy instead of
                                                        // SaveNewTransaction. Only the single-date pass
                                                        // below gathers LevyTrans into the invoice list;
                                                        // this repeated pass adds just the main transaction.
                                                        if (exclTaxInfo.mTaxID > 0)
                                                        {
                                                            // saveTransResult, not tModel, is what goes into
                                                            // trans, while the failed check still reads
                                                            // tModel.Saved.
                                                            saveTransResult = await SdhTransaction.SaveExcludeLevy(tModel, tModel.AccountID, tModel.ReservationID, tModel.OriginalReservationID, tModel.ProductID, tModel.PaymentTypeID, tModel.IsCashSale, false, false, false, pActiveUserID);
                                                        }
                                                        else
                                                        {
                                                            saveTransResult = await SaveNewTransaction(tModel, tModel.AccountID, tModel.ReservationID, tModel.ProductID, tModel.PaymentTypeID, tModel.IsCashSale, pActiveUserID);
                                                        }
                                                        // A null return adds nothing to the invoice list and
                                                        // leaves result unchanged.
                                                        if (saveTransResult != null)
                                                        {
                                                            trans.Add(saveTransResult);
                                                            result = true;
                                                        }
                                                    }
                                                }
                                            }
                                            // Checked after every accepted line on every save
                                            // path. A line skipped by the quantity check never
                                            // reaches it.
                                            failed |= !tModel.Saved;

                                            // reduce mini bar stock items qty for minibar items, if a not a package item
                                            if (info.IsMiniBarProduct && tModel.StorageAreaID > 0)
                                            {
                                                // Minibar stock is reduced by the quantity: a
                                                // quantity of 3 is sent as -3, with 3 as the second
                                                // count.
                                                SdhProduct.UpdateStockOnHand(tModel.ProductID, tModel.StorageAreaID, (tModel.Quantity * -1), tModel.Quantity, false, pActiveUserID, 0, "", "", -1);
                                            }
                                            else
                                            {
                                                // Non-minibar lines, and minibar lines without a
                                                // storage area, record recipe sales instead, using
                                                // the transaction ID that the save left on tModel.
                                                await Recipes.SaveRecipeSalesData(tModel.TransactionID, tModel.ProductID, tModel.StorageAreaID, tModel.Quantity);
                                            }
                                        }
                                    }
                                }
                            }

                            // The date list is dropped once every date has been processed.
                            dates = null;
                        }
                    }
                    else
                    {
                        // Each line is saved once here, dated from the line itself or from the
                        // reservation.
                        foreach (var info in pProdInfos)
                        {
                            if (info.LevyID <= 0)
                            {
                                qty = 0;
                                cost = 0;
                                if (info.ExpenseTypeID > 0)
                                {
                                    tModel = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.PettyCashTrans);
                                }
                                else
                                {
                                    tModel = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID);
                                }
                                // The same -1 normalizing as in the repeated pass applies to every
                                // ID copied below.
                                tModel.ReservationID = (info.ReservationID > 0 ? info.ReservationID : -1);
                                tModel.ProductID = (info.ProductID > 0 ? info.ProductID : -1);
                                tModel.PackageID = (info.PackageID > 0 ? info.PackageID : -1);
                                tModel.LevyID = (info.LevyID > 0 ? info.LevyID : -1);
                                tModel.ExpenseTypeID = (info.ExpenseTypeID > 0 ? info.ExpenseTypeID : -1);
                                tModel.PaymentTypeID = info.PaymentTypeID;
                                // Without an explicit effective date, the charge is dated on the
                                // reservation's arrival date. For a blank reservation model, that
                                // is whatever date the new model holds.
                                tModel.DateEffective = (info.EffectiveDate != DateTime.MinValue ? info.EffectiveDate : resModel.DateArrival);
                                tModel.Comments = (!String.IsNullOrEmpty(info.Comments) ? info.Comments : string.Empty);
                                tModel.OriginalReservationID = info.OriginalReservationID > 0 ? info.OriginalReservationID : -1;
                                tModel.Adults = Convert.ToInt16(0);
                                tModel.Child1 = Convert.ToInt16(0);
                                tModel.Child2 = Convert.ToInt16(0);
                                tModel.Child3 = Convert.ToInt16(0);
                                // Same fall-through as the repeated pass: the first positive count
                                // among Adults, Child1, Child2 and Child3 is kept.
                                short val;
                                short.TryParse(info.Adults.ToString(), out val);
                                tModel.Adults = val;
                                if (val <= 0)
                                {
                                    short.TryParse(info.Child1.ToString(), out short val1);
                                    tModel.Child1 = val1;

                                    if (tModel.Child1 <= 0)
                                    {
                                        short.TryParse(info.Child2.ToString(), out short val2);
                                        tModel.Child2 = val2;

                                        if (tModel.Child2 <= 0)
                                        {
                                            short.TryParse(info.Child3.ToString(), out short val3);
                                            tModel.Child3 = val3;
                                        }
                                    }
                                }
                                if (info.Tip_UserID > 0)
                                {
                                    tModel.Tip_UserID = info.Tip_UserID;
                                }

                                if (info.Tip_AccountID > 0)
                                {
                                    tModel.Tip_AccountID = info.Tip_AccountID;
                                }

                                // With no adults, every positive child count is copied, replacing
                                // the fall-through result.
                                if (tModel.Adults <= 0)
                                {
                                    tModel.Child1 = (info.Child1 > 0 ? info.Child1 : System.Convert.ToInt16(0));
                                    tModel.Child2 = (info.Child2 > 0 ? info.Child2 : System.Convert.ToInt16(0));
                                    tModel.Child3 = (info.Child3 > 0 ? info.Child3 : System.Convert.ToInt16(0));
                                }

                                tModel.RateNameID = info.RateNameID > 0 ? info.RateNameID : -1;
                                tModel.StorageAreaID = info.StorageAreaID > 0 ? info.StorageAreaID : -1;
                                tModel.CategoryID = info.CategoryID > 0 ? info.CategoryID : -1;
                                tModel.SubCategoryID = info.SubCategoryID > 0 ? info.SubCategoryID : -1;
                                // This pass accepts a quantity of zero, and then cost stays at the
                                // unit amount, unscaled. It also requires a product, levy, expense
                                // or payment type.
                                if (info.Quantity > -1 && (info.ProductID > 0 || info.LevyID > 0 || info.ExpenseTypeID > 0 || info.PaymentTypeID > 0))
                                {
                                    qty = info.Quantity;
                                    cost = info.Amount;
                                    // Assigned before scaling, so for example quantity 0 with
                                    // Amount 40.00 stores 40.00 and keeps AmountInclLevies
                                    // unscaled, while quantity 2 stores 80.00 and doubles
                                    // AmountInclLevies.
                                    tModel.AmountInclLevies = info.AmountInclLevies;
                                    if (qty > 0)
                                    {
                                        cost *= qty;
                                        // Here AmountInclLevies is scaled by quantity along with
                                        // the amount.
                                        tModel.AmountInclLevies *= qty;
                                    }

                                    tModel.Amount = cost;

                                    var taxInfos = new List<TaxInfo>();
                                    if (tModel.ProductID > 0)
                                    {
                                        // A positive category is used as the type, otherwise the
                                        // product's own type, as in the repeated pass.
                                        var typeID = (tModel.CategoryID > 0) ? tModel.CategoryID : SdhProduct.GetProductTypeID(tModel.ProductID);

                                        var isForSingle = info.IsMainCategory;

                                        // Non-accommodation products sold inside a package get no
                                        // per-line levy or tax.
                                        if (SdhProduct.IsNonAccommodation(tModel.ProductID) && tModel.PackageID > 0)
                                        {
                                            isForSingle = false; //Levy and Tax is not applied for non accommodation with packages
                                        }

                                        // Same tax selection as the repeated pass, using
                                        // isForSingle after any change made just above.
                                        if (SdlCache.ActiveVenue.ForceTaxSelection)
                                        {
                                            if (info.QuoteID > 0)
                                            {
                                                if (SdhProduct.IsTypeAccommodation(typeID))
                                                {
                                                    taxInfos = await SdhTaxes.GetQuoteAccomTaxInfos(info.QuoteID, tModel.ProductID);
                                                }
                                                else
                                                {
                                                    taxInfos = await SdhTaxes.GetTaxInfos(typeID, resModel.ReservationID, isForSingle);
                                                }
                                            }
                                            else
                                            {
                                                taxInfos = await SdhTaxes.GetTaxInfos(typeID, resModel.ReservationID, isForSingle);
                                            }
                                        }
                                        else
                                        {
                                            taxInfos = await SdhTaxes.GetTaxInfos(typeID, (resModel != null ? resModel.ReservationID : -1), isForSingle);
                                        }
                                    }
                                    else if (tModel.LevyID > 0)
                                    {
                                        taxInfos = await SdhTaxes.GetLevyTaxInfos(tModel.LevyID);
                                    }
                                    else if (tModel.ExpenseTypeID > 0)
                                    {
                                        taxInfos = SdhTaxes.GetExpenseTaxInfos(tModel.ExpenseTypeID);
                                        if (tModel.ExpenseTypeID == (int)ExpenseTypes.IntlFreightInsurance) { tModel.TerminalID = DefaultTerminalNo.One.ToString(); }

                                    }
                                    if (taxInfos != null && taxInfos.Count > 0)
                                    {
                                        for (int j = 0; j < taxInfos.Count; j++)
                                        {
                                            if (j == 0)
                                            {
                                                if (taxInfos[j].mIsActive)
                                                {
                                                    tModel.Tax1ID = taxInfos[j].mTaxID;
                                                    var taxlabel = tModel.TaxLabel;
                                                    // Declared here because both CalculateTax calls
                                                    // below assign it through out.
                                                    bool isLongStay;
                                                    // For a quote, the force-long-stay flag is always
                                                    // false. For a reservation, the reservation's own
                                                    // flag is used.
                                                    if (quoteModel != null)
                                                    {
                                                        // Here the tax is computed over the quote's or the
                                                        // reservation's stay dates rather than the line's
                                                        // effective date.
                                                        tModel.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tModel.Amount, taxInfos[j].mTaxID, tModel.ProductID, quoteModel.DateArrival, quoteModel.DateDeparture, ref taxlabel, tModel.Quantity, false, tModel.RateNameID);
                                                    }
                                                    else
                                                    {
                                                        tModel.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tModel.Amount, taxInfos[j].mTaxID, tModel.ProductID, resModel.DateArrival, resModel.DateDeparture, ref taxlabel, tModel.Quantity, resModel.ForceLongStayRule, tModel.RateNameID);
                                                    }
                                                    tModel.TaxLabel = taxlabel;
                                                    // A long stay reported by CalculateTax switches the
                                                    // stored percentage to the rule percentage.
                                                    tModel.Tax1Perc = isLongStay ? taxInfos[j].mRulePercentage : taxInfos[j].mPercentage;
                                                    tModel.IsLongStay = isLongStay;

                                                    // if buyer representitive name , TIN, and LPO number is entered we zero rate the transactions
                                                    if (!String.IsNullOrEmpty(info.BuyerLPONumber))
                                                    {
                                                        // As in the repeated pass, device 2 zero rates LPO
                                                        // lines by subtracting the computed tax from the
                                                        // amount.
                                                        if (SdlCache.Interfaces.ESDDeviceID == 2)
                                                        {
                                                            tModel.Amount -= tModel.Tax1;
                                                            tModel.Tax1 = 0;
                                                            tModel.Tax1Perc = 0;
                                                            tModel.TaxLabel = TaxLabels.ExemptZeroRate.ToString();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // In this pass the exemption override runs whether or not a
                                    // first tax entry exists or is active.
                                    if (SdlCache.Interfaces.ESDDeviceID == 10)
                                    {
                                        if (exclTaxInfo.mTaxID > 0)
                                        {
                                            tModel.Tax1ID = exclTaxInfo.mTaxID;
                                            tModel.Tax1Perc = exclTaxInfo.mPercentage;
                                            tModel.TaxLabel = exclTaxInfo.mESDTaxCategoryCode;
                                            // Because this sits outside the tax loop, a line with
                                            // no product tax still gets these fields. For example,
                                            // Amount 58 at 16 percent gives 58 * 16 / 116 = 8.
                                            tModel.Tax1 = (tModel.Amount * Convert.ToDecimal(exclTaxInfo.mPercentage)) / (100 + Convert.ToDecimal(exclTaxInfo.mPercentage));
                                        }
                                    }

                                    tModel.AccountID = pAccountID;
                                    tModel.ContactID = pContactID;
                                    // qty was read from the line above, so a quantity of zero is
                                    // stored as zero.
                                    tModel.Quantity = (short)qty;
                                    // ??= keeps a terminal already set for freight insurance and
                                    // otherwise uses pTerminalNo as text.
                                    tModel.TerminalID ??= pTerminalNo.ToString();

                                    if (resModel != null && resModel.IsConference)
                                    {
                                        // Only conference reservations carry their conference
                                        // reservation ID onto the line.
                                        tModel.ConfResID = resModel.ConfResID;
                                    }

                                    // Save precedence matches the repeated pass: quote, then
                                    // reservation, then account, then cash sale.
                                    if (quoteModel != null)
                                    {
                                        tModel = await InsertQuote(tModel, Methods.GetCurrentDate(), tModel.AccountID, tModel.ReservationID, pActiveUserID);
                                        result = tModel.Saved;
                                    }
                                    else
                                    {
                                        if (resModel.ReservationID > 0)
                                        {
                                            // tModel is passed by ref, so the Saved check below
                                            // reads the model as the save left it.
                                            result = SdhTransaction.SaveReservationTransaction(ref tModel, pActiveUserID);
                                        }
                                        else
                                        {
                                            if (pAccountID > 0)
                                            {
                                                // Account saves add nothing to trans, so no invoice
                                                // is raised for them.
                                                var saveTransResult = await SaveNewTransaction(tModel, pAccountID, -1, tModel.ProductID, -1, false, pActiveUserID);
                                                if (saveTransResult != null)
                                                {
                                                    result = true;
                                                }
                                            }
                                            else
                                            {
                                                tModel.IsCashSale = true;
                                                SdhTransactionModel saveTransResult;
                                                if (exclTaxInfo.mTaxID > 0)
                                                {
                                                    // Either save's returned model, together with its
                                                    // levy transactions, is what feeds the invoice list.
                                                    saveTransResult = await SdhTransaction.SaveExcludeLevy(tModel, tModel.AccountID, tModel.ReservationID, tModel.OriginalReservationID, tModel.ProductID, tModel.PaymentTypeID, tModel.IsCashSale, false, false, false, pActiveUserID);
                                                }
                                                else
                                                {
                                                    saveTransResult = await SaveNewTransaction(tModel, tModel.AccountID, tModel.ReservationID, tModel.ProductID, tModel.PaymentTypeID, tModel.IsCashSale, pActiveUserID);
                                                }
                                                if (saveTransResult != null)
                                                {
                                                    trans.Add(saveTransResult);
                                                    // Levy transactions created by the save are added so
                                                    // the cash-sale invoice includes them.
                                                    if (saveTransResult.LevyTrans != null && saveTransResult.LevyTrans.Count > 0)
                                                    {
                                                        trans.AddRange(saveTransResult.LevyTrans);
                                                    }
                                                    result = true;
                                                }
                                            }
                                        }
                                    }

                                    // LevyTrans is cleared after its levies have been copied into
                                    // trans.
                                    tModel.LevyTrans = null;
                                    // As in the repeated pass, one unsaved line marks the whole
                                    // batch as failed.
                                    failed |= !tModel.Saved;

                                    // reduce mini bar stock items qty for minibar items, if a not a package item
                                    if (info.IsMiniBarProduct && tModel.StorageAreaID > 0)
                                    {
                                        // Minibar stock is reduced by the line quantity, sent as a
                                        // negative value.
                                        SdhProduct.UpdateStockOnHand(tModel.ProductID, tModel.StorageAreaID, (tModel.Quantity * -1), tModel.Quantity, false, pActiveUserID, 0, "", "", -1);
                                    }
                                    else
                                    {
                                        // Other lines record recipe sales against the saved
                                        // transaction ID.
                                        await Recipes.SaveRecipeSalesData(tModel.TransactionID, tModel.ProductID, tModel.StorageAreaID, tModel.Quantity);
                                    }
                                }
                            }
                        }
                    }

                    // Success only when a line was saved and no line failed to save.
                    if (result && !failed)
                    {
                        // Non-cash paths end with this success response and ID -1. Only the
                        // cash-sale invoice path sets a real ID.
                        response = new ResponseStruct();
                        response.ID = -1;
                        response.Result = true;
                        response.MessageText = String.Empty;
                        response.CaptionText = String.Empty;

                        // One branch runs, using the same precedence as the saves: a log entry for
                        // a quote, a reservation or an account, or else an invoice for a cash
                        // sale.
                        if (quoteModel != null)
                        {
                            // The log message uses the reservation ID, not the quote ID. The
                            // reservation ID is often -1 or the blank model's value when only a
                            // quote was given.
                            await SdlActivityLog.AddActivity("User added charges to " + (quoteModel.IsWaitlist ? "waitlist" : "quote") + " #" + resModel.ReservationID, ActivityCategory.ReservationCategory, -1, pActiveUserID);
                        }
                        else if (resModel.ReservationID > 0)
                        {
                            // Reservation charges are logged under the reservation category with
                            // the reservation ID.
                            await SdlActivityLog.AddActivity("User added charges to reservation", ActivityCategory.ReservationCategory, resModel.ReservationID, pActiveUserID);
                        }
                        else if (pAccountID > 0)
                        {
                            // Account charges are logged under the account category with the
                            // account ID.
                            await SdlActivityLog.AddActivity("User added charges to account", ActivityCategory.AccountCategory, pAccountID, pActiveUserID);
                        }
                        else
                        {
                            // complete transaction using cash sales
                            SdhInvoiceModel invModel = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                            // The invoice lists every cash-sale transaction gathered in the loops,
                            // including levy transactions from the single-date pass.
                            invModel.Transactions = trans;
                            invModel.Comments = "Cash Sale";
                            invModel.BuyerRegName = pProdInfos[0].BuyerRegName;
                            invModel.BuyerLPONumber = pProdInfos[0].BuyerLPONumber;
                            invModel.BuyerTaxAccName = pProdInfos[0].BuyerTaxAccName;
                            invModel.BuyerTPINSource = pProdInfos[0].BuyerTPINSource;
                            invModel.BuyerTPIN = pProdInfos[0].BuyerTPIN;
                            invModel.BuyerAddress = pProdInfos[0].BuyerAddress;
                            invModel.BuyerType = pProdInfos[0].BuyerType;
                            // The invoice type is the first line's, even when the exemption above
                            // was resolved from a contact or from a later line.
                            invModel.BuyerInvoiceType = pProdInfos[0].BuyerInvoiceType;
                            invModel.BuyerProjectName = pProdInfos[0].BuyerProjectName;
                            invModel.BuyerCertificateNumber = pProdInfos[0].BuyerCertificateNumber;
                            if (invModel.Transactions != null)
                            {
                                var fMessage = String.Empty;
                                // SaveInvoice returns the invoice model, which replaces invModel
                                // so its InvoiceID can be read below, and reports problems through
                                // fMessage.
                                invModel = SdhInvoice.SaveInvoice(invModel, pActiveUserID, out fMessage);
                                // A non-empty message from SaveInvoice means the invoice failed.
                                // The charges already saved are not rolled back here.
                                if (String.IsNullOrEmpty(fMessage))
                                {
                                    response = new ResponseStruct();
                                    // The saved invoice's ID becomes the response ID.
                                    response.ID = invModel.InvoiceID;
                                    response.Result = true;
                                    response.MessageText = String.Empty;
                                    response.CaptionText = String.Empty;
                                }
                                else
                                {
                                    // On an invoice failure the response keeps ID -1, is marked
                                    // failed and carries SaveInvoice's message for the caller.
                                    response.Result = false;
                                    response.MessageText = fMessage;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is wrapped with a generic message, and the original exception is
                    // kept as the inner exception.
                    throw new Exception("Could not save charge products transactions", ex);
                }
            }

            // Returns the default failure unless the success block ran, in which case the response
            // carries the success or invoice result.
            return response;
        }
    }
}
