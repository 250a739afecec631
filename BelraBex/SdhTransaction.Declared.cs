using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using System;
using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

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
            return "(" + pTable + ".IsDeposit=" + DatabaseHandler.SQLBoolean(true) + ")";
        }
    

        /// <summary>
        /// The payment transactions of the reservation pReservation.
        /// </summary>
        public static Task<List<SdhTransactionModel>> getAllPaymentTransaction(SdhReservationModel pReservation)
        {
            return LoadTransactions("WHERE SdTransactions.ReservationID=" + pReservation.ReservationID + " AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL ORDER BY SdTransactions.TransactionID");
        }

        /// <summary>
        /// The transactions of the point-of-sale table pPosTabID.
        /// </summary>
        public static Task<List<SdhTransactionModel>> LoadPosTableTransactions(int pPosTabID)
        {
            return LoadTransactions("WHERE SdTransactions.PosTabID=" + pPosTabID + " AND SdTransactions.Cancel_TransactionID IS NULL ORDER BY SdTransactions.TransactionID");
        }

        /// <summary>
        /// The tax in amount at taxPerc percent.
        /// </summary>
        private static decimal CalcTax(decimal amount, decimal taxPerc)
        {
            return Math.Round(amount * taxPerc / 100m, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The tax pTaxID in amount for the product on dateEffective; isExclusive tells whether the
        /// tax comes on top of the amount and taxLabel gets the tax label.
        /// </summary>
        private static decimal CalcTax(decimal amount, int taxID, int productID, int rateNameID, DateTime dateEffective, out bool isExclusive, ref string taxLabel, decimal quantity, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return CalcTax(amount, taxID, rateNameID, out isExclusive, ref taxLabel, quantity);
        }

        /// <summary>
        /// The tax pTaxID in amount for the rate rateNameID; isExclusive tells whether the tax
        /// comes on top of the amount and taxLabel gets the tax label.
        /// </summary>
        private static decimal CalcTax(decimal amount, int taxID, int rateNameID, out bool isExclusive, ref string taxLabel, decimal quantity)
        {
            // The rates hold prices with their tax in them: the tax is the part of amount that the
            // percentage of the tax pTaxID adds, so 115 at 15% holds 15.
            isExclusive = false;
            TaxInfo lTax = (SdlCache.Taxes ?? new List<TaxInfo>()).Find(T => T.mTaxID == taxID);
            if (lTax.mTaxID <= 0 || taxID <= 0) return 0;
            if (!string.IsNullOrEmpty(lTax.mESDTaxCategoryCode)) taxLabel = lTax.mESDTaxCategoryCode;
            decimal lPerc = (decimal)lTax.mPercentage;
            return Math.Round(amount - amount / (1 + lPerc / 100m), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Saves the transaction pModel as new or changed, with or without its levies.
        /// </summary>
        private static async Task<SdhTransactionModel> doSave(SdhTransactionModel pModel, DateTime pDateCreated, int pAccountID, int pReservationID, int pOriginalReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, bool pIsQuote, bool pIsTransferred, bool pIsCreditNote, int pActiveUserID, bool pExcludeLevies, bool pIsEdit, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (pIsEdit && pModel.TransactionID > 0)
            {
                return await CreateFromEdit(pModel, pAccountID, pReservationID, pOriginalReservationID, pProductID, pPaymentTypeID, pIsCashSale, pIsQuote, pIsTransferred, pIsCreditNote, pActiveUserID, pExcludeLevies, DB, pDBTran);
            }
            if (pIsQuote)
            {
                return await InsertQuote(pModel, pDateCreated, pAccountID, pReservationID, pActiveUserID, DB, pDBTran);
            }
            // A save within the caller's database transaction takes its IDs on that connection.
            if (DB != null) mSaveConnection.Value = (DB, pDBTran);
            return await saveTranQuote(pModel, false, pDateCreated, pAccountID, pReservationID, pOriginalReservationID, pProductID, pPaymentTypeID, pIsCashSale, pModel.IsCancelled, pIsTransferred,
                pPaymentTypeID > 0 && SdlPaymentType.IsRefund(pPaymentTypeID), pActiveUserID, pExcludeLevies, true, DB, pDBTran);
        }

        /// <summary>
        /// Whether the transaction pTransactionID is on an invoice.
        /// </summary>
        public static bool IsInvoiced(int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return DBUtils.Exists("SxInvoiceTransaction", " WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND TransactionID=" + pTransactionID, DB, pDBTran).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Whether the transaction pTransactionID was exported to the accounting system.
        /// </summary>
        public static async Task<bool> IsExported(int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await DBUtils.Exists("SdTransactions", " WHERE Pastel_ExportID IS NOT NULL AND TransactionID=" + pTransactionID, DB, pDBTran);
        }

        /// <summary>
        /// The transactions of the group folio pGroupResID.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetResGroupTrans(int pGroupResID, bool pInclGroupMembers = false, bool pOnlyUninvoiced = false)
        {
            string lWhere = "WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.ReservationID=" + pGroupResID +
                (pInclGroupMembers ? " OR SdTransactions.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.Group_ReservationID=" + pGroupResID + ")" : "") + ")";
            if (pOnlyUninvoiced)
            {
                lWhere += " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";
            }
            return await LoadTransactions(lWhere + " ORDER BY SdTransactions.DateEffective,SdTransactions.TransactionID");
        }

        /// <summary>
        /// The transactions of the reservation pResID.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> GetSingleResTrans(int pResID)
        {
            return await LoadTransactions("WHERE SdTransactions.ReservationID=" + pResID + " AND SdTransactions.Cancel_TransactionID IS NULL ORDER BY SdTransactions.DateEffective,SdTransactions.TransactionID");
        }

        /// <summary>
        /// Loads the transaction pTransactionID.
        /// </summary>
        public static async Task<SdhTransactionModel> Load(int pTransactionID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            List<SdhTransactionModel> lList = await loadTransactions("WHERE SdTransactions.TransactionID=" + pTransactionID, null, pDB, pDBTran);
            return lList.Count > 0 ? lList[0] : new SdhTransactionModel(SdlCache.ActiveVenue?.VenueID ?? 0);
        }

        /// <summary>
        /// Loads the transactions that pWhere selects.
        /// </summary>
        public static async Task<List<SdhTransactionModel>> LoadTransactions(string pWhere, int pQuoteID = 0)
        {
            if (pQuoteID > 0)
            {
                // The lines of a quote: what InsertQuote stored.
                return await SdhQuery.Items("SELECT QuoteTransactionID,Amount,DateCreated,LevyID,LevySource_TransactionID,RateNameID,UserID,ProductID,Quantity,UnitPrice,Comments,DateEffective,ReservationID,AccountID,Tax1,Tax1_TaxID FROM SdQuoteTransactions WITH (NOLOCK) WHERE QuoteID=@QuoteID ORDER BY QuoteTransactionID",
                    async (DB, SQLdta) => new SdhTransactionModel(SdlCache.ActiveVenue?.VenueID ?? 0)
                    {
                        TransactionID = await DB.SQLGetId(SQLdta, 0), Amount = await DB.SQLGetDecimal(SQLdta, 1), DateCreated = await DB.SQLGetDateTime(SQLdta, 2),
                        LevyID = await DB.SQLGetId(SQLdta, 3), LevySource_TransactionID = await DB.SQLGetId(SQLdta, 4), RateNameID = await DB.SQLGetId(SQLdta, 5),
                        UserID = await DB.SQLGetId(SQLdta, 6), ProductID = await DB.SQLGetId(SQLdta, 7), Quantity = (short)await DB.SQLGetDecimal(SQLdta, 8),
                        UnitPrice = await DB.SQLGetDecimal(SQLdta, 9), Comments = await DB.SQLGetString(SQLdta, 10), DateEffective = await DB.SQLGetDateTime(SQLdta, 11),
                        ReservationID = await DB.SQLGetId(SQLdta, 12), AccountID = await DB.SQLGetId(SQLdta, 13), Tax1 = await DB.SQLGetDecimal(SQLdta, 14),
                        Tax1ID = await DB.SQLGetId(SQLdta, 15), IsQoute = true, Saved = true
                    }, "@QuoteID", pQuoteID);
            }
            return await loadTransactions(pWhere, null);
        }

        /// <summary>
        /// The reservation balance of pResID.
        /// </summary>
        public static decimal CalcReservationBalance(int pResID)
        {
            return DBUtils.SQLObjectGetDecimal(SdhQuery.Scalar("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=@ResID AND Cancel_TransactionID IS NULL", "@ResID", pResID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Saves pModel as a line of a quote.
        /// </summary>
        private static async Task<SdhTransactionModel> InsertQuote(SdhTransactionModel pModel, DateTime pDateCreated, int pAccountID, int pReservationID, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            pModel.TransactionID = await SdlSequence.GetNextValue("SdQuoteTransactions");
            pModel.DateCreated = pDateCreated;
            pModel.UserID = pActiveUserID;
            // A quote line stands under the quote that the caller names as the reservation.
            pModel.Saved = await SdhQuery.Execute("INSERT INTO SdQuoteTransactions (QuoteTransactionID,QuoteID,Amount,DateCreated,LevyID,LevySource_TransactionID,RateNameID,UserID,ProductID,Quantity,UnitPrice,Comments,DateEffective,ReservationID,AccountID,Tax1,Tax1_TaxID) " +
                "VALUES (@ID,@QuoteID,@Amount,@DateCreated,@LevyID,@LevySource,@RateNameID,@UserID,@ProductID,@Quantity,@UnitPrice,@Comments,@DateEffective,@ReservationID,@AccountID,@Tax1,@TaxID)", DB, pDBTran,
                "@ID", pModel.TransactionID, "@QuoteID", SdhTransaction.dbID(pReservationID), "@Amount", pModel.Amount, "@DateCreated", pDateCreated, "@LevyID", SdhTransaction.dbID(pModel.LevyID),
                "@LevySource", SdhTransaction.dbID(pModel.LevySource_TransactionID), "@RateNameID", SdhTransaction.dbID(pModel.RateNameID), "@UserID", SdhTransaction.dbID(pActiveUserID),
                "@ProductID", SdhTransaction.dbID(pModel.ProductID), "@Quantity", (decimal)pModel.Quantity, "@UnitPrice", pModel.UnitPrice, "@Comments", (object)pModel.Comments ?? DBNull.Value,
                "@DateEffective", DBUtils.SQLSetDateTimeParm(pModel.DateEffective), "@ReservationID", SdhTransaction.dbID(pReservationID), "@AccountID", SdhTransaction.dbID(pAccountID),
                "@Tax1", pModel.Tax1, "@TaxID", SdhTransaction.dbID(pModel.Tax1ID)) > 0;
            pModel.IsQoute = true;
            return pModel;
        }

        /// <summary>
        /// Whether pTran is an activity booked through the activities interface.
        /// </summary>
        private static bool IsActivitarActivity(SdhTransactionModel pTran)
        {
            return pTran.ProductID > 0 && pTran.ReservationID > 0 && DBUtils.Exists("SdlProducts", " WHERE IsActivitarActivity=" + DatabaseHandler.SQLBoolean(true) + " AND ProductID=" + pTran.ProductID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The transactions of pTransIDs that are on an invoice.
        /// </summary>
        private static async Task<List<int>> IsAllOnInvoice(List<int> pTransIDs)
        {
            if (pTransIDs == null || pTransIDs.Count == 0) return new List<int>();
            return await SdhQuery.Items("SELECT DISTINCT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND TransactionID IN (" + string.Join(",", pTransIDs) + ")",
                (DB, SQLdta) => DB.SQLGetId(SQLdta, 0));
        }

        /// <summary>
        /// Whether the package transaction of pProductID already stands on the reservation for the date.
        /// </summary>
        private static bool PackageTranExist(int pProductID, int pReservationID, DateTime pDateEffective, bool pInclCancelled, int pOriginalReservationID, int pPackageID)
        {
            string lWhere = " WHERE ProductID=" + pProductID + " AND (ReservationID=" + pReservationID + (pOriginalReservationID > 0 ? " OR TransferedFrom_ReservationID=" + pOriginalReservationID : "") + ")" +
                " AND CAST(DateEffective AS DATE)=CAST(@Date AS DATE)" + (pPackageID > 0 ? " AND PackageID=" + pPackageID : "") + (pInclCancelled ? "" : " AND Cancel_TransactionID IS NULL");
            return DBUtils.Exists("SdTransactions", pDateEffective, lWhere).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Saves pModel as a new transaction; null when it was not saved.
        /// </summary>
        public static async Task<SdhTransactionModel> SaveNewTransaction(SdhTransactionModel pModel, int pAccountID, int pReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, int pActiveUserID)
        {
            pModel.TransactionID = -1;
            pModel = await doSave(pModel, Methods.GetCurrentDate(), pAccountID, pReservationID, pModel.OriginalReservationID, pProductID, pPaymentTypeID, pIsCashSale, false, pModel.IsTransferred, false, pActiveUserID, false, false);
            return pModel.Saved ? pModel : null;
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
            return await doSave(pModel, Methods.GetCurrentDate(), pAccountID, pReservationID, pOriginalReservationID, pProductID, pPaymentTypeID, pIsCashSale, pIsQuote, pIsTransferred, false, pActiveUserID, pExcludeLevies, false);
        }

        /// <summary>
        /// Saves the reservation transaction pModel.
        /// </summary>
        public static bool SaveReservationTransaction(ref SdhTransactionModel pModel, int pActiveUserID)
        {
            SdhTransactionModel lModel = pModel;
            SaveResTran(lModel, pActiveUserID, false).GetAwaiter().GetResult();
            pModel = lModel;
            return lModel.Saved;
        }

        /// <summary>
        /// Saves the reservation transaction pModel.
        /// </summary>
        private static async Task SaveResTran(SdhTransactionModel pModel, int pUserID, bool pExcludeLevies, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            SdhTransactionModel lSaved = await doSave(pModel, Methods.GetCurrentDate(), pModel.AccountID, pModel.ReservationID, pModel.OriginalReservationID, pModel.ProductID, pModel.PaymentTypeID, pModel.IsCashSale, false, pModel.IsTransferred, false, pUserID, pExcludeLevies, false, pDB, pDBTran);
            pModel.TransactionID = lSaved.TransactionID;
            pModel.Saved = lSaved.Saved;
        }

        /// <summary>
        /// Moves the transaction pTransactionID to the reservation pReservationID.
        /// </summary>
        public static async Task TransferTrans(int pTransactionID, int pReservationID, int pActiveUserID)
        {
            int lFromResID;
            lFromResID = DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT ReservationID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=@ID", "@ID", pTransactionID));
            // The transaction and its levies move; the reservation it was first charged to is kept.
            await SdhQuery.Execute("UPDATE SdTransactions SET ReservationID=@ResID,ContactID=(SELECT R.ContactID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=@ResID),IsTransferred=" + DatabaseHandler.SQLBoolean(true) +
                ",TransferedFrom_ReservationID=ISNULL(TransferedFrom_ReservationID,@FromResID),DateChanged=@Date,Change_UserID=@UserID WHERE (TransactionID=@ID OR LevySource_TransactionID=@ID) AND Cancel_TransactionID IS NULL",
                "@ResID", pReservationID, "@FromResID", SdhTransaction.dbID(lFromResID), "@Date", Methods.GetCurrentDate(), "@UserID", SdhTransaction.dbID(pActiveUserID), "@ID", pTransactionID);
            await UpdateBalances(new List<int> { lFromResID, pReservationID });
        }

        /// <summary>
        /// Puts pTran on the account pAccountID, with the contact that pTran holds (none when not above 0).
        /// </summary>
        public static async Task<SdhTransactionModel> UpdateAccountID(SdhTransactionModel pTran, int pAccountID, int pActiveUserID)
        {
            await SdhQuery.Execute("UPDATE SdTransactions SET AccountID=@AccountID,ContactID=@ContactID,Original_AccountID=ISNULL(Original_AccountID,AccountID),DateChanged=@Date,Change_UserID=@UserID WHERE TransactionID=@ID OR LevySource_TransactionID=@ID",
                "@AccountID", SdhTransaction.dbID(pAccountID), "@ContactID", SdhTransaction.dbID(pTran.ContactID), "@Date", Methods.GetCurrentDate(), "@UserID", SdhTransaction.dbID(pActiveUserID), "@ID", pTran.TransactionID);
            if (pTran.ReservationID > 0) await UpdateBalances(pTran.ReservationID);
            return await Load(pTran.TransactionID);
        }

        /// <summary>
        /// Works out the balances of the reservation pResID again.
        /// </summary>
        public static async Task UpdateBalances(int pResID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            if (pResID <= 0) return;
            // What the guest owes and what accounts owe, each the sum of the valid transactions.
            await SdhQuery.Execute("UPDATE SdReservations SET BalanceGuest=(SELECT ISNULL(SUM(T.Amount),0) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=@ResID AND T.Cancel_TransactionID IS NULL AND T.AccountID IS NULL)," +
                "BalanceCompany=(SELECT ISNULL(SUM(T.Amount),0) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=@ResID AND T.Cancel_TransactionID IS NULL AND T.AccountID IS NOT NULL) WHERE ReservationID=@ResID", pDB, pDBTran,
                "@ResID", pResID);
        }

        /// <summary>
        /// Works out the balances of the reservations pResIDs again.
        /// </summary>
        public static async Task UpdateBalances(List<int> pResIDs)
        {
            foreach (int lResID in new HashSet<int>(pResIDs)) await UpdateBalances(lResID);
        }

        /// <summary>
        /// Marks the commission of the transaction pTransactionID as paid or not.
        /// </summary>
        private static async Task UpdateCommPaid(bool pPaid, int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            await SdhQuery.Execute("UPDATE SdTransactions SET CommissionPaid=" + (pPaid ? 1 : 0) + " WHERE TransactionID=" + pTransactionID, DB, pDBTran);
        }

        /// <summary>
        /// Links the refund or cancellation pCancelTransactionID to the transaction pTransactionID.
        /// </summary>
        private static async Task UpdateRefunCancellationID(int pTransactionID, int pCancelTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            await SdhQuery.Execute("UPDATE SdTransactions SET Cancellation_TransactionID=" + pCancelTransactionID + " WHERE TransactionID=" + pTransactionID, DB, pDBTran);
        }

        /// <summary>
        /// The tax percentage that pTax is of pAmount.
        /// </summary>
        public static double calcTaxPercentage(decimal pTax, decimal pAmount)
        {
            // The tax as a percentage of the amount without it: 15 of 115 is 15%.
            decimal lExcl = pAmount - pTax;
            if (lExcl == 0) return 0;
            return Math.Round((double)(pTax / lExcl * 100m), 2);
        }

        /// <summary>
        /// The commission transaction raised on the transaction pTransactionID, 0 when there is none.
        /// </summary>
        private static async Task<int> checkForCommission(int pTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            int lCommID = DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT Comm_TransactionID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTransactionID, DB, pDBTran));
            if (lCommID <= 0) return 0;
            return DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + lCommID + " AND Cancel_TransactionID IS NULL", DB, pDBTran));
        }

        /// <summary>
        /// The product type type of the product of pModel.
        /// </summary>
        private static async Task<int> getProductTypeTypeID(SdhTransactionModel pModel)
        {
            return DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT PT.ProductTypeType FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID=P.ProductTypeID WHERE P.ProductID=@ProductID",
                "@ProductID", pModel.ProductID));
        }

        /// <summary>
        /// Whether the edit of the payment pTran into pModel changes what is stored.
        /// </summary>
        private static bool mustEditPayment(SdhTransactionModel pModel, SdhTransactionModel pTran)
        {
            return pModel.Amount != pTran.Amount || pModel.PaymentTypeID != pTran.PaymentTypeID || pModel.DateEffective != pTran.DateEffective ||
                pModel.AccountID != pTran.AccountID || pModel.ReservationID != pTran.ReservationID || (pModel.Comments ?? "") != (pTran.Comments ?? "");
        }

        /// <summary>
        /// Stores the edited payment pModel, changed for the reason pReason.
        /// </summary>
        private static async Task<bool> updatePayment(SdhTransactionModel pModel, string pReason, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool lDone = await SdhQuery.Execute("UPDATE SdTransactions SET Amount=@Amount,PaymentTypeID=@PaymentTypeID,DateEffective=@DateEffective,Comments=@Comments,DateChanged=@DateChanged,ChangeReason=@Reason WHERE TransactionID=@ID AND Cancel_TransactionID IS NULL", DB, pDBTran,
                "@Amount", pModel.Amount, "@PaymentTypeID", SdhTransaction.dbID(pModel.PaymentTypeID), "@DateEffective", DBUtils.SQLSetDateTimeParm(pModel.DateEffective), "@Comments", (object)pModel.Comments ?? DBNull.Value, "@DateChanged", Methods.GetCurrentDate(), "@Reason", (object)pReason ?? DBNull.Value, "@ID", pModel.TransactionID) > 0;
            if (lDone) await UpdateBalances(pModel.ReservationID, DB, pDBTran);
            return lDone;
        }

        /// <summary>
        /// Writes the receipt pReceiptID on the transaction pTransactionID.
        /// </summary>
        private static async Task updateReceiptID(int pReceiptID, int pTransactionID, string pComments, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            await SdhQuery.Execute("UPDATE SdTransactions SET ReceiptID=@ReceiptID,Comments=@Comments WHERE TransactionID=@ID", DB, pDBTran,
                "@ReceiptID", SdhTransaction.dbID(pReceiptID), "@Comments", (object)pComments ?? DBNull.Value, "@ID", pTransactionID);
        }

        /// <summary>
        /// The revenue centre of the transaction pTransactionID.
        /// </summary>
        private static async Task<int> GetPosRevenueID(int pTransactionID)
        {
            return DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT RevenueCentreID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTransactionID));
        }

        /// <summary>
        /// The recommended retail price of the product pProductID.
        /// </summary>
        private static decimal GetRRPAmount(int pProductID)
        {
            if (pProductID <= 0) return 0;
            return DBUtils.SQLObjectGetDecimal(SdhQuery.Scalar("SELECT RRP FROM SdlProducts WITH (NOLOCK) WHERE ProductID=" + pProductID).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The revenue centre, and that of the main terminal, of a sale on pPOSTerminalID in the category.
        /// </summary>
        private static void GetTransRevenueCenter(string pPOSTerminalID, int pCategoryID, int pSubCategoryID, ref int pRevenueCentreID, ref int pMainTerminalRevenueCentreID, string pTerminalID)
        {
            // The revenue centre that the category has on the sale's terminal, else the terminal's own; the
            // main terminal's the same way.
            pRevenueCentreID = getRevenueCentre(pPOSTerminalID, pCategoryID, pSubCategoryID);
            pMainTerminalRevenueCentreID = getRevenueCentre(pTerminalID, pCategoryID, pSubCategoryID);
        }

        /// <summary>
        /// The INSERT statement of pModel with its parameters.
        /// </summary>
        private static async Task<TransactionInsertData> GetTransactionInsertData(SdhTransactionModel pModel, int pPaymentID, bool pIsQuote)
        {
            if (!pIsQuote) pModel.TransactionID = await nextTransactionID();
            pModel.PaymentTypeID = pPaymentID;
            List<SqlParamaterStruct> lParams = new List<SqlParamaterStruct>();
            foreach (var lColumn in mColumns)
            {
                if (lColumn.Get == null) continue;
                lParams.Add(new SqlParamaterStruct { Name = "@" + lColumn.Name, Type = lColumn.Type, Value = lColumn.Get(pModel) ?? DBNull.Value });
            }
            return new TransactionInsertData
            {
                InsertStr = "INSERT INTO SdTransactions (" + string.Join(",", lParams.ConvertAll(P => P.Name.Substring(1))) + ") VALUES (" + string.Join(",", lParams.ConvertAll(P => P.Name)) + ")",
                ParamaterList = lParams
            };
        }

        /// <summary>
        /// Saves the edit of a transaction as a new transaction.
        /// </summary>
        private static async Task<SdhTransactionModel> CreateFromEdit(SdhTransactionModel pModel, int pAccountID, int pReservationID, int pOriginalReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, bool pIsQuote, bool pIsTransferred, bool pIsCreditNote, int pActiveUserID, bool pExcludeLevies, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // The edited transaction is cancelled and its edit saved as a new one that keeps the
            // creation date of the first.
            SdhTransactionModel lOld = await Load(pModel.TransactionID, DB, pDBTran);
            await SdhQuery.Execute("UPDATE SdTransactions SET Cancel_TransactionID=" + lOld.TransactionID + ",DateChanged=" + "'" + Methods.GetCurrentDate().ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                ",Change_UserID=" + DBUtils.SQLSetIdStr(pActiveUserID) + " WHERE (TransactionID=" + lOld.TransactionID + " OR LevySource_TransactionID=" + lOld.TransactionID + ") AND Cancel_TransactionID IS NULL", DB, pDBTran);
            pModel.SaveIsCreateFromEdit = true;
            pModel.TransactionID = -1;
            pModel.ChangeTransactionID = lOld.TransactionID;
            return await doSave(pModel, lOld.DateCreated, pAccountID, pReservationID, pOriginalReservationID, pProductID, pPaymentTypeID, pIsCashSale, pIsQuote, pIsTransferred, pIsCreditNote, pActiveUserID, pExcludeLevies, false, DB, pDBTran);
        }

        /// <summary>
        /// Moves the modifier lines of the tab pPosTabID from pTransactionID to pCancelTransactionID.
        /// </summary>
        private static async Task ReAllocateModifierTransactions(int pPosTabID, int pTransactionID, int pCancelTransactionID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            await SdhQuery.Execute("UPDATE SdTransactions SET Modifier_TransactionID=" + pCancelTransactionID + " WHERE PosTabID=" + pPosTabID + " AND Modifier_TransactionID=" + pTransactionID, DB, pDBTran);
        }

        /// <summary>
        /// Whether the channel commission pTran is kept (saved) when the charges move to the group's folio.
        /// </summary>
        private static async Task<bool> SaveChannelComms(SdhTransactionModel pTran)
        {
            // The commission that a channel charged on a reservation stays with the charges when
            // they move to the group's folio; one the venue raised itself does not.
            return DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT ChannelID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=@ResID",
                "@ResID", pTran.OriginalReservationID > 0 ? pTran.OriginalReservationID : pTran.ReservationID)) > 0;
        }

        /// <summary>
        /// Books the tip pAmount on the payment pPayment as a gratuity.
        /// </summary>
        public static async Task AddGratuity(SdhTransactionModel pPayment, decimal pAmount)
        {
            // The tip comes in with the payment pPayment, whose amount holds it, and is owed on to
            // the payment's user: a line of the same payment type beside it that gives the tip
            // back to the tab, so a tab paid in full with a tip stands at nil.
            SdhTransactionModel lTip = new SdhTransactionModel(pPayment.VenueID, TransactionTypes.DayEnd)
            {
                PaymentTypeID = pPayment.PaymentTypeID, Amount = Math.Abs(pAmount), Quantity = 1, PosTabID = pPayment.PosTabID, ReservationID = pPayment.ReservationID,
                AccountID = pPayment.AccountID, ContactID = pPayment.ContactID, UserID = pPayment.UserID, Tip_UserID = pPayment.Tip_UserID > 0 ? pPayment.Tip_UserID : pPayment.UserID,
                DateEffective = Methods.GetCurrentDate(), BankDate = Methods.GetCurrentDate(), DateCreated = Methods.GetCurrentDate(), TerminalID = pPayment.TerminalID,
                POSTerminalID = pPayment.POSTerminalID, Comments = "Gratuity", RevenueCentreID = pPayment.RevenueCentreID
            };
            await insertTransaction(lTip);
        }

        /// <summary>
        /// Whether the group has accommodation charges.
        /// </summary>
        public static Task<bool> GroupAccomChargeExist(SdhReservationModel pRes)
        {
            int lGroupID = pRes.GroupReservationFolio > 0 ? pRes.GroupReservationFolio : pRes.ReservationID;
            return DBUtils.Exists("SdTransactions", " WHERE Cancel_TransactionID IS NULL AND ProductTypeType=" + (int)ProductTypeTypes.Accommodation +
                " AND (ReservationID=" + lGroupID + " OR ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.Group_ReservationID=" + lGroupID + "))");
        }

        /// <summary>
        /// Moves the transactions of the reservation from one account to another.
        /// </summary>
        public static Task TransferAccountTransactions(int pResID, int pOldAccountID, int pNewAccountID, int pActiveUserID)
        {
            return transferAccountTransactions(pResID, pOldAccountID, pNewAccountID, pActiveUserID);
        }

        /// <summary>
        /// Books a refund of pAmount.
        /// </summary>
        public static Task<bool> CreateRefund(int pResID, int pAccountID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
        {
            return createRefund(pResID, pAccountID, pAmount, pRefundTypeID, pActiveUserID, pTerminalID, pConfID, pOriginalTranID);
        }

        /// <summary>
        /// Books a cancellation fee of pAmount.
        /// </summary>
        public static Task CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID)
        {
            return createCancellationFee(pResID, pAccountID, pAmount, pActiveUserID, pTerminalID, pConfID, pCancellationTransID);
        }

        /// <summary>
        /// The payments of the reservation that can be refunded.
        /// </summary>
        public static Task<List<RefundTransactions>> GetRefundTransactions(int pResID)
        {
            return loadRefundTransactions("P.ReservationID=@ID", pResID, true);
        }

        /// <summary>
        /// The payments that can be refunded, processed ones too if pIncludeProcessed.
        /// </summary>
        public static Task<List<RefundTransactions>> GetRefundTransactions(bool pIncludeProcessed)
        {
            return loadRefundTransactions("1=1", 0, pIncludeProcessed);
        }

        /// <summary>
        /// The refunds of the payment.
        /// </summary>
        public static Task<List<RefundTransactions>> GetRefundedTransactions(int pPaymentTranID)
        {
            return loadRefundedTransactions(pPaymentTranID);
        }

        /// <summary>
        /// The balance that can be refunded on the reservation.
        /// </summary>
        public static Task<decimal> GetRefundReservationBalance(int pResID)
        {
            // A reservation in credit (its payments above its charges) can have the credit refunded.
            decimal lBalance = CalcReservationBalance(pResID);
            return Task.FromResult(lBalance < 0 ? -lBalance : 0m);
        }

        /// <summary>
        /// The number of transactions to fix.
        /// </summary>
        public static Task<int> CountTransactionsToFix()
        {
            return DBUtils.CountRows("SdTransactions", mToFixWhere);
        }

        /// <summary>
        /// Fixes the transactions that CountTransactionsToFix counts.
        /// </summary>
        public static Task<bool> FixTransactions(int pActiveUserID)
        {
            return fixTransactions(pActiveUserID);
        }

        #region Columns and helpers of the bodies above

        internal static object id(int pID) => pID > 0 ? (object)pID : null;
        /// <summary>An ID as a parameter value: DBNull for none (0 or less).</summary>
        internal static object dbID(int pID) => pID > 0 ? (object)pID : DBNull.Value;
        internal static object date(DateTime pDate) => pDate <= new DateTime(1900, 1, 1) ? null : (object)pDate;
        internal static int toID(object pValue) => DBUtils.SQLGetObjectZeroId(pValue);
        internal static decimal toDec(object pValue) => DBUtils.SQLObjectGetDecimal(pValue);
        internal static DateTime toDate(object pValue) => pValue == null || pValue == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(pValue);
        internal static bool toBool(object pValue) => DBUtils.SQLGetObjectBoolean(pValue);
        internal static string toStr(object pValue) => DBUtils.SQLObjectGetString(pValue);

        private static SdhColumn<SdhTransactionModel> col(string pName, DbType pType, Func<SdhTransactionModel, object> pGet, Action<SdhTransactionModel, object> pSet)
        {
            return new SdhColumn<SdhTransactionModel>(pName, pType, pGet, pSet);
        }

        private static SdhColumn<SdhTransactionModel> col<T>(string pName, Func<SdhTransactionModel, T> pGet, Action<SdhTransactionModel, T> pSet)
        {
            return SdhColumn<SdhTransactionModel>.Of(pName, pGet, pSet);
        }

        /// <summary>
        /// The columns that a transaction is stored in; Cancel_TransactionID is only read (a cancel
        /// writes it), TransactionID is written from the model.
        /// </summary>
        private static readonly List<SdhColumn<SdhTransactionModel>> mColumns = new List<SdhColumn<SdhTransactionModel>>
        {
            col("TransactionID", DbType.Int32, M => M.TransactionID, null),
            col("VenueID", M => M.VenueID, (M, V) => M.VenueID = V),
            col("AccountID", M => M.AccountID, (M, V) => M.AccountID = V),
            col("ReservationID", M => M.ReservationID, (M, V) => M.ReservationID = V),
            col("TransferedFrom_ReservationID", M => M.OriginalReservationID, (M, V) => M.OriginalReservationID = V),
            col("ContactID", M => M.ContactID, (M, V) => M.ContactID = V),
            col("ProductID", M => M.ProductID, (M, V) => M.ProductID = V),
            col("PaymentTypeID", M => M.PaymentTypeID, (M, V) => M.PaymentTypeID = V),
            col("ExpenseTypeID", M => M.ExpenseTypeID, (M, V) => M.ExpenseTypeID = V),
            col("Amount", M => M.Amount, (M, V) => M.Amount = V),
            col("Tax1", M => M.Tax1, (M, V) => M.Tax1 = V),
            col("Tax1Perc", DbType.Decimal, M => (decimal)M.Tax1Perc, (M, V) => M.Tax1Perc = (double)toDec(V)),
            col("Tax1_TaxID", M => M.Tax1ID, (M, V) => M.Tax1ID = V),
            col("TaxLabel", M => M.TaxLabel, (M, V) => M.TaxLabel = V),
            col("Quantity", DbType.Decimal, M => (decimal)M.Quantity, (M, V) => M.Quantity = (short)toDec(V)),
            col("UnitPrice", M => M.UnitPrice, (M, V) => M.UnitPrice = V),
            col("CostPrice", M => M.CostPrice, (M, V) => M.CostPrice = V),
            col("DateCreated", M => M.DateCreated, (M, V) => M.DateCreated = V),
            col("DateEffective", M => M.DateEffective, (M, V) => M.DateEffective = V),
            col("BankDate", DbType.DateTime, M => date(M.BankDate) ?? date(M.DateCreated), (M, V) => M.BankDate = toDate(V)),
            col("Comments", M => M.Comments, (M, V) => M.Comments = V),
            col("UserID", M => M.UserID, (M, V) => M.UserID = V),
            col("Cancel_TransactionID", DbType.Int32, null, (M, V) => { M.CancelTransactionID = toID(V); M.IsCancelled = M.CancelTransactionID > 0; }),
            col("Conf_ReservationID", M => M.ConfResID, (M, V) => M.ConfResID = V),
            col("LevyID", M => M.LevyID, (M, V) => M.LevyID = V),
            col("LevySource_TransactionID", M => M.LevySource_TransactionID, (M, V) => M.LevySource_TransactionID = V),
            col("IsDeposit", M => M.IsDeposit, (M, V) => M.IsDeposit = V),
            col("IsCashSale", M => M.IsCashSale, (M, V) => M.IsCashSale = V),
            col("IsTransferred", M => M.IsTransferred, (M, V) => M.IsTransferred = V),
            col("IsLongStay", M => M.IsLongStay, (M, V) => M.IsLongStay = V),
            col("IsOpenBalance", M => M.IsOpenBalance, (M, V) => M.IsOpenBalance = V),
            col("Original_AccountID", M => M.OriginalAccountID, (M, V) => M.OriginalAccountID = V),
            col("RateNameID", M => M.RateNameID, (M, V) => M.RateNameID = V),
            col("RateType", DbType.Int32, M => M.RateType, (M, V) => M.RateType = toID(V)),
            col("PosTabID", M => M.PosTabID, (M, V) => M.PosTabID = V),
            col("CategoryID", M => M.CategoryID, (M, V) => M.CategoryID = V),
            col("SubCategoryID", M => M.SubCategoryID, (M, V) => M.SubCategoryID = V),
            col("MainCategoryID", M => M.MainCategoryID, (M, V) => M.MainCategoryID = V),
            col("MainSubCategoryID", M => M.MainSubCategoryID, (M, V) => M.MainSubCategoryID = V),
            col("RevenueCentreID", M => M.RevenueCentreID, (M, V) => M.RevenueCentreID = V),
            col("MainTerminalRevenueCentreID", M => M.MainTerminalRevenueCentreID, (M, V) => M.MainTerminalRevenueCentreID = V),
            col("TerminalID", DbType.String, M => string.IsNullOrEmpty(M.TerminalID) ? null : M.TerminalID, (M, V) => M.TerminalID = toStr(V)),
            col("POSTerminalIDs", M => M.POSTerminalID, (M, V) => M.POSTerminalID = V),
            col("Pastel_ExportID", M => M.Pastel_ExportID, (M, V) => M.Pastel_ExportID = V),
            col("Refund_TransactionID", M => M.RefundID, (M, V) => M.RefundID = V),
            col("Cancellation_TransactionID", M => M.CancellationID, (M, V) => M.CancellationID = V),
            col("Comm_TransactionID", M => M.CommTransID, (M, V) => M.CommTransID = V),
            col("CommissionPaid", DbType.Int32, M => M.CommissionPaid ? 1 : 0, (M, V) => M.CommissionPaid = toID(V) != 0),
            col("CreditNote_InvoiceID", M => M.CreditNote_InvoiceID, (M, V) => M.CreditNote_InvoiceID = V),
            col("ProductTypeType", DbType.Int32, M => (int)M.ProductTypeType, (M, V) => M.ProductTypeType = (ProductTypeTypes)toID(V)),
            col("ReceiptID", M => M.ReceiptID, (M, V) => M.ReceiptID = V),
            col("CashUpNumber", M => M.CashUpNumber, (M, V) => M.CashUpNumber = V),
            col("InHouse_DayEnd", DbType.Int32, M => M.InHouse_DayEnd, (M, V) => M.InHouse_DayEnd = toID(V)),
            col("Debtors_DayEnd", DbType.Int32, M => M.Debtors_DayEnd, (M, V) => M.Debtors_DayEnd = toID(V)),
            col("ChangeReason", M => M.ChangeReason, (M, V) => M.ChangeReason = V),
            col("DateChanged", M => M.DateChanged, (M, V) => M.DateChanged = V),
            col("Change_UserID", M => M.ChangeByUserID, (M, V) => M.ChangeByUserID = V),
            col("ForexAmount", M => M.ForexAmount, (M, V) => M.ForexAmount = V),
            col("ForexCurrencyID", M => M.ForexCurrencyID, (M, V) => M.ForexCurrencyID = V),
            col("ForexSymbol", M => M.ForexSymbol, (M, V) => M.ForexSymbol = V),
            col("POSComment", M => M.POSComment, (M, V) => M.POSComment = V),
            col("StorageAreaID", M => M.StorageAreaID, (M, V) => M.StorageAreaID = V),
            col("RetainedCreditSource_TransactionID", M => M.RetainedCreditSource_TransactionID, (M, V) => M.RetainedCreditSource_TransactionID = V),
            col("Room_ProductID", M => M.Room_ProductID, (M, V) => M.Room_ProductID = V),
            col("PackageID", M => M.PackageID, (M, V) => M.PackageID = V),
            col("Adults", DbType.Int32, M => (int)M.Adults, (M, V) => M.Adults = (short)toID(V)),
            col("IsPOSDouble", M => M.IsPOSDouble, (M, V) => M.IsPOSDouble = V),
            col("Tip_UserID", M => M.Tip_UserID, (M, V) => M.Tip_UserID = V),
            col("StockUpdated", M => M.StockUpdated, (M, V) => M.StockUpdated = V),
            col("StockExcluded", M => M.StockExcluded, (M, V) => M.StockExcluded = V),
            col("IsStockProcessed", M => M.IsStockProcessed, (M, V) => M.IsStockProcessed = V),
            col("ZapperID", M => M.ZapperID, (M, V) => M.ZapperID = V),
            col("IsPOSPrinted", M => M.IsPOSPrinted, (M, V) => M.IsPOSPrinted = V),
        };

        /// <summary>
        /// The transactions that pWhere (a clause on SdTransactions, with the parameters pParams) selects.
        /// </summary>
        private static async Task<List<SdhTransactionModel>> loadTransactions(string pWhere, List<DBParam> pParams, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            List<SdhTransactionModel> lList = new List<SdhTransactionModel>();
            IDatabase DB = pDB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                List<SdhColumn<SdhTransactionModel>> lRead = mColumns.FindAll(C => C.Set != null || C.Name == "TransactionID");
                DB.CreateCommand("SELECT " + string.Join(",", lRead.ConvertAll(C => "SdTransactions." + C.Name)) + " FROM SdTransactions WITH (NOLOCK) " + pWhere, pDBTran);
                foreach (DBParam lParam in pParams ?? new List<DBParam>()) DB.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhTransactionModel lTran = new SdhTransactionModel(SdlCache.ActiveVenue?.VenueID ?? 0);
                        for (int i = 0; i < lRead.Count; i++)
                        {
                            object lValue = SQLdta.GetValue(i);
                            if (lRead[i].Set == null) lTran.TransactionID = toID(lValue);
                            else lRead[i].Set(lTran, lValue);
                        }
                        lTran.Saved = true;
                        lList.Add(lTran);
                    }
                }
            }
            finally
            {
                if (pDB == null) DB.Dispose();
            }
            return lList;
        }

        /// <summary>
        /// The connection (and database transaction) of the save in progress, when its caller gave one.
        /// </summary>
        private static readonly System.Threading.AsyncLocal<(IDatabase DB, DbTransaction Tran)> mSaveConnection = new System.Threading.AsyncLocal<(IDatabase DB, DbTransaction Tran)>();

        /// <summary>
        /// The next TransactionID: on the connection of the save in progress, so that a save nested
        /// in an open database transaction does not wait for it; else as SdlSequence gives it.
        /// </summary>
        private static Task<int> nextTransactionID()
        {
            return nextID("SdTransactions", mSaveConnection.Value.DB, mSaveConnection.Value.Tran);
        }

        /// <summary>
        /// The next ID of pTable from SdlSequence: on pDB (in pDBTran) when given.
        /// </summary>
        internal static Task<int> nextID(string pTable, IDatabase pDB, DbTransaction pDBTran)
        {
            return SdlSequence.GetNextValue(pTable, pDB, pDBTran);
        }

        /// <summary>
        /// Inserts pModel as it stands, with a new TransactionID.
        /// </summary>
        private static async Task insertTransaction(SdhTransactionModel pModel)
        {
            TransactionInsertData lInsert = await GetTransactionInsertData(pModel, pModel.PaymentTypeID, false);
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(lInsert.InsertStr);
                foreach (SqlParamaterStruct lParam in lInsert.ParamaterList) DB.AddParameter(lParam.Name, lParam.Type, lParam.Value);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// The revenue centre of the category, else of the terminal, on the first of the terminals pTerminalIDs.
        /// </summary>
        private static int getRevenueCentre(string pTerminalIDs, int pCategoryID, int pSubCategoryID)
        {
            string lTerminal = (pTerminalIDs ?? "").Split(',')[0].Trim();
            if (lTerminal.Length == 0) return 0;
            return DBUtils.SQLObjectGetId(SdhQuery.Scalar("SELECT ISNULL((SELECT TOP 1 X.RevenueCentreID FROM SxTerminalCategoryRevenue X WITH (NOLOCK) WHERE X.TerminalNo=@Terminal AND X.CategoryID=@CategoryID AND (X.SubCategoryID IS NULL OR X.SubCategoryID=@SubCategoryID) ORDER BY X.SubCategoryID DESC)," +
                "(SELECT TOP 1 T.RevenueCentreID FROM SdPOSTerminals T WITH (NOLOCK) WHERE T.TerminalNo=@Terminal))",
                "@Terminal", lTerminal, "@CategoryID", pCategoryID, "@SubCategoryID", pSubCategoryID).GetAwaiter().GetResult());
        }

        private static async Task transferAccountTransactions(int pResID, int pOldAccountID, int pNewAccountID, int pActiveUserID)
        {
            // The uninvoiced transactions of the reservation on the old account go to the new one
            // (to the guest when pNewAccountID is none).
            await SdhQuery.Execute("UPDATE SdTransactions SET AccountID=@NewAccountID,Original_AccountID=ISNULL(Original_AccountID,AccountID),DateChanged=@Date,Change_UserID=@UserID WHERE ReservationID=@ResID AND Cancel_TransactionID IS NULL AND " +
                (pOldAccountID > 0 ? "AccountID=@OldAccountID" : "AccountID IS NULL") +
                " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")", "@NewAccountID", SdhTransaction.dbID(pNewAccountID), "@Date", Methods.GetCurrentDate(), "@UserID", SdhTransaction.dbID(pActiveUserID), "@ResID", pResID, "@OldAccountID", pOldAccountID);
            await UpdateBalances(pResID);
        }

        /// <summary>
        /// A refund pays pAmount back out of the reservation (or conference) pResID: a line of the refund
        /// payment type whose amount is positive, against the payment pOriginalTranID.
        /// </summary>
        private static async Task<bool> createRefund(int pResID, int pAccountID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
        {
            int lResID = pResID > 0 ? pResID : pConfID;
            if (pAmount == 0 || pRefundTypeID <= 0) return false;
            DateTime lNow = Methods.GetCurrentDate();
            SdhTransactionModel lRefund = new SdhTransactionModel(SdlCache.ActiveVenue?.VenueID ?? 0, TransactionTypes.DayEnd)
            {
                ReservationID = lResID, OriginalReservationID = lResID, ConfResID = pConfID, AccountID = pAccountID,
                ContactID = pAccountID > 0 || lResID <= 0 ? 0 : await SdhReservation.GetContactID(lResID),
                PaymentTypeID = pRefundTypeID, Amount = Math.Abs(pAmount), Quantity = 1, RefundID = pOriginalTranID,
                DateCreated = lNow, DateEffective = lNow, BankDate = lNow, UserID = pActiveUserID, TerminalID = pTerminalID,
                Comments = "Refund" + (lResID > 0 ? " on Folio " + lResID : "")
            };
            lRefund.UnitPrice = lRefund.Amount;
            await insertTransaction(lRefund);
            await UpdateBalances(lResID);
            return lRefund.Saved;
        }

        /// <summary>
        /// A cancellation fee keeps pAmount of what was paid: a charge of the cancellation fee
        /// product (3) against the payment pCancellationTransID.
        /// </summary>
        private static async Task createCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID)
        {
            int lResID = pResID > 0 ? pResID : pConfID;
            DateTime lNow = Methods.GetCurrentDate();
            SdhTransactionModel lFee = new SdhTransactionModel(SdlCache.ActiveVenue?.VenueID ?? 0, TransactionTypes.DayEnd)
            {
                ReservationID = lResID, OriginalReservationID = lResID, ConfResID = pConfID, AccountID = pAccountID,
                ContactID = pAccountID > 0 || lResID <= 0 ? 0 : await SdhReservation.GetContactID(lResID),
                ProductID = (int)Products.CancellationFee, Amount = Math.Abs(pAmount), Quantity = 1, CancellationID = pCancellationTransID,
                DateCreated = lNow, DateEffective = lNow, BankDate = lNow, UserID = pActiveUserID, TerminalID = pTerminalID,
                Comments = "Cancellation Fee" + (lResID > 0 ? " on Folio " + lResID : "")
            };
            lFee.UnitPrice = lFee.Amount;
            await insertTransaction(lFee);
            if (!lFee.Saved) throw new Exception("The cancellation fee of folio " + lResID + " was not saved");
            if (pCancellationTransID > 0) await UpdateRefunCancellationID(pCancellationTransID, lFee.TransactionID);
            await UpdateBalances(lResID);
        }

        /// <summary>
        /// The payments (not refunds) that pWhere selects, each with what was refunded or kept as
        /// a cancellation fee against it; without pIncludeProcessed only those with something left.
        /// </summary>
        private static async Task<List<RefundTransactions>> loadRefundTransactions(string pWhere, int pID, bool pIncludeProcessed)
        {
            List<RefundTransactions> lList = await SdhQuery.Items("SELECT P.TransactionID,P.ReservationID,P.AccountID,P.ContactID,P.PaymentTypeID,P.BankDate,P.Amount,P.Comments," +
                "(SELECT ISNULL(SUM(R.Amount),0) FROM SdTransactions R WITH (NOLOCK) WHERE (R.Refund_TransactionID=P.TransactionID OR R.Cancellation_TransactionID=P.TransactionID) AND R.Cancel_TransactionID IS NULL) " +
                "FROM SdTransactions P WITH (NOLOCK) LEFT JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID=P.PaymentTypeID WHERE " + pWhere +
                " AND P.PaymentTypeID IS NOT NULL AND P.Amount<0 AND P.Cancel_TransactionID IS NULL AND ISNULL(PT.ShowRefund," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY P.TransactionID",
                async (DB, SQLdta) => new RefundTransactions
                {
                    TransactionID = await DB.SQLGetId(SQLdta, 0), ReservationID = await DB.SQLGetId(SQLdta, 1), AccountID = await DB.SQLGetId(SQLdta, 2),
                    ContactID = await DB.SQLGetId(SQLdta, 3), PaymentTypeID = await DB.SQLGetId(SQLdta, 4), BankDate = await DB.SQLGetDateTime(SQLdta, 5),
                    Amount = -await DB.SQLGetDecimal(SQLdta, 6), Comments = await DB.SQLGetString(SQLdta, 7), RefundedAmount = await DB.SQLGetDecimal(SQLdta, 8)
                }, "@ID", pID);
            lList.ForEach(T => T.Balance = T.Amount - T.RefundedAmount);
            return lList.FindAll(T => pIncludeProcessed || T.Balance > 0);
        }

        private static async Task<List<RefundTransactions>> loadRefundedTransactions(int pPaymentTranID)
        {
            List<RefundTransactions> lList = new List<RefundTransactions>();
            foreach (SdhTransactionModel lTran in await loadTransactions("WHERE SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.Refund_TransactionID=@ID OR SdTransactions.Cancellation_TransactionID=@ID) ORDER BY SdTransactions.TransactionID",
                new List<DBParam> { new DBParam { Name = "@ID", DBType = DbType.Int32, Value = pPaymentTranID } }))
            {
                lList.Add(new RefundTransactions
                {
                    TransactionID = lTran.TransactionID, ReservationID = lTran.ReservationID, AccountID = lTran.AccountID, ContactID = lTran.ContactID,
                    PaymentTypeID = lTran.PaymentTypeID, BankDate = lTran.BankDate, Amount = lTran.Amount, Comments = lTran.Comments, RefundedAmount = lTran.Amount
                });
            }
            return lList;
        }

        /// <summary>
        /// The reservation transactions that have lost their link: neither a contact nor an account.
        /// </summary>
        private const string mToFixWhere = " WHERE ReservationID IS NOT NULL AND ContactID IS NULL AND AccountID IS NULL AND IsCashSale=0";

        private static async Task<bool> fixTransactions(int pActiveUserID)
        {
            // Each gets the contact of its reservation, as a save would have given it.
            await SdhQuery.Execute("UPDATE SdTransactions SET ContactID=(SELECT R.ContactID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=SdTransactions.ReservationID),DateChanged=@Date,Change_UserID=@UserID" + mToFixWhere, "@Date", Methods.GetCurrentDate(), "@UserID", SdhTransaction.dbID(pActiveUserID));
            return await CountTransactionsToFix() == 0;
        }

        #endregion
    }
}
