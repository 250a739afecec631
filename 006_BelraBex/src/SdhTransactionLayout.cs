using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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

        protected List<sTransDispInfo> mTransactions;
        protected int mTransView;
        protected bool mDoSort;

        #endregion

        #region Construction

        protected SdhTransactionLayout()
        {
        }

        /// <summary>
        /// Lays out the transactions of reservation pResID, or of quote pQuoteID when pIsQuote.
        /// </summary>
        public SdhTransactionLayout(int pResID, int pQuoteID, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// The display lines.
        /// </summary>
        public List<sTransDispInfo> Transactions
        {
            get { return mTransactions; }
        }

        #region Helpers

        protected void packDispInfo(out sTransDispInfo pTransDispInfo, SdhTransactionModel pTrans, List<SdhTransactionModel> pTransacts, bool pIsPackage = false, decimal pLevies = 0, decimal pTaxes = 0)
        {
            throw new NotImplementedException();
        }

        protected bool alreadyPacked(int pTransactionID)
        {
            throw new NotImplementedException();
        }

        protected bool transactionExist(int pTransactionID)
        {
            throw new NotImplementedException();
        }

        protected bool isPosTransaction(SdhTransactionModel pTrans)
        {
            throw new NotImplementedException();
        }

        protected bool matchingPOSTrans(SdhTransactionModel pTrans, SdhTransactionModel pStartTrans)
        {
            throw new NotImplementedException();
        }

        protected bool checkReservationID(SdhTransactionModel pTrans, int pReservationID)
        {
            throw new NotImplementedException();
        }

        protected bool mayBeSummarised(int pProductID)
        {
            throw new NotImplementedException();
        }

        protected bool compareProductIDs(int pProductID1, int pProductID2)
        {
            throw new NotImplementedException();
        }

        protected void getTotalLevies(int pTransactionID, List<SdhTransactionModel> pTranArr, ref decimal pLevies, ref decimal pTaxes)
        {
            throw new NotImplementedException();
        }

        protected Task<bool> productExist(int pProductID, int pPackageID, DateTime pDateEffective, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice, int pOriginalReservationID, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        protected Task<bool> productExist(int pProductID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice, int pOriginalReservationID, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        protected Task<bool> productExist(int pProductID, int pPackageID, int pReservationID, int pAccountID, int pContactID, int pOriginalReservationID, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        protected Task<bool> levyExist(int pLevyID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice, int pOriginalReservationID, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        protected bool paymentExist(int pPaymentTypeID, int pPackageID, DateTime pDate, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            throw new NotImplementedException();
        }

        protected bool paymentExist(int pPaymentTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID)
        {
            throw new NotImplementedException();
        }

        protected bool paymentExist(int pPaymentTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            throw new NotImplementedException();
        }

        protected bool expenseExist(int pExpenseTypeID, int pPackageID, DateTime pDate, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            throw new NotImplementedException();
        }

        protected bool expenseExist(int pExpenseTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID)
        {
            throw new NotImplementedException();
        }

        protected bool expenseExist(int pExpenseTypeID, int pPackageID, int pReservationID, int pAccountID, int pContactID, decimal pUnitPrice)
        {
            throw new NotImplementedException();
        }

        protected void doInvoiceSetupSummaryPackages(List<SdhTransactionModel> pTranArr, bool pSetupPackage, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        protected void doInvoiceSetupSummaryAccom(List<SdhTransactionModel> pTranArr, bool pSetupPackage, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
