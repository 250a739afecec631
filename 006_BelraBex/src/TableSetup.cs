using System;
using System.Threading.Tasks;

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
        public static Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
        {
            throw new NotImplementedException();
        }
    }
}
