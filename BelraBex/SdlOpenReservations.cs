using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The reservations that the server keeps open in memory.
    /// </summary>
    public class SdlOpenReservations
    {
        /// <summary>
        /// Forgets them all.
        /// </summary>
        public static Task RemoveAllReservations()
        {
            return SdhQuery.Execute("DELETE FROM SdlOpenReservations");
        }
    }
}
