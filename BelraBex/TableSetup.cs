using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The lookup tables of the setup.
    /// </summary>
    public class TableSetup
    {
        /// <summary>
        /// Whether the table already holds the reason.
        /// </summary>
        public static async Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
        {
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM " + pTableName + " WITH (NOLOCK) WHERE " + pFieldName + " = @Reason", "@Reason", pReason)) > 0;
        }
    }
}
