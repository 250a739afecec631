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
    }
}
