using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhReceiptsModel
    {
        public SdhReceiptsModel()
        {
        }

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
