/*
 * Reads the transactions of one day-end batch in a single query, along with the venue currency
 * symbol, product name and product type, and turns each row into a DayEndTransactionModel. Each
 * row gets a type label chosen from whichever key column is set, checked in a fixed order, and
 * product rows are split further by product type. Amounts are kept both with and without tax. The
 * method relies on SdlCache for the active venue and the shared transaction table name, and on the
 * class's getPaymentType for the payment label.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// Loads every transaction of one day-end batch and classifies it for the month-end tax
        /// figures. Any failure is logged and thrown on to the caller, so a list returned holds
        /// every row of the batch.
        /// </summary>
        public async Task<List<DayEndTransactionModel>> GetVatZFigures(int pDayEndNo)
        {
            List<DayEndTransactionModel> tList = new List<DayEndTransactionModel>();

            try
            {
                #region Get Transactions
                // A day-end number of zero is swapped for -2 before it reaches the WHERE clause,
                // so the query never filters on SalesReconID = 0.
                if (pDayEndNo == 0)
                    pDayEndNo = -2;
                // The reader below reads by position, so the column order here fixes indexes 0 to
                // 15. Comments is 2, the currency symbol is 6, the product name is 14 and the
                // product type is 15. Adding or moving a column means renumbering every read.
                string tSQL = "SELECT T.TransactionID,T.DateCreated,T.Comments,T.DateEffective,T.ReservationID,T.ContactID," +
                             "(SELECT CurrencySymbol FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0)," +
                             "T.Amount,T.Tax1,T.PaymentTypeID,T.ExpenseTypeID,T.LevyID,T.ProductID" +
                             ",T.Cancel_TransactionID" +
                             ",(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=T.ProductID)" +
                             ",(SELECT PT.ProductTypeType FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=" +
                             "(SELECT P.ProductTypeID FROM SdlProducts P WHERE P.ProductID=T.ProductID))" +
                             " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) " +
                             "WHERE T.SalesReconID=" + pDayEndNo.ToString();
                #endregion
                using (IDatabase tDatabase = DatabaseHandler.GetDatabaseHandler(""))
                {
                    tDatabase.CreateCommand(tSQL);
                    using (DbDataReader tReader = await tDatabase.ExecuteReader(true))
                    {
                        while (await tReader.ReadAsync())
                        {
                            DayEndTransactionModel tDayEndTransactionModel = new DayEndTransactionModel();
                            tDayEndTransactionModel.TransactionID = await tDatabase.SQLGetId(tReader, 0);
                            tDayEndTransactionModel.Created = await tDatabase.SQLGetDateTime(tReader, 1);
                            tDayEndTransactionModel.Code = await tDatabase.SQLGetString(tReader, 2);
                            tDayEndTransactionModel.Effective = await tDatabase.SQLGetDateTime(tReader, 3);
                            // The venue comes from the cached active venue, not from the
                            // transaction row.
                            tDayEndTransactionModel.VenueID = SdlCache.ActiveVenue.VenueID;
                            tDayEndTransactionModel.ReservationID = await tDatabase.SQLGetId(tReader, 4);
                            tDayEndTransactionModel.GuestID = await tDatabase.SQLGetId(tReader, 5);
                            tDayEndTransactionModel.Currency = (await tDatabase.SQLGetString(tReader, 6)).Trim();
                            decimal tAmount = await tDatabase.SQLGetDecimal(tReader, 7);
                            decimal tTax = await tDatabase.SQLGetDecimal(tReader, 8);
                            // Amount includes tax, so the net figure is derived from it. For
                            // example, an Amount of 115 with Tax 15 gives AmountExcl 100.
                            tDayEndTransactionModel.AmountExcl = tAmount - tTax;
                            tDayEndTransactionModel.Tax = tTax;
                            tDayEndTransactionModel.Amount = tAmount;
                            int tPaymentType = await tDatabase.SQLGetId(tReader, 9);
                            // The payment label is set for every row, even when the row turns out
                            // to be an expense, levy or product.
                            tDayEndTransactionModel.PaymentType = getPaymentType(tPaymentType);
                            // The type is chosen by the first key found in this order: payment,
                            // expense, levy, product, then cancelled transaction. A row that has
                            // both a payment type and a product counts as a Payment.
                            if (tPaymentType > 0) //payment
                                tDayEndTransactionModel.TransactionType = "Payment";
                            else
                            {
                                if (await tDatabase.SQLGetId(tReader, 10) > 0) //expense
                                    tDayEndTransactionModel.TransactionType = "Expense";
                                else if (await tDatabase.SQLGetId(tReader, 11) > 0) //levy
                                    tDayEndTransactionModel.TransactionType = "Levy";
                                else if (await tDatabase.SQLGetId(tReader, 12) > 0) //product
                                {
                                    // Column 15 is read directly as a byte. A NULL there leaves
                                    // TransactionType at the model's default.
                                    if (!tReader.IsDBNull(15))
                                    switch (((ProductTypeTypes)tReader.GetByte(15))) //producttype
                                    {
                                        case ProductTypeTypes.Accommodation:
                                            tDayEndTransactionModel.TransactionType = "Accommodation";
                                            break;
                                        case ProductTypeTypes.Conference:
                                            tDayEndTransactionModel.TransactionType = "Conference";
                                            break;
                                        // Linked product types are reported as "Charge". Any other
                                        // product type falls to default and keeps the model's
                                        // default TransactionType.
                                        case ProductTypeTypes.Linked:
                                            tDayEndTransactionModel.TransactionType = "Charge";
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else if (await tDatabase.SQLGetId(tReader, 13) > 0) //cancel transactionid
                                    tDayEndTransactionModel.TransactionType = "Reversal";
                                else
                                    tDayEndTransactionModel.TransactionType = ""; //invalid
                            }

                            // The product name is read for every row. The subquery gives NULL when
                            // ProductID matches no product, which includes non-product rows.
                            tDayEndTransactionModel.ProductName = await tDatabase.SQLGetString(tReader, 14);

                            // Rows are added in the order the query returns them. No ORDER BY is
                            // given.
                            tList.Add(tDayEndTransactionModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue before it is rethrown. The bare
                // throw keeps the original stack trace for the caller.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                throw;
            }
            // A batch with no matching transactions returns an empty list, not null.
            return tList;
        }
    }
}
