namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An account (company or debtor) of a venue.
    /// </summary>
    public class SdlAccountModel
    {
        public string EmailAddress { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string TelNo { get; set; }
        public string FaxNo { get; set; }
    }
}
