using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Members of Cashup that the controllers call and Cashup.cs does not hold.
    /// </summary>
    public partial class Cashup
    {
        /// <summary>
        /// Whether cash-ups up to pDate are outstanding (of the user, or of anyone when -1).
        /// </summary>
        public static async Task<bool> AnyOutstandingCashups(DateTime pDate, int pUserID = -1)
        {
            // A payment taken by the end of pDate and not yet in a cash-up is outstanding.
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT CASE WHEN EXISTS (SELECT 1 FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber IS NULL AND PaymentTypeID > 0 AND Cancel_TransactionID IS NULL AND DateCreated < @Date AND (@UserID = -1 OR UserID = @UserID)) THEN 1 ELSE 0 END",
                "@Date", pDate.Date.AddDays(1), "@UserID", pUserID)) == 1;
        }
    }
}
