using System;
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
        public static Task<bool> AnyOutstandingCashups(DateTime pDate, int pUserID = -1)
        {
            throw new NotImplementedException();
        }
    }
}
