using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using System;
using System.Data.Common;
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
        /// Loads the venue's conference invoice setup (the row of SdConfInvoiceSetup; none when it
        /// has no row: nothing summarised).
        /// </summary>
        public static async Task<ConfInvoiceSetupClass> Load(IDatabase pDB)
        {
            ConfInvoiceSetupClass vSetup = new ConfInvoiceSetupClass();
            pDB.CreateCommand("SELECT TOP 1 SummarisePOSTrans, ConfSummariseBy, AccomSummariseBy, NonAccomSummariseBy, PayExpSummariseBy FROM SdConfInvoiceSetup");
            using (DbDataReader vReader = await pDB.ExecuteReader())
            {
                if (await vReader.ReadAsync())
                {
                    vSetup.SummarisePOSTrans = vReader.GetBoolean(0);
                    vSetup.ConfSummariseBy = vReader.GetInt32(1);
                    vSetup.AccomSummariseBy = vReader.GetInt32(2);
                    vSetup.NonAccomSummariseBy = vReader.GetInt32(3);
                    vSetup.PayExpSummariseBy = vReader.GetInt32(4);
                }
            }
            return vSetup;
        }
    }
}
