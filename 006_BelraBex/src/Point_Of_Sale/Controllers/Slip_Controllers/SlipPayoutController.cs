using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models.PrintingModel;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds payout slips.
    /// </summary>
    public class SlipPayoutController
    {
        public static Task<List<SlipConstructorData>> GetSlips(PayoutPrintModel pPayout)
        {
            throw new NotImplementedException();
        }
    }
}
