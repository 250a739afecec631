namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A document built from an HTML template, with its variables filled in.
    /// </summary>
    public class SdhHTMLDocModel
    {
        public int HTMLDocID { get; set; }
        public string Name { get; set; }
        public string HTMLBody { get; set; }
        public decimal Balance { get; set; }
        public bool AttachPDF { get; set; }
    }
}
