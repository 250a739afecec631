using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models.PrintingModel;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds cash-up slips.
    /// </summary>
    public class SlipCashupController
    {
        public static Task<List<SlipConstructorData>> GetSlips(CashupPrintingModel pCashup, bool pIsStandalone)
        {
            throw new NotImplementedException();
        }

        public static Task<List<SlipConstructorData>> GetCashupManagementSlips(CashupSummaryPrintingModel pCashupSummary)
        {
            throw new NotImplementedException();
        }
    }
}
