using System;
using System.Collections.Generic;
using Infrastructure.Common.Models.PrintingModel;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds order slips.
    /// </summary>
    public class SlipOrderController
    {
        public static List<SlipConstructorData> GetSlips(OrderPrintModel pOrder, List<string> pInstalledPrinters, out bool pPrintToKitchenPrinters, out bool pPrintLocally)
        {
            throw new NotImplementedException();
        }
    }
}
