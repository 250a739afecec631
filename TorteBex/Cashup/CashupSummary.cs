/*
 * Builds the cash-up summary report: one row per payment type used in a cash-up, with its payment
 * count and total amount, read from the transactions table and handed to the shared table-report
 * helper.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Cashup
{
    /// <summary>
    /// The cash-up summary report.
    /// </summary>
    public class CashupSummary
    {
        /// <summary>
        /// The summary of the cash-up.
        /// </summary>
        public async Task<ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
        {
            // Rows without a payment type are skipped. A pUserID of 0 or less lifts the user
            // filter, so all users' payments in the cash-up count. pExcludeChecked false keeps
            // every row; true keeps only rows whose BankDate is null.
            string sql = "SELECT (SELECT TOP 1 Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = T.PaymentTypeID), COUNT(*), SUM(T.Amount)" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber = @CashUpID AND T.PaymentTypeID IS NOT NULL AND (@UserID <= 0 OR T.UserID = @UserID)" +
                " AND (@ExcludeChecked = 0 OR T.BankDate IS NULL) GROUP BY T.PaymentTypeID ORDER BY T.PaymentTypeID";
            // The numbers 1 and 2 match the positions, counted from zero, of the Payments and
            // Amount captions among the three column captions.
            return await HelperClass.TableReport("Cash-up Summary", new[] { "This report summarises the cash-up by payment type: the number of payments and their amount.", "With checked payments excluded, the payments with a bank date (already checked against the bank) are left out." }, sql,
                new[] { "Payment Type", "Payments", "Amount" }, new[] { 1, 2 }, default, default, HelperClass.Param("@CashUpID", DbType.Int32, pCashUpID), HelperClass.Param("@UserID", DbType.Int32, pUserID), HelperClass.Param("@ExcludeChecked", DbType.Boolean, pExcludeChecked));
        }
    }
}
