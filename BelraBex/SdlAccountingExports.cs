/*
 * Runs the first accounting export for the active venue. If the DBUtils.Exists check on
 * SdlAccountingExports is true, it returns true and changes nothing. Otherwise one transaction
 * runs a fixed series of UPDATE statements that set Pastel_ExportID on invoices,
 * invoice-transaction links, transactions, goods-received headers and goods-returned details. A
 * value of 1 (exportID) puts a row into this export, and 0 marks it as handled outside any export.
 * Most statements touch only rows still NULL, and several select on values that earlier statements
 * set, so their order decides where each row lands. Last, it inserts the export header with zero
 * totals, commits, and then calls UpdateBalances.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Logging;
using Methods = Infrastructure.Common.Utilities.Methods;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// These flags and IDs are static, so every caller and thread in the process shares one
        /// value of each.
        /// </summary>
        private static bool mIsPost { get; set; }

        private static bool mRePost { get; set; }

        private static long mOldAccTaxTypeID { get; set; }

        private static long mOldTaxTypeID { get; set; }

        private static long mOldLongTaxTypeID { get; set; }

        /// <summary>
        /// The name of the active venue's database connection.
        /// </summary>
        private static string ActiveVenueConnection
        {
            // The active venue's data is in the database that the host configures, which the
            // handler opens for an empty name.
            get { return string.Empty; }
        }

        /// <summary>
        /// Caps a name at 100 characters: a 150-character name comes back as its first 100, and a
        /// shorter one is returned as given; a null name throws when its Length is read.
        /// </summary>
        private static string trimName(string pName)
        {
            if (pName.Length > 100)
            {
                pName = pName.Substring(0, 100);
            }
            return pName;
        }

        public static async Task<bool> Create(DateTime pDateCreated, int pUserID)
        {
            // When this check returns true, the method reports success without opening a
            // transaction or touching any table.
            if (await DBUtils.Exists("SdlAccountingExports", "", null, null, null)) return true;
            bool ok = false;
            DbTransaction trans = null;
            // The export number is fixed at 1, and the SQL text written with "= 1" depends on
            // that. A 0 in Pastel_ExportID means the row was excluded.
            int exportID = 1;
            // The handler is disposed when the block ends, on success and on failure alike.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(ActiveVenueConnection))
            {
                try
                {
                    // All the updates and the header insert share this transaction, so they commit
                    // or roll back as one.
                    trans = await DB.BeginTransaction();
                    // Step one marks as excluded (0) the non-cancelled invoices issued by the
                    // close date that have neither a reservation nor an account.
                    string cmdExpInv = "UPDATE SdInvoices SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND IssueDate<= @Date AND ReservationID IS NULL AND AccountID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                    // Each statement gets a new command, so its timeout and its @Date parameter
                    // are set again after CreateCommand.
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    cmdExpInv = @"WITH InvoiceTotal AS (
											SELECT 
												InvoiceID, 
												SUM(Amount) AS TotalAmount
											FROM SxInvoiceTransaction WITH (NOLOCK)
											WHERE IsCancelled = 0 
												AND (IsAllocated = 0 
													 OR (IsAllocated = 1 AND DateCreated <= @Date 
														 AND TransactionID IN (SELECT TransactionID 
																							FROM SdTransactions  WITH (NOLOCK)
																							WHERE (ExpenseTypeID IS NOT NULL AND DateEffective <= @Date) 
																								 OR (PaymentTypeID IS NOT NULL AND BankDate <= @Date))))
											GROUP BY InvoiceID
										),
											TransactionTotal AS (
													SELECT SUM(Amounts.Amount) AS TotalAmount,AccountID, ReservationID, ContactID FROM 
															(SELECT 
																	AccountID, 
																	(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ReservationID) END) AS ReservationID, 
																	(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ContactID) END) AS ContactID, 
																	(Amount)
																	FROM SdTransactions WITH (NOLOCK)
																	WHERE Cancel_TransactionID IS NULL 
																				AND ((PaymentTypeID IS NULL AND DateEffective <= @Date) 
																						 OR (PaymentTypeID IS NOT NULL AND BankDate <= @Date))
																) Amounts
															GROUP BY AccountID, ReservationID, ContactID
											)
											UPDATE SdInvoices
											SET SdInvoices.Pastel_ExportID = 1
											FROM SdInvoices
											LEFT JOIN InvoiceTotal it 
														ON it.InvoiceID = SdInvoices.InvoiceID
											LEFT JOIN TransactionTotal tt
														ON ((tt.AccountID IS NOT NULL AND SdInvoices.AccountID = tt.AccountID)
												 OR (SdInvoices.AccountID is null and ISNULL(SdInvoices.ReservationID, -1) = ISNULL(tt.ReservationID, -1)
												 AND ISNULL(SdInvoices.ContactID, -1) = ISNULL(tt.ContactID, -1)))
											WHERE SdInvoices.Pastel_ExportID IS NULL
												AND SdInvoices.IssueDate <= @Date
												AND SdInvoices.IsCancelled = 0
												AND it.TotalAmount <> 0
												AND tt.TotalAmount <> 0;";

                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Transactions linked to invoices now in export 1, through unallocated links
                    // or links allocated by the date, are set to 0 so they are not exported again
                    // as payments.
                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND SdTransactions.TransactionID IN "
                            + "(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                                + " AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=" + exportID.ToString() + ")"
                                    + " AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date)))";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Invoices issued by the date that step 66 did not select, for example those
                    // whose balance is zero, are excluded here.
                    cmdExpInv = "UPDATE SdInvoices SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND IssueDate<=@Date AND IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Cancelled invoices of any date are excluded. This statement has no @Date, so
                    // no parameter is added.
                    cmdExpInv = "UPDATE SdInvoices SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(true);
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // Links whose invoice is now 0 follow it. This has to run after the two
                    // invoice updates above.
                    cmdExpInv = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=0)";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // Transactions reached through non-cancelled links to excluded invoices are
                    // excluded as well.
                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND SdTransactions.TransactionID IN "
                            + "(SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                            + " AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.Pastel_ExportID=0))";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // Links still NULL whose transaction is now 0 are excluded, which closes the
                    // chain from invoice to link to transaction.
                    cmdExpInv = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.TransactionID IN "
                            + "(SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.Pastel_ExportID=0)";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    //	2. Transactions that have been settled (note, these would be spot on settlements only and won't apply to settlements on accounts)
                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString()
                        + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND PaymentTypeID IS NOT NULL AND DateEffective>@Date AND BankDate<=@Date";
                    // Payments banked by the date but effective after it go into export 1.
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID.ToString()
                        + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND PaymentTypeID IS NOT NULL AND BankDate<=@Date"
                            + " AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction"
                                + " WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                                + " AND SxInvoiceTransaction.InvoiceID IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.IsCancelled="
                                + DatabaseHandler.SQLBoolean(false) + " AND (SdInvoices.IssueDate > @Date OR SdInvoices.Pastel_ExportID = 1)))";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Payments with no non-cancelled link (sxi is NULL) go into export 1 when
                    // three things hold: they are banked by the date, they carry an account or a
                    // reservation, and any reservation is active. The account, or the reservation
                    // and contact group, must also have a non-zero total. exportID and the boolean
                    // literals are built into the text, and only @Date is a parameter.
                    cmdExpInv = $@"WITH SumAmounts AS (SELECT SUM(Amounts.Amount) AS TotalAmount,AccountID, ReservationID, ContactID FROM
												(SELECT 
														AccountID, 
														(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ReservationID) END) AS ReservationID, 
														(CASE WHEN (AccountID IS NOT NULL) THEN (SELECT NULL) ELSE (SELECT ContactID) END) AS ContactID, 
														(Amount)
														FROM SdTransactions WITH (NOLOCK)
														WHERE Cancel_TransactionID IS NULL 
																	AND ((PaymentTypeID IS NULL AND DateEffective <= @Date) 
																				OR (PaymentTypeID IS NOT NULL AND BankDate <= @Date))
													) Amounts
												GROUP BY AccountID, ReservationID, ContactID
					)
					UPDATE SdTransactions
					SET SdTransactions.Pastel_ExportID = {exportID}
					FROM SdTransactions WITH (NOLOCK)
					LEFT JOIN sxinvoicetransaction sxi  WITH (NOLOCK)
								ON sxi.transactionid = SdTransactions.Transactionid 
								AND sxi.iscancelled = {DatabaseHandler.SQLBoolean(false)}
						LEFT JOIN SdReservations sr  WITH (NOLOCK)
								ON sr.ReservationID = SdTransactions.ReservationID
						LEFT JOIN SumAmounts SA WITH (NOLOCK)
								ON ((SdTransactions.AccountID IS NOT NULL AND SA.AccountID = SdTransactions.AccountID)
									 OR (SA.AccountID is null and ISNULL(SA.ReservationID, -1) = ISNULL(SdTransactions.ReservationID, -1)
									 AND ISNULL(SA.ContactID, -1) = ISNULL(SdTransactions.ContactID, -1)))
					WHERE SdTransactions.Pastel_ExportID IS NULL
						AND SdTransactions.Cancel_transactionID IS NULL
						AND SdTransactions.PaymentTypeID IS NOT NULL
						AND SdTransactions.BankDate <= @Date
						AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL)
						AND sxi.transactionid IS NULL
						AND (SdTransactions.ReservationID IS NULL OR sr.IsActive = {DatabaseHandler.SQLBoolean(true)})
						AND SA.TotalAmount <> 0;";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Goods-received headers dated by the close date are excluded.
                    cmdExpInv = "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND DateTimeReceived<=@Date";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                    //	5. GRV's (Goods Received Vouchers), note to speed up the export you should assume that all or the great majority of GRV's have been exported already for the venue so remove all the existing GRV's then export 
                    //	those which haven't been already. 
                    cmdExpInv = "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID=0"
                        + " WHERE Pastel_ExportID IS NULL AND DateReturned<=@Date";
                    // Goods-returned details dated by the close date are excluded in the same way.
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Open transactions effective by the date that no non-cancelled link
                    // references are excluded, whether they are non-payments or payments banked by
                    // the date. Running after step 177 keeps this step from taking the payments
                    // that step put into export 1.
                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL "
                            + "AND DateEffective<=@Date AND TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                            + ") AND ((PaymentTypeID IS NULL) OR (PaymentTypeID IS NOT NULL AND BankDate<=@Date))";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Stock expense transactions of the four listed expense types that are
                    // effective by the date are excluded.
                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND DateEffective<=@Date "
                            + "AND (SdTransactions.ExpenseTypeID=" + ((int)EnumExpenseType.StockOnHand).ToString() + " OR SdTransactions.ExpenseTypeID=" + ((int)EnumExpenseType.StockPurchases).ToString()
                                + " OR SdTransactions.ExpenseTypeID=" + ((int)EnumExpenseType.StockPurchasesOther).ToString() + " OR SdTransactions.ExpenseTypeID=" + ((int)EnumExpenseType.StockWastage).ToString() + ")";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Income credit notes effective by the date are excluded when their invoice
                    // has an export ID between 1 and exportID, which here means invoices in export
                    // 1.
                    cmdExpInv = "UPDATE SdTransactions SET Pastel_ExportID=0 "
                        + "WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND DateEffective<=@Date "
                            + " AND SdTransactions.ExpenseTypeID=" + ((int)EnumExpenseType.IncomeCreditNote).ToString() + " AND SdTransactions.CreditNote_InvoiceID IN "
                                + "(SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK)"
                                    + " WHERE I.Pastel_ExportID > 0 AND I.Pastel_ExportID <= " + exportID.ToString() + ")";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // This statement does not filter on Pastel_ExportID IS NULL, so it can
                    // overwrite a 1. It sets to 0 every non-cancelled link to an open payment
                    // whose invoice has exactly one non-cancelled link. For example, an invoice
                    // with a single payment link gets that link set to 0, and an invoice with two
                    // links keeps its values.
                    cmdExpInv = "update X set Pastel_ExportID=0 from SxInvoiceTransaction X inner join SdTransactions T on X.TransactionID=T.TransactionID where X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                        " and T.PaymentTypeID is not null and T.Cancel_TransactionID is null and X.InvoiceID in (select SxInvoiceTransaction.InvoiceID from SxInvoiceTransaction where SxInvoiceTransaction.IsCancelled="
                        + DatabaseHandler.SQLBoolean(false) + " group by SxInvoiceTransaction.InvoiceID having COUNT(*) = 1)";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // The header row records exportID, the close date as DateClosed, the user,
                    // zero balances and the current time from Methods.GetCurrentDate as
                    // DateCreated.
                    cmdExpInv = "INSERT INTO SdlAccountingExports (AccountingExportID,DateClosed,UserID,OpenBalance,Sales,Payments,Expenses,CloseBalance,DateCreated)"
                        + " SELECT " + exportID.ToString() + ",@Date," + pUserID.ToString() + ",0,0,0,0,0,@DateCreated";
                    DB.CreateCommand(cmdExpInv, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", DbType.DateTime, pDateCreated, ParameterDirection.Input);
                    DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    // Success requires the insert to affect exactly one row; any other count rolls
                    // everything back below.
                    ok = (await DB.ExecuteNonQuery() == 1);
                    if (trans != null)
                    {
                        if (ok)
                        {
                            trans.Commit();
                        }
                        else
                        {
                            trans.Rollback();
                        }
                    }
                }
                catch (Exception x)
                {
                    // The exception is logged against the active venue from SdlCache before the
                    // rollback.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exceptions,"", x);
                    // In ADO.NET, a transaction that has already committed or rolled back has no
                    // Connection, so this check avoids a second rollback.
                    if (trans?.Connection != null)
                    {
                        trans.Rollback();
                    }
                    // The finally block still disposes the transaction after this return.
                    return false;
                }
                finally
                {
                    trans?.Dispose();
                }
            }
            if (ok)
            {
                // UpdateBalances runs after the commit and outside the transaction. Its result
                // becomes the return value, but a false result does not undo the committed stamps
                // or the header row.
                ok = UpdateBalances(exportID);
            }
            return ok;
        }

    }
}
