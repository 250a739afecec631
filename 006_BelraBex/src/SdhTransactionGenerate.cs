using System;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Books the room charges of reservations.
    /// </summary>
    public class SdhTransactionGenerate
    {
        public SdhTransactionGenerate(bool pIsDayEnd)
        {
            throw new NotImplementedException();
        }

        public SdhTransactionGenerate(int pActiveTerminalID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Books the charge pCharge for the user pActiveUserID.
        /// </summary>
        public Task ChargeReservation(ChargeInfo pCharge, int pActiveUserID, bool pIsDayEnd, bool pIsManual)
        {
            throw new NotImplementedException();
        }
    }
}
