using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using System;
using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// Members of SdhTransaction that the program uses and none of its other pieces holds.
    /// </summary>
    public partial class SdhTransaction
    {
        /// <summary>
        /// The SQL condition that a row of pTable is a deposit.
        /// </summary>
        public static string GetIsDepositString(string pTable)
        {
            throw new NotImplementedException();
        }
    

        /// <summary>
        /// The payment transactions of the reservation pReservation.
        /// </summary>
        public static Task<List<SdhTransactionModel>> getAllPaymentTransaction(SdhReservationModel pReservation)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The transactions of the point-of-sale table pPosTabID.
        /// </summary>
        public static Task<List<SdhTransactionModel>> LoadPosTableTransactions(int pPosTabID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax in amount at taxPerc percent.
        /// </summary>
        private static decimal CalcTax(decimal amount, decimal taxPerc)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax pTaxID in amount for the product on dateEffective; isExclusive tells whether the
        /// tax comes on top of the amount and taxLabel gets the tax label.
        /// </summary>
        private static decimal CalcTax(decimal amount, int taxID, int productID, int rateNameID, DateTime dateEffective, out bool isExclusive, ref string taxLabel, decimal quantity, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax pTaxID in amount for the rate rateNameID; isExclusive tells whether the tax
        /// comes on top of the amount and taxLabel gets the tax label.
        /// </summary>
        private static decimal CalcTax(decimal amount, int taxID, int rateNameID, out bool isExclusive, ref string taxLabel, decimal quantity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the transaction pModel as new or changed, with or without its levies.
        /// </summary>
        private static async Task<SdhTransactionModel> doSave(SdhTransactionModel pModel, DateTime pDateCreated, int pAccountID, int pReservationID, int pOriginalReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, bool pIsQuote, bool pIsTransferred, bool pIsCreditNote, int pActiveUserID, bool pExcludeLevies, bool pIsEdit, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the transaction pTransactionID is on an invoice.
        /// </summary>
        public static bool IsInvoiced(int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the transaction pTransactionID was exported to the accounting system.
        /// </summary>
        public static async Task<bool> IsExported(int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The transactions of the group folio pGroupResID.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetResGroupTrans(int pGroupResID, bool pInclGroupMembers = false, bool pOnlyUninvoiced = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The transactions of the reservation pResID.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetSingleResTrans(int pResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the transaction pTransactionID.
        /// </summary>
        public static async Task<SdhTransactionModel> Load(int pTransactionID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the transactions that pWhere selects.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> LoadTransactions(string pWhere, int pQuoteID = 0)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The reservation balance of pResID.
        /// </summary>
        public static decimal CalcReservationBalance(int pResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves pModel as a line of a quote.
        /// </summary>
        private static async Task<SdhTransactionModel> InsertQuote(SdhTransactionModel pModel, DateTime pDateCreated, int pAccountID, int pReservationID, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether pTran is an activity booked through the activities interface.
        /// </summary>
        private static bool IsActivitarActivity(SdhTransactionModel pTran)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The transactions of pTransIDs that are on an invoice.
        /// </summary>
        private static async Task<List<int>> IsAllOnInvoice(List<int> pTransIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the package transaction of pProductID already stands on the reservation for the date.
        /// </summary>
        private static bool PackageTranExist(int pProductID, int pReservationID, DateTime pDateEffective, bool pInclCancelled, int pOriginalReservationID, int pPackageID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves pModel as a new transaction; null when it was not saved.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveNewTransaction(SdhTransactionModel pModel, int pAccountID, int pReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// SaveNewTransaction under the name that the Zapper interface calls.
        /// </summary>
        public static Task<SdhTransactionModel> SaveNew(SdhTransactionModel pModel, int pAccountID, int pReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, int pActiveUserID)
        {
            return SaveNewTransaction(pModel, pAccountID, pReservationID, pProductID, pPaymentTypeID, pIsCashSale, pActiveUserID);
        }

        /// <summary>
        /// Saves pModel with its levies left out.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveExcludeLevy(SdhTransactionModel pModel, int pAccountID, int pReservationID, int pOriginalReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, bool pIsTransferred, bool pIsQuote, bool pExcludeLevies, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the reservation transaction pModel.
        /// </summary>
        public static bool SaveReservationTransaction(ref SdhTransactionModel pModel, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the reservation transaction pModel.
        /// </summary>
        private static async Task SaveResTran(SdhTransactionModel pModel, int pUserID, bool pExcludeLevies, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves the transaction pTransactionID to the reservation pReservationID.
        /// </summary>
        public static async Task TransferTrans(int pTransactionID, int pReservationID, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Puts pTran on the account pAccountID.
        /// </summary>
        public static async Task<SdhTransactionModel> UpdateAccountID(SdhTransactionModel pTran, int pAccountID, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Works out the balances of the reservation pResID again.
        /// </summary>
        public static async Task UpdateBalances(int pResID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Works out the balances of the reservations pResIDs again.
        /// </summary>
        public static async Task UpdateBalances(List<int> pResIDs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Marks the commission of the transaction pTransactionID as paid or not.
        /// </summary>
        private static async Task UpdateCommPaid(bool pPaid, int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Links the refund or cancellation pCancelTransactionID to the transaction pTransactionID.
        /// </summary>
        private static async Task UpdateRefunCancellationID(int pTransactionID, int pCancelTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tax percentage that pTax is of pAmount.
        /// </summary>
        public static double calcTaxPercentage(decimal pTax, decimal pAmount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The commission transaction raised on the transaction pTransactionID, 0 when there is none.
        /// </summary>
        private static async Task<int> checkForCommission(int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The product type type of the product of pModel.
        /// </summary>
        private static async Task<int> getProductTypeTypeID(SdhTransactionModel pModel)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the edit of the payment pTran into pModel changes what is stored.
        /// </summary>
        private static bool mustEditPayment(SdhTransactionModel pModel, SdhTransactionModel pTran)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores the edited payment pModel.
        /// </summary>
        private static async Task<bool> updatePayment(SdhTransactionModel pModel, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the receipt pReceiptID on the transaction pTransactionID.
        /// </summary>
        private static async Task updateReceiptID(int pReceiptID, int pTransactionID, string pComments, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The revenue centre of the transaction pTransactionID.
        /// </summary>
        private static async Task<int> GetPosRevenueID(int pTransactionID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The recommended retail price of the product pProductID.
        /// </summary>
        private static decimal GetRRPAmount(int pProductID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The revenue centre, and that of the main terminal, of a sale on pPOSTerminalID in the category.
        /// </summary>
        private static void GetTransRevenueCenter(string pPOSTerminalID, int pCategoryID, int pSubCategoryID, ref int pRevenueCentreID, ref int pMainTerminalRevenueCentreID, string pTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The INSERT statement of pModel with its parameters.
        /// </summary>
        private static async Task<TransactionInsertData> GetTransactionInsertData(SdhTransactionModel pModel, int pPaymentID, bool pIsQuote)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the edit of a transaction as a new transaction.
        /// </summary>
        private static async Task<SdhTransactionModel> CreateFromEdit(SdhTransactionModel pModel, int pAccountID, int pReservationID, int pOriginalReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, bool pIsQuote, bool pIsTransferred, bool pIsCreditNote, int pActiveUserID, bool pExcludeLevies, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves the modifier lines of the tab pPosTabID from pTransactionID to pCancelTransactionID.
        /// </summary>
        private static async Task ReAllocateModifierTransactions(int pPosTabID, int pTransactionID, int pCancelTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the channel commission of pTran.
        /// </summary>
        private static async Task<bool> SaveChannelComms(SdhTransactionModel pTran)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Books the tip pAmount on the payment pPayment as a gratuity.
        /// </summary>
        public static async Task AddGratuity(SdhTransactionModel pPayment, decimal pAmount)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the group has accommodation charges.
        /// </summary>
        public static Task<bool> GroupAccomChargeExist(SdhReservationModel pRes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Moves the transactions of the reservation from one account to another.
        /// </summary>
        public static Task TransferAccountTransactions(int pResID, int pOldAccountID, int pNewAccountID, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Books a refund of pAmount.
        /// </summary>
        public static Task<bool> CreateRefund(int pResID, int pAccountID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Books a cancellation fee of pAmount.
        /// </summary>
        public static Task CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The payments of the reservation that can be refunded.
        /// </summary>
        public static Task<List<RefundTransactions>> GetRefundTransactions(int pResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The payments that can be refunded, processed ones too if pIncludeProcessed.
        /// </summary>
        public static Task<List<RefundTransactions>> GetRefundTransactions(bool pIncludeProcessed)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The refunds of the payment.
        /// </summary>
        public static Task<List<RefundTransactions>> GetRefundedTransactions(int pPaymentTranID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The balance that can be refunded on the reservation.
        /// </summary>
        public static Task<decimal> GetRefundReservationBalance(int pResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The number of transactions to fix.
        /// </summary>
        public static Task<int> CountTransactionsToFix()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Fixes the transactions that CountTransactionsToFix counts.
        /// </summary>
        public static Task<bool> FixTransactions(int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
