using System;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The commission of agents and companies on reservations.
    /// </summary>
    public class SdhCommission
    {
        /// <summary>
        /// Works the commission of the reservation pReservationID out again.
        /// </summary>
        public static Task CheckCommissionForReservation(int pReservationID, int pActiveUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
