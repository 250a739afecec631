using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlPaymentTypeModel
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public int PaymentTypeID { get; set; }
    }
}
