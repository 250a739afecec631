/*
 * Builds the gratuities report. One query lists the gratuity transactions of the period with their
 * expense type name, comments and user, optionally limited to paid ones, and the shared period
 * report helper lays them out.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The gratuities report.
    /// </summary>
    public class GratuitiesReport
    {
        /// <summary>
        /// The gratuities of the period.
        /// </summary>
        public async Task<ReportModel> GetGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            // Transactions with a payment type are left out. When @PaidOnly is false, the OR holds
            // for every row; when it is true, a row must have a TipPaid_TransactionID.
            string sql = "SELECT T.DateEffective, (SELECT TOP 1 Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = T.ExpenseTypeID), T.Comments, " + HelperClass.TRANSACTION_USER + ", T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.ExpenseTypeID IN (17, 18, 19) AND T.PaymentTypeID IS NULL AND T.DateEffective BETWEEN @StartDate AND @EndDate" +
                " AND (@PaidOnly = 0 OR T.TipPaid_TransactionID IS NOT NULL) ORDER BY T.DateEffective, T.TransactionID";
            // Index 4 picks out Amount, the only figure column, and the option is passed as the
            // @PaidOnly parameter.
            return await HelperClass.PeriodReport("Gratuities", new[] { "This report lists the gratuities (expense types 17, 18 and 19) of the period, with the user who took them.", "With paid gratuities only, the gratuities that have been paid out to the staff." }, sql,
                new[] { "Effective Date", "Gratuity", "Comments", "User", "Amount" }, new[] { 4 }, pStartDate, pEndDate, HelperClass.Param("@PaidOnly", DbType.Boolean, pPaidGratuities));
        }
    }
}
