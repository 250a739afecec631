/*
 * Cancels, reverses and edits SdTransactions rows, and keeps their linked rows, stock and
 * reservation balances in step. An edit is a cancel-then-recreate: EditTransaction loads the
 * stored row and sends payment edits to updatePayment. It refuses invoiced or exported rows,
 * cancels the stored row through cancelTransaction with the from-edit flag, and inserts the edited
 * model through CreateFromEdit, all inside one database transaction that it owns only when the
 * caller passed none. cancelTransaction cancels dependent tip, levy and retained-credit rows
 * first, then marks the row cancelled, follows its commission, change and recipe-credit links,
 * refreshes balances and returns cost to stock. CancelReservationTransactions screens a batch and
 * reports the rows it skipped, while UpdateID rewrites one foreign key and, for products, renames
 * the levy rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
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
        /// Cancels an existing transaction
        /// </summary>
        /// <param name="pModel">[SdhTransactionModel] Transaction to be canceled</param>
        /// <param name="pReason">[string] Reason for canceling</param>
        /// <param name="pFromEditTranFunction">[bool] Call was generated from edit transaction function</param>
        /// <param name="pActiveUserID"> UserID of user applying the cancellation to the transaction</param>
        /// <param name="pUpdateStock">Should the stockmovements be updated based on adding/canceling of transactions</param>
        /// <param name="pSuperVisorUserID">UserID of supervisor actually canceling the transaction - if not 0 or specific</param>
        /// <param name="pSkipStockLoss">Skip recording a stock loss for the canceled transaction</param>
        /// <param name="DB">[DatabaseInterface.IDatabase] Database Handler object for re-using database connections</param>
        /// <param name="pDBTran">[DbTransaction] Database Transaction object</param>
        /// <returns>[bool] Success or failure</returns>
        private static async Task<bool> cancelTransaction(SdhTransactionModel pModel, string pReason, bool pFromEditTranFunction, int pActiveUserID, bool pUpdateStock, int pSuperVisorUserID = -1,
            bool pSkipStockLoss = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // When the caller passes no handler, one is created just before the UPDATE and
            // disposed in finally; the earlier Load, IsInvoiced and CancelExtraTransactions calls
            // receive DB exactly as the caller passed it.
            var doDispose = DB == null;

            // errorMessage becomes the message of the exception thrown from catch. It switches to
            // the cost-price text once that step starts, so failures there are reported as
            // cost-price errors.
            var errorMessage = "Could not update the transaction";

            try
            {
                #region Check if transaction is an accommodation or non-accommodation transaction 

                // Dependent rows are cancelled before the main row. The branches are exclusive: a
                // ProductID marks a non-accommodation row, otherwise an ExpenseTypeID marks
                // accommodation (including taxes), otherwise a reservation credit-note payment is
                // checked.
                if (pModel.ProductID > 0)
                {
                    // non-accommodation
                    if (pModel.ProductID == (int)SpecSdlTransactionProducts.TipPaidTo) //transaction is tip to
                    {
                        // Cancels every other row whose TipPaid_TransactionID points at this one;
                        // the TransactionID<> clause keeps the row from selecting itself.
                        await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE TipPaid_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB,
                            pDBTran: pDBTran);
                    }

                    // Levy rows hold the charged row's ID in LevySource_TransactionID, so
                    // cancelling any product row also cancels each levy raised on it, tip or not.
                    await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE LevySource_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB,
                        pDBTran: pDBTran);
                }
                else if (pModel.ExpenseTypeID > 0) // accommodation (also covers taxes)
                {
                    // Same tip cleanup as the product branch, keyed on the expense type;
                    // accommodation rows are not searched for levy dependents here.
                    if (pModel.ExpenseTypeID == (int)SpecSdlTransactionExpenseTypes.TipPaidTo) //transaction is tip to
                    {
                        await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE TipPaid_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID, pActiveUserID, DB: DB,
                            pDBTran: pDBTran);
                    }
                }
                else if (pModel.ReservationID > 0 && pModel.PaymentTypeID == (int)SpecSdlPaymentType.CreditNotePayment) //transaction is a credit note refund
                {
                    // Rows that hold this credit-note refund's ID in
                    // RetainedCreditSource_TransactionID are cancelled along with it.
                    await CancelExtraTransactions(pReason, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE RetainedCreditSource_TransactionID=" + pModel.TransactionID + " AND TransactionID<>" + pModel.TransactionID,
                        pActiveUserID, DB: DB, pDBTran: pDBTran);
                }
                #endregion

                #region Load and process existing transaction
                // Reloads the stored row so the checks below use persisted values such as
                // CancelTransactionID, ChangeTransactionID and RecipeCredit_TransactionID. If no
                // row is found, control falls through to return false.
                var pTran = await Load(pModel.TransactionID, DB, pDBTran);

                if (pTran != null)
                {
                    // A CancelTransactionID of zero or less means the row is still live; an
                    // already-cancelled row skips all the work below.
                    if (pTran.CancelTransactionID <= 0) //Not already canceled
                    {
                        // Check if it is not part of an invoice
                        if (IsInvoiced(pTran.TransactionID, DB, pDBTran))
                        {
                            // Invoiced rows are left untouched and the caller gets false.
                            return false;
                        }

                        // Cancel_TransactionID is set to the row's own ID, marking it as
                        // self-cancelled. The change user, the override supervisor and the reason
                        // are stored on the same row.
                        var pSQL = "UPDATE SdTransactions SET Cancel_TransactionID=" + pModel.TransactionID + ",DateChanged=@DateChanged,Change_UserID=" + DBUtils.SQLSetIdStr(pActiveUserID) +
                            ",Override_UserID=" + DBUtils.SQLSetIdStr(pSuperVisorUserID) + ",ChangeReason=" + DBUtils.SQLString(pReason);

                        // && binds tighter than ||, so StockExcluded is cleared when pUpdateStock
                        // is true, or else for a POS-tab sale on a reservation or account when
                        // stock loss isn't skipped. Example: pUpdateStock=false, PosTabID=7,
                        // ReservationID=0, AccountID=3, pSkipStockLoss=false gives true.
                        if (pUpdateStock || pModel.PosTabID > 0 && !pSkipStockLoss && (pModel.ReservationID > 0 || pModel.AccountID > 0))
                        {
                            pSQL += ",StockExcluded = " + DatabaseHandler.SQLBoolean(false);
                        }

                        // The IS NULL guard makes the update affect nothing when the row was
                        // already cancelled elsewhere, so the affected-row count below shows
                        // whether this call did the cancel.
                        pSQL += " WHERE TransactionID=" + pModel.TransactionID + " AND Cancel_TransactionID IS NULL";

                        // Only a handler created here is disposed in finally.
                        if(doDispose)
                            DB = DatabaseHandler.GetDatabaseHandler();
                        
                        DB.CreateCommand(pSQL, pDBTran);
                        // The change date goes in as a typed DateTime parameter rather than as
                        // text in the SQL.
                        DB.AddParameter("@DateChanged", DbType.DateTime, Methods.GetCurrentDate());

                        // Only when exactly one row changed is the model marked cancelled and its
                        // payment allocations reversed. The reversal is booked to the supervisor
                        // when one is given (ID above zero), else to the active user. The
                        // commission, link and balance steps below run either way.
                        if (await DB.ExecuteNonQuery() == 1)
                        {
                            pModel.CancelTransactionID = pModel.TransactionID;
                            await SdhInvoice.ReversePaymentAllocation(pModel.TransactionID, (pSuperVisorUserID > 0 ? pSuperVisorUserID : pActiveUserID), -1, DB, pDBTran);
                        }

                        // Update commision
                        if (pModel.CommTransID > 0) //Cancel commission transaction for cancellation order
                        {
                            // A row with a CommTransID is a cancellation order: its commission row
                            // is loaded and marked unpaid, not cancelled.
                            var commTran = await Load(pModel.CommTransID, DB, pDBTran);

                            if (commTran != null)
                                await UpdateCommPaid(false, commTran.TransactionID, DB, pDBTran);
                        }
                        else // Commission Transaction for Payment
                        {
                            // Otherwise any commission row raised for this payment is looked up
                            // and cancelled outright through CancelTransaction, on the same
                            // handler and transaction.
                            var commTranID = await checkForCommission(pModel.TransactionID, DB, pDBTran);

                            if (commTranID > 0)
                            {
                                var commTran = await Load(commTranID, DB, pDBTran);

                                if (commTran != null)
                                    await CancelTransaction(commTran, pReason, pActiveUserID, DB: DB, pDBTran: pDBTran);
                            }
                        }

                        // If from edit transaction, don't cancel the edited transaction but re-enter the qty and not store the same transaction ID
                        // (for room move transactions and resetafternight records)
                        if (!pFromEditTranFunction && pTran.ChangeTransactionID > 0)
                        {
                            // Rows from room moves and reset-after-night records carry a
                            // ChangeTransactionID, and the linked row is cancelled as well. During
                            // an edit it is left alone because the edit re-enters the quantity.
                            var changeTran = await Load(pTran.ChangeTransactionID, DB, pDBTran);

                            if (changeTran != null)
                                await CancelTransaction(changeTran, pReason, pActiveUserID, DB: DB, pDBTran: pDBTran);
                        }

                        if (pTran.RecipeCredit_TransactionID > 0)
                        {
                            // A recipe credit row linked to this sale is cancelled with it.
                            var creditTran = await Load(pTran.RecipeCredit_TransactionID, DB, pDBTran);

                            if (creditTran != null)
                                await CancelTransaction(creditTran, pReason, pActiveUserID, DB: DB, pDBTran: pDBTran);
                        }

                        // Update reservation balances
                        UpdateBalances(pModel.ReservationID, DB, pDBTran);

                        // pTran here is the reloaded canceled row, whose reservation may
                        // differ from the model's. Both balances are
                        // refreshed, and the same reservation is not refreshed twice.
                        if (pTran.ReservationID != pModel.ReservationID)
                            UpdateBalances(pTran.ReservationID, DB, pDBTran);

                        // Re-enter cost price
                        errorMessage = "Error re-entering cost price";
                        // Cost is only returned to stock for non-accommodation products sold with
                        // a cost price above zero.
                        if (pModel.ProductID > 0 && SdhProduct.IsNonAccommodation(pModel.ProductID) && pModel.CostPrice > 0)
                        {
                            var pProduct = SdhProduct.GetProduct(pModel.ProductID);
                            if (!pProduct.IsRecipe)
                            {
                                // pTotalQty is converted to the base unit used by goods received;
                                // measurement types other than volume and weight keep the plain
                                // sold quantity.
                                decimal pTotalQty = (decimal)pModel.Quantity;

                                switch (pProduct.MeasurementTypeID)
                                {
                                    case (int)MeasurementType.Volume:
                                        // Bulk products are sold per litre or kilogram, so the
                                        // quantity is scaled to ML or MG: 2.5 L becomes 2500 ML,
                                        // and 0.2 KG becomes 200000 MG.
                                        if (pProduct.IsBulkProduct)
                                        {
                                            //LTR ==> ML
                                            pTotalQty = (decimal)(pModel.Quantity * 1000);
                                        }
                                        else
                                        {
                                            // Packaged products multiply by their SalesQuantity: 3
                                            // units of a 330 ML item give 990 ML.
                                            pTotalQty = (decimal)pModel.Quantity * pProduct.SalesQuantity;
                                        }
                                        break;
                                    case (int)MeasurementType.Weight:
                                        if (pProduct.IsBulkProduct)
                                        {
                                            //KG ==> MG
                                            pTotalQty = (decimal)(pModel.Quantity * 1000000);
                                        }
                                        else
                                        {
                                            pTotalQty = (decimal)pModel.Quantity * pProduct.SalesQuantity;
                                        }
                                        break;
                                }

                                // reEnterCostPrice swallows its own errors, so a failed stock
                                // return does not stop the cancellation.
                                await reEnterCostPrice(pModel, pProduct, pTotalQty);

                               

                                // This is the same POS-tab, skip and folio condition as the
                                // StockExcluded clause, so a recorded loss lines up with the stock
                                // flag change. The loss is built from pTran, the reloaded
                                // canceled row.
                                if (pModel.PosTabID > 0 && !pSkipStockLoss && (pModel.ReservationID > 0 || pModel.AccountID > 0))
                                {
                                    // The stock loss uses the same POS-tab, skip and folio test as
                                    // the StockExcluded clause. It is built from the reloaded row,
                                    // so it carries the stored storage area, department and
                                    // quantity plus the cancel reason.
                                    await StockLoss.Save(new StockLossModel
                                    {
                                        TransactionID = pTran.TransactionID,
                                        ProductID = pTran.ProductID,
                                        StorageAreaID = pTran.StorageAreaID,
                                        SalesDepartmentID = pTran.SalesDepartmentID,
                                        PosTabID = pTran.PosTabID,
                                        Quantity = (decimal)pTran.Quantity,
                                        Reason = pReason
                                    });
                                    }
                            }
                            else
                            {
                                //Gets the recipe products details
                                var recipeProducts = await Recipes.GetRecipeProductsDetails(pProduct.ProductID, pTran.DateCreated);

                                // Each ingredient of a recipe is returned separately, using the
                                // recipe as it stood on the sale's DateCreated. The ingredient
                                // quantity is multiplied by the sold quantity, and by 1000 for
                                // weight ingredients: 0.15 per portion × 4 portions = 0.6, which
                                // becomes 600.
                                for (int i = 0; i < recipeProducts.Count; i++)
                                {
                                    var recipeProduct = SdhProduct.GetProduct(recipeProducts[i].ProductId);

                                    var totalQty = recipeProducts[i].Qty * (decimal)pModel.Quantity;
                                    if (recipeProduct != null && recipeProduct.MeasurementTypeID == (int)MeasurementType.Weight)
                                        totalQty *= 1000;

                                    // CostPrice is overwritten with each ingredient's cost because
                                    // reEnterCostPrice reads it from the model; after the loop,
                                    // pModel holds the last ingredient's cost.
                                    pModel.CostPrice = recipeProducts[i].CostPrice;
                                    await reEnterCostPrice(pModel, recipeProduct, totalQty);
                                    
                                }
                            }
                        }
                        // true is returned once a live, uninvoiced row reaches this point, whether
                        // or not the UPDATE itself changed a row.
                        return true;
                    }
                    // For an already-cancelled row, the stored cancel ID is copied onto the
                    // caller's model and false is returned.
                    pModel.CancelTransactionID = pTran.CancelTransactionID;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Every failure is rethrown wrapped with errorMessage, keeping the original as the
                // inner exception.
                throw new Exception(errorMessage, ex);
            }
            finally
            {
                // A caller's handler stays open for the caller's own transaction.
                if(doDispose)
                    DB?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Cancels a list of transactions for a reservation
        /// Used by the Booking allocation pop-up
        /// </summary>
        /// <param name="pTranIDs">List of transaction Ids</param>
        /// <param name="pReason">Reason for cancellation</param>
        /// <param name="pReservationID">ReservationID of transaction owner</param>
        /// <param name="pActiveUserID">UserID of user cancelling</param>
        /// <returns><see cref="ReservationTransCanceledStruct"/>Success, failure and notices</returns>
        public static async Task<ReservationTransCanceledStruct> CancelReservationTransactions(List<int> pTranIDs, string pReason, int pReservationID, int pActiveUserID)
        {
            var depositReversed = false;

            // canceledTransIDs is returned, and editedResIDs collects each distinct reservation
            // needing a balance refresh. The three string lists gather, without duplicates, the
            // Comments of rows skipped as processed, closed (exported) or invoiced, for the
            // message.
            var canceledTransIDs = new List<int>();
            var editedResIDs = new List<int>();
            var transactionsInvoiced = new List<string>();
            var transactionsClosed = new List<string>();
            var transactionsProcessed = new List<string>();

            try
            {
                // All requested rows are loaded in one query built from the ID list, e.g. [12, 15]
                // gives IN (12, 15).
                var transacts = await LoadTransactions("WHERE SdTransactions.TransactionID IN (" + string.Join(", ", pTranIDs.Select(x => x.ToString()).ToArray()) + ")");

                // The manager-security permission decides whether an invoiced credit note's
                // invoice line is flagged cancelled below.
                var userMayExecute113 = await SdhUserSecurity.UserMayExecute(pActiveUserID, Convert.ToInt32(SpecSdlUserFunctions.AllowManagerSecurity));

                foreach (var trans in transacts)
                {
                    // A row is skipped when its refund or cancellation counterpart is also in the
                    // batch, so only the counterpart goes through the steps below.
                    if (trans.RefundID > 0 && transacts.Any(T => T.TransactionID == trans.RefundID))
                        continue;

                    if (trans.CancellationID > 0 && transacts.Any(T => T.TransactionID == trans.CancellationID))
                        continue;

                    // Paid tips are not reversed; their Comments are listed as processed.
                    if (trans.TipPaid) //tip has been processed already
                    {
                        if (!transactionsProcessed.Contains(trans.Comments))
                        {
                            transactionsProcessed.Add(trans.Comments); //Transaction already processed                        
                        }
                        continue;
                    }

                    // Exported rows count as closed and are skipped.
                    if (await IsExported(trans.TransactionID))
                    {
                        if (!transactionsClosed.Contains(trans.Comments))
                            transactionsClosed.Add(trans.Comments);

                        continue;
                    }

                    // A credit note is a Credit08 expense row linked to a credit-note invoice.
                    var isCreditNote = (trans.ExpenseTypeID == (int)SpecSdlTransactionExpenseTypes.Credit08) && (trans.CreditNote_InvoiceID > 0);
                    var invoiced = IsInvoiced(trans.TransactionID);

                    // With the ESD interface active, invoiced rows are skipped with no message
                    // entry, credit notes included.
                    if (SdlCache.Interfaces.ESDActive && invoiced)
                        continue;

                    // For a permitted user, the credit note's allocated invoice line for this
                    // transaction is flagged cancelled before the cancel. This uses its own
                    // handler and no database transaction.
                    if (isCreditNote && userMayExecute113)
                    {
                        var pSQL = "UPDATE " + SdlCache.GetSharedTableName("SxInvoiceTransaction") + " SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID=" + trans.CreditNote_InvoiceID + " AND IsAllocated=" +
                                  DatabaseHandler.SQLBoolean(true) + " AND TransactionID = " + trans.TransactionID;

                        using (var DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(pSQL);
                            await DB.ExecuteNonQuery();
                        }
                    }

                    // Invoiced rows that are not credit notes are listed and skipped. A credit
                    // note from a user without the permission still goes on to the cancel, with
                    // its invoice line unchanged.
                    if (!isCreditNote && invoiced)
                    {
                        if (!transactionsInvoiced.Contains(trans.Comments))
                            transactionsInvoiced.Add(trans.Comments);

                        continue;
                    }

                    List<SdhTransactionModel> paymentsToReverse;

                    // CheckRefundedPaymentForCancel can veto the row and supplies the payments to
                    // reverse; through its ref parameters it can also add entries to the invoiced
                    // and closed lists.
                    if (!CheckRefundedPaymentForCancel(trans, out paymentsToReverse, ref transactionsInvoiced, ref transactionsClosed))
                        continue;

                    // Only rows that report success are returned as cancelled, but the reservation
                    // is queued for a balance refresh either way.
                    if (await CancelTransaction(trans, pReason, pActiveUserID, paymentsToReverse))
                        canceledTransIDs.Add(trans.TransactionID);

                    // Once any deposit payment has been seen, the flag stays true.
                    if (!depositReversed)
                        depositReversed = trans.IsDeposit && (trans.PaymentTypeID > 0);

                    // A reversed credit note gets its own activity entry against the requested
                    // reservation.
                    if (isCreditNote)
                        await SdlActivityLog.AddActivity("User reversed Credit Note", ActivityCategory.Transaction, pReservationID, pActiveUserID);

                    if (!editedResIDs.Contains(trans.ReservationID))
                        editedResIDs.Add(trans.ReservationID);
                }

                // Balances are refreshed once per distinct reservation after the loop, not once
                // per row.
                UpdateBalances(editedResIDs);

                // One summary activity entry is written for the requested reservation, even when
                // nothing was cancelled.
                await SdlActivityLog.AddActivity("User reversed transaction(s)", ActivityCategory.Transaction, pReservationID, pActiveUserID);

                // The message lists processed, then closed, then invoiced rows, one per line, and
                // ends with a shared suffix. Example: one invoiced 'Bar sale' gives "'Bar sale'
                // has been invoiced", two new lines, then " and may not be reversed."
                var s = string.Empty;

                if ((transactionsProcessed != null) && (transactionsProcessed.Count > 0))
                {
                    for (int i = 0; i < transactionsProcessed.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(s)) s += Environment.NewLine;
                        s += "'" + transactionsProcessed[i] + "' has been processed";
                    }
                }

                if ((transactionsClosed != null) && (transactionsClosed.Count > 0))
                {
                    for (int i = 0; i < transactionsClosed.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(s)) s += Environment.NewLine;
                        s += "'" + transactionsClosed[i] + "' has been closed";
                    }
                }

                if ((transactionsInvoiced != null) && (transactionsInvoiced.Count > 0))
                {
                    for (int i = 0; i < transactionsInvoiced.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(s)) s += Environment.NewLine;
                        s += "'" + transactionsInvoiced[i] + "' has been invoiced";
                    }
                }

                if (!string.IsNullOrEmpty(s))
                    s += Environment.NewLine + Environment.NewLine + " and may not be reversed.";

                // Canceled is true whenever no exception occurs; CanceledTransactionIDs and
                // Message carry the real outcome.
                return new ReservationTransCanceledStruct
                {
                    Canceled = true,
                    CanceledTransactionIDs = canceledTransIDs,
                    Message = s
                };
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped, with the original as the inner exception.
                throw new Exception("Error reversing reservation transactions", ex);
            }
        }

        /// <summary>
        /// Updates the latest cost price based on transaction if the cost price differs 
        /// </summary>
        /// <param name="pModel">[SdhTransactionModel] transaction Model</param>
        /// <param name="pProduct">[SdhProductModel] Product</param>
        /// <param name="pTotalQty">[decimal] Total quantity (Number of unit of measurement) e.g. ML or MG</param>
        /// <returns></returns>
        private static async Task reEnterCostPrice(SdhTransactionModel pModel, SdhProductModel pProduct, decimal pTotalQty)
        {
            // Goods-received rows for a small (localised) product are kept against its master
            // product, so every lookup and insert here uses MasterProductID in that case. Stock is
            // only returned when goods-received history already exists, and any error in the
            // method is swallowed by the empty catch.
            try
            {
                //Check if stock is tracked...if not, can ignore process
                if (!await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE ProductId=" + DBUtils.SQLSetIdStr(pProduct.IsSmallProduct ? pProduct.MasterProductID : pProduct.ProductID)))
                    return;

                var goodsReceivedList = new List<DetailsStruct>();

                decimal pCostPrice;

                // pCostPrice starts as the sold unit's cost and is rescaled to the master
                // product's unit below.
                pCostPrice = pModel.CostPrice;

                // Localized product, calculate masterproduct cost price
                if (pProduct.IsSmallProduct && (pProduct.MasterProductID > 0))
                {
                    var masterProduct = SdhProduct.GetProduct(pProduct.MasterProductID);
                    // A non-bulk master with a SalesQuantity above zero uses the ratio of the two
                    // sizes: a 1000 ML master and a 250 ML unit costing 5 give 1000/250×5 = 20.
                    if (masterProduct.IsBulkProduct) //Master product is a bulk product
                    {
                        switch (masterProduct.MeasurementTypeID)
                        {
                            case (int)MeasurementType.Volume:
                                // A 250 ML unit costing 5 gives 1000/250×5 = 20 per litre of the
                                // bulk master.
                                pCostPrice = 1000 / pProduct.SalesQuantity * pCostPrice;
                                break;

                            case (int)MeasurementType.Weight:
                                // A 500000 MG unit costing 3 gives 1000000/500000×3 = 6 per
                                // kilogram of the bulk master.
                                pCostPrice = 1000000 / pProduct.SalesQuantity * pCostPrice;
                                break;
                        }
                    }
                    else if (masterProduct.SalesQuantity > 0)
                        pCostPrice = masterProduct.SalesQuantity / pProduct.SalesQuantity * pCostPrice;
                }

                // a record with this cost price exists, add the quantity to it
                if (await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE ProductId=" + DBUtils.SQLSetIdStr(pProduct.IsSmallProduct ? pProduct.MasterProductID : pProduct.ProductID) + " AND UnitPrice=" + pCostPrice.ToString(CultureInfo.InvariantCulture)))
                {
                    // When a goods-received row already has this exact unit price, the returned
                    // base quantity is added to its GoodsOnHand instead of creating a new row; TOP
                    // (1) limits the change to one matching row.
                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        //updates the latest record
                        var pSQL = "UPDATE TOP (1) SdlGoodsReceivedDetail SET GoodsOnHand=(GoodsOnHand + @QtyUnits) WHERE ProductId=" + DBUtils.SQLSetIdStr(pProduct.IsSmallProduct ? pProduct.MasterProductID : pProduct.ProductID) + " AND UnitPrice=@CostPrice";
                        DB.CreateCommand(pSQL);
                        // The quantity is in base units (ML, MG or a plain count), as computed by
                        // the caller.
                        DB.AddParameter("@QtyUnits", DbType.Decimal, pTotalQty);
                        DB.AddParameter("@CostPrice", DbType.Decimal, pCostPrice);
                        await DB.ExecuteNonQuery();
                    }

                    return;
                }

                // Otherwise a new detail is created at the converted price. TotalUnits is the base
                // quantity converted to int, which rounds to the nearest whole number with
                // midpoints to even (2.5 gives 2, 3.5 gives 4).
                var rec = new DetailsStruct
                {
                    ProductID = pProduct.IsSmallProduct ? pProduct.MasterProductID : pProduct.ProductID,
                    TaxPercentage = pModel.Tax1Perc,
                    TotalGoodsOnHand = pTotalQty,
                    UnitPrice = pCostPrice,
                    TotalUnits = Convert.ToInt32(pTotalQty),
                    UnitsReceived = (decimal)pModel.Quantity
                };

                //Query the appropriate measurement table to get the required ID
                if (pProduct.MeasurementTypeID == (int)MeasurementType.Weight)
                {
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    // ReSharper disable once LoopCanBePartlyConvertedToQuery
                    foreach (var weight in
                    SdlCache.ProductWeights.Where(weight => (decimal)weight.AmountInMG == pProduct.SalesQuantity))
                    {
                        // MeasurementID takes the first cached weight whose MG amount equals the
                        // product's SalesQuantity; with no match it keeps the struct's default.
                        rec.MeasurementID = weight.WeightID;
                        break;
                    }
                }
                else if (pProduct.MeasurementTypeID == (int)MeasurementType.Volume)
                {
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    // ReSharper disable once LoopCanBePartlyConvertedToQuery
                    foreach (var volume in
                    SdlCache.ProductVolumes.Where(volume => (decimal)volume.AmountInML == pProduct.SalesQuantity))
                    {
                        // Same lookup for volumes, matching on the ML amount.
                        rec.MeasurementID = volume.VolumeID;
                        break;
                    }
                }
                else
                {
                    rec.MeasurementID = 0;
                }

                // Save writes the single-entry list as a goods-received detail.
                goodsReceivedList.Add(rec);
                {
                    // To save the details back to the dimemo table it is required to call Save
                    await GoodsReceived.GoodsReceivedDetails.Save(goodsReceivedList);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Updates the ID of a transaction based on enum type
        /// </summary>
        /// <param name="pType"><see cref="UpdateType"/>Type of ID to be updated</param>
        /// <param name="pTranID">TransactionID</param>
        /// <param name="pNewID">ID to update to</param>
        /// <returns><see cref="bool"/>Success/Failure</returns>
        public static async Task<bool> UpdateID(UpdateType pType, int pTranID, int pNewID, int pOriginalReservationID = -1)
        {
            // Returns false without touching the database when the TransactionID is zero or less.
            var ok = false;

            if (pTranID <= 0)
                return ok;

            try
            {
                var pSQL = "UPDATE SdTransactions";

                // Product and payment-type changes also rewrite Comments to the new item's
                // description, sized for the column through Tables.SQLString; a folio change moves
                // the row to another reservation.
                switch (pType)
                {
                    case UpdateType.Product:
                        pSQL += " SET ProductID=" + DBUtils.SQLSetIdStr(pNewID) + ",Comments = " + await Tables.SQLString("SdTransactions", "Comments", SdhProduct.GetProductDescription(pNewID));
                        break;

                    case UpdateType.PaymentType:
                        pSQL += " SET PaymentTypeID=" + DBUtils.SQLSetIdStr(pNewID) + ",Comments = " + await Tables.SQLString("SdTransactions", "Comments", SdlPaymentType.GetPaymentTypeDescription(pNewID));
                        break;

                    case UpdateType.Folio:
                        pSQL += " SET ReservationID=" + DBUtils.SQLSetIdStr(pNewID);
                        break;
                }

                // When an original reservation is given, it is recorded as well: a folio move from
                // 42 to 88 sets ReservationID to 88 and TransferedFrom_ReservationID to 42.
                if (pOriginalReservationID > 0)
                    pSQL += ",TransferedFrom_ReservationID=" + DBUtils.SQLSetIdStr(pOriginalReservationID);

                pSQL += " WHERE TransactionID=@TranId";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(pSQL);
                    DB.AddParameter("@TranId", DbType.Int32, pTranID);

                    var ret = await DB.ExecuteNonQuery();
                    // Success means at least one row was updated.
                    ok = ret > 0;
                }

                // Levy rows on a product row carry the product's name in their Comments, so they
                // are renamed only after a successful product change.
                if (ok && (pType == UpdateType.Product))
                    await updateLevySourceTrans(pTranID, pNewID);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not update transaction", ex);
            }
            return ok;
        }

        /// <summary>
        /// Help function to update the Transaction Comments
        /// </summary>
        /// <param name="pTranID">TransactionID</param>
        /// <param name="pNewProductID">Product the levy source transaction was changed to</param>
        /// <returns>void</returns>
        private static async Task updateLevySourceTrans(int pTranID, int pNewProductID)
        {
            if (pTranID <= 0)
                return;

            try
            {
                // Only live (not cancelled) levy rows pointing at this transaction are renamed.
                var pSQL = "SELECT TransactionID,LevyID FROM SdTransactions WITH (NOLOCK) WHERE LevySource_TransactionID=" + pTranID + " AND Cancel_TransactionID IS NULL";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(pSQL);
                    // Each levy row's Comments becomes the levy name followed by the new product
                    // name in brackets, e.g. levy 'Tourism' on product 'Wine' gives
                    // 'Tourism(Wine)'.
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {

                        while (await SQLdta.ReadAsync())
                        {
                            var levyTranID = await DB.SQLGetId(SQLdta, 0);
                            // Rows whose ID can't be read as a positive value are skipped.
                            if (levyTranID <= 0)
                                continue;
                            var levyId = await DB.SQLGetId(SQLdta, 1);

                            pSQL = "UPDATE SdTransactions SET Comments = " + await Tables.SQLString("SdTransactions", "Comments", SdhLevies.GetLevyName(levyId) + "(" + SdhProduct.GetProductName(pNewProductID) + ")") + " WHERE TransactionID=" + levyTranID;

                            DB.CreateCommand(pSQL);
                            await DB.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not change transactions", ex);
            }
        }


        /// <summary>
        /// Edits a transaction
        /// </summary>
        /// <param name="pModel">[SdhTransactionModel] Transaction to be edited</param>
        /// <param name="pReason">[string] Reason for editing</param>
        /// <param name="pActiveUserID">UserID of user applying the edit to the transaction</param>
        /// <param name="DB">[DatabaseInterface.IDatabase] Database Handler object for re-using database connections</param>
        /// <param name="pDBTran">[DbTransaction] Database Transaction object</param>
        /// <returns>[SdhTransactionModel] The new edited transaction if successful</returns>
        public static async Task<SdhTransactionModel> EditTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, IDatabase DB = null,
            DbTransaction pDBTran = null)
        {
            // Shorthand overload that always updates stock.
            return await EditTransaction(pModel, pReason, pActiveUserID, true, DB: DB, pDBTran: pDBTran);
        }

        /// <summary>
        /// Edits a transaction
        /// </summary>
        /// <param name="pModel">[SdhTransactionModel] Transaction to be edited</param>
        /// <param name="pReason">[string] Reason for editing</param>
        /// <param name="pActiveUserID">UserID of user applying the edit to the transaction</param>
        /// <param name="pUpdateStock">Determines whether the stock is to be updated or not (For special usage ONLY)</param>
        /// <param name="pSuperVisorUserID">[OPT | Default -1] UserID of supervisor applying the edit to the transaction (i.e. supervisor override)</param>
        /// <param name="DB">[DatabaseInterface.IDatabase] Database Handler object for re-using database connections</param>
        /// <param name="pDBTran">[DbTransaction] Database Transaction object</param>
        /// <returns>[SdhTransactionModel] The new edited transaction if successful</returns>
        public static async Task<SdhTransactionModel> EditTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock, int pSuperVisorUserID = -1,
            IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Levies are included (pExcludeLevies is false) and stock loss is recorded unless
            // skipped by default.
            return await EditTransaction(pModel, pReason, pActiveUserID, pUpdateStock, false, pSuperVisorUserID, DB: DB, pDBTran: pDBTran);
        }

        /// <summary>
        /// Edits a transaction
        /// </summary>
        /// <param name="pModel">[SdhTransactionModel] Transaction to be edited</param>
        /// <param name="pReason">[string] Reason for editing</param>
        /// <param name="pActiveUserID">UserID of user applying the edit to the transaction</param>
        /// <param name="pUpdateStock">Determines whether the stock is to be updated or not (For special usage ONLY)</param>
        /// <param name="pExcludeLevies">Determines whether the levies should be excluded or not (For special usage ONLY)</param>
        /// <param name="pSuperVisorUserID">[OPT | Default -1] UserID of supervisor applying the edit to the transaction (i.e. supervisor override)</param>
        /// <param name="pSkipStockLoss">Skip recording a stock loss for the canceled transaction</param>
        /// <param name="DB">[DatabaseInterface.IDatabase] Database Handler object for re-using database connections</param>
        /// <param name="pDBTran">[DbTransaction] Database Transaction object</param>
        /// <returns>[SdhTransactionModel] The new edited transaction if successful</returns>
        public static async Task<SdhTransactionModel> EditTransaction(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock, bool pExcludeLevies, int pSuperVisorUserID = -1,
            bool pSkipStockLoss = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Saved starts false; it is set from updatePayment's result, or read back from the
            // model that CreateFromEdit returns.
            pModel.Saved = false;

            // The handler and transaction are created here only when the caller passed none, and
            // only those are committed, rolled back and disposed here; with a caller's
            // transaction, the caller decides.
            var disposeDB = DB == null;
            var disposeDBTran = pDBTran == null;

            // The stored row is loaded before any handler is created here, using whatever DB and
            // pDBTran the caller passed.
            var pTran = await Load(pModel.TransactionID, DB, pDBTran);

            try
            {
                if (disposeDB)
                    DB = DatabaseHandler.GetDatabaseHandler();

                if (disposeDBTran)
                    pDBTran = await DB.BeginTransaction();

                if (pTran != null)
                {
                    // Quantity is compared directly and both amounts are compared as two-decimal
                    // text, so differences below a cent don't count: 10.004 and 10.001 both give
                    // 10.00.
                    pModel.ValueChanged = (pModel.Quantity != pTran.Quantity) || (pModel.Amount.ToString("0.00") != pTran.Amount.ToString("0.00")) || (pModel.AmountInclLevies.ToString("0.00") != pTran.AmountInclLevies.ToString("0.00"));

                    // Payment edits are handled in place by updatePayment instead of
                    // cancel-and-recreate; an owned transaction is committed or rolled back on its
                    // result.
                    if (mustEditPayment(pModel, pTran))
                    {
                        pModel.Saved = await updatePayment(pModel, pReason, DB, pDBTran);
                        if (pModel.Saved && disposeDBTran) pDBTran?.Commit();
                        else if(disposeDBTran) pDBTran?.Rollback();
                        return pModel;
                    }

                    // Invoiced or exported rows can't be edited; an owned transaction is rolled
                    // back and the model is returned with Saved false.
                    var isInvoiced = IsInvoiced(pTran.TransactionID, DB, pDBTran);

                    if (!isInvoiced)
                        isInvoiced = await IsExported(pTran.TransactionID, DB, pDBTran);

                    if (isInvoiced)
                    {
                        pModel.Saved = false;
                        if (pModel.Saved && disposeDBTran) pDBTran?.Commit();
                        else if (disposeDBTran) pDBTran?.Rollback();
                        return pModel;
                    }

                    // The stored row, not the edited model, is cancelled. The from-edit flag
                    // leaves its change-linked row in place.
                    var cancelled = await cancelTransaction(pTran, pReason, true, pActiveUserID, pUpdateStock, pSuperVisorUserID, pSkipStockLoss, DB, pDBTran);
                    if (cancelled)
                    {
                        // Terminal IDs from the stored row replace the model's only when they are
                        // set.
                        if (!string.IsNullOrEmpty(pTran.POSTerminalID))
                            pModel.POSTerminalID = pTran.POSTerminalID;

                        if (!string.IsNullOrEmpty(pTran.TerminalID))
                            pModel.TerminalID = pTran.TerminalID;

                        // commission
                        if (pModel.ExpenseTypeID == (int)ExpenseType.Commission)
                            pModel.CommissionPaid = false;

                        // calc Tax on product
                        if (pModel.ProductID > 0 && SdhProduct.IsNonAccommodation(pModel.ProductID))
                        {
                            // Tax is recalculated for the edited amount and quantity; CalcTax may
                            // change the label through its ref parameter, which is copied back.
                            var pLabel = pModel.TaxLabel;

                            pModel.Tax1 = CalcTax(pModel.Amount, pModel.Tax1ID, pModel.ProductID, pModel.RateNameID, pModel.DateEffective, out bool pInclusive, ref pLabel, pModel.Quantity, DB, pDBTran);
                            pModel.TaxLabel = pLabel;
                        }

                        // The new row gets the current date as both its created and changed date.
                        pModel.DateCreated = pModel.DateChanged = Methods.GetCurrentDate();

                        // The edited model is inserted as a new row; the original reservation
                        // falls back to the current one when none is set.
                        pModel = await CreateFromEdit(pModel, pModel.AccountID, pModel.ReservationID, pModel.OriginalReservationID <= 0 ? pModel.ReservationID : pModel.OriginalReservationID, pModel.ProductID,
                            pModel.PaymentTypeID, pModel.IsCashSale, false, pModel.IsTransferred, false, pActiveUserID, pExcludeLevies, DB, pDBTran);

                        // Refund or Cancel transaction
                        if (pModel.Saved && pTran.PaymentTypeID > 0 && pTran.Amount < 0)
                        {
                            // When the edited row was a negative payment, the new row and the old
                            // one are linked through UpdateRefunCancellationID.
                            await UpdateRefunCancellationID(pModel.TransactionID, pTran.TransactionID, DB, pDBTran);
                        }

                        // cancelTransaction set pTran.CancelTransactionID to the old row's own ID,
                        // so the statements below target the old row.
                        if (pModel.Saved && pModel.PosTabID > 0)
                        {
                            // If the new row's stock hasn't been processed, the old row is flagged
                            // as processed.
                            if (!pModel.IsStockProcessed)
                            {
                                DB.CreateCommand("UPDATE SdTransactions SET IsStockProcessed =" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=" + pTran.CancelTransactionID, pDBTran);
                                await DB.ExecuteNonQuery();
                            }

                            // Modifier rows on the POS tab are moved from the old row to the new
                            // one.
                            await ReAllocateModifierTransactions(pModel.PosTabID, pModel.TransactionID, pTran.CancelTransactionID, DB, pDBTran);
                        }

                        //Product is a recipe
                        if (pModel.Saved && pTran.ProductID > 0 && Recipes.IsProductRecipe(pTran.ProductID))
                            await Recipes.SaveRecipeProductSalesData(pModel.TransactionID, pTran.TransactionID, DB, pDBTran);

                        // Only a transaction created here is committed; a caller's transaction is
                        // left open.
                        if (disposeDBTran)
                            pDBTran?.Commit();

                        return pModel;
                    }
                    // The cancel did not go through, so an owned transaction is rolled back and
                    // the unsaved model returned.
                    if (disposeDBTran)
                        pDBTran?.Rollback();
                }
            }
            catch
            {
                // ReSharper disable once PossibleNullReferenceException
                if (disposeDBTran && pDBTran?.Connection != null)
                    pDBTran.Rollback();

                // An owned transaction that still has a connection has been rolled back; the
                // original exception is rethrown unwrapped.
                throw;
            }
            finally
            {
                // The owned transaction is disposed before its handler.
                if (disposeDBTran) pDBTran?.Dispose();
                if (disposeDB) DB?.Dispose();
            }

            // Reached when no stored row was found; Saved is still false.
            return pModel;
        }
    }
}
