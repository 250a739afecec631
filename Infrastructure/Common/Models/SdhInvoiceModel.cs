using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An invoice of a venue, with the transactions it bills.
    /// </summary>
    public class SdhInvoiceModel
    {
        public int VenueID { get; set; }
        public int InvoiceID { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public string Comments { get; set; }
        public List<SdhTransactionModel> Transactions { get; set; }

        public SdhInvoiceModel(int pVenueID)
        {
            VenueID = pVenueID;
        }
    }
}
