using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class AutoCancelReservationsModel
    {
        public bool ByCreatedDate { get; set; }
        public int CancelDays { get; set; }
    }
}
