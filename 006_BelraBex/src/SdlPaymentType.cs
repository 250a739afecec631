using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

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
        /// The payment types of the venue.
        /// </summary>
        public static Task<List<SdlPaymentTypeModel>> LoadAll(bool pActiveOnly)
        {
            throw new NotImplementedException();
        }
    }
}
