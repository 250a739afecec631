namespace Infrastructure.Common.Models.PrintingModel
{
    /// <summary>
    /// A cash drawer to open, and the queued slip that asked for it.
    /// </summary>
    public class CashDrawerPrintingModel
    {
        public string PrinterName { get; set; }
        public int SlipQueueID { get; set; }
    }
}
