/*
 * Turns a reservation's or quote's transactions into invoice display lines. The constructor loads
 * the transactions, and when the venue's invoice setup asks for any summary it first builds
 * package lines and then non-package accommodation lines. Every transaction still left becomes a
 * line of its own, with its levies attached, and the lines are then sorted. The state they share
 * is mTransactions: alreadyPacked keeps a transaction out of a second line, so the order of the
 * summary passes decides which line takes a transaction. The protected helpers search the lead
 * transactions of the lines and are there for derived classes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Lays out the transactions of a reservation or quote as invoice display lines.
    /// </summary>
    public class SdhTransactionLayout
    {
        #region Fields

        /// <summary>
        /// In each line, mTransacts starts with the lead transaction, then the rest of its group
        /// and its levies; lineExists and transactionExist look only at the lead.
        /// </summary>
        protected List<sTransDispInfo> mTransactions;
        /// <summary>
        /// Only TRANSVIEW_ALL_SUMMARY turns on the summary passes.
        /// </summary>
        protected int mTransView;
        /// <summary>
        /// The public constructor sets this to true; the protected constructor leaves it false.
        /// </summary>
        protected bool mDoSort;

        #endregion

        #region Construction

        /// <summary>
        /// Leaves mTransactions null, which is why the helpers check it for null before use.
        /// </summary>
        protected SdhTransactionLayout()
        {
        }

        /// <summary>
        /// Lays out the transactions of reservation pResID, or of quote pQuoteID when pIsQuote.
        /// </summary>
        public SdhTransactionLayout(int pResID, int pQuoteID, bool pIsQuote)
        {
            // Waits for the asynchronous load to finish; a quote is loaded by pQuoteID alone and
            // pResID is ignored.
            List<SdhTransactionModel> lTrans = (pIsQuote ? SdhTransaction.LoadTransactions("", pQuoteID) : SdhTransaction.GetSingleResTrans(pResID)).GetAwaiter().GetResult();
            ConfInvoiceSetupClass lSetup = SdlCache.ActiveVenue?.ConfInvoiceSetup;
            // Any positive summarise-by setting, or POS summarising, turns on all summaries; a
            // venue without a setup gets none.
            mTransView = lSetup != null && (lSetup.AccomSummariseBy > 0 || lSetup.NonAccomSummariseBy > 0 || lSetup.PayExpSummariseBy > 0 || lSetup.SummarisePOSTrans)
                ? TransactionViewConsts.TRANSVIEW_ALL_SUMMARY : TransactionViewConsts.TRANSVIEW_NO_SUMMARY;
            mDoSort = true;
            mTransactions = new List<sTransDispInfo>();
            if (mTransView == TransactionViewConsts.TRANSVIEW_ALL_SUMMARY)
            {
                // Packages go first, so their transactions are taken before the accommodation
                // pass; passing true groups a package over all its days.
                doInvoiceSetupSummaryPackages(lTrans, true, pIsQuote);
                // Passing false takes only nights outside packages.
                doInvoiceSetupSummaryAccom(lTrans, false, pIsQuote);
            }
            // What no summary took: a line each, a levy on the line of what it was levied on.
            foreach (SdhTransactionModel lTran in lTrans)
            {
                // Levies whose source transaction was loaded join that source's line below; a levy
                // whose source is missing gets a line of its own.
                if (alreadyPacked(lTran.TransactionID) || (lTran.LevySource_TransactionID > 0 && lTrans.Exists(T => T.TransactionID == lTran.LevySource_TransactionID))) continue;
                List<SdhTransactionModel> lLine = new List<SdhTransactionModel> { lTran };
                lLine.AddRange(lTrans.FindAll(T => T.LevySource_TransactionID == lTran.TransactionID));
                packDispInfo(out sTransDispInfo lInfo, lTran, lLine);
                mTransactions.Add(lInfo);
            }
            // The sorter receives the field by ref, so it may replace the list.
            if (mDoSort) new SdhTransactionLayoutSorter().DoSorting(ref mTransactions);
        }

        #endregion

        /// <summary>
        /// The display lines.
        /// </summary>
        public List<sTransDispInfo> Transactions
        {
            // Returns the list itself, so changes a caller makes show here.
            get { return mTransactions; }
        }

        #region Helpers

        protected void packDispInfo(out sTransDispInfo pTransDispInfo, SdhTransactionModel pTrans, List<SdhTransactionModel> pTransacts, bool pIsPackage = false, decimal pLevies = 0, decimal pTaxes = 0)
        {
            // The line keeps pTransacts as given, so later changes to that list show in the line;
            // a null or empty list gives a line of pTrans alone.
            pTransDispInfo = new sTransDispInfo { mTransacts = pTransacts != null && pTransacts.Count > 0 ? pTransacts : new List<SdhTransactionModel> { pTrans } };
        }

        protected bool alreadyPacked(int pTransactionID)
        {
            // Searches every transaction of every line, not only the lead one.
            return mTransactions != null && mTransactions.Exists(L => L.mTransacts != null && L.mTransacts.Exists(T => T.TransactionID == pTransactionID));
        }

        protected bool transactionExist(int pTransactionID)
        {
            // Whether a line starts with the transaction.
            return mTransactions != null && mTransactions.Exists(L => L.mTransacts != null && L.mTransacts.Count > 0 && L.mTransacts[0].TransactionID == pTransactionID);
        }

        protected bool isPosTransaction(SdhTransactionModel pTrans)
        {
            return pTrans.PosTabID > 0 || pTrans.ProductTypeType == ProductTypeTypes.POS;
        }

        protected bool matchingPOSTrans(SdhTransactionModel pTrans, SdhTransactionModel pStartTrans)
        {
            // A POS transaction that has no tab has PosTabID 0, so it matches any other such
            // transaction with the same account and contact.
            return isPosTransaction(pTrans) && pTrans.PosTabID == pStartTrans.PosTabID && pTrans.AccountID == pStartTrans.AccountID && pTrans.ContactID == pStartTrans.ContactID;
        }

        protected bool checkReservationID(SdhTransactionModel pTrans, int pReservationID)
        {
            // An OriginalReservationID of 0 never counts as a match.
            return pTrans.ReservationID == pReservationID || (pTrans.OriginalReservationID > 0 && pTrans.OriginalReservationID == pReservationID);
        }

        protected bool mayBeSummarised(int pProductID)
        {
            // Loaded on first use and kept for the life of this object.
            if (mDoNotSummarise == null) mDoNotSummarise = InvoiceLayout.RefreshInvoiceSetupDoNotSummarise().ConvertAll(P => P.ProductID);
            return !mDoNotSummarise.Contains(pProductID);
        }

        protected bool compareProductIDs(int pProductID1, int pProductID2)
        {
            // The same product, or two products of one product type.
            if (pProductID1 == pProductID2) return true;
            if (pProductID1 <= 0 || pProductID2 <= 0) return false;
            // Waits for the query to return: products 5 and 9 of one product type count 1 distinct
            // type and match.
            return Convert.ToInt32(SdhQuery.Scalar("SELECT COUNT(DISTINCT ProductTypeID) FROM SdlProducts WITH (NOLOCK) WHERE ProductID IN (" + pProductID1 + "," + pProductID2 + ")").GetAwaiter().GetResult()) == 1;
        }

        protected void getTotalLevies(int pTransactionID, List<SdhTransactionModel> pTranArr, ref decimal pLevies, ref decimal pTaxes)
        {
            // Adds to the caller's totals without resetting them: a transaction taxed 15 with one
            // levy of 10 taxed 1.5 adds 10 to pLevies and 16.5 to pTaxes.
            SdhTransactionModel lTran = pTranArr.Find(T => T.TransactionID == pTransactionID);
            if (lTran != null) pTaxes += lTran.Tax1;
            foreach (SdhTransactionModel lLevy in pTranArr.FindAll(T => T.LevySource_TransactionID == pTransactionID))
            {
                pLevies += lLevy.Amount;
                pTaxes += lLevy.Tax1;
            }
        }

        protected Task<bool> productExist(int pProductID, int pPackageID, DateTime pDateEffective, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice, int pOriginalReservationID, bool pIsQuote)
        {
            // Returns a task that has already completed. The original reservation is compared only
            // when it is 0 or more, and the quote flag always.
            return Task.FromResult(lineExists(T => T.ProductID == pProductID && T.DateEffective.Date == pDateEffective.Date && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, pOriginalReservationID, pIsQuote));
        }

        protected Task<bool> productExist(int pProductID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice, int pOriginalReservationID, bool pIsQuote)
        {
            return Task.FromResult(lineExists(T => T.ProductID == pProductID && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, pOriginalReservationID, pIsQuote));
        }

        protected Task<bool> productExist(int pProductID, int pPackageID, int pReservationID, int pAccountID, int pContactID, int pOriginalReservationID, bool pIsQuote)
        {
            return Task.FromResult(lineExists(T => T.ProductID == pProductID, pPackageID, pReservationID, pAccountID, pContactID, pOriginalReservationID, pIsQuote));
        }

        protected Task<bool> levyExist(int pLevyID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice, int pOriginalReservationID, bool pIsQuote)
        {
            return Task.FromResult(lineExists(T => T.LevyID == pLevyID && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, pOriginalReservationID, pIsQuote));
        }

        protected bool paymentExist(int pPaymentTypeID, int pPackageID, DateTime pDate, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            // Payments and expenses pass -1 and null, so neither the original reservation nor the
            // quote flag is compared.
            return lineExists(T => T.PaymentTypeID == pPaymentTypeID && T.DateEffective.Date == pDate.Date && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, -1, null);
        }

        protected bool paymentExist(int pPaymentTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID)
        {
            return lineExists(T => T.PaymentTypeID == pPaymentTypeID, pPackageID, pReservationID, pAccountID, pContactID, -1, null);
        }

        protected bool paymentExist(int pPaymentTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            return lineExists(T => T.PaymentTypeID == pPaymentTypeID && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, -1, null);
        }

        protected bool expenseExist(int pExpenseTypeID, int pPackageID, DateTime pDate, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            return lineExists(T => T.ExpenseTypeID == pExpenseTypeID && T.DateEffective.Date == pDate.Date && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, -1, null);
        }

        protected bool expenseExist(int pExpenseTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID)
        {
            return lineExists(T => T.ExpenseTypeID == pExpenseTypeID, pPackageID, pReservationID, pAccountID, pContactID, -1, null);
        }

        protected bool expenseExist(int pExpenseTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            return lineExists(T => T.ExpenseTypeID == pExpenseTypeID && T.UnitPrice == pUnitPrice, pPackageID, pReservationID, pAccountID, pContactID, -1, null);
        }

        protected void doInvoiceSetupSummaryPackages(List<SdhTransactionModel> pTranArr, bool pSetupPackage, bool pIsQuote)
        {
            // A line for each package booked for a reservation, account and contact (and, unless
            // pSetupPackage, each day): everything that the package holds.
            summarise(pTranArr, T => T.PackageID > 0, T => T.PackageID + "|" + T.ReservationID + "|" + T.AccountID + "|" + T.ContactID + (pSetupPackage ? "" : "|" + T.DateEffective.Date.Ticks));
        }

        protected void doInvoiceSetupSummaryAccom(List<SdhTransactionModel> pTranArr, bool pSetupPackage, bool pIsQuote)
        {
            // A line for each room at one price for a reservation, account and contact: the nights
            // (with their levies) that are not in a package, or with pSetupPackage those that are.
            summarise(pTranArr, T => T.ProductTypeType == ProductTypeTypes.Accommodation && T.ProductID > 0 && T.LevyID <= 0 && T.PaymentTypeID <= 0 && T.ExpenseTypeID <= 0 && (T.PackageID > 0) == pSetupPackage && mayBeSummarised(T.ProductID),
                T => T.ProductID + "|" + T.UnitPrice + "|" + T.ReservationID + "|" + T.AccountID + "|" + T.ContactID);
        }

        #endregion

        #region Lines

        /// <summary>
        /// Null until the first call of mayBeSummarised.
        /// </summary>
        private List<int> mDoNotSummarise;

        /// <summary>
        /// Whether a line starts with a transaction that pMatch takes, of the package,
        /// reservation, account and contact (and original reservation and quote, when given).
        /// </summary>
        private bool lineExists(Predicate<SdhTransactionModel> pMatch, int pPackageID, int pReservationID, int pAccountID, int pContactID, int pOriginalReservationID, bool? pIsQuote)
        {
            // IsQoute is compared only when pIsQuote has a value.
            return mTransactions != null && mTransactions.Exists(L =>
            {
                if (L.mTransacts == null || L.mTransacts.Count == 0) return false;
                SdhTransactionModel T = L.mTransacts[0];
                return pMatch(T) && T.PackageID == pPackageID && T.ReservationID == pReservationID && T.AccountID == pAccountID && T.ContactID == pContactID &&
                    (pOriginalReservationID < 0 || T.OriginalReservationID == pOriginalReservationID) && (!pIsQuote.HasValue || T.IsQoute == pIsQuote.Value);
            });
        }

        /// <summary>
        /// One line for each group (by pKey) of the transactions that pTake takes and no line
        /// holds yet, with the levies raised on them.
        /// </summary>
        private void summarise(List<SdhTransactionModel> pTranArr, Predicate<SdhTransactionModel> pTake, Func<SdhTransactionModel, string> pKey)
        {
            // Covers the protected constructor, which leaves the list null.
            if (mTransactions == null) mTransactions = new List<sTransDispInfo>();
            Dictionary<string, List<SdhTransactionModel>> lGroups = new Dictionary<string, List<SdhTransactionModel>>();
            // Records the order in which keys first appear, so lines follow the order of pTranArr.
            List<string> lOrder = new List<string>();
            foreach (SdhTransactionModel lTran in pTranArr)
            {
                // Transactions already taken by lines from an earlier pass are skipped.
                if (!pTake(lTran) || alreadyPacked(lTran.TransactionID)) continue;
                string lKey = pKey(lTran);
                if (!lGroups.ContainsKey(lKey))
                {
                    lGroups[lKey] = new List<SdhTransactionModel>();
                    lOrder.Add(lKey);
                }
                lGroups[lKey].Add(lTran);
            }
            foreach (string lKey in lOrder)
            {
                List<SdhTransactionModel> lLine = new List<SdhTransactionModel>(lGroups[lKey]);
                // The levies come after all the members of the group: nights A and B with levy L
                // raised on A give the line A, B, L; Contains keeps a levy from being added twice.
                foreach (SdhTransactionModel lTran in lGroups[lKey]) lLine.AddRange(pTranArr.FindAll(T => T.LevySource_TransactionID == lTran.TransactionID && !lLine.Contains(T)));
                // The first grouped transaction, in pTranArr order, leads the line.
                packDispInfo(out sTransDispInfo lInfo, lLine[0], lLine);
                mTransactions.Add(lInfo);
            }
        }

        #endregion
    }
}
