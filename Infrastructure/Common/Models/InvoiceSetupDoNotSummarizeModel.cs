namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A product that the invoice layout lists on its own line.
    /// </summary>
    public class InvoiceSetupDoNotSummarizeModel
    {
        public int ProductID { get; set; }
        public string ProductName { get; set; }
    }
}
