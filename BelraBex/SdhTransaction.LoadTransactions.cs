/*
 * Loads quote transaction rows, either every row of one quote or one row by its own ID, into
 * SdhTransactionModel objects. The method builds a WHERE clause from whichever ID is positive and
 * runs one SELECT that left-joins SdQuotes for the contact. It maps each row by column position,
 * so the reader ordinals must stay in step with the SELECT list. Comments are filled in from a
 * credit note ID or from the cached product description. The result is the list, or null when no
 * ID is given or no row matches.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Enums = Infrastructure.Common.Enums;
using Infrastructure.Common;
using Infrastructure.Common.Models;

namespace BelraBex
{
public partial class SdhTransaction
{
  /// <summary>
  /// pQuoteID wins when both are positive; pTransID is only used when pQuoteID is zero or negative.
  /// </summary>
  public async Task<List<SdhTransactionModel>> LoadTransactionsAsync(int pQuoteID = 0, int pTransID = 0)
  {
    List<SdhTransactionModel> lTransactions = new List<SdhTransactionModel>();
    string lWhere = "";
    // For example, pQuoteID = 42 gives "WHERE SdQuoteTransactions.QuoteID=42"; only positive ints
    // reach here, so the clause text is digits only.
    if (pQuoteID > 0) lWhere = "WHERE SdQuoteTransactions.QuoteID=" + pQuoteID.ToString();
    else if (pTransID > 0) lWhere = "WHERE SdQuoteTransactions.QuoteTransactionID=" + pTransID.ToString();
    else return null;
    // Any failure inside the block, from SQL or from mapping a column, is rethrown wrapped; the
    // null return for missing IDs above happens before this block and is not wrapped.
    try
    {
      // Column 15 is a literal 0 and column 36 a literal NULL, kept only to hold positions; the
      // reader skips both. Column 62 adds to Amount the sum of levy lines pointing at this row
      // through LevySource_TransactionID, excluding levies of rate type 3; with no such levy line
      // it is the amount alone.
      string lSql = "SELECT QuoteTransactionID,SdQuoteTransactions.QuoteID,IsIncome,VenueID,ProductID,SdQuoteTransactions.UserID,AccountID,SdQuoteTransactions.DateCreated,DateEffective,DateChanged,DateCashedUp,ChangeReason,Comments,Amount,InvRecp,0,IsCashSale,PaymentTypeID,Tax1_TaxID,Tax1,IsTransferred,Tomsa_TransactionID,Comm_TransactionID,Package_RateNameID,CreditNoteID,BPayRefund_TransactionID,LevyID,ExpenseTypeID,CommissionPaid,ExportDate,IsOpenBalance,Change_UserID,Quantity,TransferedFrom_ReservationID,PosTabID,Conf_ReservationID,NULL,Refund_Date,Refund_Comment,Refund_UserID,IsPOSPrinted,POSComment,Cancel_TransactionID,Original_AccountID,BankDate,POSRevenueID,PackageGroupID,Adults,Child1,Child2,Child3,LevySource_TransactionID,SdQuoteTransactions.RateNameID,StockUpdated,StockExcluded,Room_ProductID,CostPrice,IsPrePaid,Pastel_ExportID,CreditNote_InvoiceID,WriteOff_InvoiceID,IsLongStay,ISNULL((SELECT SUM(T.Amount) FROM SdQuoteTransactions T WITH (NOLOCK) WHERE T.LevyID in (SELECT X.LevyID FROM SxRateNameLevy X WITH (NOLOCK) WHERE X.LevyRateType <> " + 3.ToString() + " AND X.RateNameID = SdQuoteTransactions.RateNameID) AND T.LevySource_TransactionID = SdQuoteTransactions.QuoteTransactionID), 0) + SdQuoteTransactions.Amount,CategoryID,Tip_UserID,RateType,Tip_AccountID,SubCategoryID,ProductTypeType,BPayRefund_TransactionID,Cancellation_TransactionID,SdQuotes.ContactID FROM SdQuoteTransactions WITH (NOLOCK) LEFT JOIN SdQuotes ON SdQuoteTransactions.QuoteID = SdQuotes.QuoteID " + lWhere + " ORDER BY ProductID DESC,LevyID DESC,PaymentTypeID DESC,ExpenseTypeID DESC,DateEffective,LevySource_TransactionID,RateNameID";
      // The handler is disposed at the end of this block, after the nested reader has been
      // disposed.
      using (IDatabase db = DatabaseHandler.GetDatabaseHandler(""))
      {
        db.CreateCommand(lSql, null);
        using (var lReader = await db.ExecuteReader(true))
        {
          while (await lReader.ReadAsync())
          {
            // The venue and transaction type passed here are placeholders, overwritten from the
            // row a few lines below.
            var lTransaction = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, Enums.TransactionTypes.Sales);
            lTransaction.TransactionID = lReader.GetInt32(0);
            // The QuoteID column is stored as ReservationID.
            lTransaction.ReservationID = await db.SQLGetId(lReader, 1);
            // IsIncome true maps to Sales and false maps to Receipt.
            if (lReader.GetBoolean(2)) lTransaction.TransactionType = Enums.TransactionTypes.Sales;
            else lTransaction.TransactionType = Enums.TransactionTypes.Receipt;
            lTransaction.VenueID = await db.SQLGetId(lReader, 3);
            lTransaction.ProductID = await db.SQLGetId(lReader, 4);
            lTransaction.UserID = await db.SQLGetId(lReader, 5);
            lTransaction.AccountID = await db.SQLGetId(lReader, 6);
            lTransaction.DateCreated = lReader.GetDateTime(7);
            lTransaction.DateEffective = lReader.GetDateTime(8);
            lTransaction.DateChanged = lReader.GetDateTime(9);
            // The cash-up date is kept as text in the current culture's format and is empty when
            // the row has not been cashed up.
            lTransaction.CashUpDate = await lReader.IsDBNullAsync(10) ? "" : lReader.GetDateTime(10).ToString();
            lTransaction.ChangeReason = await lReader.IsDBNullAsync(11) ? "" : lReader.GetString(11).Trim();
            lTransaction.Comments = await lReader.IsDBNullAsync(12) ? "" : lReader.GetString(12).Trim();
            // Amount is read with no NULL check, so a NULL here throws and surfaces through the
            // catch below.
            lTransaction.Amount = lReader.GetDecimal(13);
            lTransaction.InvRecp = await lReader.IsDBNullAsync(14) ? "" : lReader.GetString(14).Trim();
            // Ordinal 15 is skipped, since it is the placeholder literal in the SELECT.
            lTransaction.IsCashSale = lReader.GetBoolean(16);
            lTransaction.PaymentTypeID = await db.SQLGetId(lReader, 17);
            lTransaction.Tax1ID = await db.SQLGetId(lReader, 18);
            lTransaction.Tax1 = await lReader.IsDBNullAsync(19) ? 0 : lReader.GetDecimal(19);
            lTransaction.IsTransferred = lReader.GetBoolean(20);
            lTransaction.TomsaTransID = await db.SQLGetId(lReader, 21);
            lTransaction.CommTransID = await db.SQLGetId(lReader, 22);
            lTransaction.PackageID = await db.SQLGetId(lReader, 23);
            lTransaction.CreditNoteID = await db.SQLGetId(lReader, 24);
            lTransaction.BPayRefundID = await db.SQLGetId(lReader, 25);
            lTransaction.LevyID = await db.SQLGetId(lReader, 26);
            lTransaction.ExpenseTypeID = await db.SQLGetId(lReader, 27);
            lTransaction.CommissionPaid = await lReader.IsDBNullAsync(28) ? false : lReader.GetBoolean(28);
            // This overwrites any stored comment for credit note rows, and because it runs before
            // the product fallback below, that fallback never applies to them.
            if (lTransaction.CreditNoteID > 0)
              lTransaction.Comments = "Credit Note : " + lTransaction.CreditNoteID.ToString();
            // A NULL export date becomes the smallest value SQL Server's datetime type accepts,
            // not DateTime.MinValue.
            lTransaction.ExportDate = await lReader.IsDBNullAsync(29) ? SqlDateTime.MinValue.Value : lReader.GetDateTime(29);
            lTransaction.IsOpenBalance = lReader.GetBoolean(30);
            lTransaction.ChangeByUserID = await db.SQLGetId(lReader, 31);
            // GetInt16 requires the Quantity column to be a smallint.
            lTransaction.Quantity = lReader.GetInt16(32);
            lTransaction.OriginalReservationID = await db.SQLGetId(lReader, 33);
            lTransaction.PosTabID = await db.SQLGetId(lReader, 34);
            lTransaction.ConfResID = await db.SQLGetId(lReader, 35);
            // Ordinal 36, the placeholder NULL, is skipped.
            lTransaction.RefundDate = await lReader.IsDBNullAsync(37) ? SqlDateTime.MinValue.Value : lReader.GetDateTime(37);
            lTransaction.RefundComments = await db.SQLGetString(lReader, 38);
            lTransaction.RefundUserID = await db.SQLGetId(lReader, 39);
            lTransaction.IsPOSPrinted = lReader.GetBoolean(40);
            lTransaction.POSComment = await db.SQLGetString(lReader, 41);
            lTransaction.CancelTransactionID = await db.SQLGetId(lReader, 42);
            lTransaction.OriginalAccountID = await db.SQLGetId(lReader, 43);
            lTransaction.BankDate = lReader.GetDateTime(44);
            lTransaction.POSRevenueID = await db.SQLGetId(lReader, 45);
            lTransaction.PackageGroupID = await db.SQLGetId(lReader, 46);
            // Blank or whitespace-only comments are replaced by the product's description when the
            // ProductID is in the cache; otherwise they stay as read.
            if (lTransaction.Comments == null || lTransaction.Comments.Trim().Length == 0)
              if (SdlCache.ProductsDict.TryGetValue(lTransaction.ProductID, out SdhProductModel lProduct))
                lTransaction.Comments = lProduct.Description;
            // A NULL head count becomes 0 in each of the four guest columns.
            lTransaction.Adults = await lReader.IsDBNullAsync(47) ? Convert.ToInt16(0) : lReader.GetInt16(47);
            lTransaction.Child1 = await lReader.IsDBNullAsync(48) ? Convert.ToInt16(0) : lReader.GetInt16(48);
            lTransaction.Child2 = await lReader.IsDBNullAsync(49) ? Convert.ToInt16(0) : lReader.GetInt16(49);
            lTransaction.Child3 = await lReader.IsDBNullAsync(50) ? Convert.ToInt16(0) : lReader.GetInt16(50);
            lTransaction.LevySource_TransactionID = await db.SQLGetId(lReader, 51);
            lTransaction.RateNameID = await db.SQLGetId(lReader, 52);
            lTransaction.StockUpdated = await lReader.IsDBNullAsync(53) ? false : lReader.GetBoolean(53);
            lTransaction.StockExcluded = await lReader.IsDBNullAsync(54) ? false : lReader.GetBoolean(54);
            lTransaction.Room_ProductID = await db.SQLGetId(lReader, 55);
            lTransaction.CostPrice = await db.SQLGetDecimal(lReader, 56);
            lTransaction.IsPrePaid = lReader.GetBoolean(57);
            lTransaction.Pastel_ExportID = await db.SQLGetId(lReader, 58);
            lTransaction.CreditNote_InvoiceID = await db.SQLGetId(lReader, 59);
            lTransaction.WriteOff_InvoiceID = await db.SQLGetId(lReader, 60);
            lTransaction.IsLongStay = lReader.GetBoolean(61);
            // Reads column 62, the amount including non-type-3 levies.
            lTransaction.AmountInclLevies = await db.SQLGetDecimal(lReader, 62);
            lTransaction.CategoryID = await db.SQLGetId(lReader, 63);
            lTransaction.Tip_UserID = await db.SQLGetId(lReader, 64);
            // A NULL rate type becomes -1, which keeps it apart from every real byte value from 0
            // to 255.
            lTransaction.RateType = await lReader.IsDBNullAsync(65) ? -1 : lReader.GetByte(65);
            lTransaction.Tip_AccountID = await db.SQLGetId(lReader, 66);
            lTransaction.SubCategoryID = await db.SQLGetId(lReader, 67);
            // The byte is cast straight to the enum with no check that it names a defined member.
            lTransaction.ProductTypeType = (Enums.ProductTypeTypes)lReader.GetByte(68);
            // Ordinal 69 is the second copy of BPayRefund_TransactionID in the SELECT, so RefundID
            // receives the same column as BPayRefundID.
            lTransaction.RefundID = await db.SQLGetId(lReader, 69);
            lTransaction.CancellationID = await db.SQLGetId(lReader, 70);
            // Every row loaded by this method is flagged as a quote transaction.
            lTransaction.IsQoute = true;
            lTransaction.ContactID = await db.SQLGetId(lReader, 71);

            lTransactions.Add(lTransaction);
          }
        }
      }
      // An empty result is returned as null rather than as an empty list, so callers must check
      // for null.
      return lTransactions.Count > 0 ? lTransactions : null;
    }
    catch(Exception ex) 
    {
      // The original exception is kept as the inner exception.
      throw new Exception("Could not load the transactions", ex);
    }
  }
}
}
