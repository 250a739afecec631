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
    }
}
