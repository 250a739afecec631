using System;
using System.Threading.Tasks;
using BelraBex.Point_Of_Sale.Printing.Formatted;

namespace BelraBex.Point_Of_Sale.Controllers.Slip_Controllers
{
    /// <summary>
    /// Builds dockets (table bills).
    /// </summary>
    public class SlipDocketController
    {
        public static Task<DocketConstructionData> GetFormattedSlipData(QueueItemController pQueueItem)
        {
            throw new NotImplementedException();
        }
    }
}
