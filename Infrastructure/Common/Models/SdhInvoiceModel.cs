/*
 * Holds one invoice: its identifier, the venue, comments, its transactions, and the linked
 * reservation, contact and account. It also carries the buyer fields that the fiscal device needs.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An invoice, with the buyer details of the fiscal device.
    /// </summary>
    public class SdhInvoiceModel
    {
        /// <summary>
        /// Leaves every member at its default, so VenueID is 0 and Transactions is null.
        /// </summary>
        public SdhInvoiceModel()
        {
        }

        /// <summary>
        /// Sets only VenueID; every other member, the Transactions list included, keeps its
        /// default.
        /// </summary>
        public SdhInvoiceModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        public int VenueID { get; set; }
        public string BuyerAddress { get; set; }
        public string BuyerCertificateNumber { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string BuyerLPONumber { get; set; }
        public string BuyerProjectName { get; set; }
        public string BuyerRegName { get; set; }
        public string BuyerTPIN { get; set; }
        public string BuyerTPINSource { get; set; }
        public string BuyerTaxAccName { get; set; }
        public int BuyerType { get; set; }
        public string Comments { get; set; }
        public int InvoiceID { get; set; }
        public List<SdhTransactionModel> Transactions { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
    }
}
