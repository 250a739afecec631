/*
 * Keeps an agent's commission on a reservation in line with the reservation's charges. One query
 * reads the agent, the percentage, the live charges and the live commission. When the amount due
 * differs from what is booked, every live commission row is cancelled and one new row is inserted,
 * and then balances are updated. All steps run on one database handler, inside the caller's
 * transaction when one is supplied.
 */
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The commission of agents on reservations.
    /// </summary>
    public class SdhCommission
    {
        /// <summary>
        /// Raises or corrects the commission of the reservation pResID, on pDB when given.
        /// </summary>
        public static async Task CheckCommissionForReservation(int pResID, int pActiveUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // The agent's commission on the reservation's charges (not payments, expenses or levies)
            // at the agent account's commission percentage, booked as one commission
            // expense (2) on the agent's account; one that no longer matches is cancelled first.
            IDatabase DB = pDB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                // Each sum counts only live rows, whose Cancel_TransactionID is NULL. A percentage
                // of 0 is read when no agent account matches.
                DB.CreateCommand("SELECT R.Agent_AccountID,ISNULL((SELECT A.Commission FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=R.Agent_AccountID),0)," +
                    "(SELECT ISNULL(SUM(T.Amount),0) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.LevyID IS NULL)," +
                    "(SELECT ISNULL(SUM(T.Amount),0) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL AND T.ExpenseTypeID=" + (int)eExpenseType.Comm + ") " +
                    "FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=@ResID", pDBTran);
                DB.AddParameter("@ResID", System.Data.DbType.Int32, pResID);
                int lAgentID;
                decimal lPerc, lCharges, lBooked;
                // The reader is closed before the writes below reuse the same handler.
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // A reservation that does not exist leaves everything unchanged.
                    if (!await SQLdta.ReadAsync()) return;
                    lAgentID = await DB.SQLGetId(SQLdta, 0);
                    lPerc = await DB.SQLGetDecimal(SQLdta, 1);
                    lCharges = await DB.SQLGetDecimal(SQLdta, 2);
                    lBooked = await DB.SQLGetDecimal(SQLdta, 3);
                }
                // Commission is stored as a negative amount, rounded to cents with midpoints going
                // away from zero. For example, charges of 1000 at 12.5 give -125.00, and charges
                // of 0.50 at 5 give 0.025, which rounds to -0.03. Without an agent, the amount due
                // is 0.
                decimal lDue = lAgentID > 0 ? -Math.Round(lCharges * lPerc / 100m, 2, MidpointRounding.AwayFromZero) : 0;
                // This is an exact decimal match with the booked sum, so nothing changes when the
                // commission is already right.
                if (lDue == lBooked) return;
                DateTime lNow = Methods.GetCurrentDate();
                // Cancelling sets each row's Cancel_TransactionID to its own ID, which drops the
                // row from the sums above. This runs before the insert so that the new row is not
                // cancelled.
                await SdhQuery.Execute("UPDATE SdTransactions SET Cancel_TransactionID=TransactionID,DateChanged=@Now,Change_UserID=@UserID,ChangeReason='Commission recalculated' WHERE ReservationID=@ResID AND Cancel_TransactionID IS NULL AND ExpenseTypeID=" + (int)eExpenseType.Comm, DB, pDBTran,
                    "@Now", lNow, "@UserID", SdhTransaction.dbID(pActiveUserID), "@ResID", pResID);
                // A due amount of 0, from no agent or no charges, leaves only the cancellations.
                if (lDue == 0) return;
                int lTranID = await SdhTransaction.nextID("SdTransactions", DB, pDBTran);
                // Amount and UnitPrice both hold the due value with a quantity of 1, and the
                // reservation is also recorded as the transfer source.
                await SdhQuery.Execute("INSERT INTO SdTransactions (TransactionID,VenueID,ReservationID,TransferedFrom_ReservationID,AccountID,ExpenseTypeID,Amount,UnitPrice,Quantity,DateCreated,DateEffective,BankDate,UserID,Comments) " +
                    "VALUES (@ID,@VenueID,@ResID,@ResID,@AgentID," + (int)eExpenseType.Comm + ",@Amount,@Amount,1,@Now,@Now,@Now,@UserID,@Comments)", DB, pDBTran,
                    "@ID", lTranID, "@VenueID", SdhTransaction.dbID(SdlCache.ActiveVenue?.VenueID ?? 0), "@ResID", pResID, "@AgentID", lAgentID, "@Amount", lDue, "@Now", lNow, "@UserID", SdhTransaction.dbID(pActiveUserID), "@Comments", "Commission on Folio " + pResID);
                await SdhTransaction.UpdateBalances(pResID, DB, pDBTran);
            }
            finally
            {
                // Only a handler created here is disposed; a supplied one stays open for the
                // caller.
                if (pDB == null) DB.Dispose();
            }
        }
    }
}
