/*
 * Sets the terminal number a transaction is posted under, builds and saves the levy transactions
 * that go with a charge, and moves a group reservation's transactions between the group master and
 * its member reservations. GenerateLevyTrans splits a gross amount into a net charge, its tax and
 * a list of levy models that are not yet saved. saveLevyTransactions then links those levies to
 * the saved source transaction, saves them, and totals AmountInclLevies on the source model.
 * ChangeGroupAllocation first updates the group reservation itself, then transfers, cancels or
 * returns each qualifying transaction, and finally rechecks commissions on the member
 * reservations.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using BelraBex.ESD.Malawi;

namespace BelraBex
{
    public partial class SdhTransaction
    {

        /// <summary>
        /// Picks the terminal number for pModel from the active POS revenue centres, writes it into
        /// pModel.TerminalID and returns that same value. If there are no active centres, or no
        /// branch below matches, the TerminalID passed in is returned unchanged.
        /// </summary>
        private static async Task<string> getRevenueAllocationID(SdhTransactionModel pModel)
        {
            List<PosRevenueStruct> centres = new List<PosRevenueStruct>();
            DataSet dataSet = new DataSet();

            // Only active centres are loaded. The column order here must match the positional
            // reads in the loop below.
            string sql = "SELECT POSRevenueID,Name,IsActive,Accomodation,Conference,POS FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);

            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(sql);

                using (DbDataAdapter adapter = await DB.CreateAdapter())
                {
                    adapter.Fill(dataSet);

                }
            }



            DataTable dataTable = new DataTable();
            if (dataSet != null && dataSet.Tables != null)
            {
                // The adapter fills a single result set, so the first table holds the centre rows.
                dataTable = dataSet.Tables[0];
            }
            if (dataTable.Rows != null)
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    // Columns are read by position: 0 ID, 1 name, 2 active flag, then the
                    // accommodation, conference and POS flags.
                    centres.Add(new PosRevenueStruct() { PosRevenueID = Convert.ToInt32(dr[0]), Name = Convert.ToString(dr[1]), IsActive = Convert.ToBoolean(dr[2]), Accomodation = Convert.ToBoolean(dr[3]), Conference = Convert.ToBoolean(dr[4]), POS = Convert.ToBoolean(dr[5]) });
                }
            }

            if (centres.Count > 0)
            {

                // A POS tab that already has a terminal is resolved through the revenue centre
                // recorded for this transaction rather than through the terminal it arrived with.
                if (pModel.PosTabID > 0 && !string.IsNullOrEmpty(pModel.TerminalID))
                {
                    int revID = await GetPosRevenueID(pModel.TransactionID);


                    var rev = centres.FirstOrDefault(C => C.PosRevenueID == revID);
                    // When no loaded centre has the looked-up ID, the ID check fails and
                    // TerminalID stays as it was.
                    if (rev.PosRevenueID > 0)
                    {
                        // A centre serving both accommodation and conference splits on the
                        // conference reservation: T201 when ConfResID is set, T101 otherwise. A
                        // centre lacking either flag is posted as T301.
                        if (rev.Accomodation && rev.Conference)
                        {
                            if (pModel.ConfResID > 0)
                            {
                                pModel.TerminalID = DefaultTerminalNo.T201.ToString();
                            }
                            else
                            {
                                pModel.TerminalID = DefaultTerminalNo.T101.ToString();
                            }
                        }
                        else
                        {
                            pModel.TerminalID = DefaultTerminalNo.T301.ToString();
                        }
                    }


                }
                else if (pModel.TerminalID == DefaultTerminalNo.T101.ToString())
                {
                    // T101 and T201 are checked against the centre with ID 1, not against the
                    // transaction's own centre. If that centre has neither the accommodation nor
                    // the conference flag, T101 stays unchanged.
                    var rev = centres.FirstOrDefault(C => C.PosRevenueID == 1);
                    if (rev.Accomodation)
                    {
                        pModel.TerminalID = DefaultTerminalNo.T101.ToString();
                    }
                    else if (rev.Conference)
                    {
                        if (pModel.ConfResID > 0)
                        {
                            pModel.TerminalID = DefaultTerminalNo.T201.ToString();
                        }
                        else
                        {
                            pModel.TerminalID = DefaultTerminalNo.T101.ToString();
                        }
                    }
                }
                else if (pModel.TerminalID == DefaultTerminalNo.T201.ToString())
                {
                    var rev = centres.FirstOrDefault(C => C.PosRevenueID == 1);
                    if (rev.Accomodation)
                    {
                        // For T201 at an accommodation centre, a product type result of 0 moves
                        // the transaction back to T101. Any other result keeps T201.
                        int prodTypeID = await getProductTypeTypeID(pModel);
                        if (prodTypeID == 0)
                        {
                            pModel.TerminalID = DefaultTerminalNo.T101.ToString();
                        }
                        else
                        {
                            pModel.TerminalID = DefaultTerminalNo.T201.ToString();
                        }
                    }
                    else
                    {
                        pModel.TerminalID = DefaultTerminalNo.T201.ToString();
                    }
                }
                else if (pModel.PosTabID > 0)
                {
                    // This branch is reached only when TerminalID is null or empty, because a POS
                    // tab with a terminal was handled by the first branch. Such tabs go to T301.
                    pModel.TerminalID = DefaultTerminalNo.T301.ToString();
                }
                else if (string.IsNullOrEmpty(pModel.TerminalID))
                {
                    // A non-POS transaction with no terminal defaults to T101. Any other terminal
                    // value with no POS tab is kept.
                    pModel.TerminalID = DefaultTerminalNo.T101.ToString();
                }
            }

            return pModel.TerminalID;
        }
        /// <summary>
        /// Saves each levy in pModel.LevyTrans against the saved source transaction, either as a
        /// quote or as a normal transaction, and replaces each list entry with the model the save
        /// returns. Does nothing unless there are levies and pSourceTransactionID is positive, so
        /// it must run after the source transaction has its ID.
        /// </summary>
        private static async Task<SdhTransactionModel> saveLevyTransactions(SdhTransactionModel pModel, int pSourceTransactionID, bool pIsCashSale, bool pIsQuote, int pActiveUserID, string pTerminalID, string pPosTerminalID, DateTime pDateCreated, DatabaseHandlers.DatabaseInterface.IDatabase DB = null, DbTransaction pDBTran = null)
        {


            if (pModel.LevyTrans != null && pModel.LevyTrans.Count > 0 && pSourceTransactionID > 0)
            {
                // AmountInclLevies is reset to the base amount before it is summed, so calling
                // this again does not count the levies twice.
                pModel.AmountInclLevies = pModel.Amount;

                for (int i = 0; i < pModel.LevyTrans.Count; i++)
                {
                    // Each levy is stamped with its source ID and terminals before saving, so the
                    // saved rows carry the link back to the charge.
                    pModel.LevyTrans[i].LevySource_TransactionID = pSourceTransactionID;
                    pModel.LevyTrans[i].TerminalID = pTerminalID;
                    pModel.LevyTrans[i].POSTerminalID = pPosTerminalID;
                    if (pIsQuote)
                    {

                        // Quotes go through InsertQuote, which uses the levy's own account and
                        // reservation. All other levies go through doSave as cash sales or not,
                        // following pIsCashSale, with the shared DB and transaction passed on when
                        // supplied.
                        pModel.LevyTrans[i] = await InsertQuote(pModel.LevyTrans[i], pDateCreated, pModel.LevyTrans[i].AccountID, pModel.LevyTrans[i].ReservationID, pActiveUserID, DB, pDBTran);
                    }
                    else
                    {
                        pModel.LevyTrans[i] = await doSave(pModel.LevyTrans[i], pDateCreated, pModel.LevyTrans[i].AccountID, pModel.LevyTrans[i].ReservationID, pModel.LevyTrans[i].OriginalReservationID, -1, -1, pIsCashSale, false, false, false, pActiveUserID, true, false, DB, pDBTran);
                    }
                    // The amount added comes from the saved model, so any change the save makes to
                    // Amount is reflected in the total.
                    if (pModel.LevyTrans[i].LevyRateType != (int)LevyRateTypes.DepartureLevy)
                    { // exclude departure levy due to transfer amount
                        pModel.AmountInclLevies += pModel.LevyTrans[i].Amount;
                    }
                }
            }

            return pModel;
        }


        /// <summary>
        /// Returns the ContactID of the reservation the given transaction was transferred from.
        /// Returns -1 when no row is found or when any exception occurs, because errors are
        /// swallowed.
        /// </summary>
        public static async Task<int> GetMainContactID(int pTransactionID)
        {
            // The subquery follows TransferedFrom_ReservationID on the transaction. If that column
            // is NULL, no reservation matches and the result is -1.
            string sql = "SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = (SELECT T.TransferedFrom_ReservationID FROM SdTransactions T WITH (NOLOCK) WHERE T.TransactionID = " + pTransactionID.ToString() + ")";

            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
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


        /// <summary>
        /// Splits a gross charge into levy transactions and the remaining net amount. pAmount and
        /// pTaxAmount are outputs, and the method returns the unsaved levy models, or null when
        /// there are none. It blocks on its async helpers with .Result. Any exception is logged and
        /// rethrown wrapped in a generic Exception.
        /// </summary>
        public static List<SdhTransactionModel> GenerateLevyTrans(SdhTransactionModel pTran, ref decimal pAmount, ref decimal pTaxAmount, int pCategoryID, bool pIsMainCategory, Dictionary<string, BuyerInvoiceType> pBuyerInvoiceTypeCache = null)
        {
            try
            {
                // A negative incoming amount returns null straight away and leaves both ref values
                // untouched.
                if (pAmount < 0) { return null; }

                // A fresh cache is created when none is passed in, so a caller that loops over
                // many transactions should pass one cache in to reuse resolved buyer types.
                if (pBuyerInvoiceTypeCache == null) { pBuyerInvoiceTypeCache = new Dictionary<string, BuyerInvoiceType>(); }

                BuyerInvoiceType resolvedType = MalawiESD.ResolveBuyerInvoiceTypeCached(pBuyerInvoiceTypeCache, pTran.AccountID, pTran.ContactID, pTran.ReservationID, pTran.PosTabID).Result;

                // When the buyer type suppresses levies, no levy models are built, and the outputs
                // are set to the stored gross amount and stored tax, using the same choice as
                // below.
                if (MalawiESD.ShouldSuppressLevies(resolvedType))
                {
                    // An edited value (ValueChanged) uses Amount. Otherwise the stored
                    // AmountInclLevies is preferred, unless it is zero.
                    pAmount = pTran.ValueChanged ? pTran.Amount : (pTran.AmountInclLevies != 0 ? pTran.AmountInclLevies : pTran.Amount);
                    pTaxAmount = pTran.Tax1;
                    return null;
                }
                pTaxAmount = pTran.Tax1;
                // The transaction's own tax percentage is kept here for the final net tax
                // calculation, whatever the levy loop does to the amounts.
                decimal taxPerc = (decimal)pTran.Tax1Perc;

                if (pTran.ValueChanged)
                {
                    pAmount = pTran.Amount;
                }
                else
                {
                    pAmount = (pTran.AmountInclLevies != 0) ? pTran.AmountInclLevies : pTran.Amount;
                }

                // A missing product returns null after pAmount and pTaxAmount have already been
                // set to the gross values.
                SdhProductModel product = SdhProduct.GetProduct(pTran.ProductID);
                if (product == null) { return null; }
                // A positive pCategoryID overrides the product's own type when taxes are looked
                // up.
                int catID = (pCategoryID > 0) ? pCategoryID : product.ProductTypeID;
                List<SdhTransactionModel> rtrans = new List<SdhTransactionModel>();

                // Levies come from the rate name when one is set, otherwise from the package. With
                // neither, lvInfo is null and the method returns null with the gross values in the
                // outputs.
                List<RateLevyInfo> lvInfo = (pTran.RateNameID > 0) ? SdhLevies.GetLevies(pTran.RateNameID).Result : ((pTran.PackageID > 0) ? SdhLevies.GetLevies(pTran.PackageID, null, null).Result : null);
                decimal lvAmt = 0;
                bool levyTaxUsed;

                if (lvInfo != null)
                {
                    if (lvInfo.Count > 0)
                    {
                        List<TaxInfo> taxInfo = SdhTaxes.GetTaxInfos(catID, pTran.ReservationID, pIsMainCategory).Result;
                        bool tmpUsedTax = false;
                        // amt is the working base for percentage levies in this first pass. It is
                        // lowered once by the included tax, and pAmount is reduced separately as
                        // each levy is taken off.
                        decimal amt = pAmount;
                        decimal lvTaxAmt = 0;
                        decimal lvLvlAmt = 0;
                        bool firstTaxApplied = false;
                        for (int j = 0; j < lvInfo.Count; j++)
                        {
                            // Levies marked for accommodation only are skipped for
                            // non-accommodation products, in both passes.
                            if (SdhProductType.IsTypeNonAccommodation(product.ProductTypeID) && lvInfo[j].mLevyInfo.mAccomOnly)
                            {
                                continue;
                            }
                            if (lvInfo[j].mLevyInfo.mIsActive)
                            {
                                switch (lvInfo[j].mLevyRateType)
                                {
                                    case (int)LevyRateTypes.Levy:
                                        // Plain levies are only summed here, as a signal for the
                                        // second pass. They are worked out later from the amount
                                        // left after the other levy types.
                                        lvLvlAmt += (decimal)lvInfo[j].mLevyInfo.mAmount;
                                        break;
                                    case (int)LevyRateTypes.TaxIncluded:
                                        // The included tax is taken off only once, at the first
                                        // active TaxIncluded levy.
                                        if (!tmpUsedTax)
                                        {
                                            tmpUsedTax = true;
                                            decimal tx = (decimal)pTran.Tax1Perc;
                                            decimal srvchgPerc = 0;
                                            // When the transaction has no tax percentage, the
                                            // first active tax for the category is used instead.
                                            if (SdlCache.IsZero(tx) && taxInfo != null && taxInfo.Count > 0)
                                            {
                                                if (taxInfo[0].mIsActive)
                                                {
                                                    tx = SdhTaxes.GetTaxPercentage(taxInfo[0].mTaxID, pTran.RateNameID);
                                                }
                                            }

                                            if (lvInfo[j].mLevyInfo.mAmountType == LevyAmountTypes.Percentage)
                                            {
                                                // For a percentage TaxIncluded levy, the percentages
                                                // of every levy in the list are added to the tax
                                                // rate, whatever their type or active flag.
                                                // firstTaxApplied becomes true if any levy's first
                                                // tax is active.
                                                for (int k = 0; k < lvInfo.Count; k++)
                                                {
                                                    srvchgPerc += (decimal)lvInfo[k].mLevyInfo.mAmount;
                                                    if (!firstTaxApplied)
                                                    {
                                                        if (lvInfo[k].mTaxes != null && lvInfo[k].mTaxes.Count > 0)
                                                        {
                                                            if (lvInfo[k].mTaxes[0].mIsActive)
                                                            {
                                                                firstTaxApplied = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            if (firstTaxApplied)
                                            {
                                                lvTaxAmt = CalcTax(amt, tx + srvchgPerc);
                                            }
                                            else
                                            {
                                                lvTaxAmt = CalcTax(amt, tx + srvchgPerc);
                                            }
                                            // Later percentage levies in this pass are worked out
                                            // on the base after the included tax has been removed.
                                            amt -= lvTaxAmt;
                                        }
                                        break;

                                    case (int)LevyRateTypes.DepartureLevy:
                                        break;
                                }

                                // Every active levy type except a plain Levy is turned into a
                                // transaction in this pass, including TaxIncluded and
                                // DepartureLevy.
                                if (lvInfo[j].mLevyRateType != (int)LevyRateTypes.Levy)
                                {
                                    if (lvInfo[j].mLevyInfo.mAmountType == LevyAmountTypes.Percentage)
                                    {
                                        // Example: amt 1150 and a 10% levy give lvAmt = 1150 / 100
                                        // × 10 = 115.
                                        lvAmt = (amt / 100) * (decimal)lvInfo[j].mLevyInfo.mAmount;
                                    }
                                    else
                                    {
                                        // The duplicate check looks for an uncancelled levy on the
                                        // same transferred-from reservation, date and guest
                                        // counts. It matches on ContactID when there is no account
                                        // and on AccountID otherwise.
                                        string nonLongStayFilter = ((pTran.AccountID <= 0) ? " AND ContactID=" + pTran.ContactID.ToString() : " AND AccountID=" + pTran.AccountID.ToString());
                                        if (!pTran.FromSplit && (pTran.OriginalReservationID > 0 && SdhProduct.IsAccommodation(pTran.ProductID)) && DBUtils.Exists("SdTransactions", pTran.DateEffective, " WHERE Adults=" + pTran.Adults.ToString() + " AND Child1=" + pTran.Child1.ToString() + " AND Child2=" + pTran.Child2.ToString() + " AND Child3=" + pTran.Child3.ToString() + " AND LevyID IS NOT NULL AND Cancel_TransactionID IS NULL AND TransferedFrom_ReservationID=" + pTran.OriginalReservationID + " AND DateEffective=@DateEff" + nonLongStayFilter, "@DateEff").Result)
                                        {
                                            lvAmt = decimal.MinusOne; //so that this levy does not get applied to the same transaction more than once for the same day - only consider levy for the first day
                                        }
                                        else
                                        {
                                            lvAmt = (decimal)lvInfo[j].mLevyInfo.mAmount;
                                        }
                                    }
                                    // A lvAmt of -1 marks a fixed levy already charged for that
                                    // day, so no transaction is created and pAmount is not
                                    // reduced.
                                    if (lvAmt >= 0)
                                    {
                                        if (lvInfo[j].mLevyRateType != (int)LevyRateTypes.DepartureLevy)
                                        {
                                            pAmount = pAmount - lvAmt;
                                        }
                                        // The levy copies the reservation, account, rate and POS
                                        // context of the charge. ProductID -1 marks it as having
                                        // no product.
                                        SdhTransactionModel levyTrans = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID)
                                        {
                                            LevyRateType = lvInfo[j].mLevyRateType,
                                            ProductID = -1,
                                            Amount = lvAmt,
                                            DateEffective = pTran.DateEffective,
                                            LevyID = lvInfo[j].mLevyInfo.mLevyID,
                                            Comments = lvInfo[j].mLevyInfo.mDescription + " (" + product.Name + ")",
                                            Quantity = 1,
                                            ReservationID = pTran.ReservationID,
                                            ContactID = pTran.ContactID,
                                            AccountID = pTran.AccountID,
                                            OriginalAccountID = pTran.OriginalAccountID,
                                            OriginalReservationID = pTran.OriginalReservationID,
                                            RateNameID = pTran.RateNameID,
                                            PackageID = pTran.PackageID,
                                            ConfResID = pTran.ConfResID,
                                            UserID = pTran.UserID,
                                            VenueID = pTran.VenueID,
                                            Room_ProductID = pTran.Room_ProductID,
                                            PosTabID = pTran.PosTabID,
                                            IsPOSPrinted = pTran.IsPOSPrinted,
                                            IsCashSale = pTran.IsCashSale,
                                            POSTerminalID = pTran.POSTerminalID
                                        };
                                        if (lvInfo[j].mTaxes != null && lvInfo[j].mTaxes.Count > 0)
                                        {
                                            if (lvInfo[j].mTaxes[0].mIsActive)
                                            {
                                                levyTrans.Tax1ID = lvInfo[j].mTaxes[0].mTaxID;
                                                // When a levy tax was detected above, the tax is
                                                // added on top of the levy amount and also taken out
                                                // of pAmount. Example: levy 100 at 16.5% gives Tax1
                                                // 16.5, Amount 116.5 and pAmount reduced by a
                                                // further 16.5.
                                                if (firstTaxApplied)
                                                {
                                                    levyTrans.Tax1 = levyTrans.Amount * (decimal)((lvInfo[j].mTaxes[0].mPercentage / 100.0));
                                                    levyTrans.Amount += levyTrans.Tax1;
                                                    levyTrans.Tax1Perc = lvInfo[j].mTaxes[0].mPercentage;
                                                    levyTrans.IsLongStay = false;
                                                    pAmount = pAmount - levyTrans.Tax1;
                                                }
                                                else
                                                {
                                                    // Otherwise the tax is worked out from the tax ID
                                                    // and rate name. Amount is not increased, and
                                                    // IsLongStay takes the flag that CalcTax returns.
                                                    string labl = levyTrans.TaxLabel;
                                                    levyTrans.Tax1 = CalcTax(lvAmt, lvInfo[j].mTaxes[0].mTaxID, pTran.RateNameID, out levyTaxUsed, ref labl, levyTrans.Quantity);
                                                    levyTrans.TaxLabel = labl;
                                                    levyTrans.Tax1Perc = lvInfo[j].mTaxes[0].mPercentage;
                                                    levyTrans.IsLongStay = levyTaxUsed;
                                                }
                                            }
                                        }
                                        rtrans.Add(levyTrans);
                                    }
                                }
                            }
                        }


                        // The second pass runs only when an active plain levy was found. Its
                        // percentage base is pAmount after every first-pass levy has been taken
                        // off.
                        if (lvLvlAmt > 0)
                        {
                            amt = pAmount;
                            for (int j = 0; j < lvInfo.Count; j++)
                            {
                                if (SdhProductType.IsTypeNonAccommodation(product.ProductTypeID) && lvInfo[j].mLevyInfo.mAccomOnly)
                                {
                                    continue;
                                }
                                if (lvInfo[j].mLevyInfo.mIsActive)
                                {
                                    // Only plain levies are handled here, with the same
                                    // fixed-amount duplicate check as the first pass. Their tax is
                                    // always worked out through the tax ID.
                                    if (lvInfo[j].mLevyRateType == (int)LevyRateTypes.Levy)
                                    {
                                        if (lvInfo[j].mLevyInfo.mAmountType == LevyAmountTypes.Percentage)
                                        {
                                            lvAmt = (amt / 100) * (decimal)lvInfo[j].mLevyInfo.mAmount;
                                        }
                                        else
                                        {
                                            string nonLongStayFilter = ((pTran.AccountID <= 0) ? " AND ContactID=" + pTran.ContactID.ToString() : " AND AccountID=" + pTran.AccountID.ToString());
                                            if (!pTran.FromSplit && (pTran.OriginalReservationID > 0 && SdhProduct.IsAccommodation(pTran.ProductID)) && DBUtils.Exists("SdTransactions", pTran.DateEffective, " WHERE Adults=" + pTran.Adults.ToString() + " AND Child1=" + pTran.Child1.ToString() + " AND Child2=" + pTran.Child2.ToString() + " AND Child3=" + pTran.Child3.ToString() + " AND LevyID IS NOT NULL AND Cancel_TransactionID IS NULL AND TransferedFrom_ReservationID=" + pTran.OriginalReservationID + " AND DateEffective=@DateEff" + nonLongStayFilter, "@DateEff").Result)
                                            {
                                                lvAmt = decimal.MinusOne; //so that this levy does not get applied to the same transaction more than once for the same day - only consider levy for the first day
                                            }
                                            else
                                            {
                                                lvAmt = (decimal)lvInfo[j].mLevyInfo.mAmount;
                                            }
                                        }
                                        if (lvAmt >= 0)
                                        {
                                            if (lvInfo[j].mLevyRateType != (int)LevyRateTypes.DepartureLevy)
                                            {
                                                pAmount = pAmount - lvAmt;
                                            }
                                            SdhTransactionModel levyTrans = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID) { LevyRateType = lvInfo[j].mLevyRateType, ProductID = -1, Amount = lvAmt, DateEffective = pTran.DateEffective, LevyID = lvInfo[j].mLevyInfo.mLevyID, Comments = lvInfo[j].mLevyInfo.mDescription + " (" + product.Name + ")", Quantity = 1, ReservationID = pTran.ReservationID, ContactID = pTran.ContactID, AccountID = pTran.AccountID, OriginalAccountID = pTran.OriginalAccountID, OriginalReservationID = pTran.OriginalReservationID, RateNameID = pTran.RateNameID, PackageID = pTran.PackageID, ConfResID = pTran.ConfResID, UserID = pTran.UserID, VenueID = pTran.VenueID, Room_ProductID = pTran.Room_ProductID, PosTabID = pTran.PosTabID, IsPOSPrinted = pTran.IsPOSPrinted, IsCashSale = pTran.IsCashSale, POSTerminalID = pTran.POSTerminalID };
                                            if (lvInfo[j].mTaxes != null && lvInfo[j].mTaxes.Count > 0)
                                            {
                                                if (lvInfo[j].mTaxes[0].mIsActive)
                                                {
                                                    string labl = levyTrans.TaxLabel;
                                                    levyTrans.Tax1ID = lvInfo[j].mTaxes[0].mTaxID;
                                                    levyTrans.Tax1 = CalcTax(lvAmt, lvInfo[j].mTaxes[0].mTaxID, pTran.RateNameID, out levyTaxUsed, ref labl, levyTrans.Quantity);
                                                    levyTrans.Tax1Perc = lvInfo[j].mTaxes[0].mPercentage;
                                                    levyTrans.IsLongStay = levyTaxUsed;
                                                    levyTrans.TaxLabel = labl;
                                                }
                                            }
                                            rtrans.Add(levyTrans);
                                        }
                                    }
                                }
                            }
                        }

                        // The net tax is recalculated on the final pAmount, using the
                        // transaction's own percentage saved before the loops.
                        pTaxAmount = CalcTax(pAmount, taxPerc);

                        if (rtrans.Count > 0)
                        {
                            List<SdhTransactionModel> ret = new List<SdhTransactionModel>();
                            for (int j = 0; j < rtrans.Count; j++)
                            {
                                ret.Add(rtrans[j]);
                            }
                            // A net amount pushed below zero by the levies is clamped, setting
                            // both the amount and its tax to 0.
                            if (pAmount < 0) { pAmount = pTaxAmount = 0; }
                            return ret;
                        }
                    }
                    // Reached when the levy list is empty or no levy transaction was produced. The
                    // same clamp applies, and the method returns null.
                    if (pAmount < 0) { pAmount = pTaxAmount = 0; }
                }
            }
            catch (Exception ex)
            {
                // The error is logged for the active venue before being rethrown with the original
                // as its inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw new Exception("Error generating levy transactions", ex);
            }

            return null;
        }



        #region Change Group Allocation

        /// <summary>
        /// Loads the group reservation's transactions with GetResGroupTrans(pGroupResID, true,
        /// false) and passes them to the list overload.
        /// </summary>
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, int pActiveUserID)
        {
            var transList = await GetResGroupTrans(pGroupResID, true, false);
            await ChangeGroupAllocation(pGroupResID, pChargeMaster, transList, pActiveUserID);
        }


        /// <summary>
        /// Switches a group between charging the master reservation and charging member
        /// reservations. Each eligible transaction is then moved to the group, or back to its
        /// original reservation. A group ID of zero or less does nothing.
        /// </summary>
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, List<SdhTransactionModel> pTransList, int pActiveUserID)
        {
            if (pGroupResID <= 0) { return; }

            // The group reservation's own setting is changed before any transaction is moved.
            await SdhGroupReservation.ChangeGroupAllocation(pGroupResID, pChargeMaster);

            var tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID);

            if (pTransList != null)
            {
                // saveChannelComms stays null until the first expense type 2 transaction is seen
                // while charging the master. After that, the single result is reused for every
                // later one.
                bool? saveChannelComms = null;
                foreach (var TInfo in pTransList)
                {
                    if ((saveChannelComms == null) && pChargeMaster && (TInfo.ExpenseTypeID > 0) && (TInfo.ExpenseTypeID == 2))
                    {
                        var isSaveChannelComms = await SaveChannelComms(TInfo);

                        saveChannelComms = isSaveChannelComms;
                    }
                    // A levy counts as accommodation-related when its source transaction, found in
                    // the same list, has a product that is not non-accommodation.
                    bool tmpYesIsLevyNotGeneratedFromExpenseSource = false;
                    if (TInfo.LevyID > 0)
                    {
                        foreach (var tfTran in pTransList)
                        {
                            if (TInfo.LevySource_TransactionID == tfTran.TransactionID)
                            {
                                // The search stops at the first source match. A source with no
                                // product or a non-accommodation product leaves the flag false.
                                if (tfTran.ProductID <= 0 || SdhProduct.IsNonAccommodation(tfTran.ProductID)) { break; }
                                tmpYesIsLevyNotGeneratedFromExpenseSource = true;
                                break;
                            }
                        }
                    }
                    // Only accommodation-related levies, package items, expense type 2 items and
                    // accommodation products are moved. Everything else stays where it is.
                    if (tmpYesIsLevyNotGeneratedFromExpenseSource || TInfo.PackageID > 0 || (((TInfo.ExpenseTypeID > 0 && 2 == TInfo.ExpenseTypeID) || (TInfo.ProductID > 0 && !SdhProduct.IsNonAccommodation(TInfo.ProductID)))))
                    {
                        // A BPay refund whose loaded transaction has a positive BPayRefundID is
                        // skipped.
                        if (TInfo.PaymentTypeID > 0 && TInfo.PaymentTypeID == (int)PaymentTypes.BPayRefund)
                        {
                            //check if a BPay refund transaction has the Transaction ID as ID.
                            SdhTransactionModel bPayRefundTran = await Load(TInfo.TransactionID);
                            if (bPayRefundTran.BPayRefundID > 0)
                            { continue; }
                        }
                        // Invoice income, already invoiced, tip-paid and exported transactions are
                        // left in place.
                        if (TInfo.PaymentTypeID != (int)PaymentTypes.InvoiceIncome && !IsInvoiced(TInfo.TransactionID) && !TInfo.TipPaid)
                        {
                            if (await IsExported(TInfo.TransactionID) == false)
                            {
                                if (pChargeMaster)
                                {
                                    if ((TInfo.ExpenseTypeID > 0) && (TInfo.ExpenseTypeID == 2))
                                    {
                                        // When charging the master and channel commission is not
                                        // saved, expense type 2 transactions are cancelled instead
                                        // of transferred.
                                        if (!saveChannelComms.HasValue || !saveChannelComms.Value)
                                        {
                                            await CancelTransaction(TInfo, "Group allocation changed", pActiveUserID);
                                            continue;
                                        }
                                    }
                                    // Transactions already on the group reservation are not
                                    // transferred again.
                                    if (TInfo.ReservationID != pGroupResID)
                                    {
                                        await TransferTrans(TInfo.TransactionID, pGroupResID, pActiveUserID);
                                    }
                                }
                                else if (TInfo.OriginalReservationID > 0 && TInfo.OriginalReservationID != pGroupResID)
                                {
                                    // When charges go back to members, each transaction returns to
                                    // its original reservation, if it has one that differs from
                                    // the group.
                                    await TransferTrans(TInfo.TransactionID, TInfo.OriginalReservationID, pActiveUserID);
                                }
                            }
                        }
                    }
                }

                // When charging the master, the filter excludes every ID, so commissions are
                // rechecked only after charges return to members.
                var resIDs = pTransList.Select(T => T.OriginalReservationID).Where(ID => !pChargeMaster && !(ID == pGroupResID)).Distinct().ToList();
                foreach (var resID in resIDs)
                {
                    // Commission is rechecked once for each distinct original reservation other
                    // than the group.
                    await SdhCommission.CheckCommissionForReservation(resID, pActiveUserID);
                }
            }
        }

        #endregion

    }
}
