using Infrastructure.Common.Enums;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// A slip made ready for a printer, and the queued slip it comes from.
    /// </summary>
    public class SlipConstructorData
    {
        public int SlipQueueID { get; set; }
        public SlipTypes SlipType { get; set; }
        public string PrinterName { get; set; }
        public string PrintText { get; set; }
    }
}
