using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;

namespace BelraBex
{
    /// <summary>
    /// The payment types.
    /// </summary>
    public class SdlPaymentType
    {
        /// <summary>
        /// Whether payments of the type pPaymentTypeID are refunds (ShowRefund).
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

        /// <summary>
        /// The payment types of the venue.
        /// </summary>
        public static Task<List<SdlPaymentTypeModel>> LoadAll(bool pActiveOnly)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the payment type pPaymentTypeID.
        /// </summary>
        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            throw new NotImplementedException();
        }
    }
}
