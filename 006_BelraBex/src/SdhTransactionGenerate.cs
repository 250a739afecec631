using Infrastructure.Common.Models;
using System.Collections.Generic;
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

        public SdhTransactionGenerate(string pActiveTerminalID)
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

        /// <summary>
        /// The room charges of the reservation at the rate pRateNameID, booked when pDoSave.
        /// </summary>
        public Task<List<SdhTransactionModel>> ChargeReservation(SdhReservationModel pRes, bool pDoSave, int pRateNameID, int pActiveUserID, bool pDoAccommodation, bool pDoExtras, bool pNoLongStay)
        {
            throw new NotImplementedException();
        }
    }
}
