/*
 * Holds a request to print an order slip for one table: the terminal, the user, the transactions
 * involved, the raw and void flags, and the order lines.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models.PrintingModel
{
    /// <summary>
    /// What an order slip prints.
    /// </summary>
    public class OrderPrintModel
    {
        public int PosTabID { get; set; }
        public int UserID { get; set; }
        public int POSTerminalID { get; set; }
        public List<int> TransactionIDs { get; set; }
        public bool PrintRaw { get; set; }
        public bool IsVoid { get; set; }
        public List<PosTransactionListViewDetails> OrderItems { get; set; }
        /// <summary>
        /// Each entry covers one printer that prints part of the order.
        /// </summary>
        public List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; }
    }
}
