/*
 * Records a receipt's venue, comment text, creation time and linked transaction ID.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The receipt of a payment.
    /// </summary>
    public class SdhReceiptsModel
    {
        public SdhReceiptsModel()
        {
        }

        /// <summary>
        /// Sets only VenueID; the parameterless constructor leaves it at 0, and every other
        /// property keeps its default.
        /// </summary>
        public SdhReceiptsModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        public int VenueID { get; set; }
        public string Comments { get; set; }
        public DateTime DateCreated { get; set; }
        public int ReceiptID { get; set; }
        public int TransactionID { get; set; }
    }
}
