using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The e-mails sent by themselves when reservations and transactions change.
    /// </summary>
    public class AutomateWebCorrespondence
    {
        /// <summary>
        /// Sends the correspondence of pType for the reservation and transaction.
        /// </summary>
        public static async Task DoAutomatedCorrespondence(AutomatedCorrespondenceType pType, object pData, SdhReservationModel pRes, SdhTransactionModel pTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
