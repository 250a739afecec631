/*
 * Saves a transaction or quote row for the active venue and looks up the transaction that holds an
 * invoice's credit note. saveTranQuote first normalizes the model in place: links, defaults,
 * comments, tax labels that depend on the configured ESD device, levy splitting and the sign of
 * payments. It then inserts the row inside one database transaction, together with receipts,
 * balance updates, levy rows and retained-credit top-ups. The connection and transaction can come
 * from the caller, who then owns them, or be created, committed and disposed here. A delayed
 * background task sends automated correspondence after a successful save.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Changes pModel in place and returns it, with Saved reporting whether the insert
        /// succeeded. It returns early and unsaved in three cases: a non-cash-sale row with no
        /// folio, contact or account; a DayEnd line with no product, payment or levy; and an
        /// opening balance with no account. A DB or pDBTran passed in is never committed, rolled
        /// back or disposed here.
        /// </summary>
        static async Task<SdhTransactionModel> saveTranQuote(SdhTransactionModel pModel, bool pIsQuote, DateTime pDateCreated, int pAccntID, int pReserID, int pOriginalReserID, int pProductID, int pPaymentID, bool isaCashSale, bool isaReversal, bool isaTransfer, bool isRefund, int pUserID, bool pExcludeLevies, bool pCheckNegative = true, IDatabase DB = null, System.Data.Common.DbTransaction pDBTran = null)
        {
            pModel.Saved = false;
            // Both flags are fixed before DB and pDBTran are reassigned below, so at commit,
            // rollback and dispose time they still show whether this method created them.
            bool disposeDB = (DB == null);
            bool disposeDBTran = (pDBTran == null);

            #region Set ContactID, AccountID and ReservationID

            // Kept so that ESD device 2 product lines can later rebuild Amount and UnitPrice from
            // the caller's values.
            decimal originalAmount = pModel.Amount;
            decimal originalUnitPrice = pModel.UnitPrice;

            // Everything up to the matching else applies only to rows that are not opening
            // balances; opening balances skip link checks, model defaults, comments, tax and levy
            // handling.
            if (pModel.TransactionType != TransactionTypes.OpeningBalance)
            {
                if (isaCashSale)
                {
                    // Cash sales are detached from account, folio and contact by setting them to
                    // -1, which the code treats as no link.
                    pAccntID    = -1;
                    pReserID    = -1;
                    pModel.ContactID = -1;
                }
                else
                {
                    //Must be linked to something
                    if (pReserID <= 0 && pModel.ContactID <= 0 && pAccntID <= 0)
                    {
                        // Saved is already false from the top, and nothing has been opened or
                        // written yet.
                        pModel.Saved = false;
                        return pModel;
                    }

                    // Quotes always drop the contact, even one the caller set.
                    if (pIsQuote)
                    {
                        //Only for quotes can the link be open
                        pModel.ContactID     = -1;
                    }
                    else
                    {
                        //Only the contact of the reservation may be used (but for all folios, even if they are account or merged folios)
                        if (pReserID > 0 && pModel.ContactID <= 0 && pAccntID <= 0)
                        {
                            // Reached only when the folio is the sole link, so a contact or
                            // account supplied by the caller is never replaced.
                            pModel.ContactID = await BelraBex.SdhReservation.GetContactID(pReserID, pDB: DB, pDBTran: pDBTran);
                        }
                    }
                }
            #endregion
            
                #region Check mandatory fields

            if (pModel.TransactionType == TransactionTypes.DayEnd)
            {
                // A DayEnd line must name a payment type, a product or a levy, or it is returned
                // unsaved.
                if (pPaymentID <= 0 && pProductID <= 0 && pModel.LevyID <= 0)
                {
                    pModel.Saved = false;
                    return pModel;
                }
            }

            #endregion

            #region Set Model Values

            pModel.VenueID          = SdlCache.ActiveVenue.VenueID;
            pModel.AccountID        = pAccntID;
                // A zero account ID is stored as -1, so later AccountID > 0 tests and the stored
                // value agree on no account.
                if (pModel.AccountID == 0)
                {
                    pModel.AccountID = -1;
                }
            pModel.ReservationID    = pReserID;
            pModel.ProductID        = pProductID;
            pModel.PaymentTypeID    = pPaymentID;
            pModel.IsCashSale       = isaCashSale; 
            pModel.IsTransferred    = isaTransfer; 

            // A -1 in either day-end marker is stored as 0.
            if (pModel.InHouse_DayEnd == -1)
                pModel.InHouse_DayEnd = 0;
            if (pModel.Debtors_DayEnd == -1)
                pModel.Debtors_DayEnd = 0;

            // A positive UserID already on the model survives only when CashUpNumber is also
            // positive; in every other case pUserID replaces it.
            if (pModel.UserID > 0)
                pModel.UserID = pModel.CashUpNumber > 0 ? pModel.UserID : pUserID;   // don't overwrite user loaded in a cashup
            else
                pModel.UserID = pUserID;


            #endregion

                #region Comments

            if (pModel.TransactionType == TransactionTypes.DayEnd)
            {
                // A blank DayEnd comment is filled from the product description, falling back to
                // its name. For non-refund payment lines it comes from the payment type
                // description or name; refund lines without a product stay blank.
                if (pModel.Comments == null || pModel.Comments.Trim().Length == 0)
                {
                    if (pModel.ProductID > 0)
                    {
                        if (SdlCache.ProductsDict.TryGetValue(pModel.ProductID, out var product))
                        {
                            if (string.IsNullOrEmpty(product.Description?.Trim()))
                            {
                                pModel.Comments = product.Name;
                            }
                            else
                            {
                                pModel.Comments = product.Description;
                            }
                        }
                    }
                    else
                    {
                        if (!isRefund)
                        {
                            // Linear scan of the cached payment types; break stops at the first
                            // one with a matching ID.
                            foreach (SdlPaymentTypeModel pt in SdlCache.PaymentTypes)
                            {
                                if (pt.PaymentTypeID == pModel.PaymentTypeID)
                                {
                                    if (pt.Description == null || pt.Description.Trim() == "")
                                    {
                                        pModel.Comments = pt.Name;
                                        break;
                                    }
                                    else
                                    {
                                        pModel.Comments = pt.Description;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Runs only when the comment is already filled: forex lines get the symbol and
                    // the net foreign amount appended. Example: ForexAmount 100, CashChangeAmount
                    // 5 and rate 2 give 100 − 10 = 90, appended after " - " and the symbol.
                    if (pModel.ForexCurrencyID > 0)
                    {
                        decimal forexAmount = Math.Round((((pModel.CashChangeAmount != 0) ? pModel.ForexAmount - (pModel.CashChangeAmount * pModel.ForexExchangeRate) : pModel.ForexAmount)), 2, MidpointRounding.AwayFromZero);
                        pModel.Comments += " - " + pModel.ForexSymbol + forexAmount.ToString();
                    }
                }
            }
            else
            {

                if (pModel.Comments == null || pModel.Comments.Trim().Length == 0)
                {
                    // Only expense type 2 gets a generated comment naming the folio; other blank
                    // comments stay blank.
                    switch (pModel.ExpenseTypeID)
                    {
                        case 2:
                            pModel.Comments = "Commission on Folio " + pModel.ReservationID.ToString();
                            break;
                    }
                }
            }


                // The Contains test stops a second " (Dbl)" suffix when a model that is already
                // marked is saved again; a null comment counts as unmarked.
                if (!(pModel.Comments?.Contains("(Dbl)") ?? false) && pModel.ProductID > 0 && pModel.IsPOSDouble)
                {
                    pModel.Comments += " (Dbl)";    
                }

            #endregion

            #region OriginalReservation & RRP & Tax manipulations

            // Without an original folio the current ReservationID is used, which may be -1 after
            // the cash-sale branch.
            if (pOriginalReserID > 0)
                pModel.OriginalReservationID = pOriginalReserID;
            else
                pModel.OriginalReservationID = pModel.ReservationID;


            // The RRP is fetched for every line, but only the ESD device 2 branch below reads it.
            decimal rrp = GetRRPAmount(pModel.ProductID);

            if (SdlCache.Interfaces.ESDDeviceID == 2)
            {
                // For device 2, a product priced below its RRP (with a positive price and a label
                // other than T) is repriced at the RRP. Example: RRP 12, UnitPrice 10 and Quantity
                // 3 give Amount 36, with tax recalculated on 36.
                if (pModel.ProductID > 0 && rrp > pModel.UnitPrice && pModel.UnitPrice > 0 && pModel.TaxLabel != TaxLabels.T.ToString())
                {
                    pModel.UnitPrice = rrp;
                    pModel.Amount = rrp * pModel.Quantity;

                    // CalcTax takes the label by ref and a property cannot be passed by ref, so a
                    // local carries it in and back out.
                    string tmp = pModel.TaxLabel;
                    pModel.Tax1 = CalcTax(amount: pModel.Amount, taxID: pModel.Tax1ID, productID: pModel.ProductID, rateNameID: pModel.RateNameID, dateEffective: pModel.DateEffective, isExclusive: out _, taxLabel: ref tmp, quantity: pModel.Quantity);
                    pModel.TaxLabel = tmp;
                }
            }

            if (SdlCache.Interfaces.ESDDeviceID == 3 || SdlCache.Interfaces.ESDDeviceID == 4 || SdlCache.Interfaces.ESDDeviceID == 7 || SdlCache.Interfaces.ESDDeviceID == 8)
            {
                // Devices 3, 4, 7 and 8 set the label to A when Tax1 is nonzero and to X
                // otherwise, replacing any earlier label.
                if (pModel.Tax1 != 0)
                {
                    pModel.TaxLabel = TaxLabels.A.ToString();
                }
                else
                {
                    pModel.TaxLabel = TaxLabels.X.ToString();
                }
            }

            //set PHI  RD
            if (SdlCache.Interfaces.ESDDeviceID == 10)
            {
                // Device 10 relabels only product, expense or levy lines, and only when the
                // matched tax has a positive ID and a category code; otherwise the label is left
                // as it is.
                if (pModel.ProductID > 0 || pModel.ExpenseTypeID > 0 || pModel.LevyID > 0)
                {
                    //set TaxLabel = Category
                    TaxInfo taxMatch = SdlCache.Taxes.FirstOrDefault(tax => tax.mTaxID == pModel.Tax1ID);

                    if (taxMatch.mTaxID > 0 && !string.IsNullOrEmpty(taxMatch.mESDTaxCategoryCode))
                    {
                        pModel.TaxLabel = taxMatch.mESDTaxCategoryCode;
                    }
                }
            }

            if (SdlCache.Interfaces.ESDDeviceID == 9)
            {
                // assume non vat items are 0% if not specifically set
                if (pModel.Tax1ID > 0)
                {
                    // Only when Tax1ID is positive; an empty category code or "?" leaves the label
                    // unchanged.
                    var tax = SdlCache.Taxes.Find(T => T.mTaxID == pModel.Tax1ID);
                    if (!string.IsNullOrEmpty(tax.mESDTaxCategoryCode) && tax.mESDTaxCategoryCode != "?")
                    {
                        pModel.TaxLabel = tax.mESDTaxCategoryCode;
                    }
                }
                
            }

            // Cleared first, so LevyTrans is non-null only when this save generated it in the
            // DayEnd non-refund branch.
            pModel.LevyTrans = null;
            if (pModel.TransactionType == TransactionTypes.DayEnd && !isRefund)
            {
                // The original tax ID and percentage are remembered so that a later change of
                // Tax1ID can be detected and undone.
                int taxID = pModel.Tax1ID;
                double taxPercentage = pModel.Tax1Perc;

                if (SdlCache.Interfaces.ESDDeviceID == 9)
                {
                    // adjust product tax to the matching esd category tax, ignore all other categories
                    if (pModel.Tax1ID > 0 && pModel.TaxLabel == TaxLabels.T.ToString())
                    {
                        // For device 9, a product labelled T takes the tax whose category code is
                        // A; the changed Tax1ID then triggers the split step below.
                        var tax = SdlCache.Taxes.Find(T => T.mESDTaxCategoryCode == TaxLabels.A.ToString());
                        pModel.Tax1ID = tax.mTaxID;
                        pModel.Tax1Perc = tax.mPercentage;
                    }
                }

                if (!pExcludeLevies)
                {
                    // Levies are generated only for product lines with a positive amount that are
                    // not cancellations. GenerateLevyTrans returns the levy rows and, through its
                    // ref arguments, the amount and tax that stay on this line.
                    if (pModel.ProductID > 0 && pModel.CancelTransactionID <= 0)
                    {
                        int categoryID = pModel.CategoryID > 0 ? pModel.CategoryID : SdhProduct.GetProductTypeID(pModel.ProductID);
                        bool isAccommodation = SdhProduct.IsAccommodation(pModel.ProductID);
                        if (pModel.Amount > 0)
                        {
                            decimal amount = 0;
                            decimal taxAmt = 0;
                            pModel.LevyTrans = GenerateLevyTrans(pModel, ref amount, ref taxAmt, categoryID, isAccommodation);
                            pModel.Amount = amount;
                            pModel.Tax1 = taxAmt;
                        }
                    }
                }

                // When Tax1ID differs from the one remembered above, the current Tax1 is taken off
                // Amount and tax is recalculated on what remains at the original percentage, with
                // the original ID restored. Example: Amount 115 and Tax1 15 leave 100 as the new
                // base.
                if (pModel.Tax1ID != taxID)
                {
                    // split
                    pModel.Tax1ID = taxID;
                    pModel.Amount -= pModel.Tax1;
                    pModel.Tax1Perc = taxPercentage;
                    pModel.Tax1 = CalcTax(amount: pModel.Amount, taxPerc: (decimal)taxPercentage);
                }
                
                if (pCheckNegative)
                {
                    // Positive payment lines are stored as negative unless they are deposits,
                    // internal negative payments, cancelled, transferred or rooming-list payments.
                    // Positive non-payment lines become negative only on a POS tab with a returned
                    // type. Passing false for pCheckNegative skips this step.
                    if (!pModel.IsDeposit && pModel.PaymentTypeID != (int)SpecialPaymentTypeIDs.NegativePayment_OnlyInternally && pModel.Amount > 0)
                    {
                        if (pModel.PaymentTypeID > 0 && pModel.Amount > 0)
                        {
                            // Check if reversed or transferred
                            if (!pModel.IsCancelled && !pModel.IsTransferred && pModel.PaymentTypeID != (int)SpecialPaymentTypeIDs.RoomingList)
                            {
                                pModel.Amount = -pModel.Amount;
                                pModel.Tax1 = -pModel.Tax1;
                            }
                        }
                        else
                        {
                            if (pModel.PosTabID > 0 && pModel.ReturnedType != ReturnedTypes.None && pModel.Amount > 0)
                            {
                                pModel.Amount = -pModel.Amount;
                                pModel.Tax1 = -pModel.Tax1;
                            }
                        }
                    }
                }


            }
                }
            else
            {
                // Opening balances use the AccountID already on the model, because pAccntID is
                // copied only in the branch above; without a positive account the row is returned
                // unsaved.
                if (pModel.AccountID > 0)
                {
                    pModel.IsOpenBalance = true;
                }
                else
                {
                    pModel.Saved = false;
                    return pModel;
                }
            }

            if (SdlCache.Interfaces.ESDDeviceID == 2)
            {
                // remove tax 
                if (pModel.TaxLabel != TaxLabels.T.ToString() && pModel.PaymentTypeID <= 0)
                {
                    // The tab query tests only for a non-null BuyerLPONumber, while the account
                    // and contact queries also exclude an empty one.
                    var isPOSTranOC = pModel.PosTabID > 0 && await DBUtils.Exists("SdPosTabs", " WHERE BuyerLPONumber IS NOT NULL AND PosTabID=" + pModel.PosTabID, pDB: DB, pDBTran: pDBTran);
                    if (isPOSTranOC)
                    {
                        pModel.Amount -= pModel.Tax1;
                        pModel.Tax1 = 0;
                        pModel.Tax1Perc = 0;
                        pModel.TaxLabel = TaxLabels.T.ToString();
                    }
                    else if (pModel.AccountID > 0)
                    {
                        if (await DBUtils.Exists(SdlCache.GetSharedTableName("SdAccounts"), " WHERE BuyerLPONumber IS NOT NULL AND BuyerLPONumber <> '' AND AccountID=" + pModel.AccountID, pDB: DB, pDBTran: pDBTran))
                        {
                            pModel.Amount -= pModel.Tax1;
                            pModel.Tax1 = 0;
                            pModel.Tax1Perc = 0;
                            pModel.TaxLabel = TaxLabels.T.ToString();
                        }
                    }
                    else if (pModel.ContactID > 0)
                    {
                        if (await DBUtils.Exists(SdlCache.GetSharedTableName("SdContacts"), " WHERE BuyerLPONumber IS NOT NULL AND BuyerLPONumber <> '' AND ContactID=" + pModel.ContactID, pDB: DB, pDBTran: pDBTran))
                        {
                            pModel.Amount -= pModel.Tax1;
                            pModel.Tax1 = 0;
                            pModel.Tax1Perc = 0;
                            pModel.TaxLabel = TaxLabels.T.ToString();
                        }
                    }
                }
                #endregion
            }

             // if amount is reduced by levy, then readjust levySplitAmt
            if (SdlCache.Interfaces.ESDDeviceID == 2 && pModel.ProductID > 0)
            {
                // Amount and UnitPrice go back to the caller's values, which drops the RRP and
                // tax-removal changes above, and then each levy amount is deducted. Example:
                // original 100, levies 2 and 3, Quantity 5 give Amount 95 and UnitPrice 19. Tax1
                // and TaxLabel keep their adjusted values.
                pModel.Amount = originalAmount;
                pModel.UnitPrice = originalUnitPrice;
                if (!SdlCache.ListIsNullOrEmpty(pModel.LevyTrans))
                {
                    for (int i = 0; i < pModel.LevyTrans.Count; i++)
                    {
                        pModel.Amount -= pModel.LevyTrans[i].Amount;
                    }
                    pModel.UnitPrice = pModel.Quantity != 0 ? pModel.Amount / pModel.Quantity : pModel.Amount;
                }
            }

                #region Get Revenue

            // ProductID 0 falls through to the lookup branch rather than to None.
            if (pModel.ProductID < 0)
            {
                pModel.ProductTypeType = ProductTypeTypes.None;
            }
            else if (pModel.PosTabID > 0)
            {
                pModel.ProductTypeType = ProductTypeTypes.POS;
            }
            else
            {
                SdhProductTypeModel pt = SdhProductType.GetProductType(SdhProduct.GetProductTypeID(pModel.ProductID));
                if (pt != null)
                {
                    pModel.ProductTypeType = pt.ProductTypeType;
                }
            }

            // CategoryID is kept only for POS lines; all others store -1.
            if (pModel.ProductTypeType != ProductTypeTypes.POS)
                pModel.CategoryID = -1;

            // TerminalID is overwritten with the revenue allocation ID, which later feeds the
            // revenue centre lookup and the levy saves.
            pModel.TerminalID = await getRevenueAllocationID(pModel);

            if (pModel.ProductID > 0)
            {
                pModel.MainCategoryID = SdhProduct.GetProductTypeID(pModel.ProductID);
                pModel.MainSubCategoryID = SdhProduct.GetSubCategoryID(pModel.ProductID);
            }

            #endregion

                #region Save Transaction

            // -1 marks the row as new before the insert data is built.
            pModel.TransactionID = -1;
            pModel.DateCreated = pDateCreated;

                bool isNonAccommodation = SdhProduct.IsNonAccommodation(pModel.ProductID);
                // For products not flagged as non-accommodation, DateEffective is cut to midnight,
                // so the stored value carries no time of day.
                if (pModel.ProductID > 0 && !isNonAccommodation)
                {
                    pModel.DateEffective = new DateTime(pModel.DateEffective.Year, pModel.DateEffective.Month, pModel.DateEffective.Day);
            }

            // The rate type is resolved against OriginalReservationID when the line has a
            // ConfResID, and against the current ReservationID otherwise.
            if (pModel.ConfResID > 0)
            {
                    pModel.RateType = (int)await SdhMonthRates.GetRateType(pModel.DateEffective, pModel.RateNameID, SdhProduct.GetProductTypeID(pModel.ProductID), pModel.OriginalReservationID, pDB: DB, pDBTran: pDBTran);
            }
            else
            {
                    pModel.RateType = (int)await SdhMonthRates.GetRateType(pModel.DateEffective, pModel.RateNameID, SdhProduct.GetProductTypeID(pModel.ProductID), pModel.ReservationID, pDB: DB, pDBTran: pDBTran);
            }

            // Raising Quantity to at least 1 keeps the division below from dividing by zero or
            // flipping sign. Example: Amount 30 with Quantity 0 stores Quantity 1 and UnitPrice
            // 30.
            if (pModel.Quantity <= 0)
            {
                    pModel.Quantity = 1;
                }

                pModel.UnitPrice = pModel.Amount / pModel.Quantity;



                //calcTaxPercentage
                pModel.Tax1Perc = calcTaxPercentage(pModel.Tax1, pModel.Amount);

                //transaction insert
                if (pModel.LevyID > 0 && !pIsQuote)
                {
                    // Levy lines that are not quotes copy both revenue centre IDs from the
                    // transaction that generated them.
                    SdhTransactionModel levyTrans = await SdhTransaction.Load(pModel.LevySource_TransactionID, pDB: DB, pDBTran: pDBTran);
                    pModel.RevenueCentreID = levyTrans.RevenueCentreID;
                    pModel.MainTerminalRevenueCentreID = levyTrans.MainTerminalRevenueCentreID;
                }
                
                // -1 means no revenue centre has been assigned yet. GetTransRevenueCenter fills
                // both IDs, and whatever it leaves, starting from 0, is stored.
                if (pModel.RevenueCentreID == -1)
            {
                    int revenueCentreID = 0;
                    int mainTerminalRevenueCentreID = 0;

                    // Check if revenue centres were allocated
                    GetTransRevenueCenter(pModel.POSTerminalID, pModel.CategoryID, pModel.SubCategoryID, ref revenueCentreID, ref mainTerminalRevenueCentreID, pModel.TerminalID);

                    // Save transaction
                    pModel.RevenueCentreID = revenueCentreID;
                    pModel.MainTerminalRevenueCentreID = mainTerminalRevenueCentreID;
                }

                
            // Built outside the try block, so an exception here is neither logged nor wrapped by
            // this method, and no connection has been opened yet.
            var sqlTransData = await GetTransactionInsertData(pModel, pPaymentID, pIsQuote);

            try
            {
                if (disposeDB)
                {
                    DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""); // uses _DataTransferConnString
                }
                if (disposeDBTran)
                {
                    // A transaction is started only when the caller supplied none; every write
                    // below shares it.
                    pDBTran = await DB.BeginTransaction();
                }

                DB.CreateCommand(sqlTransData.InsertStr, pDBTran);

                foreach (SqlParamaterStruct param in sqlTransData.ParamaterList)
                {
                    DB.AddParameter(param.Name, param.Type, param.Value, System.Data.ParameterDirection.Input);
                }

                // Saved is true only if the insert reported at least one affected row.
                pModel.Saved = (await DB.ExecuteNonQuery() > 0);

                    // Every non-quote save updates folio balances; payment lines that are neither
                    // cancelled nor refunds also get a receipt.
                    if (!pIsQuote)
                    {
                if (!pModel.IsCancelled && !isRefund && pModel.PaymentTypeID > 0)
                {
                    // need to create receipt irrespective if it's a customer or a cashup transaction
                    string comment = "Payment Receipt on Folio " + pModel.ReservationID.ToString();
                    SdhReceiptsModel rec = new SdhReceiptsModel(SdlCache.ActiveVenue.VenueID)
                    {
                        DateCreated = Methods.GetCurrentDate(),
                        Comments = comment,
                        ReceiptID = pModel.ReceiptID,
                        TransactionID = pModel.TransactionID
                    };
                    // On the first save the new receipt ID is written back to this transaction's
                    // row through updateReceiptID; an existing ReceiptID is reused and the row is
                    // not updated again.
                    rec = await SdhReceipts.Save(rec, pUserID, pDB: DB, pDBTran: pDBTran);
                    if (pModel.ReceiptID <= 0)
                    {
                        // first time save
                        pModel.ReceiptID = rec.ReceiptID;

                        await updateReceiptID(rec.ReceiptID, pModel.TransactionID, pModel.Comments, DB: DB, pDBTran: pDBTran);
                    }

                }
                        // Runs for every non-quote save, including non-payment lines and cash
                        // sales whose ReservationID is -1.
                        await UpdateBalances(pModel.ReservationID, pDB: DB, pDBTran: pDBTran);

                }
                // Levy rows are written only when this row was saved. Split edits stamp them with
                // pDateCreated and other saves with the current date, and the returned model
                // replaces pModel.
                if (!pExcludeLevies)
                {
                    if (pModel.Saved)
                    {
                            if (pModel.SaveIsCreateFromEdit)    //Levies are created from the originating transaction in split edits (which contains all the levies)
                            {
                                pModel = await saveLevyTransactions(pModel, pModel.TransactionID, isaCashSale, pIsQuote, pUserID, pModel.TerminalID, pModel.POSTerminalID, pDateCreated, DB: DB, pDBTran: pDBTran);
                            }
                            else
                            {
                                pModel = await saveLevyTransactions(pModel, pModel.TransactionID, isaCashSale, pIsQuote, pUserID, pModel.TerminalID, pModel.POSTerminalID, Methods.GetCurrentDate(), DB: DB, pDBTran: pDBTran);
                            }
                        }

                    }

                pModel.ValueChanged = false;
                pModel.FromSplit = false;

                // A positive RetainedCredit payment on a folio also books a negated product line
                // on the wallet account, which is the model's account or else the venue's. The
                // line links back through RetainedCreditSource_TransactionID. Example: a payment
                // of 50 creates a wallet line of −50.
                if (pModel.Amount > 0 && pModel.ReservationID > 0 && pModel.PaymentTypeID == (int)SpecialPaymentTypeIDs.RetainedCredit)
                {
                    //Top Up Retained Credit
                    int retainedCreditWalletAccountID = (pModel.AccountID > 0) ? pModel.AccountID : SdlCache.ActiveVenue.AccountID;
                    SdhTransactionModel resTran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Product)
                    {
                        Amount = pModel.Amount * -1,
                        AccountID = retainedCreditWalletAccountID,
                        OriginalAccountID = retainedCreditWalletAccountID,
                        ReservationID = -1,
                        PaymentTypeID = pModel.PaymentTypeID,
                        TerminalID = pModel.TerminalID,
                        DateEffective = Methods.GetCurrentDate(),
                        Comments = SdlPaymentType.GetPaymentTypeDescription(pModel.PaymentTypeID) + " - (" + pModel.ReservationID + " - " + await SdhReservation.GetGuestName(pModel.ReservationID, pDB: DB, pDBTran: pDBTran) + ")",
                        RetainedCreditSource_TransactionID = pModel.TransactionID,
                        ConfResID = -1
                    };
                    await SaveResTran(resTran, pUserID, true, pDB: DB, pDBTran: pDBTran);
                }


                // Committed only when this method started the transaction; one supplied by the
                // caller is left for the caller to finish.
                if (disposeDBTran)
                {
                    pDBTran?.Commit();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, an owned transaction with a connection is rolled back,
                // and the error is rethrown with the cause as its inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CoreError, ex: ex);

                if (disposeDBTran)
                {
                    // Rollback
                    if (pDBTran?.Connection != null)
                        pDBTran.Rollback();
                }

                throw new Exception("Error saving transactions", ex);
            }
            finally
            {
                // Owned transaction and connection are disposed on both success and failure.
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }
                if (disposeDB)
                    DB?.Dispose();
            }

            #endregion


            // Fire-and-forget, so the save returns without waiting. After 10 seconds it reloads
            // the reservation on a fresh connection, because DB and pDBTran may be disposed or
            // finished by then, and runs automated correspondence. It skips unsaved rows, refund
            // payment types, split-edit saves and quotes, and errors are only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    if (pModel.Saved && !SdlPaymentType.IsRefund(pModel.PaymentTypeID) && !pModel.SaveIsCreateFromEdit && !pIsQuote)
                    {
                        await Task.Delay(10000);
                        var res = await SdhReservation.Load(pResID: pModel.ReservationID, DB: null, pDBTran: null);
                        AutomateWebCorrespondence.DoAutomatedCorrespondence(AutomatedCorrespondenceType.TransactionSaved, null, res, pModel);
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CoreError, ex: ex,
                        message: "Could not DoAutomatedCorrespondence within transaction save");
                }
            });

            return pModel;
        }

        /// <summary>
        /// Returns the TransactionID of a row whose CreditNote_InvoiceID equals pInvoiceID. It
        /// returns -1 when no row is read or when any exception occurs, since the empty catch
        /// swallows every error. It uses its own connection, and the NOLOCK hint lets it read
        /// uncommitted rows.
        /// </summary>
        public static async Task<int> GetInvoiceCreditNoteTransactionID(int pInvoiceID)
        {
            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE CreditNote_InvoiceID = " + pInvoiceID.ToString());
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // Only the first row is read; if several rows match, which one comes back
                        // depends on the order the database returns them in.
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch { }

            return -1;
        }
    }
}
