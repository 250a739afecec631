using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using System;
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The venue's conference invoice summary settings. The summarise-by values are those of
    /// BelraBex.InvoiceSetup.SummariseBy.
    /// </summary>
    public class ConfInvoiceSetupClass
    {
        public bool SummarisePOSTrans;
        public int ConfSummariseBy;
        public int AccomSummariseBy;
        public int NonAccomSummariseBy;
        public int PayExpSummariseBy;

        /// <summary>
        /// Loads the venue's conference invoice setup.
        /// </summary>
        public static async Task<ConfInvoiceSetupClass> Load(IDatabase pDB)
        {
            throw new NotImplementedException();
        }
    }
}
