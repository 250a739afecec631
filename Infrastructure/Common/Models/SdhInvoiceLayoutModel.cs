namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The invoice layout of the venue.
    /// </summary>
    public class SdhInvoiceLayoutModel
    {
        public bool Saved { get; set; }
    }
}
