using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models.PrintingModel;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds order slips.
    /// </summary>
    public class SlipOrderController
    {
        /// <summary>
        /// The order slip of the ordered transactions, for the printer of the terminal that took
        /// the order; pPrintLocally tells whether that printer is installed here. No slip when the
        /// order has no transactions.
        /// </summary>
        public static List<SlipConstructorData> GetSlips(OrderPrintModel pOrder, List<string> pInstalledPrinters, out bool pPrintToKitchenPrinters, out bool pPrintLocally)
        {
            var lSlips = new List<SlipConstructorData>();
            var lTerminal = SdhTerminal.Load(pOrder.POSTerminalID).Result;
            pPrintToKitchenPrinters = pOrder.ProductsPerPrinterList != null && pOrder.ProductsPerPrinterList.Count > 0;
            pPrintLocally = pInstalledPrinters != null && pInstalledPrinters.Any(P => string.Equals(P, lTerminal.Printer, StringComparison.OrdinalIgnoreCase));

            if (pOrder.TransactionIDs == null || pOrder.TransactionIDs.Count == 0)
            {
                return lSlips;
            }

            var lText = new SlipText(pOrder.IsVoid ? "*** VOID ORDER ***" : "ORDER");
            lText.Line("Table: " + SdhPosTab.GetName(pOrder.PosTabID).Result);
            lText.Line("User: " + pOrder.UserID + "  Terminal: " + pOrder.POSTerminalID);
            lText.Transactions("T.TransactionID IN (" + SlipText.IDNames(pOrder.TransactionIDs) + ")", DB => SlipText.AddIDs(DB, pOrder.TransactionIDs)).Wait();

            if (lText.LineCount > 0)
            {
                lSlips.Add(lText.ToSlip(SlipTypes.Order, lTerminal.Printer));
            }
            return lSlips;
        }
    }
}
