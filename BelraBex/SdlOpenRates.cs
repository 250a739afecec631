using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The rates that the server keeps open in memory.
    /// </summary>
    public class SdlOpenRates
    {
        /// <summary>
        /// Forgets them all.
        /// </summary>
        public static Task RemoveAllRates()
        {
            return SdhQuery.Execute("DELETE FROM SdlOpenRates");
        }
    }
}
