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
    /// The venue's payment types.
    /// </summary>
    public class SdlPaymentType
    {
        /// <summary>
        /// Whether the payment type pPaymentTypeID is a refund.
        /// </summary>
        public static bool IsRefund(int pPaymentTypeID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the payment type pPaymentTypeID.
        /// </summary>
        public static string GetPaymentTypeDescription(int pPaymentTypeID)
        {
            throw new NotImplementedException();
        }
    }
}
