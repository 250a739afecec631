namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The invoice layout of the venue.
    /// </summary>
    public class SdhInvoiceLayoutModel
    {
        public int VenueID { get; set; }
        public int TransView { get; set; }
        public string HeaderText { get; set; }
        public string FooterText { get; set; }
        public bool Saved { get; set; }
    }
}
